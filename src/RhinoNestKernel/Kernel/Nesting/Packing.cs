/*
 * Runs the nesting search over a queue of pieces and keeps the best layout found. TryNestSheets
 * resets the shared state, then calls RunNestingStep to build the piece queue and choose a
 * strategy, and ProcessIteration to run one or more passes. Each pass is an EvaluateLayout call:
 * it places every queued piece in CellsY order through FindBestPlacement. It then copies the
 * pass's results aside if they beat the best so far. FindBestPlacement scans candidate columns and
 * feasible vertical strips for one piece, scores them by the strategy number in SearchDepth, and
 * commits the winner through ResultKernel and StripBox. All state lives in static fields of
 * ValuesRhinoNest, so each method depends on what the previous call left there, and cancellation
 * travels through the static events and the shared eventArgs.
 */
using Rhino.Geometry;
using RhinoNestKernel.Kernel.Items;
using RhinoNestKernel.Kernel.Sheet;
using RhinoNestKernel.Nesting;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RhinoNestKernel.Kernel.Nesting
{
    /// <summary>
    /// Static entry points for nesting. Every member is static and works on ValuesRhinoNest rather
    /// than on instance data.
    /// </summary>
    public class Packing
    {
        /// <summary>
        /// Raised with the shared eventArgs after each completed ProcessIteration. EvaluateLayout
        /// also raises it with a fresh args object carrying NestedObjects and TotalObjects when a
        /// pass raises the nested count.
        /// </summary>
        public static event EventHandler<RhinoNestEventArgs> OnProgressChanged;
        /// <summary>
        /// Raised at every checkpoint before and after passes. A handler stops the run by setting
        /// Cancel on the args it receives, which the caller then reads back from eventArgs.
        /// </summary>
        public static event EventHandler<RhinoNestEventArgs> CanceledByUser;
        /// <summary>
        /// Shared by every raise of CanceledByUser and by the per-pass OnProgressChanged. Nothing
        /// in this class clears Cancel, so once a handler sets it, every later check here returns
        /// false.
        /// </summary>
        internal static RhinoNestEventArgs eventArgs = new RhinoNestEventArgs();

        /// <summary>
        /// Prepares state for the next pass: fills the piece queue (CellX and CellsY) and picks
        /// SearchDepth from Attempts. It must run before each ProcessIteration, because
        /// EvaluateLayout walks the queue it builds.
        /// </summary>
        internal static void RunNestingStep()
        {
            // ColumnCount is zero only before the first step, since it is set to 1 below. The
            // best-result trackers are therefore reset once per run. StartTicks and TotalTicks
            // start at long.MaxValue so that the first complete pass always compares as an
            // improvement in EvaluateLayout.
            if (ValuesRhinoNest.Values.ColumnCount == 0)
            {
                // Permutation must be initialised before NextPermutation or Mutate is called
                // below.
                Permutation.Initialize();
                ValuesRhinoNest.Values.NewResultCount = ValuesRhinoNest.Values.ResultIndex;
                ValuesRhinoNest.Values.InitialAngle = 0;
                ValuesRhinoNest.Values.MaxAngle = 0;
                ValuesRhinoNest.Values.BestCount = 0;
                ValuesRhinoNest.Values.StartTicks = long.MaxValue;
                ValuesRhinoNest.Values.TotalTicks = long.MaxValue;
            }
            // The permutation advances only when Attempts is 0, and short-circuiting means
            // NextPermutation is not called otherwise. When it returns 0, the order is mutated
            // instead.
            if (ValuesRhinoNest.Values.Attempts == 0 && Permutation.NextPermutation() == 0)
            {
                Permutation.Mutate();
            }
            if (ValuesRhinoNest.SkipCount > 0)
            {
                // Maps attempts 0 to 4 to search depths 0, 3, 1, 2 and 4. Any other Attempts value
                // leaves SearchDepth unchanged from the previous step.
                switch (ValuesRhinoNest.Values.Attempts)
                {
                    case 0: ValuesRhinoNest.SearchDepth = 0; break;
                    case 1: ValuesRhinoNest.SearchDepth = 3; break;
                    case 2: ValuesRhinoNest.SearchDepth = 1; break;
                    case 3: ValuesRhinoNest.SearchDepth = 2; break;
                    case 4: ValuesRhinoNest.SearchDepth = 4; break;
                }
                // Only at stage 8 does Attempts advance here, cycling through 0 to 6. The early
                // return below also fires at that stage, so the queue is not rebuilt then.
                if (ValuesRhinoNest.Values.Stage == 8)
                {
                    ValuesRhinoNest.Values.Attempts = (ValuesRhinoNest.Values.Attempts + 1) % 7;
                }
            }
            // Marks the one-time reset as done, so later steps keep the best-so-far values.
            ValuesRhinoNest.Values.ColumnCount = 1;
            // Rebuilds the queue from scratch when SkipCount and StripIndex are both nonzero.
            // Otherwise CellsY keeps the contents from earlier steps.
            if (ValuesRhinoNest.SkipCount > 0 && ValuesRhinoNest.StripIndex != 0)
            {
                if (ValuesRhinoNest.Values.Stage == 8)
                {
                    return;
                }
                // stack_ID becomes the last index whose Side equals OverflowIdent, or stays 0 if
                // none matches. Every Flag is cleared in the same sweep, so only pieces set below
                // get queue slots.
                int stack_ID = 0;
                int nToBePacked = ValuesRhinoNest.Values.TargetCount;
                int i;
                for (i = 0; i < ValuesRhinoNest.Values.RowCount; i++)
                {
                    if (ValuesRhinoNest.RemainingObjects[i].Side == ValuesRhinoNest.Values.OverflowIdent)
                    {
                        stack_ID = i;
                    }
                    ValuesRhinoNest.RemainingObjects[i].Flag = 0;
                }
                // The piece that leads the queue is chosen by Stage, clamped to the last object.
                // For example, Stage 4 with three remaining objects selects index 2.
                int j = ValuesRhinoNest.Values.Stage;
                if (j >= ValuesRhinoNest.RemainingObjects.Count)
                {
                    j = ValuesRhinoNest.RemainingObjects.Count - 1;
                }
                // The lead piece gets TargetCount copies, and every one of the first TargetCount
                // queue slots points at it. With TargetCount 6, CellsY[0..5] all become j.
                ValuesRhinoNest.RemainingObjects[j].Flag = nToBePacked;
                ValuesRhinoNest.Values.CellX = nToBePacked;
                for (i = 0; i < nToBePacked; i++)
                {
                    ValuesRhinoNest.Values.CellsY[i] = j;
                }
                Trace.TraceInformation("Initially protruding piece:");
                Trace.Indent();
                Trace.TraceInformation("nBoxes: {0}, Stack ID: j: {1}\"", new object[] { nToBePacked, j });
                Trace.Unindent();
                for (i = 0; i < ValuesRhinoNest.Values.RowCount; i++)
                {
                    // Pairs the lead piece with the first piece whose Side is its negation. If the
                    // lead's Side is 0, that first match can be the lead piece itself.
                    if (ValuesRhinoNest.RemainingObjects[i].Side == -ValuesRhinoNest.RemainingObjects[j].Side)
                    {
                        // The queue grows to one and a half times TargetCount, and its second part
                        // is given to piece i. With TargetCount 6, CellX becomes 9: slots 0 to 2
                        // keep j and slots 3 to 8 hold i. Because automated_stack_number is 0,
                        // stack_ID's Flag is zeroed and the loop over its slots runs no times.
                        int automated_stack_number = 0;
                        ValuesRhinoNest.RemainingObjects[stack_ID].Flag = automated_stack_number;
                        ValuesRhinoNest.Values.CellX = nToBePacked + nToBePacked / 2;
                        ValuesRhinoNest.RemainingObjects[j].Flag = nToBePacked;
                        ValuesRhinoNest.RemainingObjects[i].Flag = nToBePacked;
                        for (int k = nToBePacked / 2; k < ValuesRhinoNest.Values.CellX; k++)
                        {
                            ValuesRhinoNest.Values.CellsY[k] = i;
                        }
                        for (int k = ValuesRhinoNest.Values.CellX; k < ValuesRhinoNest.Values.CellX + automated_stack_number; k++)
                        {
                            ValuesRhinoNest.Values.CellsY[k] = stack_ID;
                        }
                        // Only the first matching partner is used.
                        break;
                    }
                }
            }

            // Depth 7 turns on Rotations. FindBestPlacement then draws a random depth from 0 to 5
            // on each call, and ProcessIteration restores depth 7 after the pass.
            if (ValuesRhinoNest.SearchDepth == 7)
            {
                ValuesRhinoNest.Values.Rotations = 1;
            }
        }

        /// <summary>
        /// Runs one step's worth of passes. Below 12, the current SearchDepth gets a single
        /// EvaluateLayout. At exactly 12, depths 0 to 4 run in turn. Above 12, depths 8 to 11 run
        /// in turn. It returns false as soon as any pass or check is cancelled.
        /// </summary>
        internal static bool ProcessIteration()
        {
            // CanceledByUser is raised before the pass and OnProgressChanged after it. Handlers set
            // eventArgs.Cancel to stop the run.
            EventHandler<RhinoNestEventArgs> canceled = CanceledByUser;
            canceled?.Invoke(null, eventArgs);
            if (eventArgs.Cancel)
            {
                return false;
            }
            if (ValuesRhinoNest.SearchDepth < 12)
            {
                if (!EvaluateLayout())
                {
                    return false;
                }
            }
            else
            {
                // Each sweep leaves SearchDepth at the value passed to each EvaluateLayout call,
                // so every FindBestPlacement in that pass sees one fixed strategy.
                if (ValuesRhinoNest.SearchDepth == 12)
                {
                    ValuesRhinoNest.SearchDepth = 0;
                    while (ValuesRhinoNest.SearchDepth < 5)
                    {
                        if (!EvaluateLayout())
                        {
                            return false;
                        }
                        ValuesRhinoNest.SearchDepth = ValuesRhinoNest.SearchDepth + 1;
                    }
                }
                else
                {
                    ValuesRhinoNest.SearchDepth = 8;
                    while (ValuesRhinoNest.SearchDepth < 12)
                    {
                        if (!EvaluateLayout())
                        {
                            return false;
                        }
                        ValuesRhinoNest.SearchDepth = ValuesRhinoNest.SearchDepth + 1;
                    }
                }
                // After either sweep, 100 is stored. Because it is above 12, a later call that
                // arrives with depth unchanged runs the 8 to 11 sweep rather than repeating depths
                // 0 to 4.
                ValuesRhinoNest.SearchDepth = 100;
            }
            // Rotations set means the pass used random depths, so depth 7 is restored and
            // RunNestingStep turns Rotations back on for the next step.
            if (ValuesRhinoNest.Values.Rotations == 1)
            {
                ValuesRhinoNest.SearchDepth = 7;
            }
            // Cleared after every step, so the random-depth mode lasts for only one pass unless
            // RunNestingStep sets it again.
            ValuesRhinoNest.Values.Rotations = 0;

            // Progress is reported after the passes, and a handler can still stop the run here.
            OnProgressChanged?.Invoke(null, eventArgs);
            if (eventArgs.Cancel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Places one piece, trying Master and each variant linked through Next. It returns 1 when
        /// a placement was committed and 0 when none fitted. compute_utilization turns on updates
        /// to each variant's Rows and the strip repair at the end, while max_watch bounds the
        /// column scan. The chosen column and rows are written to ResultKernel and StripBox, and
        /// the sheet extents in Values are widened to cover them.
        /// </summary>
        internal static int FindBestPlacement(MObject Master,
                                  List<Strip> Strips,
                                  int compute_utilization,
                                  int compute_nested_objects,
                                  int max_watch,
                                  bool reduce_width = false)
        {
            // i stays 1 during the scan and multiplies the filling term in the depth 8, 10 and 11
            // scores. It is reused later as the copy counter.
            int i = 1;
            int x1 = 0;
            int trim = 0;
            int SIB = 0;
            int PAV = 0;
            int C1 = 0;
            int ix = 1;
            // Caps each of the two alternating strip-repair loops at 100 rounds.
            int iterations = 100;
            // Holds the winning placement: x[0] is the column, x[1] the chosen row, and x[2] and
            // x[3] the lower and upper bounds of the chosen strip.
            int[] x = new int[4];
            MObject BestMaster = new MObject();
            // VFromX is the secondary score: the lowest strip bound, weight or width seen so far.
            // Fx is the primary bound the strategy minimises. Both start at their maximum so the
            // first feasible candidate wins.
            long VFromX = long.MaxValue;
            double Fx = double.MaxValue;
            // Strategy 1 keeps its column bound in Fx and the height of the tightest strip in Fy.
            double Fy = double.MaxValue;

            // SIB is the row step between repeated copies: the spacing in cell heights, plus 1.2,
            // truncated. Spacing 5 with CellHeight 2 gives 2.5 + 1.2 = 3.7, so SIB is 3.
            if (Master.Spacing > 0)
            {
                SIB = (int)(Master.Spacing / ValuesRhinoNest.CellHeight + 1.2);
            }

            // Returns 0 before any scan when the smaller of Kind and Indexes[0] / SheetId is zero.
            if ((Master.Kind < Master.Indexes[0] / Master.SheetId ? Master.Kind : Master.Indexes[0] / Master.SheetId) == 0)
            {
                return 0;
            }
            // In random mode the strategy is redrawn on every call. Next(0, 6) yields 0 to 5, so
            // depths 7 and up are never picked here.
            if (ValuesRhinoNest.Values.Rotations == 1)
            {
                ValuesRhinoNest.SearchDepth = ValuesRhinoNest.Values.RandomSource.Next(0, 6);
            }
            for (MObject temp = Master; temp != null; temp = temp.Next)
            {
                int LB;
                double b = 0;
                // Depths 8 to 11 start the scan from BaseX converted to a column. With BaseX 20,
                // CellWidth 2 and Slot 4, that is 10 + 2 - 4 = 8 when finished, and 10 + 2 - 2 =
                // 10 otherwise. b is half the difference of Priority and Sequence in model units.
                // It serves as the smallest offset used in the pruning bounds.
                if (ValuesRhinoNest.SearchDepth > 7)
                {
                    if (ValuesRhinoNest.IsFinished)
                    {
                        LB = (int)(ValuesRhinoNest.BaseX / ValuesRhinoNest.CellWidth + 2 - temp.Slot);
                    }
                    else
                    {
                        LB = (int)(ValuesRhinoNest.BaseX / ValuesRhinoNest.CellWidth + 2 - temp.Slot / 2);
                    }
                    b = (temp.Priority - temp.Sequence) * 0.5f * ValuesRhinoNest.CellHeight;
                }
                else
                {
                    // -1 means no start column; the branch below replaces it when
                    // compute_utilization is set.
                    LB = -1;
                }
                // Skips a variant whose Progress in cells, rounded up by adding 0.99, exceeds
                // StartIndex. Progress 7 with CellHeight 2 gives 4.49, so the variant is skipped
                // when StartIndex is 4.
                if (!(temp.Progress / ValuesRhinoNest.CellHeight + 0.99 > ValuesRhinoNest.StartIndex))
                {
                    if (LB < 2 && compute_utilization != 0)
                    {
                        // The start column is the larger of compute_nested_objects and the column
                        // where this variant last fitted. EvaluateLayout passes 2, so the scan
                        // never starts left of column 2 there.
                        LB = compute_nested_objects > temp.Rows ? compute_nested_objects : temp.Rows;
                    }

                    // The finished case scans columns downward from LB - 2 until just above Slot -
                    // 1. The other case scans upward from LB to max_watch - Slot.
                    if (ValuesRhinoNest.IsFinished)
                    {
                        for (int currentBBCenterPosition = LB - 2; currentBBCenterPosition > temp.Slot - 1; currentBBCenterPosition--)
                        {
                            int G =0;
                            // g = 0 tries the scan column itself. g = 1 tries the column mirrored
                            // about BaseX, and only for depths 8 and up. filling is the piece's
                            // distance past BaseX in model units at that column.
                            for (int g = 0; g < 2; g++)
                            {
                                double filling;
                                if (g != 0)
                                { // check lower end position
                                    if (ValuesRhinoNest.SearchDepth < 8)
                                    {
                                        continue;
                                    }
                                    // The mirrored column is counted back from BaseX by the piece
                                    // width and the scan's distance from max_watch.
                                    x1 = (int)(ValuesRhinoNest.BaseX / ValuesRhinoNest.CellWidth - temp.Slot -
                                                  (max_watch - 1 - currentBBCenterPosition));
                                    // Columns below 2 are never tried.
                                    if (x1 < 2)
                                    {
                                        continue;
                                    }
                                    filling = ValuesRhinoNest.BaseX - (x1 - 2) * ValuesRhinoNest.CellWidth;
                                }
                                else
                                {
                                    x1 = currentBBCenterPosition;
                                    filling = (x1 + temp.Slot - 2) * ValuesRhinoNest.CellWidth - ValuesRhinoNest.BaseX;
                                }
                                G = 0;
                                // Prunes by the cheapest score this column could reach. If it
                                // already exceeds Fx, G is set, which breaks the g loop and then
                                // the column loop, ending the scan for this variant.
                                switch (ValuesRhinoNest.SearchDepth)
                                {
                                    case 3:
                                    case 4:
                                        if (x1 > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 1:
                                    case 5:
                                    case 6:
                                        if (x1 + temp.Slot > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 8:
                                        if (i * filling + b > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 9:
                                        if (filling * b > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 10:
                                        if (i * filling * filling + b * b > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 11:
                                        if (i * filling > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                }
                                if (G != 0)
                                {
                                    break;
                                }
                                // Yields a linked list of vertical ranges where the variant fits
                                // at column x1, or null when none exists.
                                FeasibleStrip ST = FeasibleStrip.CreateFeasibleStrips(temp, x1, compute_utilization);
                                if (ST != null)
                                {
                                    if (compute_utilization > 0)
                                    {
                                        // The fitting column is stored in Rows, so the next call
                                        // for this variant starts its scan there.
                                        temp.Rows = x1;
                                    }
                                    // C1 records that at least one feasible column was found;
                                    // without it the method returns 0.
                                    C1 = 1;
                                    G = 0;
                                    // Depths 3 and 1 only tighten Fx, to the lowest column or the
                                    // lowest right edge, and reset VFromX so the strip loop picks
                                    // the best strip at that column. Depths 4, 5 and 6 accept the
                                    // head strip at once when the column improves Fx or its lower
                                    // bound beats VFromX.
                                    switch (ValuesRhinoNest.SearchDepth)
                                    {
                                        default: break;
                                        case 3:
                                            if (Fx > x1)
                                            {
                                                Fx = x1;
                                                VFromX = long.MaxValue;
                                            }
                                            break;
                                        case 4:
                                            if (Fx > x1)
                                            {
                                                Fx = x1;
                                                G = 1;
                                            }
                                            else if (VFromX > ST.Bounds[0])
                                            {
                                                G = 1;
                                            }
                                            break;
                                        case 1:
                                            if (Fx > x1 + temp.Slot)
                                            {
                                                Fx = x1 + temp.Slot;
                                                VFromX = long.MaxValue;
                                            }
                                            break;
                                        case 5:
                                        case 6:
                                            if (Fx > x1 + temp.Slot)
                                            {
                                                Fx = x1 + temp.Slot;
                                                G = 1;
                                            }
                                            else if (VFromX > ST.Bounds[0])
                                            {
                                                G = 1;
                                            }
                                            break;
                                    }
                                    // An immediate acceptance takes the head strip's lower bound
                                    // as the row. It frees the list and leaves G at 1, so the
                                    // column loop stops too.
                                    if (G > 0)
                                    {
                                        BestMaster = temp;
                                        PAV = trim;
                                        x[0] = x1;
                                        VFromX = ST.Bounds[0];
                                        x[1] = ST.Bounds[0];
                                        x[2] = ST.Bounds[0];
                                        x[3] = ST.Bounds[1];
                                        FeasibleStrip.ClearStrips(ref ST);
                                        break;
                                    }
                                    for (FeasibleStrip CST = ST; CST != null; CST = CST.Next)
                                    {
                                        // The row at which the variant is vertically centred on
                                        // BaseY. With BaseY 30, CellHeight 3, Priority 6 and
                                        // Sequence 2, that is 10 + 0.5 - 2 = 8.5, truncated to 8.
                                        int referencePointY = (int)(ValuesRhinoNest.BaseY / ValuesRhinoNest.CellHeight + 0.5 -
                                                  (temp.Priority - temp.Sequence) * 0.5);
                                        // Depths 8 to 11 score each strip by the distances from
                                        // BaseX and BaseY instead of by overlap.
                                        if (ValuesRhinoNest.SearchDepth > 7 && ValuesRhinoNest.SearchDepth < 12)
                                        {
                                            ix = 0;
                                            double offset;
                                            // A strip that contains the centred row is clamped to
                                            // it. Its offset is half the height difference, and ix
                                            // = 1 marks an exact fit that ends the strip loop
                                            // after scoring.
                                            if (CST.Bounds[0] <= referencePointY && CST.Bounds[1] >= referencePointY)
                                            {
                                                offset = (temp.Priority - temp.Sequence) * 0.5f * ValuesRhinoNest.CellHeight;
                                                CST.Bounds[0] = referencePointY;
                                                ix = 1;
                                            }
                                            else
                                            {
                                                // Otherwise each end of the strip is scored by the
                                                // larger of the distances of the piece's two edges
                                                // from BaseY. The closer end is kept, and Bounds[0]
                                                // moves to Bounds[1] when the upper end is closer.
                                                double b1 = ValuesRhinoNest.BaseY - (CST.Bounds[0] - temp.Sequence) * ValuesRhinoNest.CellHeight;
                                                double b2 = (CST.Bounds[0] + temp.Priority) * ValuesRhinoNest.CellHeight - ValuesRhinoNest.BaseY;
                                                offset = b1 > b2 ? b1 : b2;
                                                b1 = ValuesRhinoNest.BaseY - (CST.Bounds[1] - temp.Sequence) * ValuesRhinoNest.CellHeight;
                                                b2 = (CST.Bounds[1] + temp.Priority) * ValuesRhinoNest.CellHeight - ValuesRhinoNest.BaseY;
                                                if (b1 < b2)
                                                {
                                                    b1 = b2;
                                                }
                                                if (offset > b1)
                                                {
                                                    CST.Bounds[0] = CST.Bounds[1];
                                                    offset = b1;
                                                }
                                            }
                                            // Combines the horizontal distance filling with the
                                            // vertical offset: a sum for 8, a product for 9, a sum
                                            // of squares for 10 and the larger of the two for 11.
                                            // Lower is better.
                                            double F = 0;
                                            switch (ValuesRhinoNest.SearchDepth)
                                            {
                                                case 8:
                                                    F = i * filling + offset;
                                                    break;
                                                case 9:
                                                    F = filling * offset;
                                                    break;
                                                case 10:
                                                    F = i * filling * filling + offset * offset;
                                                    break;
                                                case 11:
                                                    F = i * filling > offset ? i * filling : offset;
                                                    break;
                                            }
                                            // The row recorded is Bounds[0], which the step above
                                            // may have clamped or moved to the upper end.
                                            if (Fx > F)
                                            {
                                                BestMaster = temp;
                                                PAV = trim;
                                                x[0] = x1;
                                                Fx = F;
                                                x[1] = CST.Bounds[0];
                                                x[2] = CST.Bounds[0];
                                                x[3] = CST.Bounds[1];
                                            }
                                            // Without an exact vertical fit the next strip is
                                            // tried; an exact fit stops the strip loop.
                                            if (ix == 0)
                                            {
                                                continue;
                                            }
                                            break;
                                        }
                                        // Depth 1 keeps only strips no taller than the shortest
                                        // seen, measured as strip height plus Priority.
                                        if (ValuesRhinoNest.SearchDepth == 1)
                                        {
                                            if (CST.Bounds[1] - CST.Bounds[0] + temp.Priority > Fy)
                                            {
                                                continue;
                                            }
                                            Fy = CST.Bounds[1] - CST.Bounds[0] + temp.Priority;
                                        }
                                        // CalculateOverlap receives the tail of Strips from column
                                        // x1 as a separate list. The loop writes its elements
                                        // back, so any element it replaced shows up in Strips. It
                                        // also fills Weight, Width and Extent of this strip.
                                        var NEW = Strips.GetRange(x1, Strips.Count - x1);
                                        Evaluate.CalculateOverlap(NEW, CST.Bounds[0], CST.Bounds[1], temp,
                                            ref CST.Weight, ref CST.Width, ref CST.Extent, compute_utilization);
                                        for (int k = x1; k < Strips.Count; k++)
                                        {
                                            Strips[k] = NEW[k - x1];
                                        }
                                        // Depth 2 minimises Weight plus Width across all strips
                                        // and columns, and skips strips with a larger sum.
                                        if (ValuesRhinoNest.SearchDepth == 2)
                                        {
                                            if (CST.Weight + CST.Width > Fx)
                                            {
                                                continue;
                                            }
                                            Fx = CST.Weight + CST.Width;
                                        }
                                        // A lower weight selects the strip's lower bound as the
                                        // row, and a lower width selects its upper bound. The
                                        // width test runs after VFromX may have just dropped to
                                        // the weight, so one strip can update the choice twice.
                                        if (VFromX > CST.Weight)
                                        {
                                            BestMaster = temp; PAV = trim;
                                            x[0] = x1;
                                            VFromX = CST.Weight; x[1] = CST.Bounds[0]; x[2] = CST.Bounds[0];
                                            x[3] = CST.Bounds[1];
                                        }
                                        if (VFromX > CST.Width)
                                        {
                                            BestMaster = temp;
                                            PAV = trim;
                                            x[0] = x1;
                                            VFromX = CST.Width;
                                            x[1] = CST.Bounds[1];
                                            x[2] = CST.Bounds[0];
                                            x[3] = CST.Bounds[1];
                                        }
                                    }
                                    // The list is freed on every path out of a feasible column. ix
                                    // becomes 0 only after a depth 8 to 11 strip missed the
                                    // centred row; under other depths it keeps its starting value
                                    // 1. In that case the first column with feasible strips ends
                                    // the scan.
                                    FeasibleStrip.ClearStrips(ref ST);
                                    if (ix != 0)
                                    {
                                        G = 1;
                                        break;
                                    }
                                }
                            }
                            if (G != 0)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Same steps as the downward scan, with columns increasing from LB.
                        for (int currentBBCenterPosition = LB; currentBBCenterPosition < max_watch - temp.Slot; currentBBCenterPosition++)
                        {
                            int G = 0;
                            for (int g = 0; g < 2; g++)
                            {
                                double filling;
                                if (g != 0)
                                { // check lower end position
                                    if (ValuesRhinoNest.SearchDepth < 8)
                                    {
                                        continue;
                                    }
                                    // Mirrors the scan column about BaseX. With BaseX 20,
                                    // CellWidth 2, Slot 4 and column 12, the mirrored column is 20
                                    // - 4 - 12 = 4.
                                    x1 = (int)(2 * ValuesRhinoNest.BaseX / ValuesRhinoNest.CellWidth - temp.Slot - currentBBCenterPosition);
                                    if (x1 < 2)
                                    {
                                        continue;
                                    }
                                    filling = ValuesRhinoNest.BaseX - (x1 - 2) * ValuesRhinoNest.CellWidth;
                                }
                                else
                                {
                                    x1 = currentBBCenterPosition;
                                    filling = (x1 + temp.Slot - 2) * ValuesRhinoNest.CellWidth - ValuesRhinoNest.BaseX;
                                }
                                G = 0;
                                switch (ValuesRhinoNest.SearchDepth)
                                {
                                    case 3:
                                    case 4:
                                        if (x1 > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 1:
                                    case 5:
                                    case 6:
                                        if (x1 + temp.Slot > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 8:
                                        if (i * filling + b > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 9:
                                        if (filling * b > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 10:
                                        if (i * filling * filling + b * b > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                    case 11:
                                        if (i * filling > Fx)
                                        {
                                            G = 1;
                                        }
                                        break;
                                }
                                if (G != 0)
                                {
                                    break;
                                }
                                // As in the downward scan, the strip list exists only for this
                                // column and is freed before leaving it.
                                FeasibleStrip ST = FeasibleStrip.CreateFeasibleStrips(temp, x1, compute_utilization);
                                if (ST != null)
                                {
                                    if (compute_utilization > 0)
                                    {
                                        temp.Rows = x1;
                                    }
                                    C1 = 1;
                                    G = 0;
                                    switch (ValuesRhinoNest.SearchDepth)
                                    {
                                        default: break;
                                        case 3:
                                            if (Fx > x1)
                                            {
                                                Fx = x1;
                                                VFromX = long.MaxValue;
                                            }
                                            break;
                                        case 4:
                                            if (Fx > x1)
                                            {
                                                Fx = x1;
                                                G = 1;
                                            }
                                            else if (VFromX > ST.Bounds[0])
                                            {
                                                G = 1;
                                            }
                                            break;
                                        case 1:
                                            if (Fx > x1 + temp.Slot)
                                            {
                                                Fx = x1 + temp.Slot;
                                                VFromX = long.MaxValue;
                                            }
                                            break;
                                        case 5:
                                        case 6:
                                            if (Fx > x1 + temp.Slot)
                                            {
                                                Fx = x1 + temp.Slot;
                                                G = 1;
                                            }
                                            else if (VFromX > ST.Bounds[0])
                                            {
                                                G = 1;
                                            }
                                            break;
                                    }
                                    if (G > 0)
                                    {
                                        BestMaster = temp;
                                        PAV = trim;
                                        x[0] = x1;
                                        VFromX = ST.Bounds[0];
                                        x[1] = ST.Bounds[0];
                                        x[2] = ST.Bounds[0];
                                        x[3] = ST.Bounds[1];
                                        FeasibleStrip.ClearStrips(ref ST);
                                        break;
                                    }
                                    // Strip scoring matches the downward scan: depths 8 to 11 use
                                    // distance from BaseX and BaseY, and the others use overlap
                                    // weight and width.
                                    for (FeasibleStrip CST = ST; CST != null; CST = CST.Next)
                                    {
                                        int referencePointY = (int)(ValuesRhinoNest.BaseY / ValuesRhinoNest.CellHeight + 0.5 -
                                                  (temp.Priority - temp.Sequence) * 0.5);
                                        if (ValuesRhinoNest.SearchDepth > 7 && ValuesRhinoNest.SearchDepth < 12)
                                        {
                                            ix = 0;
                                            double offset;
                                            if (CST.Bounds[0]<= referencePointY && CST.Bounds[1]>= referencePointY)
                                            {
                                                offset = (temp.Priority - temp.Sequence) * 0.5f * ValuesRhinoNest.CellHeight;
                                                CST.Bounds[0] = referencePointY;
                                                ix = 1;
                                            }
                                            else
                                            {
                                                double b1 = ValuesRhinoNest.BaseY - (CST.Bounds[0] - temp.Sequence) * ValuesRhinoNest.CellHeight;
                                                double b2 = (CST.Bounds[0] + temp.Priority) * ValuesRhinoNest.CellHeight - ValuesRhinoNest.BaseY;
                                                offset = b1 > b2 ? b1 : b2;
                                                b1 = ValuesRhinoNest.BaseY - (CST.Bounds[1] - temp.Sequence) * ValuesRhinoNest.CellHeight;
                                                b2 = (CST.Bounds[1] + temp.Priority) * ValuesRhinoNest.CellHeight - ValuesRhinoNest.BaseY;
                                                if (b1 < b2)
                                                {
                                                    b1 = b2;
                                                }
                                                if (offset > b1)
                                                {
                                                    CST.Bounds[0] = CST.Bounds[1];
                                                    offset = b1;
                                                }
                                            }
                                            double F = 0;
                                            switch (ValuesRhinoNest.SearchDepth)
                                            {
                                                case 8:
                                                    F = i * filling + offset;
                                                    break;
                                                case 9:
                                                    F = filling * offset;
                                                    break;
                                                case 10:
                                                    F = i * filling * filling + offset * offset;
                                                    break;
                                                case 11:
                                                    F = i * filling > offset ? i * filling : offset;
                                                    break;
                                            }
                                            if (Fx > F)
                                            {
                                                BestMaster = temp;
                                                PAV = trim;
                                                x[0] = x1;
                                                Fx = F;
                                                x[1] = CST.Bounds[0];
                                                x[2] = CST.Bounds[0];
                                                x[3] = CST.Bounds[1];
                                            }
                                            if (ix == 0)
                                            {
                                                continue;
                                            }
                                            break;
                                        }
                                        if (ValuesRhinoNest.SearchDepth == 1)
                                        {
                                            if (CST.Bounds[1] - CST.Bounds[0] + temp.Priority > Fy)
                                            {
                                                continue;
                                            }
                                            Fy = CST.Bounds[1] - CST.Bounds[0] + temp.Priority;
                                        }
                                        // Same copy-and-write-back of the Strips tail for
                                        // CalculateOverlap as in the downward scan.
                                        var NEW = Strips.GetRange(x1, Strips.Count - x1);
                                        Evaluate.CalculateOverlap(NEW, CST.Bounds[0], CST.Bounds[1], temp,
                                            ref CST.Weight, ref CST.Width, ref CST.Extent, compute_utilization);
                                        for (int k = x1; k < Strips.Count; k++)
                                        {
                                            Strips[k] = NEW[k - x1];
                                        }
                                        if (ValuesRhinoNest.SearchDepth == 2)
                                        {
                                            if (CST.Weight + CST.Width > Fx)
                                            {
                                                continue;
                                            }
                                            Fx = CST.Weight + CST.Width;
                                        }
                                        if (VFromX > CST.Weight)
                                        {
                                            BestMaster = temp;
                                            PAV = trim;
                                            x[0] = x1;
                                            VFromX = CST.Weight;
                                            x[1] = CST.Bounds[0]; x[2] = CST.Bounds[0];
                                            x[3] = CST.Bounds[1];
                                        }
                                        if (VFromX > CST.Width)
                                        {
                                            BestMaster = temp;
                                            PAV = trim;
                                            x[0] = x1;
                                            VFromX = CST.Width;
                                            x[1] = CST.Bounds[1];
                                            x[2] = CST.Bounds[0];
                                            x[3] = CST.Bounds[1];
                                        }
                                    }
                                    FeasibleStrip.ClearStrips(ref ST);
                                    if (ix != 0)
                                    {
                                        G = 1;
                                        break;
                                    }
                                }
                            }
                            if (G != 0)
                            {
                                break;
                            }
                        }
                    }
                    // Uses the last column tried. When it reached max_watch - Slot, the variant's
                    // Rows jumps to BestIndex + 1, so later scans start past every column this one
                    // covered.
                    if (x1 == max_watch - Master.Slot && compute_utilization != 0)
                    {
                        temp.Rows = ValuesRhinoNest.BestIndex + 1;
                    }
                }
            }
            // Nothing is placed when no column had a feasible strip, or when the winner is column
            // 0.
            if (C1 == 0 || x[0] == 0)
            {
                return 0;
            }
            // Each copy is placed SIB rows above the previous one, starting from the chosen row.
            // The loop stops once Indexes[0] falls below SheetId times Ratio + 1. With SheetId 2
            // and Ratio 0, at least 2 must remain.
            int BBW = x[1];
            for (i = 0; i < PAV + 1; i++)
            {
                if (Master.Indexes[0] < Master.SheetId * (ValuesRhinoNest.Values.Ratio + 1.0))
                {
                    break;
                }
                x[1] = BBW + i * SIB;
                // SetPlacement records the result and ApplyPlacement updates the strip state for
                // the placed copy.
                ResultKernel.SetPlacement(x, BestMaster);
                x[1] = BBW + i * SIB;
                StripBox.ApplyPlacement(Master, BestMaster, x, compute_utilization);
            }
            // Widens the running extents that EvaluateLayout compares between passes: EndTicks is
            // the rightmost column reached, ElapsedTicks the highest row, and PopSize the
            // rightmost left column.
            if (ValuesRhinoNest.Values.EndTicks < x[0] + BestMaster.Slot)
            {
                ValuesRhinoNest.Values.EndTicks = x[0] + BestMaster.Slot;
            }
            if (ValuesRhinoNest.Values.ElapsedTicks < x[1] + BestMaster.Priority)
            {
                ValuesRhinoNest.Values.ElapsedTicks = x[1] + BestMaster.Priority;
            }
            if (ValuesRhinoNest.Values.PopSize < x[0])
            {
                ValuesRhinoNest.Values.PopSize = x[0];
            }
            // Strip repair runs only for depths up to 7 with compute_utilization set and
            // reduce_width off. NC is the right edge of the placed piece, capped at BestIndex + 1.
            if (compute_utilization != 0 && ValuesRhinoNest.SearchDepth <= 7 && !reduce_width)
            {
                int length;
                int NC = x[0] + BestMaster.Slot;
                if (NC > ValuesRhinoNest.BestIndex + 1)
                {
                    NC = ValuesRhinoNest.BestIndex + 1;
                }
                int nSamples = NC;
                // Marks strips the placed piece overlaps, using the same tail copy and write-back,
                // starting one column left of the placement.
                List<Strip> TEMP = Strips.GetRange(x[0] - 1, Strips.Count - (x[0] - 1));
                Hole.MarkOverlappingStrips(TEMP, x[1], BestMaster);
                for (int i1 = x[0] - 1; i1 < Strips.Count; i1++)
                {
                    Strips[i1] = TEMP[i1 - (x[0] - 1)];
                }
                // Moves NC left while MarkNeighborStrips reports work or NC is still at or right
                // of x[0] - 1. MarkNeighborStrips is called first on each round.
                while (Hole.MarkNeighborStrips(NC) != 0 || NC >= x[0] - 1)
                {
                    NC--;
                }
                length = 0;
                int d = 1;
                // Alternates the direction d between 1 and -1 on each round, stopping when the
                // repair call returns no work or after iterations rounds. The conflict loop below
                // does the same.
                while (Hole.ResolveStripOverlaps(ref NC, ref nSamples, d) > 0 && length < iterations)
                {
                    d = -d;
                    length++;
                }
                length = 0;
                d = 1;
                while (Hole.ResolveStripConflicts(NC, nSamples, d) != 0 && length < iterations)
                {
                    d = -d; length++;
                }
                // Sets levels for the repaired range, then collects and packs the active strips up
                // to the piece's right edge until PackRemainingStrips returns 0.
                Hole.SetStripLevels(NC, nSamples);
                do
                {
                    Hole.CollectActiveStrips(NC, x[0] + BestMaster.Slot);
                } while (Hole.PackRemainingStrips() != 0);
            }
            return 1;
        }

        /// <summary>
        /// Runs one full pass at the current SearchDepth. It resets the pass counters, refills each
        /// piece's remaining count, and places every queue slot. If the pass beats the stored best,
        /// it copies the results and queue order aside. It returns false only when a handler
        /// cancels.
        /// </summary>
        internal static bool EvaluateLayout()
        {
            EventHandler<RhinoNestEventArgs> canceled = CanceledByUser;
            canceled?.Invoke(null, eventArgs);
            if (eventArgs.Cancel)
            {
                return false;
            }
            // These counters belong to the pass; placements in FindBestPlacement add to them, and
            // the comparison below reads them.
            ValuesRhinoNest.Values.ResultIndex = 0;
            ValuesRhinoNest.Values.Spacing = 0;
            ValuesRhinoNest.Values.StepSize = 0;
            ValuesRhinoNest.Values.PopSize = 0;
            ValuesRhinoNest.Values.CellX = 0;
            int i = 0;
            int nMasters;
            // Clears Rows on every variant so each scan starts fresh. It gives pieces with
            // positive Side a remaining count equal to Flag. CellX becomes the sum of Flag /
            // SheetId, so Flag 6 with SheetId 2 adds 3 slots.
            for (; i < ValuesRhinoNest.Values.RowCount; i++)
            {
                MObject temp = ValuesRhinoNest.RemainingObjects[i];
                for (MObject MC = temp; MC != null; MC = MC.Next)
                {
                    MC.Rows = 0;
                }
                if (temp.Side > 0)
                {
                    temp.Indexes[0] = temp.Flag;
                }
                ValuesRhinoNest.Values.CellX += temp.Flag / temp.SheetId;
            }
            // Refills the start and best indexes, sheet, margin, origin, strips and evaluators
            // through ref before any placement reads them.
            ValuesRhinoNest.ProgressStateValue.ExportState(ref ValuesRhinoNest.StartIndex, ref ValuesRhinoNest.BestIndex,
                ref ValuesRhinoNest.DefaultSheet, ref ValuesRhinoNest.Values.Margin, ref ValuesRhinoNest.Origin,
                ref ValuesRhinoNest.Strips, ref ValuesRhinoNest.Values.Evaluators);
            ValuesRhinoNest.Values.ElapsedTicks = 0L;
            ValuesRhinoNest.Values.EndTicks = 0L;
            ValuesRhinoNest.Values.Iteration = 0; 
            while (ValuesRhinoNest.Values.Iteration < ValuesRhinoNest.Values.CellX)
            {
                MObject temp = ValuesRhinoNest.RemainingObjects[ValuesRhinoNest.Values.CellsY[ValuesRhinoNest.Values.Iteration]];
                // A slot is skipped when its piece has fewer than SheetId copies left, or an
                // earlier slot marked it unplaceable with Rows -1. That mark keeps later slots of
                // the same piece from rescanning.
                if (temp.Indexes[0] >= temp.SheetId && temp.Rows >= 0)
                {
                    // The arguments set the utilisation mode, a minimum start column of 2, and a
                    // scan limit of BestIndex + 3.
                    if (FindBestPlacement(temp, ValuesRhinoNest.Strips, int.MaxValue, 2,
                            ValuesRhinoNest.BestIndex + 3) ==
                        0)
                    {
                        temp.Rows = -1;
                    }
                }
                ValuesRhinoNest.Values.Iteration++;
            }
            // Strips are released once all slots are processed, before the cancel check that
            // follows.
            StripBox.ReleaseStrips();
            EventHandler<RhinoNestEventArgs> OnProgressChanged1 = CanceledByUser;
            OnProgressChanged1?.Invoke(null, eventArgs);
            if (eventArgs.Cancel)
            {
                return false;
            }
            // The pass counts as complete (1) only when every queue slot produced a result.
            nMasters = ValuesRhinoNest.Values.ResultIndex == ValuesRhinoNest.Values.CellX ? 1 : 0;
            // A pass beats the best when it completes and the best did not. When both complete, it
            // wins with a smaller right extent, or with an equal extent and a larger StepSize.
            // When neither completes, it wins with a larger Spacing, with StepSize breaking a tie.
            // For example, a complete pass with EndTicks 38 beats a stored complete best with
            // StartTicks 40.
            if (nMasters > ValuesRhinoNest.Values.BestCount ||
                (nMasters > 0 && (ValuesRhinoNest.Values.StartTicks > ValuesRhinoNest.Values.EndTicks ||
                                        (ValuesRhinoNest.Values.StartTicks == ValuesRhinoNest.Values.EndTicks &&
                                                  ValuesRhinoNest.Values.MaxAngle <
                                                  ValuesRhinoNest.Values.StepSize)) ||
                                  (nMasters == 0 && ValuesRhinoNest.Values.BestCount == 0 && (ValuesRhinoNest.Values.InitialAngle < ValuesRhinoNest.Values.Spacing ||
                                                                (Math.Abs(ValuesRhinoNest.Values.InitialAngle -
                                                                                ValuesRhinoNest.Values.Spacing) < double.Epsilon &&
                                                                 ValuesRhinoNest.Values.MaxAngle <
                                                                 ValuesRhinoNest.Values.StepSize)))))
            {
                // Progress is reported only when the nested count NI rises above GridX. The
                // comparison divides both sides by the total N1, the larger of StepCounter and
                // CellX.
                int NI = ValuesRhinoNest.Values.ResultIndex + ValuesRhinoNest.CompletedCopies;
                ValuesRhinoNest.StepCounter = ValuesRhinoNest.StepCounter >
                                                    ValuesRhinoNest.Values.CellX
                    ? ValuesRhinoNest.StepCounter
                    : ValuesRhinoNest.Values.CellX;
                int N1 = ValuesRhinoNest.StepCounter;
                if ((double)ValuesRhinoNest.Values.GridX / (double)(N1) < (double)(NI) / (double)(N1))
                {
                    ValuesRhinoNest.Values.GridX = NI;
                    var NB = new RhinoNestEventArgs
                    {
                        NestedObjects = NI,
                        TotalObjects = N1
                    };

                    OnProgressChanged?.Invoke(null, NB);
                }
                // The winning pass's metrics become the new best that later passes must beat.
                ValuesRhinoNest.Values.StartTicks = ValuesRhinoNest.Values.EndTicks;
                ValuesRhinoNest.Values.BestCount = nMasters;
                ValuesRhinoNest.Values.TotalTicks = ValuesRhinoNest.Values.ElapsedTicks;
                ValuesRhinoNest.Values.InitialAngle = ValuesRhinoNest.Values.Spacing;
                ValuesRhinoNest.Values.MaxAngle = ValuesRhinoNest.Values.StepSize;
                // PreviousResults is rebuilt from the first ResultIndex entries, each passed
                // through the ResultKernel constructor.
                ValuesRhinoNest.Values.PreviousResults = new List<ResultKernel>();
                i = 0;
                for (; i < ValuesRhinoNest.Values.ResultIndex; i++)
                {
                    ValuesRhinoNest.Values.PreviousResults.Add(new ResultKernel(ValuesRhinoNest.Values.Results[i]));
                }
                ValuesRhinoNest.Values.NewResultCount = ValuesRhinoNest.Values.ResultIndex;
                i = 0;
                // Saves the queue order of the winning pass. Negative entries are mapped back with
                // -k - 1, so -3 becomes 2.
                for (; i < ValuesRhinoNest.Values.CellX; i++)
                {
                    ValuesRhinoNest.Values.CellsX[i] = ValuesRhinoNest.Values.CellsY[i] >= 0
                        ? ValuesRhinoNest.Values.CellsY[i]
                        : -ValuesRhinoNest.Values.CellsY[i] - 1;
                }
            }
            // Whether or not the pass won, every result entry is replaced with a new object and
            // the index is zeroed, ready for the next pass.
            i = 0;
            while (i < ValuesRhinoNest.Values.Results.Count)
            {
                ValuesRhinoNest.Values.Results[i] = new ResultKernel();
                i++;
            }
            ValuesRhinoNest.Values.ResultIndex = 0;
            return true;
        }

        /// <summary>
        /// Converts each polyline into MObjects and skips any that TryNestPolyline rejects. The
        /// polyline's list index is passed along with it. Then the path collection runs in its true
        /// mode, and false is returned only on cancel.
        /// </summary>
        internal static bool RunOptimization(List<Polyline> userDefinedStacks)
        {
            var partList = new List<MObject>();
            for (int i = 0; i < userDefinedStacks.Count; i++)
            {
                List<MObject> masterList = new List<MObject>();
                if (RhinoNestObject.TryNestPolyline(userDefinedStacks[i], i, ref masterList))
                {
                    partList.AddRange(masterList);
                }
            }
            int area_trim = Optimization.CollectResultPaths(true, partList);
            EventHandler<RhinoNestEventArgs> Canceledby = CanceledByUser;
            Canceledby?.Invoke(null, eventArgs);
            if (eventArgs.Cancel)
            {
                return false;
            }


            return true;
        }
        /// <summary>
        /// Converts each polyline the same way and returns false when none converted or when the
        /// local optimisation is cancelled.
        /// </summary>
        internal static bool TryNestPolylines(List<Polyline> userDefinedStacks)
        {
            var partList = new List<MObject>();
            for (int i = 0; i < userDefinedStacks.Count; i++)
            {
                List<MObject> masterList = new List<MObject>();
                if (RhinoNestObject.TryNestPolyline(userDefinedStacks[i], i, ref masterList))
                {
                    partList.AddRange(masterList);
                }
            }
            if (partList.Count == 0)
            {
                return false;
            }

            if (!localOptimization(partList))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets the shared values and runs the path collection in its false mode on the given
        /// parts. It returns false only when a handler cancels afterwards.
        /// </summary>
        private static bool localOptimization(List<MObject> parts)
        {
            // The angle step set for the sheet outlives the reset, since the rotation search of
            // the parts that follows divides by it.
            var weight = ValuesRhinoNest.Values.Weight;
            ValuesRhinoNest.ResetValues();
            ValuesRhinoNest.Values.Weight = weight;
            var area_trim = Optimization.CollectResultPaths(false, parts);
            var canceled = CanceledByUser;
            canceled?.Invoke(null, eventArgs);
            if (eventArgs.Cancel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets all shared state, then runs passes until a limit is reached or a handler cancels.
        /// It returns true with the collected results. results stays null whenever false is
        /// returned.
        /// </summary>
        internal static bool TryNestSheets(int nGivenObjects, int nBeginSheets, ObjectManager om, out List<ResultKernel> results)
        {
            results = null;
            ValuesRhinoNest.ResetValues();
            // The start time is kept as whole seconds since the Unix epoch; the timed loop below
            // measures elapsed seconds against it.
            ValuesRhinoNest.Values.MinGap = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            MObject.AssignStripIndices(ValuesRhinoNest.RemainingObjects);
            // Strip indices and the criterion must be set before the first RunNestingStep.
            Allocate.SetCriterion(nBeginSheets, 1);

            // With SkipCount set, exactly 25 passes run: Stage 0 to 4 chooses the lead piece, and
            // Attempts 0 to 4 chooses the depth. Stage never reaches 8 in this loop, so
            // RunNestingStep's stage-8 branches do not fire here.
            if (ValuesRhinoNest.SkipCount > 0)
            {
                for (ValuesRhinoNest.Values.Stage = 0; ValuesRhinoNest.Values.Stage < 5; ValuesRhinoNest.Values.Stage++)
                {
                    for (ValuesRhinoNest.Values.Attempts = 0; ValuesRhinoNest.Values.Attempts < 5; ValuesRhinoNest.Values.Attempts++)
                    {
                        // Each pass gets nGivenObjects fresh result slots, and the index is reset
                        // before the step.
                        ValuesRhinoNest.Values.Results = new List<ResultKernel>();
                        for (var i = 0; i < nGivenObjects; i++)
                        {
                            ValuesRhinoNest.Values.Results.Add(new ResultKernel());
                        }

                        ValuesRhinoNest.Values.ResultIndex = 0;

                        RunNestingStep();

                        if (!ProcessIteration())
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                // Otherwise up to MCustomMaxIteration passes run, and the loop stops once elapsed
                // seconds exceed Usetime. The check follows each pass, so the last pass always
                // finishes. With a start of 1000 and Usetime 60, the loop stops after the first
                // pass ending at second 1061 or later.
                for (var i = 0; i < Allocate.MCustomMaxIteration; i++)
                {
                    ValuesRhinoNest.Values.Results = new List<ResultKernel>();
                    for (var j = 0; j < nGivenObjects; j++)
                    {
                        ValuesRhinoNest.Values.Results.Add(new ResultKernel());
                    }

                    ValuesRhinoNest.Values.ResultIndex = 0;

                    RunNestingStep();

                    if (!ProcessIteration())
                    {
                        return false;
                    }
                    ValuesRhinoNest.Values.MaxGap = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                    if (ValuesRhinoNest.Values.MaxGap - ValuesRhinoNest.Values.MinGap > ValuesRhinoNest.Usetime)
                    {
                        break;
                    }
                }
            }

            // Results are gathered into om.Objects through ref and into the out list only after
            // every pass finished without cancellation.
            ResultKernel.CollectResults(ref om.Objects, out results);
            return true;
        }
    }
}
