/*
 * Keeps the sheet's free space as a table of rows in ValuesRhinoNest.Strips, each row a sorted
 * linked list of Strip intervals of free columns. The table has two empty slots before the first
 * row and one after the last. InitializeStrips sizes the grid cells and builds one full-width
 * strip per row. PlaceObjectInStrips then carves a placed item's spans out of the rows, and
 * ComputeStripTotals refreshes the per-row longest and total free lengths in the evaluators that
 * FeasibleStrip checks before intersecting. ApplyPlacement wraps a placement with bookkeeping, and
 * ReleaseStrips discards the table.
 */
using System;
using System.Collections.Generic;
using RhinoNestKernel.Kernel.Nesting;

namespace RhinoNestKernel.Kernel.Sheet
{
    public class StripBox
    {
        public StripBox()
        {
        }

        internal static void BuildStrips(int rowCount, int columnCount)
        {
            // Index layout: slots 0 and 1 are null, rows sit at 2 through rowCount + 1, then a
            // trailing null.
            ValuesRhinoNest.Strips = new List<Strip>(rowCount + 3);
            for (int i = 0; i < 2; i++)
            {
                ValuesRhinoNest.Strips.Add(null);
            }
            for (int row = 2; row < rowCount + 2; row++)
            {
                Strip strip = new Strip();
                // Rank counts the rows after this one and Marked the rows before it. With rowCount
                // 4 the ranks are 3, 2, 1, 0 and the marks 0, 1, 2, 3. IntersectStrips requires
                // both to be at least the shape's values.
                strip.Rank = rowCount - row + 1;
                strip.Level = 0;
                strip.Marked = row - 2;
                strip.Range = new int[2] { 0, columnCount - 1 };
                strip.Next = null;
                Strip item = strip;
                ValuesRhinoNest.Strips.Add(item);
            }
            ValuesRhinoNest.Strips.Add(null);
        }

        internal static void ComputeStripTotals(int firstRow, int lastRow, int levelLimit)
        {
            if (ValuesRhinoNest.Values.Evaluators == null) return;

            int count = ValuesRhinoNest.Values.Evaluators.Count;
            // Clamps to evaluator indices 0 through BestIndex - 1, each paired with table row
            // index + 2.
            if (firstRow < 0) firstRow = 0;
            if (lastRow > ValuesRhinoNest.BestIndex) lastRow = ValuesRhinoNest.BestIndex;
            for (; firstRow < lastRow && firstRow < count; firstRow++)
            {
                ValuesRhinoNest.Values.Evaluators[firstRow].MaxLength = 0;
                ValuesRhinoNest.Values.Evaluators[firstRow].TotalLength = 0;
                for (Strip strip = ValuesRhinoNest.Strips[firstRow + 2]; strip != null && strip.Level < levelLimit; strip = strip.Next)
                {
                    // Ranges are inclusive, so [3,7] counts 5 columns. The walk stops at the first
                    // strip whose Level reaches levelLimit.
                    int length = strip.Range[1] - strip.Range[0] + 1;
                    if (ValuesRhinoNest.Values.Evaluators[firstRow].MaxLength < length)
                    {
                        ValuesRhinoNest.Values.Evaluators[firstRow].MaxLength = length;
                    }
                    ValuesRhinoNest.Values.Evaluators[firstRow].TotalLength += length;
                }
            }
        }

        internal static int PlaceObjectInStrips(int row, int column, MObject item, int levelLimit, int marker, int margin)
        {
            int[] span = new int[2];
            int[] paddedSpan = new int[2];
            Strip previous;
            Strip head = new Strip();
            if (row < 0) row = 0;
            // GetRange copies the references from index row onward, so rows[Level] is table row
            // row + Level. Changed list heads must be written back to ValuesRhinoNest.Strips, as
            // is done after each row.
            List<Strip> rows = ValuesRhinoNest.Strips.GetRange(row, ValuesRhinoNest.Strips.Count - row);
            for (int i = 0; i < item.StripCount; i++)
            {
                span[0] = item.Strips[i].Range[0] + column;
                span[1] = item.Strips[i].Range[1] + column;
                // Only table rows 2 through BestIndex + 2 are changed.
                if (item.Strips[i].Level + row >= 2)
                {
                    if (item.Strips[i].Level + row <= ValuesRhinoNest.BestIndex + 2)
                    {
                        // For an item strip with Marked 0 above level 0, strips in the row below
                        // that overlap the span get the marker in Level.
                        if (item.Strips[i].Marked == 0 && item.Strips[i].Level > 0)
                        {
                            Strip below = rows[item.Strips[i].Level - 1];
                            while (below != null)
                            {
                                if (below.Range[1] >= span[0])
                                {
                                    if (below.Range[0] > span[1]) break;

                                    below.Level = marker;
                                }
                                below = below.Next;
                            }
                        }
                        // The padded span decides when remainder pieces of at most margin columns
                        // are dropped instead of kept.
                        paddedSpan[0] = span[0] - margin;
                        paddedSpan[1] = span[1] + margin;
                        head.Next = rows[item.Strips[i].Level];
                        previous = head;
                        Strip current = head.Next;
                        while (current != null && current.Level < levelLimit)
                        {
                            if (current.Range[1] < span[0])
                            {
                                previous = current;
                            }
                            else
                            {
                                if (current.Range[0] > span[1]) break;

                                current.Level = marker;
                                // There are four overlap cases. Starting and ending within the
                                // padded span removes the strip; starting within but ending beyond
                                // trims its left side; starting before and ending beyond splits
                                // it; starting before and ending within trims its right side. For
                                // strip [0,20], span [5,8] and margin 1, the padded span is [4,9]
                                // and the split leaves [0,4] and [9,20].
                                if (paddedSpan[0] <= current.Range[0])
                                {
                                    if (current.Range[1] <= paddedSpan[1])
                                    {
                                        previous.Next = current.Next;
                                        current = null;
                                    }
                                    else
                                    {
                                        current.Range[0] = span[1] + 1;
                                    }
                                }
                                else if (current.Range[1] >= paddedSpan[1])
                                {
                                    current.Next = new Strip
                                    {
                                        Next = current.Next,
                                        Range = new int[2] { span[1] + 1, current.Range[1] },
                                        Rank = current.Rank,
                                        Marked = current.Marked,
                                        Level = current.Level
                                    };
                                    current.Range[1] = span[0] - 1;
                                }
                                else
                                {
                                    current.Range[1] = span[0] - 1;
                                }
                            }
                            // previous moves only past strips left of the span, so a trimmed or
                            // split strip is visited again. Its new range then either advances
                            // previous or ends the walk at the right-hand piece.
                            current = previous.Next;
                        }
                        rows[item.Strips[i].Level] = head.Next;
                        ValuesRhinoNest.Strips[row + item.Strips[i].Level] = head.Next;
                    }
                }
            }
            // Refreshes the evaluators for the rows the item may have changed, using the same row
            // - 2 index mapping as CreateFeasibleStrips.
            ComputeStripTotals(row - 2, row + item.Slot - 2, levelLimit);
            return 0;
        }

        internal static bool InitializeStrips(double minX, double minY, double maxX, double maxY)
        {
            // Grows each cell size by 10 percent until the extent plus ScoreA spans no more cells
            // than the limit. Height 100, ScoreA 0, CellHeight 1 and MaxIterations 50 stop after
            // eight steps at about 2.14.
            while ((maxY - minY + ValuesRhinoNest.ScoreA) / ValuesRhinoNest.CellHeight > ValuesRhinoNest.Values.MaxIterations)
            {
                ValuesRhinoNest.CellHeight *= 1.1f;
            }
            while ((maxX - minX + ValuesRhinoNest.ScoreA) / ValuesRhinoNest.CellWidth > ValuesRhinoNest.Values.Threshold)
            {
                ValuesRhinoNest.CellWidth *= 1.1f;
            }
            ValuesRhinoNest.Origin[0] = minX + ValuesRhinoNest.ScoreC - ValuesRhinoNest.CellWidth * 2f;
            ValuesRhinoNest.Origin[1] = minY + ValuesRhinoNest.ScoreC + ValuesRhinoNest.CellHeight;
            // BestIndex, taken from the x extent, becomes the row count. StartIndex, taken from
            // the y extent less two cells, becomes the column count.
            ValuesRhinoNest.BestIndex = (int)((maxX - minX - 2f * ValuesRhinoNest.ScoreC) / ValuesRhinoNest.CellWidth);
            ValuesRhinoNest.StartIndex = (int)((maxY - minY - 2f * ValuesRhinoNest.ScoreC) / ValuesRhinoNest.CellHeight - 2f);
            BuildStrips(ValuesRhinoNest.BestIndex, ValuesRhinoNest.StartIndex);
            return true;
        }

        internal static void ApplyPlacement(MObject target, MObject placed, int[] position, int levelLimit)
        {
            // Marks the carved strips with Level -1 and uses LastState as the margin.
            PlaceObjectInStrips(position[0], position[1], placed, levelLimit, -1, ValuesRhinoNest.LastState);
            List<int> list;

            (list = target.Indexes)[0] = list[0] - target.SheetId;
            ValuesRhinoNest.Values.Spacing +=
                target.Score -
                target.StripCount -
                target.Tag;
        }

        internal static void ReleaseStrips()
        {
            if (ValuesRhinoNest.Strips == null) return;
            // Advances each row's head along its list, adding to StepSize the inclusive length of
            // each node that has a successor. It then drops the table and the evaluators, so
            // InitializeStrips has to run again before strips are used.
            for (int i = 2; i < ValuesRhinoNest.BestIndex + 2; i++)
            {
                if (ValuesRhinoNest.Strips[i] != null)
                {
                    Strip strip = ValuesRhinoNest.Strips[i].Next;
                    while (strip != null)
                    {
                        ValuesRhinoNest.Values.StepSize += ValuesRhinoNest.Strips[i].Range[1] - ValuesRhinoNest.Strips[i].Range[0] + 1;
                        ValuesRhinoNest.Strips[i] = strip;
                        strip = ValuesRhinoNest.Strips[i].Next;
                    }
                }
            }
            ValuesRhinoNest.Strips = null;
            ValuesRhinoNest.Values.Evaluators = null;
        }
    }
}
