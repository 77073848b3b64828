/*
 * Outcomes of Sort: success, some curves left unassigned, or no closed curve.
 */
namespace RhinoNestKernel.Curves
{
	public enum CheckCurvesResult
	{
		OK,
		InvalidCurves,
		NoClosedCures
	}
}
