/*
 * Builds the orderings of part indices that the nesting run places, kept in shared static state on
 * ValuesRhinoNest.Values. Initialize must run first, because it drops unusable objects and
 * allocates CellsX, CellsY and the six StripSlots rankings. NextPermutation yields up to six
 * ranking-based orderings in turn, while Mutate makes random local shuffles of CellsX. Both then
 * pass CellsY through SortByWeight, so heavier objects come first and ties keep the order just
 * built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace RhinoNestKernel.Kernel.Nesting
{
	public static class Permutation
	{
		/// <summary>
		/// Sizes the working arrays from RemainingObjects; CellX becomes the total copy count
		/// across all kept objects.
		/// </summary>
		internal static void Initialize()
		{
			ValuesRhinoNest.Values.CellX = 0;
			ValuesRhinoNest.Values.RowCount = ValuesRhinoNest.RemainingObjects.Count;
			int k = 0;
			
			for (; k < ValuesRhinoNest.Values.RowCount; k++)
			{
				MObject obj = ValuesRhinoNest.RemainingObjects[k];
				if (obj.SheetId >= 1)
				{
					// Each object contributes Flag / SheetId copies, e.g. Flag 6 and SheetId 2 add
					// 3 cells.
					ValuesRhinoNest.Values.CellX += (obj.Flag / obj.SheetId);
				}
				else
				{
					// Objects whose SheetId is below 1 are removed; k is stepped back so the
					// element shifted into slot k is still visited.
					ValuesRhinoNest.RemainingObjects.RemoveAt(k);
					ValuesRhinoNest.Values.RowCount--;
					k--;
				}
			}
			ValuesRhinoNest.Values.CellsX = new List<int>(ValuesRhinoNest.Values.CellX);
			k = 0;
			
			for (; k < ValuesRhinoNest.Values.CellX; k++)
			{
				ValuesRhinoNest.Values.CellsX.Add(0);
			}
			ValuesRhinoNest.Values.CellsY = new List<int>(ValuesRhinoNest.Values.CellX);
			k = 0;
			
			for (; k < ValuesRhinoNest.Values.CellX; k++)
			{
				ValuesRhinoNest.Values.CellsY.Add(0);
			}
			k = 0;
			
			for (; k < 6; k++)
			{
				// Each of the six rankings gets RowCount + 1 default slots; ComputeSlotDistances
				// later overwrites the first RowCount.
				ValuesRhinoNest.Values.StripSlots[k] = new List<ValuesRhinoNest.PlacementSlot>(ValuesRhinoNest.Values.RowCount + 1);
				for (int j = 0; j < ValuesRhinoNest.Values.RowCount + 1; j++)
				{
					ValuesRhinoNest.Values.StripSlots[k].Add(default(ValuesRhinoNest.PlacementSlot));
				}
			}
		}
		/// <summary>
		/// CellsY holds indices into RemainingObjects. This bubble sort swaps only on a strictly
		/// lower weight, so it orders by descending Weight and keeps equal-weight indices in their
		/// prior order.
		/// </summary>
		internal static void SortByWeight()
		{
			bool flag = true;
			int l = 0;
			
			while (flag)
			{
				flag = false;
				l = 0;
				for (; l < ValuesRhinoNest.Values.CellX - 1; l++)
				{
					if (ValuesRhinoNest.RemainingObjects[ValuesRhinoNest.Values.CellsY[l]].Weight < ValuesRhinoNest.RemainingObjects[ValuesRhinoNest.Values.CellsY[l + 1]].Weight)
					{
						int temp = ValuesRhinoNest.Values.CellsY[l];
						ValuesRhinoNest.Values.CellsY[l] = ValuesRhinoNest.Values.CellsY[l + 1];
						ValuesRhinoNest.Values.CellsY[l + 1] = temp;
						flag = true;
					}
				}
			}
			Trace.TraceInformation(App.Rendering.StringTable.ReadString(4128));
			Trace.Indent();
			
			for (int k = 0; k < ValuesRhinoNest.Values.CellX; k++)
			{
				Trace.TraceInformation(App.Rendering.StringTable.ReadString(4145), new object[]
				{
                    ValuesRhinoNest.Values.CellsY[k]
				});
			}
			Trace.Unindent();
		}
		/// <summary>
		/// Returns 1 after writing the next distinct ordering into CellsY, or 0 once all six
		/// rankings are used. GridY is the next ranking to try and persists between calls; it
		/// resets only when ColumnCount is 0.
		/// </summary>
		internal static int NextPermutation()
		{
            if (ValuesRhinoNest.Values.ColumnCount == 0)
			{
				ValuesRhinoNest.Values.GridY = 0;
			}
			
			while (ValuesRhinoNest.Values.GridY < 6)
			{
				Permutation.ComputeSlotDistances(ValuesRhinoNest.Values.GridY);
				int i = 1;
				
				// Bubble sort of this ranking's slots by descending Distance, repeated until a
				// pass makes no swap.
				while (i != 0)
				{
					int k = 0;
					i = 0;
					
					for (; k < ValuesRhinoNest.Values.RowCount - 1; k++)
					{
						if (ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][k].Distance < ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][k + 1].Distance)
						{
							ValuesRhinoNest.PlacementSlot temp = ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][k];
							ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][k] = ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][k + 1];
							ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][k + 1] = temp;
							i = 1;
						}
					}
				}
				int previous = 0;
				
				// Compares the sorted index sequence (Repeats) with every earlier ranking. A full
				// match means this ranking would repeat an earlier ordering, so it is skipped.
				for (; previous < ValuesRhinoNest.Values.GridY; previous++)
				{
					int l = 0;
					for (; l < ValuesRhinoNest.Values.RowCount; l++)
					{
						if (ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][l].Repeats != ValuesRhinoNest.Values.StripSlots[previous][l].Repeats)
						{
							break;
						}
					}
					if (l == ValuesRhinoNest.Values.RowCount)
					{
						break;
					}
				}
				// No earlier ranking matched, so this one is used.
				if (previous == ValuesRhinoNest.Values.GridY)
				{
					break;
				}
				ValuesRhinoNest.Values.GridY++;
			}
			if (ValuesRhinoNest.Values.GridY == 6)
			{
				return 0;
			}
			int row = 0;
			int index = 0;
			int start = 0;
			// Expands the ranking into CellsY: each object index is written Flag / SheetId times
			// in a row. For example, ranked objects 2 then 0 with 2 and 1 copies give 2, 2, 0.
			for (; row < ValuesRhinoNest.Values.RowCount; row++)
			{
				index = start;
				
				while (index < start + ValuesRhinoNest.RemainingObjects[ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][row].Repeats].Flag / ValuesRhinoNest.RemainingObjects[ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][row].Repeats].SheetId)
				{
					ValuesRhinoNest.Values.CellsY[index] = ValuesRhinoNest.Values.StripSlots[ValuesRhinoNest.Values.GridY][row].Repeats;
					index++;
				}
				start = index;
			}
			Permutation.SortByWeight();
			// Advances past the ranking just used, so the next call starts at the following one.
			ValuesRhinoNest.Values.GridY++;
			return 1;
		}
		/// <summary>
		/// Fills StripSlots[mode] with one slot per object, storing that object's score and its
		/// index i. An odd mode keeps the largest value along the object's Next chain, and an even
		/// mode keeps the smallest.
		/// </summary>
		internal static void ComputeSlotDistances(int mode)
		{
			double value = 0.0;
			for (int i = 0; i < ValuesRhinoNest.Values.RowCount; i++)
			{
				// The start is 0 for a maximum, or double.MaxValue so that any computed value
				// replaces it for a minimum.
				double best = (double)((mode % 2 > 0) ? 0 : 1.7976931348623157E+308);
				for (MObject obj = ValuesRhinoNest.RemainingObjects[i]; obj != null; obj = obj.Next)
				{
					// mode / 2 picks the formula. For example, mode 4 uses case 2, the larger of
					// CellWidth*Slot and CellHeight*Priority, minimised over the chain.
					switch (mode / 2)
					{
					case 0:
						value = Math.Sqrt((double)obj.Score) * (double)(obj.Slot * ValuesRhinoNest.CellWidth + obj.Priority * ValuesRhinoNest.CellHeight);
						break;
					case 1:
						value = (double)obj.Score;
						break;
					case 2:
						value = (double)((ValuesRhinoNest.CellWidth * (double)obj.Slot <= ValuesRhinoNest.CellHeight * (double)obj.Priority) ? (ValuesRhinoNest.CellHeight * (double)obj.Priority) : (ValuesRhinoNest.CellWidth * (double)obj.Slot));
						break;
					case 3:
						value = (double)(obj.Slot * ValuesRhinoNest.CellWidth + obj.Priority * ValuesRhinoNest.CellHeight);
						break;
					case 4:
						value = (double)(obj.Slot * obj.Priority);
						break;
					case 5:
						value = (double)obj.Score * ValuesRhinoNest.CellWidth * ValuesRhinoNest.CellHeight + ValuesRhinoNest.CellWidth * ValuesRhinoNest.CellWidth * (double)obj.Slot * (double)obj.Slot + ValuesRhinoNest.CellHeight * ValuesRhinoNest.CellHeight * (double)obj.Priority * (double)obj.Priority;
						break;
					case 6:
						value = (double)(obj.Score * obj.Slot * obj.Priority);
						break;
					case 7:
						value = (double)obj.Score * ValuesRhinoNest.CellWidth * ValuesRhinoNest.CellHeight + ValuesRhinoNest.CellWidth * (double)obj.Slot * ValuesRhinoNest.CellHeight * (double)obj.Priority;
						break;
					case 8:
						value = ValuesRhinoNest.CellWidth * ValuesRhinoNest.CellWidth * (double)obj.Slot * (double)obj.Slot + ValuesRhinoNest.CellHeight * ValuesRhinoNest.CellHeight * (double)obj.Priority * (double)obj.Priority;
						break;
					case 9:
						value = (double)((ValuesRhinoNest.CellWidth * (double)obj.Slot <= ValuesRhinoNest.CellHeight * (double)obj.Priority) ? (Math.Sqrt((double)obj.Score) * ValuesRhinoNest.CellHeight * (double)obj.Priority) : (Math.Sqrt((double)obj.Score) * ValuesRhinoNest.CellWidth * (double)obj.Slot));
						break;
					case 10:
						value = Math.Sqrt((double)obj.Score * ValuesRhinoNest.CellWidth * ValuesRhinoNest.CellHeight) + (double)obj.Slot * ValuesRhinoNest.CellWidth + (double)obj.Priority * ValuesRhinoNest.CellHeight;
						break;
					case 11:
						value = Math.Sqrt((double)obj.Score) + Math.Sqrt((double)obj.Slot * (double)obj.Priority);
						break;
					case 12:
						value = (double)((ValuesRhinoNest.CellWidth * (double)obj.Slot >= ValuesRhinoNest.CellHeight * (double)obj.Priority) ? (ValuesRhinoNest.CellHeight * (double)obj.Priority) : (ValuesRhinoNest.CellWidth * (double)obj.Slot));
						break;
					case 13:
						value = (((double)obj.Slot * ValuesRhinoNest.CellWidth > (double)obj.Priority * ValuesRhinoNest.CellHeight) ? (Math.Sqrt((double)obj.Score * ValuesRhinoNest.CellWidth * ValuesRhinoNest.CellHeight) + (double)obj.Slot * ValuesRhinoNest.CellWidth) : (Math.Sqrt((double)obj.Score * ValuesRhinoNest.CellWidth * ValuesRhinoNest.CellHeight) + (double)obj.Priority * ValuesRhinoNest.CellHeight));
						break;
					}
					if (mode % 2 > 0)
					{
						if (best < value)
						{
							best = value;
						}
					}
					else
					{
						if (best > value)
						{
							best = value;
						}
					}
				}
				// The stored index i is what NextPermutation later reads back as Repeats to index
				// RemainingObjects.
				ValuesRhinoNest.Values.StripSlots[mode][i] = new ValuesRhinoNest.PlacementSlot(best, i);
			}
		}
		/// <summary>
		/// Rebuilds CellsY from CellsX with random nearby swaps, then reorders it by weight.
		/// </summary>
		internal static void Mutate()
		{
			// CellY is the swap window width. The division is integer, so CellX 10 and RowCount 4
			// give 50 / 4 = 12, plus 0.5, truncated back to 12.
			ValuesRhinoNest.Values.CellY = (int)(5 * ValuesRhinoNest.Values.CellX / ValuesRhinoNest.Values.RowCount + 0.5);
			// Half the time, a random count from 1 to RowCount scales the window instead, e.g.
			// count 2 gives 4*2*10/4 = 20.
			if (ValuesRhinoNest.Values.RandomSource.Next(0, 2) != 0)
			{
				int count = ValuesRhinoNest.Values.RandomSource.Next(0, ValuesRhinoNest.Values.RowCount) + 1;
				ValuesRhinoNest.Values.CellY = (int)(4 * count * ValuesRhinoNest.Values.CellX / ValuesRhinoNest.Values.RowCount + 0.5);
			}
			for (int k = 0; k < ValuesRhinoNest.Values.CellX; k++)
			{
				ValuesRhinoNest.Values.CellsY[k] = ValuesRhinoNest.Values.CellsX[k];
			}
			// A single cell has nothing to swap with.
			if (ValuesRhinoNest.Values.CellX == 1)
			{
				return;
			}
			for (int k = 0; k < ValuesRhinoNest.Values.CellX; k++)
			{
				int r = ValuesRhinoNest.Values.RandomSource.Next(0, 3);
				// Next(0, 3) returns 0 with probability one third, so about a third of the
				// positions are swapped.
				if (r <= 0)
				{
					r = ValuesRhinoNest.Values.RandomSource.Next(0, ValuesRhinoNest.Values.CellY);
					// The target lies within roughly half a window on either side of k. With k 3
					// and CellY 4, r 0 gives 1 and r 3 gives 4; results are clamped to the list
					// bounds.
					int target = (int)((double)(r + k) - 0.5 * (double)ValuesRhinoNest.Values.CellY);
					
					if (target < 0)
					{
						target = 0;
					}
					if (target >= ValuesRhinoNest.Values.CellX)
					{
						target = ValuesRhinoNest.Values.CellX - 1;
					}
					int temp = ValuesRhinoNest.Values.CellsY[target];
					ValuesRhinoNest.Values.CellsY[target] = ValuesRhinoNest.Values.CellsY[k];
					ValuesRhinoNest.Values.CellsY[k] = temp;
				}
			}
			// The weight sort runs last, so the random swaps only change order among equal-weight
			// entries.
			Permutation.SortByWeight();
		}
	}
}
