/*
 * Computes the column offsets at which a multi-row item can sit on the sheet grid. Each
 * FeasibleStrip is one interval of allowed offsets in a sorted linked list. CreateFeasibleStrips
 * starts from one unbounded interval, and for each of the item's strips IntersectStrips narrows
 * the list against the free strips of the matching row. Each new list is built after the shared
 * static Sentinel. CanPlace runs the same narrowing but only reports whether any offset survives.
 */
using RhinoNestKernel.Kernel.Nesting;
using System;

namespace RhinoNestKernel.Kernel.Sheet
{
	public class FeasibleStrip
	{
		/// <summary>
		/// Shared dummy head. Each IntersectStrips call rebuilds the list after it, so
		/// GetFirstStrip returns the latest result.
		/// </summary>
		internal static FeasibleStrip Sentinel;

		internal long Weight;

		internal long Width;

		internal long Extent;

		/// <summary>
		/// Inclusive lowest and highest offset; a new node covers the whole int range.
		/// </summary>
		internal int[] Bounds;

		internal FeasibleStrip Next;

		internal FeasibleStrip()
		{
			Bounds = new int[2];
			Bounds[0] = int.MinValue;
			Bounds[1] = int.MaxValue;
			Width = 0L;
			Weight = 0L;
			Next = null;
		}

		internal static FeasibleStrip GetSentinel()
		{
			return Sentinel;
		}

		internal static FeasibleStrip GetFirstStrip()
		{
			return Sentinel.Next;
		}

		private static FeasibleStrip AppendIntersection(FeasibleStrip tail, FeasibleStrip source, int[] bounds)
		{
			tail.Next = new FeasibleStrip();
			tail = tail.Next;
			// Keeps only the overlap: candidate [5,12] and offsets [8,15] give [8,12].
			tail.Bounds[0] = ((source.Bounds[0] > bounds[0]) ? source.Bounds[0] : bounds[0]);
			tail.Bounds[1] = ((source.Bounds[1] < bounds[1]) ? source.Bounds[1] : bounds[1]);
			return tail;
		}

		internal static FeasibleStrip IntersectStrips(ref FeasibleStrip candidates, Strip rowStrips, Strip shape, int levelLimit)
		{
			if (Sentinel == null)
			{
				Sentinel = new FeasibleStrip();
			}
			FeasibleStrip tail = GetSentinel();
			FeasibleStrip candidate = candidates;
			Strip current = rowStrips;
			int shapeWidth = shape.Range[1] - shape.Range[0];
			int[] offsets = new int[2];
			while (current != null && current.Level < levelLimit)
			{
				// Skips strips whose Rank or Marked is below the shape's or that are narrower than
				// the shape. Both lists are walked in ascending order, so neither pointer moves
				// back.
				if (current.Rank < shape.Rank || current.Marked < shape.Marked || current.Range[1] - current.Range[0] < shapeWidth)
				{
					current = current.Next;
					continue;
				}
				// These are the offsets that keep the shape inside this strip: shape range [2,5]
				// in strip [10,20] gives offsets 8 through 15.
				offsets[0] = current.Range[0] - shape.Range[0];
				// Drops candidates that end before the lowest usable offset; once they run out, no
				// later strip can overlap.
				while (candidate.Bounds[1] < offsets[0])
				{
					candidate = candidate.Next;
					if (candidate == null)
					{
						break;
					}
				}
				if (candidate == null)
				{
					break;
				}
				offsets[1] = current.Range[1] - shape.Range[1];
				if (offsets[1] >= candidate.Bounds[0])
				{
					while (candidate != null && candidate.Bounds[1] <= offsets[1])
					{
						tail = AppendIntersection(tail, candidate, offsets);
						candidate = candidate.Next;
					}
					if (candidate == null)
					{
						break;
					}
					// Candidates ending inside this strip's offsets are used up and consumed. A
					// candidate reaching past offsets[1] is clipped but not advanced, so the next
					// row strip can overlap it too.
					if (candidate.Bounds[0] <= offsets[1])
					{
						tail = AppendIntersection(tail, candidate, offsets);
					}
				}
				current = current.Next;
			}
			// Ends the new list and empties the old candidates reference. The caller gets the new
			// head, which is null when no overlap remains.
			tail.Next = null;
			ClearStrips(ref candidates);
			return GetFirstStrip();
		}

		internal static FeasibleStrip CreateFeasibleStrips(MObject item, int row, int levelLimit)
		{
			if (ValuesRhinoNest.Values.Evaluators != null && item.Evaluations != null)
			{
				for (int i = 0; i < item.Slot; i++)
				{
					// Evaluator entry i + row - 2 holds the free totals of table row i + row,
					// matching the two empty leading slots in ValuesRhinoNest.Strips. A row whose
					// total or longest free length is below the item's need rejects it before any
					// list work.
					int evaluatorIndex = i + row - 2;
					if (evaluatorIndex < 0 || (ValuesRhinoNest.Values.Evaluators[evaluatorIndex].TotalLength < item.Evaluations[i].TotalLength || ValuesRhinoNest.Values.Evaluators[evaluatorIndex].MaxLength < item.Evaluations[i].MaxLength))
					{
						return null;
					}
				}
			}
			FeasibleStrip result = new FeasibleStrip();
			for (int j = 0; j < item.StripCount; j++)
			{
				// The item's strip at a given Level lies in table row row + Level.
				int rowIndex = row + item.Strips[j].Level;
				if (rowIndex < 1 || rowIndex > ValuesRhinoNest.BestIndex + 1)
				{
					ClearStrips(ref result);
					return null;
				}
				// Stops at the first empty intersection, leaving result null.
				if ((result = IntersectStrips(ref result, ValuesRhinoNest.Strips[rowIndex], item.Strips[j], levelLimit)) == null)
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Makes the same checks as CreateFeasibleStrips but returns only whether any offset
		/// survives.
		/// </summary>
		internal static bool CanPlace(MObject item, int row, int levelLimit)
		{
			if (ValuesRhinoNest.Values.Evaluators != null && item.Evaluations != null)
			{
				for (int i = 0; i < item.Slot; i++)
				{
					int evaluatorIndex = i + row - 2;
					if (evaluatorIndex < 0 || ValuesRhinoNest.Values.Evaluators[evaluatorIndex].TotalLength < item.Evaluations[i].TotalLength || ValuesRhinoNest.Values.Evaluators[evaluatorIndex].MaxLength < item.Evaluations[i].MaxLength)
					{
						return false;
					}
				}
			}
			FeasibleStrip result = new FeasibleStrip();
			for (int j = 0; j < item.StripCount; j++)
			{
				int rowIndex = row + item.Strips[j].Level;
				if (rowIndex < 1 || rowIndex > ValuesRhinoNest.BestIndex + 1)
				{
					return false;
				}
				if ((result = IntersectStrips(ref result, ValuesRhinoNest.Strips[rowIndex], item.Strips[j], levelLimit)) == null)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Walks to the end of the list and leaves the caller's reference null; the nodes
		/// themselves are not changed.
		/// </summary>
		internal static void ClearStrips(ref FeasibleStrip strips)
		{
			FeasibleStrip current = strips;
			while (current != null)
			{
				strips = current.Next;
				current = strips;
			}
		}
	}
}
