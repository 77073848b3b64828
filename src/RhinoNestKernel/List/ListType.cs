/*
 * Enumerates list item kinds: none, text dot, text and curve.
 */
namespace RhinoNestKernel.List
{
	using System.Collections.Generic;
	using RhinoNestKernel.Kernel.Items;
	

	public enum ListType
	{
		None,
		TextDot,
		Text,
		Curve
	}
}
