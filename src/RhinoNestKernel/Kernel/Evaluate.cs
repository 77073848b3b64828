/*
 * Reduces nesting parts to scalar measures. Analyze scans an MObject's strips to fill its summary
 * fields and, when spacing is requested, one Evaluate per level with the widest and summed strip
 * widths, which AreEqual can compare. GetBounds finds the box around a part's outline.
 * CalculateOverlap measures how each of a part's strips, at a trial offset, sits against the first
 * matching strip in a shared per-level list.
 */
using RhinoNestKernel.Kernel.Items;
using System;
using System.Collections.Generic;

namespace RhinoNestKernel.Kernel
{
    public class Evaluate
    {
        /// <summary>
        /// Per-level figures filled by Analyze: TotalLength sums the strip widths on that level and
        /// MaxLength keeps the widest.
        /// </summary>
        internal int TotalLength, MaxLength;
        internal Evaluate() { this.TotalLength = 0; this.MaxLength = 0; }

        internal Evaluate(Evaluate e) { this.TotalLength = e.TotalLength; this.MaxLength = e.MaxLength;}

        /// <summary>
        /// Results are overwritten, not widened; if the outline has no sides after its head, min
        /// stays double.MaxValue and max double.MinValue.
        /// </summary>
        internal static void GetBounds(NestingObject obj, ref double minX, ref double minY, ref double maxX, ref double maxY)
        {
            minX = double.MaxValue; minY = double.MaxValue;
            maxX = double.MinValue; maxY = double.MinValue;

            // Starts at Outline.Next, so the head node is not counted; both endpoints of every
            // side are checked.
            for (Side tmpSide = obj.Outline.Next; tmpSide != null; tmpSide = tmpSide.Next)
            {
                if (minX > tmpSide.Start[0]) minX = tmpSide.Start[0];
                if (minY > tmpSide.Start[1]) minY = tmpSide.Start[1];
                if (maxX < tmpSide.Start[0]) maxX = tmpSide.Start[0];
                if (maxY < tmpSide.Start[1]) maxY = tmpSide.Start[1];

                if (minX > tmpSide.End[0]) minX = tmpSide.End[0];
                if (minY > tmpSide.End[1]) minY = tmpSide.End[1];
                if (maxX < tmpSide.End[0]) maxX = tmpSide.End[0];
                if (maxY < tmpSide.End[1]) maxY = tmpSide.End[1];
            }
        }
        /// <summary>
        /// Maxima start at 0, so negative Rank, Level or Range values never raise Mark, Slot,
        /// Priority or Tag, and Sequence only drops below 0 for a negative Range[0].
        /// </summary>
        internal static void Analyze(MObject mObj, int Spacing = 0)
        {
            mObj.Slot = 0;
            mObj.Priority = 0;
            mObj.Sequence = 0;
            mObj.Score = 0;
            mObj.Tag = 0;
            mObj.Mark = 0;
            int tmp = 0;
            for (int iterator = mObj.StripCount - 1; iterator >= 0; iterator--)
            {
                if (mObj.Mark < mObj.Strips[iterator].Rank)
                {
                    mObj.Mark = mObj.Strips[iterator].Rank;
                }
                if (mObj.Slot < mObj.Strips[iterator].Level)
                {
                    mObj.Slot = mObj.Strips[iterator].Level;
                }
                if (mObj.Priority < mObj.Strips[iterator].Range[1])
                {
                    mObj.Priority = mObj.Strips[iterator].Range[1];
                }
                if (mObj.Sequence > mObj.Strips[iterator].Range[0])
                {
                    mObj.Sequence = mObj.Strips[iterator].Range[0];
                }
            }
            // Turns the highest level into a count of levels and the highest range end into an
            // exclusive bound, e.g. levels 0 and 1 give Slot 2.
            mObj.Slot++;
            mObj.Priority++;
            mObj.Evaluations = null;
            // Without spacing Evaluations stays null; otherwise it holds one entry for each level
            // index 0..Slot-1.
            if (Spacing > 0)
            {
                mObj.Evaluations = new List<Evaluate>(mObj.Slot);
                for (int iterator = 0; iterator < mObj.Slot; iterator++)
                {
                    mObj.Evaluations.Add(new Evaluate());
                    mObj.Evaluations[iterator].MaxLength = 0;
                    mObj.Evaluations[iterator].TotalLength = 0;
                }
            }
            for (int iterator = mObj.StripCount - 1; iterator >= 0; iterator--)
            {
                tmp = mObj.Strips[iterator].Level;

                // Range ends are inclusive, so [2,5] gives width 4; strips [2,5] and [0,2] give
                // Score 7 and Tag 4.
                int width = (mObj.Strips[iterator].Range[1] - mObj.Strips[iterator].Range[0]) +1;

                if (Spacing > 0 && mObj.Evaluations != null)
                {
                    if (mObj.Evaluations[tmp].MaxLength < width)
                        mObj.Evaluations[tmp].MaxLength = width;
                    mObj.Evaluations[tmp].TotalLength += width;
                }
                mObj.Score += width; 
                if (mObj.Tag < width)
                {
                    mObj.Tag = width;
                }
            }
        }

        internal static void CalculateOverlap(System.Collections.Generic.List<Strip> globalStrips, int xPos, int yPos, MObject obj, ref long overLap, ref long free, ref long partSurface, int yIterations)
        {
            int[] obj_Yborder = new int[2];

            // Outputs are reset, then summed over the object's strips, each adding from at most
            // one list strip.
            overLap = 0; free = 0; partSurface = 0;
            for (int stripCount = 0; stripCount < obj.StripCount; stripCount++)
            {
                // The left edge is shifted by xPos and the right edge by yPos.
                obj_Yborder[0] = obj.Strips[stripCount].Range[0] + xPos;
                obj_Yborder[1] = obj.Strips[stripCount].Range[1] + yPos;
                // globalStrips is indexed by the object strip's Level, which must be a valid
                // index; the walk stops once Level reaches yIterations.
                for (Strip tmp = globalStrips[obj.Strips[stripCount].Level]; tmp != null && tmp.Level < yIterations; tmp = tmp.Next)
                {
                    if (tmp.Range[1] >= obj_Yborder[0])
                    {
                        // The first list strip reaching the left edge decides: if it starts past
                        // the right edge nothing is added.
                        if (tmp.Range[0] > obj_Yborder[1]) break;

                        // Example: edges [4,7] against list strip [2,9] add overlap 2, free 2 and
                        // surface 8.
                        overLap += (obj_Yborder[0] - tmp.Range[0]);
                        free += (tmp.Range[1] - obj_Yborder[1]);
                        partSurface += (tmp.Range[1] - tmp.Range[0] + 1);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Equal only when both counters match.
        /// </summary>
        internal static bool AreEqual(Evaluate eval1, Evaluate eval2)
        {
            if (eval1.TotalLength != eval2.TotalLength) return false;
            if (eval1.MaxLength != eval2.MaxLength) return false;
            return true;
        }
    }
}
