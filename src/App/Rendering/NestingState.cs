/*
 * Keeps one panel's rows of strips, with each row a linked list of column ranges, plus per-row
 * length evaluations, overall figures, an origin and bounds. LoadStrips fills the state and keeps
 * the caller's strip list by reference. The copy constructor and the Export methods build new
 * Strip and Evaluate objects from each row's head. The strip list is padded: slots 0 and 1 and the
 * slot after the last row hold null, so a row's strips sit at index r + 2 and its evaluation at
 * index r. FillRange cuts a placed object's strips out of the rows at an offset, then recomputes
 * the evaluations of the rows it touched.
 */
using RhinoNestKernel.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Rendering
{
    /// <summary>
    /// Holds a copy of a panel's strips together with their evaluations and bounds.
    /// </summary>
    internal class NestingState
    {
        /// <summary>
        /// One entry per row, where entry r describes the strips at strips[r + 2].
        /// </summary>
        private List<Evaluate> evaluations;
        /// <summary>
        /// Largest single span found over all rows when LoadStrips last ran.
        /// </summary>
        private int maxLength;
        private int stripCount;
        private int panelId;
        /// <summary>
        /// Sum of every span counted by LoadStrips, summed as an int and stored here as a double.
        /// </summary>
        private double totalArea;
        private List<Strip> strips;
        private double boundsMaxX;
        private double boundsMaxY;
        private double boundsMinY;
        private double boundsMinX;
        /// <summary>
        /// Two components, always replaced or read by index 0 and 1.
        /// </summary>
        private double[] origin = new double[2];

        internal NestingState()
        {

        }

        /// <summary>
        /// Copies each row from index 2 up to but not including the last slot, then appends a null.
        /// A source of N slots therefore gives a copy of N slots, with the same padding.
        /// </summary>
        internal NestingState(NestingState other)
        {
            if (other.strips != null)
            {
                strips = new List<Strip>();
                strips.Add(null);
                strips.Add(null);
                for (int i = 2; i < other.strips.Count - 1; i++)
                {
                    strips.Add(other.strips[i] == null ? null : new Strip(other.strips[i]));
                }
                strips.Add(null);
            }
            if (other.evaluations != null)
            {
                evaluations = new List<Evaluate>();
                foreach (Evaluate item in other.evaluations)
                {
                    evaluations.Add(new Evaluate(item));
                }
            }
            maxLength = other.maxLength;
            stripCount = other.stripCount;
            panelId = other.panelId;
            totalArea = other.totalArea;
            origin = new double[2] { other.origin[0], other.origin[1] };
            boundsMinX = other.boundsMinX;
            boundsMinY = other.boundsMinY;
            boundsMaxX = other.boundsMaxX;
            boundsMaxY = other.boundsMaxY;
        }

        /// <summary>
        /// stripList needs at least count + 2 slots and originValues at least two values. The list
        /// is kept by reference, so later FillRange edits change the caller's list as well.
        /// </summary>
        internal void LoadStrips(int id, int count, List<Strip> stripList, double[] originValues)
        {
            int a;
            int max = 0;
            int maxArea = 0;
            evaluations = new List<Evaluate>(count);
            for (a = 0; a < count; a++)
            {
                evaluations.Add(new Evaluate());
            }
            for (a = 0; a < count; a++)
            {
                Strip s;
                for (s = stripList[a + 2]; s != null; s = s.Next)
                {
                    // Every figure takes the strip's span Range[1] - Range[0] + 1, as
                    // UpdateEvaluations does.
                    int length = s.Range[1] - s.Range[0] + 1;
                    // Example: a row holding [0..4] and [7..9] gives lengths 5 and 3. Its
                    // MaxLength is then 5, its TotalLength 8, and both spans add to the panel-wide
                    // totals.
                    if (evaluations[a].MaxLength < length)
                    {
                        evaluations[a].MaxLength = length;
                    }
                    evaluations[a].TotalLength += length;
                    if (max < length)
                    {
                        max = length;
                    }
                    maxArea += length;
                }
            }
            panelId = id;
            stripCount = count;
            maxLength = max;
            totalArea = maxArea;
            origin[0] = originValues[0];
            origin[1] = originValues[1];
            strips = stripList;
        }

        internal void SetBounds(double minX, double minY, double maxX, double maxY)
        {
            boundsMinX = minX;
            boundsMinY = minY;
            boundsMaxX = maxX;
            boundsMaxY = maxY;
        }

        internal void GetBounds(out double minX, out double minY, out double maxX, out double maxY)
        {
            minX = boundsMinX;
            minY = boundsMinY;
            maxX = boundsMaxX;
            maxY = boundsMaxY;
        }

        /// <summary>
        /// originValues must already be an array of at least two values, since ExportScalars writes
        /// into it. The stored stripCount sets the sizes: count evaluations and count + 3 strip
        /// slots with the usual null padding.
        /// </summary>
        internal void ExportState(ref int maxLen, ref int count, ref int id, ref double area, ref double[] originValues, ref List<Strip> stripList, ref List<Evaluate> evaluationList)
        {
            ExportScalars(ref maxLen, ref count, ref id, ref area, ref originValues);
            Evaluate[] ev = new Evaluate[count];
            Strip[] sp = new Strip[count + 3];
            sp[0] = null;
            sp[1] = null;
            for (int i = 0; i < count; i++)
            {
                ev[i] = new Evaluate(evaluations[i]);
                sp[i + 2] = strips[i + 2] == null ? null : new Strip(strips[i + 2]);
            }
            sp[count + 2] = null;
            evaluationList = ev.ToList();
            stripList = sp.ToList();
        }

        internal void ExportScalars(ref int maxLen, ref int count, ref int id, ref double area, ref double[] originValues)
        {
            maxLen = maxLength;
            count = stripCount;
            id = panelId;
            area = totalArea;
            originValues[0] = origin[0];
            originValues[1] = origin[1];
        }

        /// <summary>
        /// Same as ExportState but leaves the evaluations out.
        /// </summary>
        internal void ExportStrips(ref int maxLen, ref int count, ref int id, ref double area, ref double[] originValues, ref List<Strip> stripList)
        {
            ExportScalars(ref maxLen, ref count, ref id, ref area, ref originValues);
            Strip[] sp = new Strip[count + 3];
            sp[0] = null;
            sp[1] = null;
            for (int i = 0; i < count; i++)
            {
                sp[i + 2] = strips[i + 2] == null ? null : new Strip(strips[i + 2]);
            }
            sp[count + 2] = null;
            stripList = sp.ToList();
        }

        /// <summary>
        /// Adds position[0] to each placed strip's Level to pick the row, and position[1] to its
        /// columns. Touched strips are marked with level -1, and no margin is used.
        /// </summary>
        internal void FillRange(MObject container, MObject placed, int[] position, int levelLimit)
        {
            RemoveCoveredStrips(position[0], position[1], placed, levelLimit, -1, 0);
        }

        /// <summary>
        /// For each strip of the placed object, this marks overlapping strips in the row above and
        /// removes, trims or splits the overlapped strips in the target row. It then refreshes the
        /// evaluations of the affected rows.
        /// </summary>
        private void RemoveCoveredStrips(int rowOffset, int columnOffset, MObject placed, int levelLimit, int newLevel, int margin)
        {
            int[] pos = new int[2];
            int[] pos2 = new int[2];
            Strip previous;
            Strip next;
            Strip oldNext;
            Strip stripHead = new Strip();
            for (int i = 0; i < placed.StripCount; i++)
            {
                pos[0] = placed.Strips[i].Range[0] + columnOffset;
                pos[1] = placed.Strips[i].Range[1] + columnOffset;
                // The target row must lie at or past the first real row (index 2) and no further
                // than stripCount + 2, so rows of a fixed object reaching left of the grid are left
                // out rather than shifted onto it.
                if (placed.Strips[i].Level + rowOffset >= 2)
                {
                    if ((placed.Strips[i].Level + rowOffset <= stripCount + 2))
                    {
                        if (placed.Strips[i].Marked == 0)
                        {
                            // Only unmarked strips above level 0 look at the row above.
                            // Overlapping strips there get newLevel but keep their ranges.
                            if (placed.Strips[i].Level > 0)
                            {
                                previous = strips[rowOffset + placed.Strips[i].Level - 1];
                                while (previous != null)
                                {
                                    // The break on a strip that starts past pos[1] expects each
                                    // row to be ordered by ascending column.
                                    if (previous.Range[1] >= pos[0])
                                    {
                                        if (previous.Range[0] <= pos[1])
                                        {
                                            previous.Level = newLevel;
                                        }
                                        else
                                            break;
                                    }
                                    previous = previous.Next;
                                }
                            }
                        }
                        // pos2 widens the covered range by margin on each side and decides whether
                        // a strip counts as fully covered. The new ends still come from pos. With
                        // margin 0 the two ranges are the same.
                        pos2[0] = pos[0] - margin;
                        pos2[1] = pos[1] + margin;
                        // A scratch head lets the first strip of the row be unlinked the same way
                        // as any other.
                        stripHead.Next = strips[rowOffset + placed.Strips[i].Level];
                        previous = stripHead;
                        next = stripHead.Next;
                        // Scanning stops at the first strip whose Level reaches levelLimit. Strips
                        // after it are left untouched even if they overlap.
                        while ((next != null) && (next.Level < levelLimit))
                        {
                            if (next.Range[1] < pos[0])
                            {
                                previous = next;
                                next = next.Next;
                                continue;
                            }
                            if (next.Range[0] > pos[1])
                            {
                                break;
                            }
                            next.Level = newLevel;
                            // A strip lying within pos2 is unlinked. One that starts inside but
                            // runs past it keeps only the part after pos[1].
                            if (pos2[0] <= next.Range[0])
                            {
                                if (next.Range[1] <= pos2[1])
                                {
                                    previous.Next = next.Next;
                                    next = null;
                                }
                                else
                                    next.Range[0] = pos[1] + 1;
                            }
                            else
                            {
                                // Example: a row strip [0..9] with pos = [3..5] and margin 0 is
                                // split. The new strip is [6..9] and copies Rank, Marked and
                                // Level, and the original becomes [0..2].
                                if (next.Range[1] >= pos2[1])
                                {
                                    oldNext = new Strip();
                                    oldNext.Next = next.Next;
                                    next.Next = oldNext;
                                    oldNext.Range[0] = pos[1] + 1;
                                    oldNext.Range[1] = next.Range[1];
                                    oldNext.Rank = next.Rank;
                                    oldNext.Marked = next.Marked;
                                    oldNext.Level = next.Level;
                                }
                                next.Range[1] = pos[0] - 1;
                            }
                            // Reading the strip again through previous moves past an unlinked
                            // strip. A trimmed strip now ends before pos[0] and is skipped, or
                            // starts after pos[1] and ends the loop, so the loop always advances.
                            next = previous.Next;
                        }
                        // Writes back the row head, which changes when the first strip was
                        // removed.
                        strips[rowOffset + placed.Strips[i].Level] = stripHead.Next;
                    }
                }
            }
            // Row indices turn into evaluation indices by subtracting 2. The range runs up to but
            // not including rowOffset + placed.Slot - 2.
            UpdateEvaluations(rowOffset - 2, rowOffset + placed.Slot - 2, levelLimit);
        }

        private void UpdateEvaluations(int first, int last, int levelLimit)
        {
            // A state made with the empty constructor and never loaded has no evaluations to
            // refresh.
            if (evaluations == null) return;
            // Clamping keeps the range inside the evaluations, so offsets reaching past either
            // edge of the panel are cut off rather than failing.
            if (first < 0)
            {
                first = 0;
            }
            if (last > stripCount)
            {
                last = stripCount;
            }
            while (first < last)
            {
                evaluations[first].MaxLength = 0;
                evaluations[first].TotalLength = 0;
                Strip s = strips[first + 2];
                // Unlike LoadStrips, this count stops at the first strip whose Level reaches
                // levelLimit.
                while ((s != null) && (s.Level < levelLimit))
                {
                    int len = s.Range[1] - s.Range[0] + 1;
                    if (evaluations[first].MaxLength < len)
                    {
                        evaluations[first].MaxLength = len;
                    }
                    evaluations[first].TotalLength += len;
                    s = s.Next;
                }
                first++;
            }
        }
    }
}
