/*
 * Two None/X/Y enums for remapping: flip axis and minimizing axis.
 */
namespace RhinoNestKernel.Remap
{
	public enum FlipType
	{
		None = 0,
		X = 1,
		Y = 2
	}

	public enum MinimizeCrtirion
	{
		None = 0,
		X = 1,
		Y = 2
	}
}
