/*
 * Lists orientation settings for nested objects, with Description text as each member's label; the
 * underlying values neither run in declaration order nor without gaps.
 */
using System.ComponentModel;

namespace RhinoNestKernel.Nesting
{
	public enum ObjectOrientation
	{
		/// <summary>
		/// Unset is 9 here, while -1 belongs to Flip180.
		/// </summary>
		[Description("Unset")]
		Unset = 9,

		[Description("Fixed")]
		Fixed = 0,

		[Description("Mirror")]
		Mirror = 1,

		[Description("0 - 180")]
		Flip180 = -1,

		[Description("+90 -90")]
		Positive90Negative90 = 2,

		[Description("90")]
		Angle90 = 3,

		[Description("60")]
		Angle60 = 5,

		[Description("45")]
		Angle45 = 7,

		[Description("30")]
		Angle30 = 11,

		[Description("15")]
		Angle15 = 23,

		[Description("Free")]
		Free = 71,

		[Description("+45 -45")]
		Positive45Negative45 = 80,
	};
}
