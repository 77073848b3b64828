/*
 * Lists criteria for nesting objects, each member carrying a Description attribute whose text
 * serves as its display label. Members 0 to 14 run without gaps, and Unset sits at -1, outside
 * that range.
 */
using System.ComponentModel;

namespace RhinoNestKernel.Nesting
{

	public enum ObjectCriterion
	{
		/// <summary>
		/// Unset is labelled Varies rather than Unset, and its -1 lies below every other value.
		/// </summary>
		[Description("Varies")]
		Unset = -1,

		[Description("Given Orientation As Basic One")]
		GivenOrientationAsBasicOne = 0,

		[Description("Minimize Size By X")]
		MinimizeSizeByX = 1,

		[Description("Minimize Size By Y")]
		MinimizeSizeByY = 2,

		[Description("Minimize Perimeter")]
		MinimizePerimeter = 3,

		[Description("Minimize Area")]
		MinimizeArea = 4,

		/// <summary>
		/// Members 5 to 8 end in Search For Pair or Search For Angle, and members 11 to 14 repeat
		/// their first parts with Construct Pair instead.
		/// </summary>
		[Description("Perimeter For Pair Identical Of Rectangular Hull Search For Pair")]
		PerimeterForPairIdenticalOfRectangularHullSearchForPair = 5,

		[Description("Perimeter With Minimal Area Of Rectangular Hull Search For Pair")]
		PerimeterWithMinimalAreaOfRectangularHullSearchForPair = 6,

		[Description("Perimeter Pair With Minimal Perimeter Of Rectangular Hull Search For Angle")]
		PerimeterPairWithMinimalPerimeterOfRectangularHullSearchForAngle = 7,

		[Description("Perimeter Pair With Minimal Area Of Rectangular Hull Search For Angle")]
		PerimeterPairWithMinimalAreaOfRectangularHullSearchForAngle = 8,

		[Description("Only Search For Angle For Lattice")]
		OnlySearchForAngleForLattice = 9,

		/// <summary>
		/// The two lattice members sit at 9 and 10, between those two groups.
		/// </summary>
		[Description("Construct Lattice Placement")]
		ConstructLatticePlacement = 10,

		[Description("Perimeter For Pair Identical Of Rectangular Hull Construct Pair")]
		PerimeterForPairIdenticalOfRectangularHullConstructPair = 11,

		[Description("Perimeter With Minimal Area Of Rectangular Hull Construct Pair")]
		PerimeterWithMinimalAreaOfRectangularHullConstructPair = 12,

		[Description("Perimeter Pair With Minimal Perimeter Of Rectangular Hull Construct Pair")]
		PerimeterPairWithMinimalPerimeterOfRectangularHullConstructPair = 13,

		[Description("Perimeter Pair With Minimal Area Of Rectangular Hull Construct Pair")]
		PerimeterPairWithMinimalAreaOfRectangularHullConstructPair = 14,
	}

}
