/*
 * Names the criteria that a nesting engine can be set to use. Each member's Description attribute
 * holds its display text, which System.ComponentModel readers can fetch by reflection. Several
 * display texts split the member name into words.
 */
namespace RhinoNestKernel.Nesting
{
	using System;
	using System.ComponentModel;

	using Rhino.DocObjects;
	using Rhino.Geometry;
	using RhinoNestKernel.Kernel.Items;
	
	/// <summary>
	/// Nesting engines crtierion types.
	/// </summary>
	public enum GlobalNestingCriterion
	{
		[Description("MinX")]
		MinX,
		[Description("Min Perimeter Of Nested")]
		MinPerimeterOfNested,
		[Description("Min Spacer Of Nested")]
		MinSpacerOfNested,
		[Description("Max Free Space")]
		MaxFreeSpace,
		[Description("Min Lost Regions")]
		MinLostRegions,
		[Description("Lower Left Point")]
		LowerLeftPoint,
		[Description("Lower Right Point")]
		LowerRightPoint,
		[Description("Random")]
		Random,
		[Description("Center Min Addition XY")]
		CenterMinAdditionXy,
		[Description("Center Min Multiplication XY")]
		CenterMinMultiplicationXy,
		[Description("Center Min Addition X2Y2")]
		CenterMinAdditionX2Y2,
		[Description("Center Min Max XY")]
		CenterMinMaxXy,
		/// <summary>
		/// This display text is longer than the member name and reads differently from it.
		/// </summary>
		[Description("Try Every Not Center And Not Corner")]
		TryEvery,
		[Description("Try Every Center")]
		TryEveryCenter,
	}
	
}
