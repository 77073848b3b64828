/*
 * Finds and fills a region of strips marked with Level -1 in the per-row strip lists of
 * ValuesRhinoNest.Strips. MarkOverlappingStrips marks strips covered by an item.
 * MarkNeighborStrips, ResolveStripOverlaps and ResolveStripConflicts spread or withdraw the mark
 * between adjacent rows. CollectActiveStrips then measures the marked region into
 * ValuesRhinoNest.Values.CurrentObject and moves marked strips to the front of their rows.
 * PackRemainingStrips relies on that order and those measures, tries to place a remaining object
 * there, and otherwise unlinks the marked strips. The neighbor walks only move their pointers
 * forward, so they assume each row's strips are ordered left to right.
 */
using System;
using System.Collections.Generic;
using RhinoNestKernel.Kernel.Nesting;
using RhinoNestKernel.Kernel.Sheet;

namespace RhinoNestKernel.Kernel
{
    public static class Hole
    {
        /// <summary>
        /// Gives each marked strip in rows [first, last) a depth in Marked: 0 if nothing in the row
        /// below overlaps it, else one more than the largest Marked among overlapping strips there.
        /// For example, overlapping strips below with Marked 0 and 2 give 3.
        /// </summary>
        internal static void SetStripLevels(int first, int last)
        {
            Strip previousRow = null;
            if (first > 0)
            {
                previousRow = ValuesRhinoNest.Strips[first-1];
            }
            for (int i = first; i < last; i++)
            {
                for (Strip strip = ValuesRhinoNest.Strips[i]; strip != null; strip = strip.Next)
                {
                    if (strip.Level == -1)
                    {
                        strip.Marked = 0;
                        for (Strip below = previousRow; below != null; below = below.Next)
                        {
                            // Ranges are inclusive, so strips that only share an end column still
                            // count as overlapping.
                            if (strip.Range[1] >= below.Range[0] && strip.Range[0] <= below.Range[1] && strip.Marked < below.Marked + 1)
                                strip.Marked = below.Marked + 1;
                        }
                    }
                }
                // The whole row becomes the reference, unmarked strips included, so their Marked
                // values also feed the next row.
                previousRow = ValuesRhinoNest.Strips[i];
            }
        }

        /// <summary>
        /// Measures the marked strips over rows [first, last). Rows becomes the first row with a
        /// marked strip, Slot the row span, Priority the column span, Score the summed widths, Tag
        /// the widest strip and Mark the highest Rank. Each row is relinked with its marked strips
        /// first, keeping the relative order of both groups. If nothing is marked, Rows stays at
        /// int.MaxValue and Slot and Priority end up as large negatives.
        /// </summary>
        internal static void CollectActiveStrips(int first, int last)
        {
            int row, width;
            int minStart = 0x7fffffff;
            Strip current, activeTail, previous;
            // Dummy heads let a strip be unlinked or appended without special-casing the first
            // node of a list.
            Strip activeHead = new Strip();
            Strip restHead = new Strip();
            ValuesRhinoNest.Values.CurrentObject.Slot = 0;
            ValuesRhinoNest.Values.CurrentObject.Rows = 0x7fffffff;
            ValuesRhinoNest.Values.CurrentObject.Priority = 0;
            ValuesRhinoNest.Values.CurrentObject.Score = 0;
            ValuesRhinoNest.Values.CurrentObject.Mark = 0;
            ValuesRhinoNest.Values.CurrentObject.Tag = 0;
            for (row = first; row < last; row++)
            {
                activeHead.Next = null;
                activeTail = activeHead;
                restHead.Next = ValuesRhinoNest.Strips[row];
                current = ValuesRhinoNest.Strips[row];
                previous = restHead;
                while (current != null)
                {
                    if (current.Level == -1)
                    {
                        if (ValuesRhinoNest.Values.CurrentObject.Rows > row)
                        {
                            ValuesRhinoNest.Values.CurrentObject.Rows = row;
                        }
                        if (ValuesRhinoNest.Values.CurrentObject.Mark < current.Rank)
                        {
                            ValuesRhinoNest.Values.CurrentObject.Mark = current.Rank;
                        }
                        // Range is inclusive, so a strip covering columns 3..7 has width 5.
                        width = current.Range[1] - current.Range[0] + 1;
                        if (ValuesRhinoNest.Values.CurrentObject.Tag < width)
                        {
                            ValuesRhinoNest.Values.CurrentObject.Tag = width;
                        }
                        ValuesRhinoNest.Values.CurrentObject.Score += width;
                        if (ValuesRhinoNest.Values.CurrentObject.Priority < current.Range[1])
                        {
                            ValuesRhinoNest.Values.CurrentObject.Priority = current.Range[1];
                        }
                        if (minStart > current.Range[0])
                        {
                            minStart = current.Range[0];
                        }
                        ValuesRhinoNest.Values.CurrentObject.Slot = row;
                        // The strip is unlinked from the rest list and appended to the marked
                        // list; previous stays put, so the next node is read through
                        // previous.Next.
                        previous.Next = current.Next;
                        activeTail.Next = current;
                        activeTail = current;
                    }
                    else
                    {
                        previous = current;
                    }
                    current = previous.Next;
                }
                if (activeTail != activeHead)
                {
                    ValuesRhinoNest.Strips[row] = activeHead.Next;
                    // The last marked strip is joined to the unmarked remainder so the row stays
                    // one list.
                    activeTail.Next = restHead.Next;
                }
                else
                {
                    ValuesRhinoNest.Strips[row] = restHead.Next;
                }
            }
            // These turn the extremes into spans: strips in rows 3 and 5 covering columns 2..7
            // give Slot 5-3+1 = 3 and Priority 7-2+1 = 6.
            ValuesRhinoNest.Values.CurrentObject.Priority -= (minStart - 1);
            ValuesRhinoNest.Values.CurrentObject.Slot -= (ValuesRhinoNest.Values.CurrentObject.Rows - 1);
        }

        /// <summary>
        /// For each strip of item, shifts its range by offset and marks with -1 the strips in the
        /// row named by that strip's Level that start at or after the shifted start and end at or
        /// before the shifted end.
        /// </summary>
        internal static void MarkOverlappingStrips(List<Strip> strips, int offset, MObject item)
        {
            int[] range = new int[2];
            Strip strip;
            for (int i = 0; i < item.StripCount; i++)
            {
                range[0] = item.Strips[i].Range[0] + offset;
                range[1] = item.Strips[i].Range[1] + offset;
                // The item strip's Level is used here as the row index into strips.
                for (strip= strips[item.Strips[i].Level]; strip != null; strip = strip.Next)
                {
                    if (strip.Range[0] >= range[0])
                    {
                        // The walk stops at the first strip that starts inside the range but ends
                        // past it, so later strips in that row are not checked.
                        if (strip.Range[1] > range[1])
                            break;
                        strip.Level = -1;
                    }
                }
            }
        }

        /// <summary>
        /// For each marked strip in row index, sets Rank to one more than the highest Rank of
        /// overlapping strips in row index+1 (0 if none) and unmarks it to Level 0 if any of those
        /// is at Level 0. Still-marked strips pass the mark to every overlapping strip in row
        /// index-1. Returns 1 if any strip below was touched, even one already marked.
        /// </summary>
        internal static int MarkNeighborStrips(int index)
        {
            int changed = 0;
            if (index < 1)
                return changed;
            // Row index+1 is read without a bounds check, so callers must pass an index below the
            // last row.
            Strip above = ValuesRhinoNest.Strips[index+1];
            Strip below = ValuesRhinoNest.Strips[index-1];
            for (Strip strip = ValuesRhinoNest.Strips[index]; strip != null; strip = strip.Next)
            {
                if (strip.Level == -1)
                {
                    strip.Rank = 0;
                    for (; above != null && above.Range[1] < strip.Range[0]; above = above.Next) { }
                    for (; above != null && above.Range[1] <= strip.Range[1]; above = above.Next)
                    {
                        if (strip.Rank <= above.Rank)
                            strip.Rank = above.Rank + 1;
                        if (above.Level == 0)
                            strip.Level = 0;
                    }
                    // The strip that overlaps past this strip's end is checked but not skipped,
                    // since it may also overlap the next strip in the row.
                    if (above != null && above.Range[0] <= strip.Range[1])
                    {
                        if (strip.Rank <= above.Rank)
                            strip.Rank = above.Rank + 1;
                        if (above.Level == 0)
                            strip.Level = 0;
                    }
                    if (strip.Level != -1)
                        continue;
                    for (; below != null && below.Range[1] < strip.Range[0]; below = below.Next) { }
                    for (; below != null && below.Range[0] <= strip.Range[1]; below = below.Next)
                    {
                        below.Level = -1;
                        changed = 1;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Sweeps rows from start to end, forward when direction &gt;= 0 and backward otherwise. A
        /// strip at Level 1 becomes -1 if it overlaps a marked strip in the row before it in sweep
        /// order. Returns 1 if any strip changed.
        /// </summary>
        internal static int ResolveStripOverlaps(ref int start, ref int end, int direction)
        {
            int changed = 0;
            int extraBefore = 0;
            for (int i = start; i < end + extraBefore; i++)
            {
                // Backward sweep with start 5, end 8 visits rows 7, 6, 5; a counted extra step
                // then reaches row 4.
                int row = direction >= 0 ? i : start + end - i - 1;
                int rowChanged = 0;
                // This return leaves start unchanged even if rows were added before it.
                if (row - direction < 0)
                    return changed;
                Strip other, strip = ValuesRhinoNest.Strips[row];
                for (other = ValuesRhinoNest.Strips[row - direction]; strip != null && other != null; strip = strip.Next)
                {
                    if (strip.Level == -1)
                        rowChanged = 1;
                    if (strip.Level == 1)
                    {
                        if (strip.Range[1] < other.Range[0])
                            continue;
                        for (; other != null && other.Range[1] < strip.Range[0]; other = other.Next) { }
                        for (; other != null && other.Range[1] <= strip.Range[1]; other = other.Next)
                        {
                            if (other.Level == -1)
                            {
                                changed = 1;
                                rowChanged = 1;
                                strip.Level = -1;
                            }
                        }
                        if (other != null && other.Range[0] <= strip.Range[1])
                            if (other.Level == -1)
                            {
                                changed = 1;
                                rowChanged = 1;
                                strip.Level = -1;
                            }
                    }
                }
                // If the last row still holds marked strips and the next row exists, the sweep
                // grows by one row. Forward, end moves with it, so growth can repeat; backward,
                // the test matches only at the original end - 1, so at most one row is added.
                if (i == end - 1 && rowChanged > 0 && ValuesRhinoNest.Strips[row + direction] != null)
                    if (direction > 0)
                        end++;
                    else
                        extraBefore++;
            }
            // Start is moved back so the caller sees the rows the backward sweep added.
            start -= extraBefore;
            return changed;
        }

        /// <summary>
        /// The reverse of the overlap pass: any marked strip that overlaps an unmarked strip in the
        /// row before it in sweep order is reset to Level 1. Returns 1 if any strip changed.
        /// </summary>
        internal static int ResolveStripConflicts(int start, int end, int direction)
        {
            int changed = 0;
            for (int i = start; i < end; i++)
            {
                int row = direction >= 0 ? i : start + end - i - 1;
                if (row - direction < 0)
                    return changed;
                Strip other, strip = ValuesRhinoNest.Strips[row];
                for (other = ValuesRhinoNest.Strips[row - direction]; strip != null && other != null; other = other.Next)
                {
                    if (other.Level != -1)
                    {
                        if (other.Range[1] < strip.Range[0])
                            continue;
                        for (; strip != null && strip.Range[1] < other.Range[0]; strip = strip.Next) { }
                        for (; strip != null && strip.Range[0] <= other.Range[1]; strip = strip.Next)
                        {
                            if (strip.Level == -1)
                            {
                                changed = 1;
                                strip.Level = 1;
                            }
                        }
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Expects CollectActiveStrips to have filled CurrentObject. Tries remaining objects on the
        /// marked region and returns 1 at the first successful placement. That early return skips
        /// both the unlinking below and the second ComputeStripTotals call.
        /// </summary>
        internal static int PackRemainingStrips()
        {
            StripBox.ComputeStripTotals(ValuesRhinoNest.Values.CurrentObject.Rows - 2, ValuesRhinoNest.Values.CurrentObject.Rows + ValuesRhinoNest.Values.CurrentObject.Slot - 2, 0);
            for (int i = ValuesRhinoNest.Values.Iteration + 1; i < ValuesRhinoNest.Values.CellX; i++)
                if (ValuesRhinoNest.Values.CellsY[i] >= 0)
                {
                    // Only the first occurrence of each object index after Iteration is tried;
                    // later duplicates break out early and are skipped.
                    int j = i-1;
                    for (; j > ValuesRhinoNest.Values.Iteration; j--)
                        if(ValuesRhinoNest.Values.CellsY[j] >= 0)
                            if (ValuesRhinoNest.Values.CellsY[i] == ValuesRhinoNest.Values.CellsY[j])
                                break;
                    if (j == ValuesRhinoNest.Values.Iteration)
                    {
                        MObject candidate = ValuesRhinoNest.RemainingObjects[ValuesRhinoNest.Values.CellsY[i]];
                        // A candidate is tried only if the region is at least as large on every
                        // measure: row span, column span, total width, Rank depth and widest
                        // strip.
                        if (candidate.Rows >= 0 && candidate.Indexes[0] != 0)
                            if (ValuesRhinoNest.Values.CurrentObject.Slot >= candidate.Slot && ValuesRhinoNest.Values.CurrentObject.Priority >= candidate.Priority && !(ValuesRhinoNest.Values.CurrentObject.Score < candidate.Score) && ValuesRhinoNest.Values.CurrentObject.Mark >= candidate.Mark && ValuesRhinoNest.Values.CurrentObject.Tag >= candidate.Tag)
                                if (Packing.FindBestPlacement(candidate, ValuesRhinoNest.Strips, 0, ValuesRhinoNest.Values.CurrentObject.Rows, ValuesRhinoNest.Values.CurrentObject.Rows + ValuesRhinoNest.Values.CurrentObject.Slot + 1, true) != 0)
                                    return 1;
                    }
                }
            // Only the leading run of marked strips in each row is removed, which is every marked
            // strip once CollectActiveStrips has moved them to the front.
            for(int i = ValuesRhinoNest.Values.CurrentObject.Rows; i < ValuesRhinoNest.Values.CurrentObject.Rows + ValuesRhinoNest.Values.CurrentObject.Slot; i++)
                for (Strip head = ValuesRhinoNest.Strips[i]; head != null && head.Level == -1; head = ValuesRhinoNest.Strips[i])
                    ValuesRhinoNest.Strips[i] = head.Next;
            StripBox.ComputeStripTotals(ValuesRhinoNest.Values.CurrentObject.Rows - 2, ValuesRhinoNest.Values.CurrentObject.Rows + ValuesRhinoNest.Values.CurrentObject.Slot - 2, 0x7fffffff);
            return 0;
        }
    }
}
