/*
 * Splits a closed curve around cut parameters: each cut gets a span reaching a set arc length
 * either side of it, and the rest of the curve forms gaps between spans. Cuts are gathered with
 * AddCutParameter, ComputeSeamSpans turns them into sorted spans, and only then can
 * GetTrimmedCurves return the span pieces and GetGapCurves the pieces between them.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace App.Rendering
{
    internal class CurveTrimmer
    {
        private NurbsCurve curve;
        private List<double> cutParameters;
        /// <summary>
        /// Pairs of normalized 0..1 parameters, Item1 before the cut and Item2 after; null until
        /// ComputeSeamSpans runs.
        /// </summary>
        private List<Tuple<double, double>> spans;

        public CurveTrimmer(Curve branch)
        {
            this.curve = branch.ToNurbsCurve();
            double param = 0.0;
            this.curve.ClosestPoint(this.curve.PointAtStart, out param);
            this.cutParameters = new List<double>();
        }

        public void AddCutParameter(double parameter)
        {
            this.cutParameters.Add(parameter);
        }

        public void ComputeSeamSpans(float tabLength)
        {
            double length = tabLength;
            if (this.curve != null)
            {
                this.spans = new List<Tuple<double, double>>();
                Curve duplicate = this.curve.DuplicateCurve();
                foreach (double t in this.cutParameters)
                {
                    // Moving the duplicate's seam to the cut makes arc length count from it; on an
                    // open curve this returns false and the cut adds no span.
                    if (duplicate.ChangeClosedCurveSeam(t))
                    {
                        double pt1_1;
                        // For a 100-unit curve and tabLength 5, these are the points 5 units
                        // before and after the cut, giving a 10-unit span centred on it.
                        Point3d end = duplicate.PointAtLength(duplicate.GetLength() - length);
                        Point3d point3D = duplicate.PointAtLength(length);
                        this.curve.ClosestPoint(end, out pt1_1);
                        double pt2_1;
                        bool closestPoint = this.curve.ClosestPoint(point3D, out pt2_1);
                        this.spans.Add(new Tuple<double, double>
                            (this.curve.Domain.NormalizedParameterAt(pt1_1), this.curve.Domain.NormalizedParameterAt(pt2_1)));
                    }
                }
            }
            // Tuples sort by Item1, then Item2, so spans run along the curve, which GetGapCurves
            // relies on when pairing neighbours.
            spans.Sort();
        }

        public List<Curve> GetTrimmedCurves()
        {
            List<Curve> curveList = new List<Curve>();
            foreach (var p in this.spans)
            {
                double start;
                double end;
                start = this.curve.Domain.ParameterAt(p.Item1);
                end = this.curve.Domain.ParameterAt(p.Item2);
                // Spans touching either end of the domain are skipped; a span that wraps across
                // the seam (start after end) is trimmed across it.
                if ((start > this.curve.Domain.T0) && (end < this.curve.Domain.T1))
                {
                    curveList.Add(this.curve.Trim(start, end));
                }
            }
            return curveList;
        }

        public List<Curve> GetGapCurves()
        {
            List<Curve> curveList = new List<Curve>();

            // Span i yields the gap from its end to the next span's start; the last span wraps
            // back to the first, so one span gives the rest of the curve and no spans give an
            // empty list.
            for (int i = 0; i < this.spans.Count; i++)
            {
                double firstStart;
                double lastEnd;

                if (i == this.spans.Count - 1)
                {
                    firstStart = 
                        this.curve.Domain.ParameterAt(this.spans[0].Item1);
                    lastEnd = 
                        this.curve.Domain.ParameterAt(this.spans[i].Item2);
                    if ((lastEnd > this.curve.Domain.T0) && (firstStart < this.curve.Domain.T1))
                    {
                        curveList.Add(this.curve.Trim(lastEnd, firstStart));
                    }
                }
                else
                {
                    double nextStart = 
                        this.curve.Domain.ParameterAt(this.spans[i + 1].Item1);
                    double currentEnd = 
                        this.curve.Domain.ParameterAt(this.spans[i].Item2);
                    // When the next span starts at or before this one's end, the spans overlap and
                    // leave no gap.
                    if ((nextStart > currentEnd) 
                        && (currentEnd > this.curve.Domain.T0)
                        && (nextStart < this.curve.Domain.T1))
                    {
                        curveList.Add(this.curve.Trim(currentEnd, nextStart));
                    }
                }
            }
            return curveList;
        }
    }
}
