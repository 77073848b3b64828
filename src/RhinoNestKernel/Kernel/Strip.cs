namespace RhinoNestKernel.Kernel
{
    using Kernel;
    using Kernel.Nesting;
    using Kernel.Items;

    using System;

    public class Strip
    {
        /// <summary>
        /// position index of the strip
        /// </summary>
        internal int Level;

        /// <summary>
        /// rank of the strip among overlapping strips of previous positions
        /// </summary>
        internal int Rank;

        /// <summary>
        /// mark of the strip
        /// </summary>
        internal int Marked;

        /// <summary>
        /// lower and upper limits of the strip
        /// </summary>
        internal int[] Range;

        /// <summary>
        /// next strip in the list
        /// </summary>
        internal Strip Next;


        /// <summary>
        /// strip constructor with no parameter, strip initialization
        /// </summary>
        internal Strip()
        {
            Next = null;

            Range = new int[2];
            Level = 0;
            Rank = 0;
            Marked = 0;
        }





        /// <summary>
        /// copying strip constructor
        /// </summary>
        /// <param name="skArgStrip"><see cref="Strip"/> - strip to copy</param>
        internal Strip(Strip skArgStrip)
        {
            if (skArgStrip == null)
            {
                return;
            }

            if (skArgStrip.Next == null)
            {
                Next = null;
            }
            else
            {
                Next = new Strip(skArgStrip.Next);
            }

            Range = new[] { skArgStrip.Range[0], skArgStrip.Range[1] };
            Level = skArgStrip.Level;
            Rank = skArgStrip.Rank;
            Marked = skArgStrip.Marked;
        }



        /// <summary>
        ///  ranking strips by the overlap with strips of the previous position
        /// </summary>
        internal static void ComputeRanks()
        {
            // The list is newest-first: AddStrips prepends each position's strips, so walking
            // forward visits the current position, then older ones. skAtNextStripsInSlice..skPrev
            // bounds the strips of the group walked just before the current one.
            var skCurr = ValuesRhinoNest.Values.CurrentStrip.Next;
            var skPrev = ValuesRhinoNest.Values.CurrentStrip.Next;
            var skAtNextStripsInSlice = ValuesRhinoNest.Values.CurrentStrip.Next;

            while (skCurr != null)
            {
                // Each pass of the do-loop covers one group of equal Level, which is contiguous
                // because strips of one position are prepended together.
                var j = skCurr.Level;

                do
                {
                    for (var skLite = skAtNextStripsInSlice; skLite != skPrev; skLite = skLite.Next)
                    {
                        // Ranges are inclusive cell indices, so strips touching at one index count
                        // as overlapping. The rank only grows: it becomes one more than the
                        // highest overlapping neighbour's rank.
                        if (skLite.Range[1] < skCurr.Range[0] || skLite.Range[0] > skCurr.Range[1] || skCurr.Rank >= skLite.Rank + 1)
                        {
                            continue;
                        }

                        skCurr.Rank = skLite.Rank + 1;
                    }

                    skCurr = skCurr.Next;
                }
                while (skCurr != null && skCurr.Level == j);

                // Shift the window: the group just ranked becomes the reference for the next
                // group. On the first group the window is empty (first strip to first strip), so
                // its ranks stay as they are.
                skAtNextStripsInSlice = skPrev;
                skPrev = skCurr;
            }
        }





        /// <summary>
        /// Adding new strip
        /// </summary>
        /// <param name="siArgPosition">position</param>
        /// <param name="fArgWidth">width</param>
        /// <param name="siArgColor">type of the strips</param>
        internal static void AddStrips(int siArgPosition, double fArgWidth, int siArgColor)
        {
            Point skQ;
            var siRangeFlag = 0;
            // The ±0.99 bias widens the rounding outward for positive colours: for CellHeight 1,
            // width 0 and a span 2.3..4.6, j = (int)(2.3-0.99) = 1 and w = (int)(4.6+0.99) = 5.
            // Negative colours shrink the span instead, to j = 3 and w = 3.
            var fEps = (siArgColor > 0) ? 0.99f : -0.99f;

            // remember the existing strip if so
            var skOldStrip = ValuesRhinoNest.Values.CurrentStrip.Next;

            // the points are taken in pairs,
            // the beginning and the end of each strip
            skQ = ValuesRhinoNest.Values.OriginC.Next;

            // OriginC holds sorted interval ends in pairs ending at the InfinitePoint sentinel. An
            // odd count would make skNext the sentinel itself.
            while (skQ != ValuesRhinoNest.Values.InfinitePoint)
            {
                var skNext = skQ.Next;
                // Casting to int truncates toward zero, so below zero it rounds up, not down.
                var j = (int)(((skQ.Value - fArgWidth) / ValuesRhinoNest.CellHeight) - fEps);
                var w = (int)(((skNext.Value + fArgWidth) / ValuesRhinoNest.CellHeight) + fEps);

                // A span that shrank to nothing (w < j) adds no strip.
                if (w >= j)
                {
                    // siRangeFlag is only set by this call, so merging only ever extends a strip
                    // made in this same call, never one of an older position. It stays 0 for a
                    // non-positive colour, so such intervals are never merged.
                    if (siRangeFlag > 0 && ValuesRhinoNest.Values.CurrentStrip.Next.Range[1] >= j)
                    {
                        // overlapped strip
                        ValuesRhinoNest.Values.CurrentStrip.Next.Range[1] = w;
                    }
                    else
                    {
                        siRangeFlag = siArgColor;

                        // building
                        var stActStrip = new Strip();
                        stActStrip.Range[0] = j;
                        stActStrip.Range[1] = w;
                        stActStrip.Level = siArgPosition;
                        stActStrip.Rank = 0;
                        stActStrip.Marked = 0;

                        // Prepending keeps the newest position at the head, which ComputeRanks and
                        // the marking loop below rely on. Phase counts the strips made.
                        stActStrip.Next = ValuesRhinoNest.Values.CurrentStrip.Next;
                        ValuesRhinoNest.Values.CurrentStrip.Next = stActStrip;
                        ValuesRhinoNest.Values.Phase++;
                    }
                }

                skQ = skNext.Next;
            }

            //! deleting old points for this strip
            ValuesRhinoNest.Values.OriginB.Next = ValuesRhinoNest.Values.InfinitePoint;
            // Both point chains are reset so the next sweep position starts empty.
            ValuesRhinoNest.Values.OriginC.Next = ValuesRhinoNest.Values.InfinitePoint;

            //no previous strips - exit
            if (skOldStrip == null)
            {
                return;
            }
            
            //marking new strips that overlap the strips of the previous position
            siArgPosition = skOldStrip.Level;

            for (var skAct = skOldStrip; skAct != null && skAct.Level == siArgPosition; skAct = skAct.Next)
            {
                for (var skLite = ValuesRhinoNest.Values.CurrentStrip.Next; skLite != skOldStrip; skLite = skLite.Next)
                {
                    // Mark follows the same rule as Rank: one more than the highest overlapping
                    // older mark, never lowered.
                    if (skAct.Range[1] < skLite.Range[0] || skAct.Range[0] > skLite.Range[1] || skLite.Marked >= skAct.Marked + 1)
                    {
                        continue;
                    }

                    skLite.Marked = skAct.Marked + 1;
                }
            }
        }





        /// <summary>
        /// collecting the crossings of the contour sides at a position for the NFP generation
        /// </summary>
        /// <param name="coNfpA1">outer contour</param>
        /// <param name="fBtmPosInA1">position at which the sides are crossed</param>
        /// <param name="siArgColor">type passed on to the merging of the points</param>
        /// <param name="siIteration">flag passed on to the merging of the points</param>
        internal static void CollectIntersections(NestingObject coNfpA1, double fBtmPosInA1, int siArgColor, int siIteration)
        {
            if (coNfpA1.Outline.Next == null)
            {
                return;
            }

            // Sides are taken as ordered by Start[0], so the walk stops at the first side starting
            // past the position. Sides already ended at or before it, and vertical sides, give no
            // crossing.
            for (var skCurrSidePart = coNfpA1.Outline.Next; skCurrSidePart != null && skCurrSidePart.Start[0] <= fBtmPosInA1; skCurrSidePart = skCurrSidePart.Next)
            {
                if (skCurrSidePart.End[0] <= fBtmPosInA1)
                {
                    continue;
                }

                if (Math.Abs(skCurrSidePart.End[0] - skCurrSidePart.Start[0]) <= double.Epsilon)
                {
                    continue;
                }

                double fY;

                // The interpolation starts from the farther endpoint, which keeps the step to the
                // crossing on the shorter side.
                if (skCurrSidePart.End[0] - fBtmPosInA1 > fBtmPosInA1 - skCurrSidePart.Start[0])
                {
                    fY = skCurrSidePart.End[1] + ((fBtmPosInA1 - skCurrSidePart.End[0]) * (skCurrSidePart.End[1] - skCurrSidePart.Start[1]) / (skCurrSidePart.End[0] - skCurrSidePart.Start[0]));
                }
                else
                {
                    fY = skCurrSidePart.Start[1] + ((fBtmPosInA1 - skCurrSidePart.Start[0]) * (skCurrSidePart.End[1] - skCurrSidePart.Start[1]) / (skCurrSidePart.End[0] - skCurrSidePart.Start[0]));
                }

                Point.InsertSorted(ValuesRhinoNest.Values.OriginB, fY);
            }

            Point.MergeChains(siArgColor, siIteration);
        }





        /// <summary>
        /// Generating a criterion "strip generation"
        /// </summary>
        /// <param name="coNfpA1">Outer contour for criterion "strip generation"</param>
        /// <param name="fMinimalValue">The minimal value of the strip position</param>
        /// <param name="fWid">The widening of the strips when they are added</param>
        /// <param name="siType">type of the strips</param>
        /// <param name="fStep">The starting offset of the sweep</param>
        /// <param name="fMaxVal">The Parameter for exiting from SweepNesting function</param>
        internal static void SweepNesting(NestingObject coNfpA1, double fMinimalValue, double fWid, int siType = 1, double fStep = 0d, double fMaxVal = 9.9999999e+7)
        {
            var fWidth = ValuesRhinoNest.CellWidth + fMinimalValue;

            Side skLiteSidePartOfNFP;

            // IsFlipped stays true only for sides whose End[0] is a local extreme with no
            // continuing side. It is cleared when a later side starts before that end, or at it
            // with the same Y and a non-vertical run. The scan breaks once sides start beyond this
            // end, which holds only if sides are sorted by Start[0].
            for (var skCurrSidePartOfNFP = coNfpA1.Outline.Next; skCurrSidePartOfNFP != null; skCurrSidePartOfNFP = skCurrSidePartOfNFP.Next)
            {
                skCurrSidePartOfNFP.IsFlipped = true;
                for (skLiteSidePartOfNFP = skCurrSidePartOfNFP.Next; skLiteSidePartOfNFP != null; skLiteSidePartOfNFP = skLiteSidePartOfNFP.Next)
                {
                    if (skLiteSidePartOfNFP.Start[0] > skCurrSidePartOfNFP.End[0])
                    {
                        break;
                    }

                    if (Math.Abs(skLiteSidePartOfNFP.End[0] - skCurrSidePartOfNFP.End[0]) < double.Epsilon)
                    {
                        break;
                    }
                }

                if (skLiteSidePartOfNFP != null)
                {
                    if (skLiteSidePartOfNFP.Start[0] > skCurrSidePartOfNFP.End[0])
                    {
                        continue;
                    }

                    if (skLiteSidePartOfNFP.Start[0] < skCurrSidePartOfNFP.End[0])
                    {
                        skCurrSidePartOfNFP.IsFlipped = false;
                        continue;
                    }

                    while (skLiteSidePartOfNFP != null && Math.Abs(skLiteSidePartOfNFP.Start[0] - skCurrSidePartOfNFP.End[0]) < double.Epsilon)
                    {
                        if (Math.Abs(skLiteSidePartOfNFP.Start[0] - skLiteSidePartOfNFP.End[0]) > double.Epsilon && Math.Abs(skLiteSidePartOfNFP.Start[1] - skCurrSidePartOfNFP.End[1]) < double.Epsilon)
                        {
                            skCurrSidePartOfNFP.IsFlipped = false;
                            break;
                        }

                        skLiteSidePartOfNFP = skLiteSidePartOfNFP.Next;
                    }
                }
            }

            // fDeltaPos is the floor of fStep in cells, allowing Epsilon of tolerance: for
            // CellWidth 2 and fStep -3, the cast gives -1, the remainder -1 is below -Epsilon, so
            // it becomes -2.
            var fDeltaPos = (int)(fStep / ValuesRhinoNest.CellWidth);

            if (fStep - (fDeltaPos * ValuesRhinoNest.CellWidth) < -ValuesRhinoNest.Values.Epsilon) 
            {
                fDeltaPos--;
            }

            var fBtmPosInA1 = -fMinimalValue + (fDeltaPos * ValuesRhinoNest.CellWidth);
            ValuesRhinoNest.Values.Phase = 0;

            //покрываем NFP собой с фикс шагом - iфикс, i - значение критерия
            while (coNfpA1.Outline.Next != null)
            {
                // Sides lying wholly before the position are dropped, so the loop ends once the
                // outline is used up, or on the fMaxVal check.
                NestingObject.TrimBefore(coNfpA1, fBtmPosInA1);

                // The 0.0001 offsets keep a crossing at a side end from landing exactly on the
                // sweep line already sampled at the left edge.
                var fBtmPos1 = fBtmPosInA1 + 0.0001f;
                var fRightPos = fBtmPosInA1;

                // Crossings are sampled at the left edge, the right edge of the cell column, and
                // every side start or flipped side end inside it, so the union covers the outline
                // within the column.
                CollectIntersections(coNfpA1, fBtmPosInA1, siType, 1);

                // posA - позиция справа
                var fPosA = fBtmPosInA1 + fWidth;
                CollectIntersections(coNfpA1, fPosA, siType, 0);

                for (var skCurrSidePartOfNFP = coNfpA1.Outline.Next; skCurrSidePartOfNFP != null && skCurrSidePartOfNFP.Start[0] <= fPosA; skCurrSidePartOfNFP = skCurrSidePartOfNFP.Next)
                {
                    var fY = skCurrSidePartOfNFP.End[0] - skCurrSidePartOfNFP.Start[0];

                    //если включаем в полосу правую точку отр. части
                    if (skCurrSidePartOfNFP.Start[0] > fRightPos && fY > 0)
                    {
                        CollectIntersections(coNfpA1, skCurrSidePartOfNFP.Start[0], siType, 0);
                        fRightPos = skCurrSidePartOfNFP.Start[0];
                    }

                    //если левая точка в полосе
                    if (skCurrSidePartOfNFP.End[0] <= fPosA)
                    {
                        if (fY > 0.0001)
                        {
                            //включаем в полосу левую точку отр. части
                            if (skCurrSidePartOfNFP.IsFlipped && skCurrSidePartOfNFP.End[0] > fBtmPos1)
                            {
                                CollectIntersections(coNfpA1, skCurrSidePartOfNFP.End[0] - 0.0001f, siType, 0);
                            }
                        }
                        else if (siType > 0)
                        {
                            Point.InsertSorted(ValuesRhinoNest.Values.OriginB, skCurrSidePartOfNFP.Start[1]);
                            Point.InsertSorted(ValuesRhinoNest.Values.OriginB, skCurrSidePartOfNFP.End[1]);
                            Point.MergeChains(siType, 0);
                        }
                    }
                }

                if (ValuesRhinoNest.Values.OriginC.Next != ValuesRhinoNest.Values.InfinitePoint)
                {
                    AddStrips(fDeltaPos, fWid, siType);
                }

                //проверка критерия
                if (fBtmPosInA1 > fMaxVal)
                {
                    NestingObject.ClearBreakpoints(coNfpA1);

                    ValuesRhinoNest.Values.OriginC.Next = ValuesRhinoNest.Values.InfinitePoint;
                    ValuesRhinoNest.Values.OriginB.Next = ValuesRhinoNest.Values.InfinitePoint;
                    ValuesRhinoNest.Values.OriginA.Next = ValuesRhinoNest.Values.InfinitePoint;

                    return;
                }

                fDeltaPos++;
                fBtmPosInA1 += ValuesRhinoNest.CellWidth;
            }
        }
        

        /// <summary>
        /// comparing two strips
        /// </summary>
        /// <param name="skStrip1"><see cref="Strip"/> - first strip</param>
        /// <param name="skStrip2"><see cref="Strip"/> - second strip</param>
        /// <returns>true, if strips are equal, else false</returns>
        internal static bool AreEquivalent(Strip skStrip1, Strip skStrip2)
        {
            if (skStrip1.Range[0] != skStrip2.Range[0] || skStrip1.Range[1] != skStrip2.Range[1])
            {
                return false;
            }
            if (skStrip1.Rank != skStrip2.Rank)
            {
                return false;
            }
            if (skStrip1.Marked != skStrip2.Marked)
            {
                return false;
            }
            if (skStrip1.Level != skStrip2.Level)
            {
                return false;
            }

            return true;
        }
        

        /// <summary>
        /// clear global points
        /// </summary>
        /// <param name="skPoint">pointer to a singly list of points</param>
        internal static void ClearPoints(ref Point skPoint)
        {
            // Walks only to the InfinitePoint sentinel, so the passed reference ends on the
            // sentinel. A chain without it would run to null and throw.
            while (skPoint != ValuesRhinoNest.Values.InfinitePoint)
            {
                var skTmp = skPoint.Next;
                skPoint = null;
                skPoint = skTmp;
            }
        }




    }
}
