/*
 * Three text placement values: Top, Mid and Bottom.
 */
namespace RhinoNestKernel.List
{
	using Rhino.Geometry;
	using System.Collections.Generic;

	public enum TextPosition
	{
		Top,
		Mid,
		Bottom
	}
}
