/*
 * Cuts each input curve into tab pieces around its crossings with a set of cutting curves, and
 * into the pieces between them. Intersections must run first to build one trimmer per curve, then
 * SetLenghtPoints to size the spans, and only then GetTrims or GetInternalTrims, whose outer lists
 * follow the order of the input curves.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using App.Rendering;

namespace RhinoNestKernel.TabsByCurves
{
    public class TabsByCurves
    {
        private List<CurveTrimmer> trimmers;

        private List<Curve> cutCurves;
        private List<Curve> cutedCurves;

        public TabsByCurves()
        {
        }

        public void Intersections(List<Curve> cuteds, List<Curve> cuts)
        {
            this.cutCurves = cuts;
            this.cutedCurves = cuteds;
            this.trimmers = new List<CurveTrimmer>();
            int count = 0;
            foreach (var cuted in this.cutedCurves)
            {
                this.trimmers.Add(new CurveTrimmer(cuted));
                count++;
                foreach (var cut in this.cutCurves)
                {
                    // Both the intersection and overlap tolerances are 0.001; ParameterA is the
                    // parameter on the curve being cut, which is what its trimmer expects.
                    CurveIntersections intersections = Intersection.CurveCurve(cuted,
                        cut, 0.001, 0.001);
                    if (intersections != null)
                    {
                        for (int i = 0; i < intersections.Count; i++)
                        {
                            IntersectionEvent intersectionEvent = intersections[i];
                            // count - 1 is the index of the trimmer just added for this curve.
                            this.trimmers[count - 1].AddCutParameter(intersectionEvent.ParameterA);
                        }
                    }
                }
            }
        }

        public void SetLenghtPoints(float lenght)
        {
            foreach (var branch in this.trimmers)
            {
                branch.ComputeSeamSpans(lenght);
            }
        }

        public List<List<Curve>> GetTrims()
        {
            List<List<Curve>> rc = new List<List<Curve>>();
            foreach (CurveTrimmer branch in this.trimmers)
            {
                // A curve with no crossings has no spans, so its entry here is an empty list.
                rc.Add(branch.GetGapCurves());
            }
            return rc;
        }

        public List<List<Curve>> GetInternalTrims()
        {
            List<List<Curve>> rc = new List<List<Curve>>();
            foreach (CurveTrimmer branch in this.trimmers)
            {
                rc.Add(branch.GetTrimmedCurves());
            }
            return rc;
        }
    }
}
