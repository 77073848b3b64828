/*
 * Chooses a rotation angle, and for some criteria an offset, for each part before nesting. It then
 * turns the parts into chains of candidate placements and keeps those that fit the current strips.
 * TryNestBatch and TryNestBatchCompact consume the part list after head. For each part,
 * ComputeRotationAngles calls ProcessNestingObject, which splits the part's Criterion into a
 * primary and a secondary code and runs either a bounding-box scan (codes 1 to 4) or
 * FindBestPlacement (codes 5 and up). FindBestPlacement fills the shared rotation table through
 * CollectHullSides, builds feasible strips, and scores each column and strip with ScanStrips and
 * EvaluateCandidate. All steps share state in ValuesRhinoNest, and FindBestPlacement reads the
 * ScoreA and ScoreB values that SetSheetSize writes.
 */
namespace RhinoNestKernel.Kernel.Nesting
{
	using RhinoNestKernel.Kernel.Items;
	using RhinoNestKernel.Kernel.Sheet;
	using RhinoNestKernel.Nesting;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Keeps no state of its own apart from the cancel event; every method reads and writes the
	/// shared ValuesRhinoNest values, so results depend on the order of calls.
	/// </summary>
	public static class Optimization
	{
		// Events
		public static event EventHandler<RhinoNestEventArgs> CanceledByUser;

		// Methods
		internal static void SetSheetSize(double width, double height)
		{
			// ScoreA holds the sheet width and ScoreB half of it; FindBestPlacement recenters the
			// part on ScoreB and sweeps over ScoreA.
			ValuesRhinoNest.ScoreA = width;
			ValuesRhinoNest.PrevWidth = height;
			ValuesRhinoNest.ScoreB = 0.5 * width;
			// Width 100 and height 300 give ScoreB 50 and ScoreC 250.
			ValuesRhinoNest.ScoreC = height - ValuesRhinoNest.ScoreB;
			// Adding 0.99 before truncating rounds the cell count up for fractions above 0.01:
			// width 100 and CellHeight 30 give 3.33 + 0.99 = 4.32, so 4.
			ValuesRhinoNest.LastState = (int) ((ValuesRhinoNest.ScoreA / ValuesRhinoNest.CellHeight) + 0.99);
		}

		/// <summary>
		/// Scores rotation slot index at point (x, y) under the criterion. When the score is
		/// strictly lower than bestValue, it stores score, slot and y and returns 1; otherwise it
		/// returns 0 and changes nothing. fits is only ever raised to 1 here, so callers start it
		/// at 0.
		/// </summary>
		internal static int EvaluateCandidate(int criterion, int index, ref double bestValue, ref int bestIndex, double x, double y, ref double bestY, int reservedA, int reservedB, ref int fits)
		{
			double value = 0.0;
			double dx = 0.0;
			double dy = 0.0;
			double limit = double.MaxValue;
			// Criteria 1 to 4 score the rotated bounding box alone; from 5 up the point is turned
			// by the slot's sin and cos, giving its coordinates in the part's rotated frame.
			if (criterion > 4)
			{
				dx = (x * ValuesRhinoNest.Values.MaterialValues[index].Cos) - (y * ValuesRhinoNest.Values.MaterialValues[index].Sin);
				dy = (x * ValuesRhinoNest.Values.MaterialValues[index].Sin) + (y * ValuesRhinoNest.Values.MaterialValues[index].Cos);
				if (criterion > 6)
				{
					// Within the branch above, this holds for 7, 8 and 13 and up, and adds the box
					// shift CollectHullSides stored for the slot; 9 to 12 use the plain turned
					// point.
					if ((criterion < 9) || (criterion > 12))
					{
						dx += ValuesRhinoNest.Values.MaterialValues[index].DeltaMaxX + ValuesRhinoNest.Values.MaterialValues[index].DeltaMinX;
						dy += ValuesRhinoNest.Values.MaterialValues[index].DeltaMaxY + ValuesRhinoNest.Values.MaterialValues[index].DeltaMinY;
					}
				}
				// Only the size of each offset counts, so a point and its mirror across an axis
				// score alike.
				if (dx < 0.0)
				{
					dx = -dx;
				}
				if (dy < 0.0)
				{
					dy = -dy;
				}
			}
			// Criteria outside 1 to 14 match no case and score 0.
			switch (criterion)
			{
				case 1:
					value = ValuesRhinoNest.Values.MaterialValues[index].Width;
					break;

				case 2:
					value = ValuesRhinoNest.Values.MaterialValues[index].Height;
					break;

				case 3:
					value = ValuesRhinoNest.Values.MaterialValues[index].Width + ValuesRhinoNest.Values.MaterialValues[index].Height;
					break;

				case 4:
					value = ValuesRhinoNest.Values.MaterialValues[index].Width * ValuesRhinoNest.Values.MaterialValues[index].Height;
					break;

				// A 10 by 4 box with dx 3 and dy 2 gives limit 14 and value 19; limit then becomes
				// 28 times MaxHeight for the fits test.
				case 5:
				case 7:
				case 11:
				case 13:
					limit = ValuesRhinoNest.Values.MaterialValues[index].Width + ValuesRhinoNest.Values.MaterialValues[index].Height;
					value = (limit + dx) + dy;
					limit *= 2.0 * ValuesRhinoNest.MaxHeight;
					break;

				// The same 10 by 4 box with dx 3 and dy 2 gives 13 * 6 = 78, against a limit of 80
				// times MaxHeight.
				case 6:
				case 8:
				case 12:
				case 14:
					limit = (ValuesRhinoNest.Values.MaterialValues[index].Width * ValuesRhinoNest.Values.MaterialValues[index].Height) * 2.0 * ValuesRhinoNest.MaxHeight;
					value = (ValuesRhinoNest.Values.MaterialValues[index].Width + dx) * (ValuesRhinoNest.Values.MaterialValues[index].Height + dy);
					break;

				// limit stays at double.MaxValue here, so any improving point sets fits.
				case 9:
				case 10:
					value = (dx * dx) + (dy * dy);
					break;
			}
			// Ties keep the earlier candidate, since only a strictly lower value replaces
			// bestValue.
			if (bestValue <= value)
			{
				return 0;
			}
			// fits is never cleared, so it stays 1 even if a later improvement exceeds its limit.
			if (limit >= value)
			{
				fits = 1;
			}
			bestValue = value;
			bestIndex = index;
			bestY = y;
			return 1;
		}

		/// <summary>
		/// Moves source into target at the found offset. For criteria 7, 8, 13 and 14 the source is
		/// turned by a half turn and target.Status is set to 1; otherwise it is turned by 0. Both
		/// are recentered, and the turned result is appended to target, translated by offsetX and
		/// offsetY.
		/// </summary>
		internal static void PlaceObject(NestingObject source, NestingObject target, double offsetX, double offsetY, int criterion)
		{
			NestingObject rotated;
			if (((criterion == 7) || (criterion == 8)) || ((criterion == 13) || (criterion == 14)))
			{
				target.Status = 1;
				rotated = NestingObject.Rotate(source, 3.141592025756836);
			}
			else
			{
				rotated = NestingObject.Rotate(source, 0.0);
			}
			NestingObject.Recenter(rotated, 0.0);
			NestingObject.Recenter(target, 0.0);
			// Slot 0 of Origin and Position keeps target's own offsets, and slot 1 the turned
			// source's offsets less the placement offset, both taken after recentering.
			target.Origin[0] = target.OffsetX;
			target.Position[0] = target.OffsetY;
			target.Origin[1] = rotated.OffsetX - offsetX;
			target.Position[1] = rotated.OffsetY - offsetY;
			NestingObject.AppendTranslated(target, rotated, offsetX, offsetY, 0.0, 1);
			target.Layer = 2;
			// Tests the part's own combined Criterion code, not the criterion argument.
			if ((target.Criterion == 9) || (target.Criterion == 10))
			{
				target.Orientation = 0;
			}
			// The offsets are cleared now that Origin and Position hold their values.
			target.OffsetX = 0.0;
			target.OffsetY = 0.0;
			rotated.Breakpoints = null;
			rotated = null;
		}

		/// <summary>
		/// Fills the shared rotation table MaterialValues from slot 0, one slot per angle from
		/// startAngle to endAngle in steps of Values.Weight, and returns the number of slots
		/// filled. Each slot gets the outline's bounding-box width and height at that angle, plus
		/// the angle's sin and cos.
		/// </summary>
		internal static int CollectHullSides(NestingObject obj, double startAngle, double endAngle)
		{
			int count = 0;
			Side firstSide = new Side();
			double minX = 0.0;
			double minY = 0.0;
			double maxX = 0.0;
			double maxY = 0.0;
			double sideMinX = 0.0;
			double sideMaxX = 0.0;
			double sideMinY = 0.0;
			double sideMaxY = 0.0;
			double angle = startAngle;
			while (angle <= endAngle)
			{
				// The table size caps the slot count, which also ends the loop if Weight is zero.
				// Weight 0.5 over 0 to pi gives angles 0, 0.5 … 3.0, so 7 slots.
				if (count > (ValuesRhinoNest.Values.MaterialValues.Count - 1))
				{
					break;
				}
				double sin = Math.Sin(angle);
				double cos = Math.Cos(angle);
				Side.GetBounds(obj.Outline.Next, ref minX, ref minY, ref maxX, ref maxY, sin, cos);
				ValuesRhinoNest.Values.MaterialValues[count].Width = maxX - minX;
				ValuesRhinoNest.Values.MaterialValues[count].Height = maxY - minY;
				ValuesRhinoNest.Values.MaterialValues[count].Sin = sin;
				ValuesRhinoNest.Values.MaterialValues[count].Cos = cos;
				// Tests the combined Criterion, so any part whose code is above 4 gets box shifts,
				// even with primary 0.
				if (obj.Criterion > 4)
				{
					if (count > 0)
					{
						Side.GetBounds(firstSide, ref sideMinX, ref sideMinY, ref sideMaxX, ref sideMaxY, sin, cos);
						ValuesRhinoNest.Values.MaterialValues[count].DeltaMinX = sideMinX - minX;
						ValuesRhinoNest.Values.MaterialValues[count].DeltaMinY = sideMinY - minY;
						ValuesRhinoNest.Values.MaterialValues[count].DeltaMaxX = sideMaxX - maxX;
						ValuesRhinoNest.Values.MaterialValues[count].DeltaMaxY = sideMaxY - maxY;
					}
					else
					{
						// The first angle's box is kept as a side. Each later slot records how far
						// that box, under the slot's sin and cos, sticks out past the part's own
						// box; slot 0 has no shift.
						firstSide = Side.FromSegment(minX, minY, maxX, maxY);
						ValuesRhinoNest.Values.MaterialValues[count].DeltaMinX = 0.0;
						ValuesRhinoNest.Values.MaterialValues[count].DeltaMinY = 0.0;
						ValuesRhinoNest.Values.MaterialValues[count].DeltaMaxX = 0.0;
						ValuesRhinoNest.Values.MaterialValues[count].DeltaMaxY = 0.0;
					}
				}
				angle += ValuesRhinoNest.Values.Weight;
				count++;
			}
			while (firstSide != null)
			{
				firstSide = firstSide.Next;
			}
			return count;
		}

		/// <summary>
		/// Tests candidate y positions in the interval (lower, upper) at column x for every stored
		/// rotation and returns the best rotation index, or -1. The strip bounds themselves are
		/// tried only where they meet the placed part: lower when previousStrip is null, which
		/// callers pass for all but a column's first strip, and upper when a next strip exists.
		/// </summary>
		internal static int ScanStrips(int count, int criterion, double x, double lower, double upper, ref double bestValue, ref double bestY, FeasibleStrip nextStrip, FeasibleStrip previousStrip, ref int fits)
		{
			int bestIndex = -1;
			double y;
			for (int i = 0; i < count; i++)
			{
				// Sum criteria try the strip ends and the y values at which dx and dy, each with
				// the slot's box shift, become zero. For 7 and 13 these are the kinks of the
				// piecewise-linear |dx| + |dy|, so the lowest point of a strip is among them.
				if ((criterion == 5) || (criterion == 7) || (criterion == 11) || (criterion == 13))
				{
					if (previousStrip == null)
					{
						EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, lower, ref bestY, 0, 0, ref fits);
					}
					if (nextStrip != null)
					{
						EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, upper, ref bestY, 0, 0, ref fits);
					}
					// The thresholds skip lines that never cross zero: at sin 0, dx equals x times
					// cos whatever y is.
					if (Math.Abs(ValuesRhinoNest.Values.MaterialValues[i].Sin) > 1E-08)
					{
						y = (ValuesRhinoNest.Values.MaterialValues[i].DeltaMaxX + ValuesRhinoNest.Values.MaterialValues[i].DeltaMinX + (x * ValuesRhinoNest.Values.MaterialValues[i].Cos)) / ValuesRhinoNest.Values.MaterialValues[i].Sin;
						if ((y > lower) && (y < upper))
						{
							EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, y, ref bestY, 0, 0, ref fits);
						}
					}
					if (Math.Abs(ValuesRhinoNest.Values.MaterialValues[i].Cos) > 1E-06)
					{
						y = (-ValuesRhinoNest.Values.MaterialValues[i].DeltaMaxY - ValuesRhinoNest.Values.MaterialValues[i].DeltaMinY - (x * ValuesRhinoNest.Values.MaterialValues[i].Sin)) / ValuesRhinoNest.Values.MaterialValues[i].Cos;
						if ((y > lower) && (y < upper))
						{
							EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, y, ref bestY, 0, 0, ref fits);
						}
					}
				}
				else if (criterion > 4)
				{
					double width = ValuesRhinoNest.Values.MaterialValues[i].Width;
					double height = ValuesRhinoNest.Values.MaterialValues[i].Height;
					double shiftX = x * ValuesRhinoNest.Values.MaterialValues[i].Cos;
					double shiftY = x * ValuesRhinoNest.Values.MaterialValues[i].Sin;
					double inverseSin = -ValuesRhinoNest.Values.MaterialValues[i].Sin;
					double inverseCos = ValuesRhinoNest.Values.MaterialValues[i].Cos;
					// Distance criteria zero the box size and leave inverseSin and inverseCos as
					// -sin and cos. Each of the four candidates below then reduces to x sin cos -
					// x cos sin = 0, the point of the column nearest the origin.
					if ((criterion == 9) || (criterion == 10))
					{
						width = height = 0.0;
					}
					if ((((criterion == 6) || (criterion == 8)) || (criterion == 12)) || (criterion == 14))
					{
						shiftX += ValuesRhinoNest.Values.MaterialValues[i].DeltaMaxX + ValuesRhinoNest.Values.MaterialValues[i].DeltaMinX;
						shiftY += ValuesRhinoNest.Values.MaterialValues[i].DeltaMaxY + ValuesRhinoNest.Values.MaterialValues[i].DeltaMinY;
					}
					if ((criterion != 9) && (criterion != 10))
					{
						if (Math.Abs(inverseSin) > 0.0)
						{
							inverseSin = 0.5 / inverseSin;
						}
						else
						{
							inverseSin = 1E+09;
						}
						if (Math.Abs(inverseCos) > 0.0)
						{
							inverseCos = 0.5 / inverseCos;
						}
						else
						{
							inverseCos = 1E+09;
						}
					}
					// Four candidates come from the sign pairs of width and height; only those
					// strictly inside the strip are scored, and the ends are tried below.
					y = (inverseSin * (width - shiftX)) + (inverseCos * (height - shiftY));
					if ((y > lower) && (y < upper))
					{
						EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, y, ref bestY, 0, 0, ref fits);
					}
					y = (inverseSin * (-width - shiftX)) + (inverseCos * (-height - shiftY));
					if ((y > lower) && (y < upper))
					{
						EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, y, ref bestY, 0, 0, ref fits);
					}
					y = (inverseSin * (-width - shiftX)) + (inverseCos * (height - shiftY));
					if ((y > lower) && (y < upper))
					{
						EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, y, ref bestY, 0, 0, ref fits);
					}
					y = (inverseSin * (width - shiftX)) + (inverseCos * (-height - shiftY));
					if ((y > lower) && (y < upper))
					{
						EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, y, ref bestY, 0, 0, ref fits);
					}
					if (previousStrip == null)
					{
						EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, lower, ref bestY, 0, 0, ref fits);
					}
					if (nextStrip != null)
					{
						EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, x, upper, ref bestY, 0, 0, ref fits);
					}
				}
				else
				{
					// Criteria 1 to 4 ignore position, so every slot is scored at the origin and
					// the strip arguments have no effect.
					EvaluateCandidate(criterion, i, ref bestValue, ref bestIndex, 0.0, 0.0, ref bestY, 0, 0, ref fits);
				}
			}
			double bound = ValuesRhinoNest.Values.InitialBound;
			// For box criteria with SkipCount set, a best box whose height to width ratio reaches
			// InitialBound moves by a quarter turn of steps: Weight 0.5 gives 1.5708 / 0.5 + 0.5 =
			// 3.64, so 3 slots.
			if (((bestIndex > -1) && (ValuesRhinoNest.SkipCount > 0)) && (criterion < 5))
			{
				if ((ValuesRhinoNest.Values.MaterialValues[bestIndex].Height / ValuesRhinoNest.Values.MaterialValues[bestIndex].Width) >= bound)
				{
					bestIndex += (int) ((1.570796012878418 / ValuesRhinoNest.Values.Weight) + 0.5);
				}
			}
			// -1 means no slot beat the bestValue passed in, so callers can tell whether this call
			// improved the running best.
			return bestIndex;
		}

		/// <summary>
		/// Searches columns and feasible strips for the offset and rotation that minimise the
		/// criterion, writing offsetX, offsetY and angle (radians). It returns fits, which is 1
		/// only if an improving candidate lay within its limit. bestValue runs across all strips,
		/// so only a strip that beats every earlier one changes the outputs.
		/// </summary>
		internal static int FindBestPlacement(NestingObject obj, ref double offsetX, ref double offsetY, ref double angle, int criterion)
		{
			double bestValue = double.MaxValue;
			int fits = 0;
			MObject grid = new MObject();
			MObject target = new MObject();
			MObject mirrored = new MObject();
			new NestingObject();
			bool distanceMode = (criterion == 9) || (criterion == 10);
			// The rotation table must be filled before any ScanStrips call, because scoring reads
			// it by slot.
			int angleCount = CollectHullSides(obj, 0.0, 3.141592025756836);
			NestingObject rotated = NestingObject.Rotate(obj, 0.0);
			NestingObject.Recenter(rotated, ValuesRhinoNest.ScoreB);
			// The part is swept on the sheet grid; Analyze then sets grid.Slot and grid.Priority,
			// which fix the strip range and the column and row origin below.
			Strip.SweepNesting(rotated, ValuesRhinoNest.ScoreA, ValuesRhinoNest.ScoreB, 1, 0.0, 99999999);
			Strip.ComputeRanks();
			MObject.CopyNestingState(rotated, grid, 0.0);
			rotated.Breakpoints = null;
			Evaluate.Analyze(grid, 0);
			// Slot 4 and Priority 2, with ScoreA 100 and CellHeight 10, give BestIndex 15 and
			// StartIndex 6 + 15 + 24 = 45.
			ValuesRhinoNest.BestIndex = (grid.Slot * 3) + 3;
			ValuesRhinoNest.StartIndex = (int) ((grid.Priority * 3) + ((ValuesRhinoNest.ScoreA * 1.5) / ValuesRhinoNest.CellHeight) + 24.0);
			StripBox.BuildStrips(ValuesRhinoNest.BestIndex, ValuesRhinoNest.StartIndex);
			// Half-turn criteria build strips from a mirrored form of the grid, matching the half
			// turn PlaceObject applies.
			if ((criterion == 7) || (criterion == 8) || (criterion == 13) || (criterion == 14))
			{
				NestingObject.CopyMirrored(grid, mirrored, ValuesRhinoNest.CellWidth, ValuesRhinoNest.CellHeight);
				target = mirrored;
			}
			else
			{
				target = grid;
			}
			// startColumn and baseRow map to x 0 and y 0: a strip bound equal to baseRow gives y
			// 0.
			int startColumn = grid.Slot + 2;
			int baseRow = (int) (grid.Priority + (ValuesRhinoNest.ScoreA / ValuesRhinoNest.CellHeight) + 12.0);
			StripBox.PlaceObjectInStrips(startColumn, baseRow, grid, int.MaxValue, 0, ValuesRhinoNest.LastState);
			// With the mirrored grid, the row origin moves down by half the sheet width in cells,
			// rounded: ScoreB 50 and CellHeight 10 move it 5 rows.
			if (MObject.IsEquivalent(target, mirrored))
			{
				baseRow -= (int) ((ValuesRhinoNest.ScoreB / ValuesRhinoNest.CellHeight) + 0.5);
			}
			// Columns run from 2 to 2 * Slot + 2, so 2 to 10 for Slot 4.
			for (int column = 2; column < ((2 * grid.Slot) + 3); column++)
			{
				FeasibleStrip strips = FeasibleStrip.CreateFeasibleStrips(target, column, int.MaxValue);
				if (strips != null)
				{
					FeasibleStrip current = strips;
					for (FeasibleStrip first = current; current != null; current = current.Next)
					{
						int index;
						if (!distanceMode)
						{
							// Only the first strip in a column passes first as previous, so only that
							// strip skips its lower bound, the open bottom end of the column.
							index = ScanStrips(angleCount, criterion, (column - startColumn) * ValuesRhinoNest.CellWidth, (current.Bounds[0] - baseRow) * ValuesRhinoNest.CellHeight, (current.Bounds[1] - baseRow) * ValuesRhinoNest.CellHeight, ref bestValue, ref offsetY, current.Next, first, ref fits);
						}
						else
						{
							// Distance mode scores only slot 0, the unturned part.
							index = ScanStrips(1, criterion, (column - startColumn) * ValuesRhinoNest.CellWidth, (current.Bounds[0] - baseRow) * ValuesRhinoNest.CellHeight, (current.Bounds[1] - baseRow) * ValuesRhinoNest.CellHeight, ref bestValue, ref offsetY, current.Next, first, ref fits);
						}
						first = null;
						// index is non-negative only when this strip improved bestValue, and
						// offsetY was then written through bestY, so all three outputs come from
						// one candidate.
						if (index >= 0)
						{
							offsetX = (column - startColumn) * ValuesRhinoNest.CellWidth;
							angle = index;
						}
					}
					FeasibleStrip.ClearStrips(ref strips);
				}
			}
			ValuesRhinoNest.Strips = null;
			if (MObject.IsEquivalent(target, mirrored))
			{
				target.Strips = null;
			}
			grid.Strips = null;
			// Converts the winning slot to radians: slot 3 with Weight 0.5 gives 1.5.
			angle = angle * ValuesRhinoNest.Values.Weight;
			if (distanceMode)
			{
				// In distance mode, the square root turns bestValue into a distance, and the angle
				// is replaced by one derived from offsetY and that distance.
				bestValue = Math.Sqrt(bestValue);
				if (obj.Orientation > 1)
				{
					obj.Orientation = 1;
				}
				if (criterion == 10)
				{
					obj.Shift = bestValue;
					obj.Flip = ValuesRhinoNest.CurrentLevel;
				}
				// Clamping keeps rounding from pushing the ratio outside the range Math.Asin
				// accepts. Offset (3, 4) gives distance 5, ratio 0.8, Asin 0.927 and angle -1.5708
				// - 0.927 = -2.498.
				double ratio = offsetY / bestValue;
				if (ratio > 1.0)
				{
					ratio = 1.0;
				}
				if (ratio < -1.0)
				{
					ratio = -1.0;
				}
				if (offsetX >= 0.0)
				{
					angle = -1.570796 - Math.Asin(ratio);
				}
				else
				{
					angle = 1.570796012878418 + Math.Asin(ratio);
				}
			}
			return fits;
		}

		/// <summary>
		/// Splits Criterion into primary Criterion / 15 and secondary Criterion % 15 (82 gives 5
		/// and 7). It places the part for the primary, then finds an angle for the secondary and
		/// returns it in radians. The primary's angle is reset, so only the secondary's is
		/// returned, or 0 when there is none.
		/// </summary>
		internal static double ProcessNestingObject(NestingObject obj)
		{
			double offsetY = 0.0;
			double angle = 0.0;
			double offsetX = 0.0;
			NestingObject working;
			int placed = 0;
			int fits = 0;
			int primary = obj.Criterion / 15;
			int secondary = obj.Criterion % 15;
			// Primaries 1 to 4 work on a rotated copy so the original keeps its geometry. Its
			// results are copied back further down. The other primaries work on the part itself.
			if (!obj.AllowFlip && ((primary > 0) && (primary < 5)))
			{
				working = NestingObject.Rotate(obj, 0.0);
				working.Orientation = obj.Orientation;
				working.Kind = obj.Kind;
			}
			else
			{
				working = obj;
			}
			if (!obj.AllowFlip)
			{
				// Only primaries 0 and 5 to 8 get past this switch; any other, including 1 to 4,
				// returns 0. Primary 0 counts as placed, so the secondary step still runs.
				switch (primary)
				{
					case 0:
						placed = 1;
						break;

					case 5:
						placed = FindBestPlacement(obj, ref offsetX, ref offsetY, ref angle, 5);
						// placed is FindBestPlacement's fits flag, so PlaceObject runs only when
						// fits was raised during the search.
						if (placed != 0)
						{
							PlaceObject(obj, working, offsetX, offsetY, 5);
						}
						break;

					case 6:
						placed = FindBestPlacement(obj, ref offsetX, ref offsetY, ref angle, 6);
						if (placed != 0)
						{
							PlaceObject(obj, working, offsetX, offsetY, 6);
						}
						break;

					case 7:
						placed = FindBestPlacement(obj, ref offsetX, ref offsetY, ref angle, 7);
						if (placed != 0)
						{
							PlaceObject(obj, working, offsetX, offsetY, 7);
						}
						break;

					case 8:
						placed = FindBestPlacement(obj, ref offsetX, ref offsetY, ref angle, 8);
						if (placed != 0)
						{
							PlaceObject(obj, working, offsetX, offsetY, 8);
						}
						break;

					default:
						return 0.0;
				}
			}
			angle = 0.0;
			double best = double.MaxValue;
			// Secondary codes 1 to 4 pick a box-based rotation from a fresh table; 5 and up run a
			// full search, and only 11 to 14 also place the part onto itself.
			if ((placed != 0) && (secondary > 0))
			{
				if (secondary < 5)
				{
					angle = ScanStrips(CollectHullSides(working, 0.0, 3.141592025756836), secondary, 0.0, 0.0, 0.0, ref best, ref offsetY, null, null, ref fits) * ValuesRhinoNest.Values.Weight;
				}
				else
				{
					placed = FindBestPlacement(working, ref offsetX, ref offsetY, ref angle, secondary);
					if ((placed != 0) && (secondary > 10))
					{
						PlaceObject(working, working, offsetX, offsetY, secondary);
					}
				}
			}
			// Copies back the fields a placement may change and clears working's breakpoints; when
			// working is obj itself, this only clears obj's breakpoints.
			if ((primary > 0) && (primary < 5))
			{
				obj.Shift = working.Shift;
				obj.Orientation = working.Orientation;
				obj.Kind = working.Kind;
				obj.Flip = working.Flip;
				NestingObject.ClearBreakpoints(working);
				working = null;
			}
			// Runs when the part allows flipping, which skips the switch and leaves placed at 0,
			// or when the primary search returned no fits. It repeats the secondary step on obj
			// itself.
			if (((placed == 0) && (primary > 0)) && (secondary > 0))
			{
				if (secondary < 5)
				{
					angle = ScanStrips(CollectHullSides(obj, 0.0, 3.141592025756836), secondary, 0.0, 0.0, 0.0, ref best, ref offsetY, null, null, ref fits) * ValuesRhinoNest.Values.Weight;
				}
				else
				{
					placed = FindBestPlacement(obj, ref offsetX, ref offsetY, ref angle, secondary);
					if ((placed > 0) && (secondary > 10))
					{
						PlaceObject(obj, obj, offsetX, offsetY, secondary);
					}
				}
			}
			// The returned angle becomes the centre of the breakpoints in ComputeRotationAngles.
			return angle;
		}

		/// <summary>
		/// Consumes the linked list after head and turns each part into a chain of candidates in
		/// result. count sets how many entries the list starts with. Returns false, leaving the
		/// rest of the list in place, if a CanceledByUser handler sets Cancel.
		/// </summary>
		internal static bool TryNestBatch(NestingObject head, int count, ref List<MObject> result, bool skipFiltering = false)
		{
			NestingObject current;
			int index = -1;
			ValuesRhinoNest.Values.CurrentStrip = new Strip();
			ValuesRhinoNest.Values.CurrentStrip.Range[0] = int.MaxValue;
			ValuesRhinoNest.Values.CurrentStrip.Range[1] = int.MaxValue;
			// The rotation table gets 181 slots on first use, which caps how many angles
			// CollectHullSides can store.
			if (ValuesRhinoNest.Values.MaterialValues == null)
			{
				ValuesRhinoNest.Values.MaterialValues = new List<MObject.Mvalue>(181);
				for (int i = 0; i < 181; i++)
				{
					ValuesRhinoNest.Values.MaterialValues.Add(new MObject.Mvalue());
				}
			}
			List<MObject> objects = new List<MObject>();
			for (int i = 0; i < count; i++)
			{
				objects.Add(new MObject());
			}
			// Each pass unlinks the processed node by moving head.Next past it, so the loop ends
			// when the list is empty.
			while ((current = head.Next) != null)
			{
				RhinoNestEventArgs e = new RhinoNestEventArgs();
				EventHandler<RhinoNestEventArgs> handler = CanceledByUser;
				if (handler != null)
				{
					handler(null, e);
				}
				if (e.Cancel)
				{
					return false;
				}
				current.Breakpoints = null;
				// A negative Id ties the part to the entry just built. It is kept only if that
				// entry exists, its SheetId is not 1 and its Side equals -Id (Side 3 for Id -3);
				// otherwise the node is dropped together with the next unused result slot.
				if (current.Id < 0)
				{
					if ((index < 0) || (objects[index].SheetId == 1) || (objects[index].Side != -current.Id))
					{
						head.Next = current.Next;
						NestingObject.ClearBreakpoints(current);
						objects.RemoveAt(index + 1);
						current = null;
						continue;
					}
				}
				current.Shift = 0.0;
				current.Flip = 1;
				current.Layer = 1;
				current.Origin[0] = 0.0;
				current.Origin[1] = 0.0;
				current.Position[0] = 0.0;
				current.Position[1] = 0.0;
				int candidateCount = 0;
				// The outline is cloned before ComputeRotationAngles, which may run a placement on
				// the part, and restored at the end of the pass.
				Side side = Side.Clone(current.Outline.Next);
				ComputeRotationAngles(current);
				// ComputeRotationAngles clears Status first, so it is still 0 here only if no
				// half-turn placement set it to 1; a flippable part is then marked 2.
				if ((current.Status == 0) && current.AllowFlip)
				{
					current.Status = 2;
				}
				if ((objects.Count == 0) || (index < -1))
				{
					break;
				}
				index++;
				objects[index] = MObject.BuildCandidates(current, ref candidateCount);
				if (objects[index] != null)
				{
					// A negative Side shares the previous entry's Indexes with every candidate in
					// the new chain.
					if (objects[index].Side < 0)
					{
						objects[index].Indexes = null;
						for (MObject mobj = objects[index]; mobj != null; mobj = mobj.Next)
						{
							mobj.Indexes = objects[index - 1].Indexes;
						}
					}
				}
				// A part with no candidates loses its slot, and index steps back so the next part
				// reuses that position.
				if (objects[index] == null)
				{
					objects.RemoveAt(index);
					index--;
				}
				current.Outline.Next = side;
				head.Next = current.Next;
			}
			if (!skipFiltering)
			{
				// ExportStrips loads the shared strip state that FindFeasiblePlacement tests
				// against; endpos lies three past BestIndex.
				ValuesRhinoNest.ProgressStateValue.ExportStrips(ref ValuesRhinoNest.StartIndex, ref ValuesRhinoNest.BestIndex, ref ValuesRhinoNest.DefaultSheet, ref ValuesRhinoNest.Values.Margin, ref ValuesRhinoNest.Origin, ref ValuesRhinoNest.Strips);
				int endpos = ValuesRhinoNest.BestIndex + 3;
				for (int i = 0; i < objects.Count; i++)
				{
					MObject mobj = objects[i];
					MObject anchor = new MObject();
					MObject tail = anchor;
					bool found = false;
					// Feasible candidates are relinked behind a dummy anchor; a chain with none
					// keeps all its candidates.
					for (MObject candidate = mobj; candidate != null; candidate = candidate.Next)
					{
						if (MObject.FindFeasiblePlacement(candidate, int.MaxValue, 2, endpos) != 0)
						{
							found = true;
							tail.Next = candidate;
							tail = tail.Next;
						}
					}
					if (found)
					{
						tail.Next = null;
						objects[i] = anchor.Next;
					}
				}
			}
			// index + 1 is the number of entries built; any slots past it are still the empty
			// objects made at the start.
			ValuesRhinoNest.Values.RowCount += ++index;
			result = objects;
			return true;
		}

		/// <summary>
		/// Works like TryNestBatch, except the result list starts with Values.CellX entries and the
		/// feasibility filter always runs.
		/// </summary>
		internal static bool TryNestBatchCompact(NestingObject head, ref List<MObject> result)
		{
			NestingObject current;
			int index = -1;
			ValuesRhinoNest.Values.CurrentStrip = new Strip();
			ValuesRhinoNest.Values.CurrentStrip.Range[0] = int.MaxValue;
			ValuesRhinoNest.Values.CurrentStrip.Range[1] = int.MaxValue;
			if (ValuesRhinoNest.Values.MaterialValues == null)
			{
				ValuesRhinoNest.Values.MaterialValues = new List<MObject.Mvalue>(181);
				for (int i = 0; i < 181; i++)
				{
					ValuesRhinoNest.Values.MaterialValues.Add(new MObject.Mvalue());
				}
			}
			List<MObject> objects = new List<MObject>();
			for (int i = 0; i < ValuesRhinoNest.Values.CellX; i++)
			{
				objects.Add(new MObject());
			}
			while ((current = head.Next) != null)
			{
				RhinoNestEventArgs e = new RhinoNestEventArgs();
				EventHandler<RhinoNestEventArgs> handler = CanceledByUser;
				if (handler != null)
				{
					handler(null, e);
				}
				if (e.Cancel)
				{
					return false;
				}
				current.Breakpoints = null;
				if (current.Id < 0)
				{
					if ((index < 0) || (objects[index].SheetId == 1) || (objects[index].Side != -current.Id))
					{
						head.Next = current.Next;
						NestingObject.ClearBreakpoints(current);
						objects.RemoveAt(index + 1);
						current = null;
						continue;
					}
				}
				current.Shift = 0.0;
				current.Flip = 1;
				current.Layer = 1;
				current.Origin[0] = 0.0;
				current.Origin[1] = 0.0;
				current.Position[0] = 0.0;
				current.Position[1] = 0.0;
				int candidateCount = 0;
				Side side = Side.Clone(current.Outline.Next);
				ComputeRotationAngles(current);
				if ((current.Status == 0) && current.AllowFlip)
				{
					current.Status = 2;
				}
				if ((objects.Count == 0) || (index < -1))
				{
					break;
				}
				index++;
				objects[index] = MObject.BuildCandidates(current, ref candidateCount);
				if ((objects[index] != null) && (objects[index].Side < 0))
				{
					objects[index].Indexes = null;
					for (MObject mobj = objects[index]; mobj != null; mobj = mobj.Next)
					{
						mobj.Indexes = objects[index - 1].Indexes;
					}
				}
				if (objects[index] == null)
				{
					objects.RemoveAt(index);
					index--;
				}
				current.Outline.Next = side;
				head.Next = current.Next;
			}
			ValuesRhinoNest.ProgressStateValue.ExportStrips(ref ValuesRhinoNest.StartIndex, ref ValuesRhinoNest.BestIndex, ref ValuesRhinoNest.DefaultSheet, ref ValuesRhinoNest.Values.Margin, ref ValuesRhinoNest.Origin, ref ValuesRhinoNest.Strips);
			int endpos = ValuesRhinoNest.BestIndex + 3;
			for (int i = 0; i < objects.Count; i++)
			{
				MObject mobj = objects[i];
				MObject anchor = new MObject();
				MObject tail = anchor;
				bool found = false;
				for (MObject candidate = mobj; candidate != null; candidate = candidate.Next)
				{
					if (MObject.FindFeasiblePlacement(candidate, int.MaxValue, 2, endpos) != 0)
					{
						found = true;
						tail.Next = candidate;
						tail = tail.Next;
					}
				}
				if (found)
				{
					tail.Next = null;
					objects[i] = anchor.Next;
				}
			}
			ValuesRhinoNest.Values.RowCount += ++index;
			result = objects;
			return true;
		}

		/// <summary>
		/// Appends each non-null object, with its four grid-cell values from
		/// ResultKernel.ComputeGridCell, to PendingPlacements when pending is set or to
		/// PlacedPlacements otherwise. Always returns 1.
		/// </summary>
		internal static int CollectResultPaths(bool pending, List<MObject> objects)
		{
			int index;
			if (!pending)
			{
				index = 0;
				while (index < objects.Count)
				{
					MObject mobj = objects[index];
					int[] cell = new int[4];
					if (mobj != null)
					{
						ResultKernel.ComputeGridCell(cell, mobj);
						// ToList copies the cell values into the list each tuple keeps.
						ValuesRhinoNest.PlacedPlacements.Add(new Tuple<MObject, List<int>>(mobj, Enumerable.ToList<int>(cell)));
					}
					index++;
				}
				return 1;
			}
			int position = 0;
			while (position < objects.Count)
			{
				MObject mobj = objects[position];
				int[] cell = new int[4];
				if (mobj != null)
				{
					ResultKernel.ComputeGridCell(cell, mobj);
					ValuesRhinoNest.PendingPlacements.Add(new Tuple<MObject, List<int>>(mobj, Enumerable.ToList<int>(cell)));
				}
				position++;
			}
			return 1;
		}

		/// <summary>
		/// Fills Breakpoints with the allowed rotations, centred on the angle ProcessNestingObject
		/// finds. Orientation 2 gives c-Angle and c+Angle around center c; a larger Orientation
		/// gives that many turns in steps of a full turn over Orientation + 1, so Orientation 5
		/// around c gives c-120, c-60, c, c+60 and c+120 degrees. Orientation 80 instead allows
		/// only plus and minus a quarter of pi. A negative Orientation adds a half turn, pi.
		/// </summary>
		internal static double ComputeRotationAngles(NestingObject obj)
		{
			double center = 0.0;
			double step = 0.0;
			// An Orientation of 0 or below still gets one entry.
			int count = (obj.Orientation > 0) ? obj.Orientation : 1;
			// Status is cleared before ProcessNestingObject, so a half-turn placement can mark it
			// with 1.
			obj.Status = 0;
			if (obj.Criterion > 0)
			{
				center = ProcessNestingObject(obj);
			}
			obj.Breakpoints = new List<double>();
			// Orientation 80 ignores the centre and returns 0.
			if (obj.Orientation == 80)
			{
				obj.Breakpoints.Add(-0.7853981633974483);
				obj.Breakpoints.Add(0.7853981633974483);
				return step;
			}
			for (int i = 0; i < count; i++)
			{
				obj.Breakpoints.Add(0.0);
			}
			if (obj.Orientation > 1)
			{
				// Angle 0.3 with centre 0 and Orientation 2 gives step 0.6 and breakpoints -0.3
				// and 0.3.
				step = (obj.Orientation == 2) ? (2.0 * obj.Angle) : ((2.0 * Math.PI) / ((double) (obj.Orientation + 1)));
			}
			if (obj.Orientation < 2)
			{
				obj.Breakpoints[0] = center;
			}
			else
			{
				for (int j = 0; j < obj.Orientation; j++)
				{
					obj.Breakpoints[j] = (center - ((step * (obj.Orientation - 1)) / 2.0)) + (step * j);
				}
			}
			// A negative Orientation leaves one entry at the centre and adds pi, giving [c, pi].
			if (obj.Orientation < 0)
			{
				obj.Breakpoints.Add(3.141592653589793);
			}
			// Returns the spacing, 0 when Orientation is below 2 or is 80.
			return step;
		}
	}
}
