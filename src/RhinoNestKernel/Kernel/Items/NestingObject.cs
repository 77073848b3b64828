/*
 * Turns polylines into nestable items and transforms them. Each item's outline is a
 * sentinel-headed linked list of Side segments, and items chain through Next behind a sentinel
 * head that the factory methods return. SortSides stores sides oriented left to right and ordered
 * by starting x; Rotate re-sorts after turning, Recenter keeps that order and TrimBefore relies on
 * it. ResolveCopies runs OptimizeLayout on every item to pick an Orientation and Criterion, then
 * reads those Criterion values to decide whether to prepend six variants of a single multi-copy
 * item. Shared progress lives in ValuesRhinoNest statics such as the CellX counter and the strip
 * tables.
 */
using System;
using System.Collections.Generic;
using RhinoNestKernel.Nesting;
using RhinoNestKernel.Kernel.Sheet;
using RhinoNestKernel.Kernel.Nesting;
using Rhino.Geometry;

namespace RhinoNestKernel.Kernel.Items
{
	public class NestingObject
	{
		/// <summary>
		/// Sentinel head: the sides hang off Outline.Next, each with Start x not above End x and
		/// ordered by Start x once SortSides has run.
		/// </summary>
		internal Side Outline;
		internal int Id;
		internal int Sequence;
		/// <summary>
		/// Requested copy count; ResolveCopies counts only items with a positive value, and
		/// CreateBoundedObject clamps negative input to zero.
		/// </summary>
		internal int Copies;
		internal int Layer;
		internal int Orientation;
		internal int Status;
		/// <summary>
		/// Written by OptimizeLayout (2, 4, 10, 12 or 14) and by ResolveCopies for the variants it
		/// adds; CreateNestingObject reads it to decide on an extra variant.
		/// </summary>
		internal int Criterion;
		internal int Flip;
		internal int Kind;
		internal bool AllowFlip;
		internal double OffsetX;
		internal double OffsetY;
		internal double Angle;
		internal double Shift;
		internal double Margin;
		internal double Priority;
		/// <summary>
		/// Two-element arrays allocated by both constructors; Rotate mixes them by turning the
		/// pairs (Origin[0], Position[0]) and (Origin[1], Position[1]).
		/// </summary>
		internal double[] Origin;
		internal double[] Position;
		internal List<double> Breakpoints;
		/// <summary>
		/// Next item in the chain; the factory methods return a sentinel whose Next is the real
		/// item.
		/// </summary>
		internal NestingObject Next;

		/// <summary>
		/// Leaves every scalar at its default, so AllowFlip is false and the outline holds only its
		/// sentinel.
		/// </summary>
		internal NestingObject()
		{
			this.Outline = new Side();
			this.Origin = new double[2];
			this.Position = new double[2];
			this.Next = null;
		}

		/// <summary>
		/// Gives the copy its own Breakpoints list and coordinate arrays. The Next chain is copied
		/// recursively, so copying the first item duplicates the whole rest of the list, one nested
		/// call per item.
		/// </summary>
		internal NestingObject(NestingObject rec)
		{
			Outline = new Side(rec.Outline);
			Id = rec.Id;
			Sequence = rec.Sequence;
			Layer = rec.Layer;
			AllowFlip = rec.AllowFlip;
			if (rec.Breakpoints == null) Breakpoints = null;
			else Breakpoints = new List<double>(rec.Breakpoints);
			Flip = rec.Flip;
			Angle = rec.Angle;
			Shift = rec.Shift;
			Copies = rec.Copies;
			Origin = new double[] { rec.Origin[0], rec.Origin[1] };
			Position = new double[] { rec.Position[0], rec.Position[1] };
			OffsetX = rec.OffsetX;
			OffsetY = rec.OffsetY;
			Priority = rec.Priority;
			Margin = rec.Margin;
			Criterion = rec.Criterion; Kind = rec.Kind;
			Orientation = rec.Orientation; Status = rec.Status;

			if (rec.Next != null) Next = new NestingObject(rec.Next);
			else Next = null;
		}

		/// <summary>
		/// Needs at least one point, because head.Next is dereferenced when the ring is closed. The
		/// returned object is a sentinel whose Next is the new item, followed by an unturned
		/// variant when the criterion calls for one.
		/// </summary>
		internal static NestingObject CreateNestingObject(Polyline points, int id, RhinoNestObjectParameters pars, bool isFixed, bool forceNoPosition = false)
		{
			int i;

			NestingObject obj = new NestingObject();
			Side prev = new Side();
			Side head = prev;
			Side p = prev;
			NestingObject outs;
			NestingObject result = obj;
			int q = 0;

			// Each side ends at point i and starts where the previous side ended; the first side
			// starts at the sentinel's end until the ring is closed below.
			for (i = 0; i < points.Count; i++)
			{
				p.Next = new Side();
				p = p.Next;
				p.End[0] = points[i].X;
				p.End[1] = points[i].Y;
				p.Start[0] = prev.End[0];
				p.Start[1] = prev.End[1];
				prev = p;
			}
			// Closes the ring so the first side starts at the last point. For points (0,0), (2,0),
			// (2,1) the sides are (2,1)-(0,0), (0,0)-(2,0) and (2,0)-(2,1); a polyline that
			// repeats its first point at the end yields a zero-length first side.
			head.Next.Start[0] = p.End[0];
			head.Next.Start[1] = p.End[1];
			p.Next = null;
			p = head.Next;
			while (p != null)
			{
				double dx = p.End[0] - p.Start[0];
				double dy = p.End[1] - p.Start[1];
				p.Length = Math.Sqrt(dx * dx + dy * dy);
				p = p.Next;
			}

			result.Next = new NestingObject();
			result = result.Next;
			result.Copies = 0;
			result.Criterion = 0;
			result.Position[0] = 0.0;
			result.Position[1] = 0.0;
			result.Origin[0] = 0;
			result.Origin[1] = 0;
			result.Orientation = 1;
			result.Angle = Math.PI / 2;
			result.Id = id;
			result.Shift = 0d;
			result.Flip = 1;
			result.Sequence = q;
			result.Outline.Next = null;
			result.Next = null;
			result.Breakpoints = null;
			result.Status = 0;
			// AllowFlip is set from isFixed as passed.
			result.AllowFlip = isFixed;
			outs = result;
			SortSides(outs, head.Next);
			head.Next = null;
			// CellX grows once per item created here and once more for the variant added below.
			ValuesRhinoNest.Values.CellX++;

			outs = obj.Next;
			outs.Copies = 1;
			outs.Kind = 0;
			outs.Margin = 0.0;
			outs.Criterion = 0;
			outs.Status = 0;
			outs.Orientation = 0;
			outs.Angle = Math.PI / 2;
			// With forceNoPosition the criterion stays 0, so the variant test below never fires.
			if (!forceNoPosition)
			{
				outs.Priority = pars.Priority;
				outs.Copies = pars.RemainingCopies;
				outs.Orientation = (int)pars.Orientation;
				outs.Criterion = (int)pars.Criterion;
			}
			else
			{
				outs.Priority = 0;
				outs.Copies = 0;
				outs.Orientation = 0;
				outs.Criterion = 0;
			}
			// Adds an unturned copy with negated Id when the criterion divided by 15 is at least 5
			// or its remainder is at least 11. The copy's criterion is divided by 15 when above
			// 14, then reduced by 6 when above 10. Examples: 80 gives 5; 12 gives 12 - 6 = 6; 176
			// gives 11, then 5.
			if (outs.Criterion / 15 >= 5 || (outs.Criterion % 15) >= 11)
			{
				NestingObject temp = Rotate(outs, 0);
				temp.Id = -outs.Id;
				if (temp.Criterion > 14) temp.Criterion /= 15;
				if (temp.Criterion > 10) temp.Criterion -= 6;
				temp.Next = outs.Next;
				outs.Next = temp;
				ValuesRhinoNest.Values.CellX++;
			}
			return obj;
		}

		/// <summary>
		/// Builds the sides as CreateNestingObject does and needs at least one point too, but adds
		/// no variant and takes neither orientation nor criterion from pars, leaving both at zero;
		/// AllowFlip comes from forceNoPosition.
		/// </summary>
		internal static NestingObject CreateBoundedObject(Polyline points, RhinoNestObjectParameters pars, int id, bool forceNoPosition)
		{
			int i;

			NestingObject obj = new NestingObject();
			Side prev = new Side();
			Side head = prev;
			Side p = prev;
			NestingObject outs;
			NestingObject result = obj;
			int q = 0;

			for (i = 0; i < points.Count; i++)
			{
				p.Next = new Side();
				p = p.Next;
				p.End[0] = points[i].X;
				p.End[1] = points[i].Y;
				p.Start[0] = prev.End[0];
				p.Start[1] = prev.End[1];
				prev = p;
			}
			head.Next.Start[0] = p.End[0];
			head.Next.Start[1] = p.End[1];
			p.Next = null;
			p = head.Next;
			while (p != null)
			{
				double dx = p.End[0] - p.Start[0];
				double dy = p.End[1] - p.Start[1];
				p.Length = Math.Sqrt(dx * dx + dy * dy);
				p = p.Next;
			}

			result.Next = new NestingObject();
			result = result.Next;
			result.Criterion = 0;
			result.Position[0] = 0.0;
			result.Position[1] = 0.0;
			result.Origin[0] = 0;
			result.Origin[1] = 0;
			result.Orientation = 0;
			result.Angle = Math.PI / 2;
			result.Id = id;
			result.Shift = 0d;
			result.Flip = 1;
			result.Sequence = q;
			result.Outline.Next = null;
			result.Next = null;
			result.Breakpoints = null;
			result.Status = 0;
			result.AllowFlip = forceNoPosition;
			outs = result;
			SortSides(outs, head.Next);
			head.Next = null;
			ValuesRhinoNest.Values.CellX++;
			outs = obj.Next;
			outs.Copies = pars.RemainingCopies;
			if (outs.Copies < 0) outs.Copies = 0;
			outs.Kind = 0;
			outs.Margin = 0.0;
			outs.Priority = pars.Priority;
			return obj;
		}

		/// <summary>
		/// Turns every side about the coordinate origin by addangle radians and copies lengths,
		/// which rotation keeps. The result is unlinked and does not carry over Sequence, Layer,
		/// AllowFlip, OffsetX, OffsetY or Breakpoints. With addangle 0, sides and coordinates come
		/// out unchanged, which is how callers make plain copies.
		/// </summary>
		internal static NestingObject Rotate(NestingObject work2, double addangle)
		{
			Side prev = new Side();
			Side head = prev;
			Side p = prev;
			Side y = work2.Outline.Next;
			double sina = Math.Sin(addangle);
			double cosa = Math.Cos(addangle);
			double nx, ny;

			while (y != null)
			{
				p.Next = new Side();
				p = p.Next;
				p.Length = y.Length;
				p.Start[0] = y.Start[0] * cosa - y.Start[1] * sina;
				p.Start[1] = y.Start[0] * sina + y.Start[1] * cosa;
				p.End[0] = y.End[0] * cosa - y.End[1] * sina;
				p.End[1] = y.End[0] * sina + y.End[1] * cosa;
				y = y.Next;
			}
			p.Next = null;

			NestingObject result = new NestingObject();
			result.Angle = work2.Angle;
			result.Margin = work2.Margin;
			result.Priority = work2.Priority;
			result.Status = work2.Status;
			result.Shift = work2.Shift;
			result.Flip = work2.Flip;
			result.Id = work2.Id;
			result.Breakpoints = null;
			result.Outline.Next = null;
			result.Copies = work2.Copies;
			result.Orientation = work2.Orientation;
			result.Kind = work2.Kind;
			result.Criterion = work2.Criterion;
			// Each pair (Origin[k], Position[k]) is turned as one vector, so Origin receives the
			// turned x and Position the turned y.
			nx = work2.Origin[0] * cosa - work2.Position[0] * sina;
			ny = work2.Origin[0] * sina + work2.Position[0] * cosa;
			result.Origin[0] = nx;
			result.Position[0] = ny;
			nx = work2.Origin[1] * cosa - work2.Position[1] * sina;
			ny = work2.Origin[1] * sina + work2.Position[1] * cosa;
			result.Origin[1] = nx;
			result.Position[1] = ny;
			// Rotation breaks the left-to-right orientation and the Start x order, so SortSides
			// rebuilds both.
			SortSides(result, head.Next);
			return result;
		}

		/// <summary>
		/// Works in two passes. Each side is first flipped so Start x is not above End x and
		/// insertion-sorted by Start x under the local sentinel v. The sorted list is then merged
		/// into the sides already under obj.Outline, which must be in the same order.
		/// </summary>
		internal static void SortSides(NestingObject obj, Side head)
		{
			Side p, s, next;
			Side v = new Side();
			Side prec = v;
			v.Next = null;
			v.Start[0] = -1e9;
			for (p = head; p != null; p = next)
			{
				next = p.Next;
				double dx = p.Start[0] - p.End[0];
				if (dx > 0)
				{
					dx = p.Start[0];
					p.Start[0] = p.End[0];
					p.End[0] = dx;
					dx = p.Start[1];
					p.Start[1] = p.End[1];
					p.End[1] = dx;
				}
				// prec is kept between insertions, so input that is already ascending is placed
				// without rescanning, while a smaller key restarts the scan at the sentinel. Equal
				// keys go after existing ones.
				if (p.Start[0] < prec.Start[0]) prec = v;
				for (s = prec.Next; s != null; s = s.Next)
				{
					if (s.Start[0] > p.Start[0]) break;
					prec = s;
				}
				p.Next = s;
				prec.Next = p;
			}
			prec = obj.Outline;
			s = v.Next;
			while (s != null)
			{
				next = s.Next;
				p = prec.Next;
				// prec only moves forward because s arrives in ascending order; s goes before the
				// first existing side whose Start x is not smaller.
				while (p != null && p.Start[0] < s.Start[0]) { prec = p; p = p.Next; }
				// Once the existing list runs out, the rest of the sorted list is already in order
				// and is attached whole.
				if (p == null) { prec.Next = s; break; }
				s.Next = prec.Next;
				prec.Next = s;
				s = next;
			}
		}

		/// <summary>
		/// Moves every side by the minimum corner reported by Evaluate.GetBounds and records that
		/// shift, less distToZero on x. Example: minx 3 and distToZero 0.5 give OffsetX 2.5 and
		/// move the sides left by 3. A uniform shift keeps the SortSides order. The method always
		/// returns 1.
		/// </summary>
		internal static int Recenter(NestingObject work2, double distToZero)
		{
			double minx = 0.0;
			double miny = 0.0;
			double maxx = 0.0, maxy = 0.0;

			Evaluate.GetBounds(work2, ref minx, ref miny, ref maxx, ref maxy);
			work2.OffsetX = minx - distToZero;
			work2.OffsetY = miny;
			for (Side p = work2.Outline.Next; p != null; p = p.Next)
			{
				p.Start[0] -= minx;
				p.End[0] -= minx;
				p.Start[1] -= miny;
				p.End[1] -= miny;
			}
			return 1;
		}

		/// <summary>
		/// Prepends the sides of outs, shifted by (xrel, yrel), to work2's outline without merging
		/// by Start x. In mode 0 a turned copy is spliced and the caller's outs is untouched; in
		/// any other mode the caller's own sides move and stay shared, since outs.Outline.Next then
		/// points into work2's list.
		/// </summary>
		internal static void AppendTranslated(NestingObject work2, NestingObject outs, double xrel, double yrel, double off, int mode)
		{
			if (mode == 0) outs = Rotate(outs, off);
			Side p = outs.Outline;
			for (Side y = outs.Outline.Next; y != null; y = y.Next)
			{
				y.Start[0] += xrel;
				y.End[0] += xrel;
				y.Start[1] += yrel;
				y.End[1] += yrel;
				p = y;
			}
			// If outs has no sides, p is still its sentinel, and these two assignments leave
			// work2's outline as it was.
			p.Next = work2.Outline.Next;
			work2.Outline.Next = outs.Outline.Next;
			if (mode == 0)
			{
				outs.Breakpoints = null;
				outs = null;
			}
		}

		/// <summary>
		/// OptimizeLayout must run on every item first, because the branch below reads the
		/// Criterion it sets. When exactly one item has a positive count above 1, the first item
		/// with a nonzero count either ends the call at once if its Criterion is 2, or gets
		/// Criterion 4 and six variants. CellX grows by 6 on every path except that early return.
		/// </summary>
		internal static int ResolveCopies(NestingObject list)
		{
			int wanted = 0, lastCopies = 0;
			NestingObject item;

			ValuesRhinoNest.StripIndex = 0;
			for (item = list.Next; item != null; item = item.Next)
			{
				if (item.Copies > 0)
				{
					lastCopies = item.Copies;
					wanted++;
				}
			}
			for (item = list.Next; item != null; item = item.Next)
				OptimizeLayout(item);

			if (wanted == 1 && lastCopies > 1)
			{
				NestingObject added = list;
				for (item = list.Next; item != null; item = item.Next)
				{
					if (item.Copies != 0)
					{
						if (item.Criterion != 2) break;
						return 1;
					}
					added = item;
				}
				// Each variant is pushed at the head, so the list ends up as Ids 10007, 10006,
				// 10005, 10004, 10003, 10002, then the original items.
				if (item != null)
				{
					ValuesRhinoNest.MaxHeight = 1d;
					ValuesRhinoNest.StripIndex = 1;
					ValuesRhinoNest.Values.OverflowIdent = item.Id;
					ValuesRhinoNest.Values.TargetCount = item.Copies;
					item.Criterion = 4;

					added = Rotate(item, 0);
					added.Id = 10002;
					added.Criterion = 114;
					added.Next = list.Next;
					list.Next = added;

					added = Rotate(item, 0);
					added.Criterion = 14;
					added.Id = 10003;
					added.Next = list.Next;
					list.Next = added;

					added = Rotate(item, 0);
					added.Criterion = 130;
					added.Id = 10004;
					added.Next = list.Next;
					list.Next = added;

					added = Rotate(item, 0);
					added.Criterion = 10;
					added.Next = list.Next;
					added.Id = 10005;
					list.Next = added;

					added = Rotate(item, 0);
					added.Criterion = 13;
					added.Next = list.Next;
					added.Id = 10006;
					list.Next = added;

					added = Rotate(item, 0);
					added.Criterion = 115;
					added.Next = list.Next;
					added.Id = 10007;
					// Only this last variant copies AllowFlip; Rotate leaves it false on the
					// others.
					added.AllowFlip = item.AllowFlip;
					list.Next = added;
				}
			}
			ValuesRhinoNest.Values.CellX += 6;
			return 1;
		}

		/// <summary>
		/// Works on a turned, recentred copy g1: a scan gives the angle, g1 is swept into strips
		/// and analysed into m1, and the tests follow in order. An elongated extent ratio gives
		/// Criterion 2, Score per Slot per Priority above MaxHeight gives 4, and otherwise an
		/// offset search over a second copy picks 10 or 12 or leaves 14.
		/// </summary>
		internal static void OptimizeLayout(NestingObject g)
		{
			double x1 = 0.0, x2 = 0.0;
			int found = 0;
			MObject m1 = new MObject(), m2 = new MObject();
			double po, dummy, dummy2, bbx, boundArea;
			int nsides, both, nflips, nflipsmin, i, x, y;

			// MaterialValues is rebuilt with fresh entries for indices 0 to 360/2 inclusive.
			ValuesRhinoNest.Values.MaterialValues = new List<MObject.Mvalue>(1 + (int)(360 / 2.0));
			for (i = 0; i <= (int)(360 / 2.0); i++) ValuesRhinoNest.Values.MaterialValues.Add(new MObject.Mvalue());

			dummy = double.MaxValue;
			nsides = Optimization.CollectHullSides(g, 0, Math.PI);
			po = Optimization.ScanStrips(nsides, 4, 0, 0, 0, ref dummy, ref x1, null, null, ref found) * ValuesRhinoNest.Values.Weight;
			// Folds the angle into [-π/2, π/2] with one step of π, e.g. 2.0 becomes 2.0 - π ≈
			// -1.14.
			if (po > Math.PI / 2) po -= Math.PI;
			if (po < -Math.PI / 2) po += Math.PI;
			both = 0;
			nflipsmin = 0;
			nflips = 0;
			dummy2 = double.MaxValue;
			NestingObject g1 = Rotate(g, po);
			g1.Criterion = 14;
			// Recenter always returns 1, so i carries nothing here and is reused as the loop
			// counter below.
			i = Recenter(g1, ValuesRhinoNest.ScoreB + 1e-5f);
			nsides = Optimization.CollectHullSides(g1, 0, Math.PI);
			// CurrentStrip is created only when absent and is kept across calls.
			if (ValuesRhinoNest.Values.CurrentStrip == null)
				ValuesRhinoNest.Values.CurrentStrip = new Strip();
			Strip.SweepNesting(g1, ValuesRhinoNest.ScoreA, ValuesRhinoNest.ScoreB, 1, 0, 9.9999999e+07);
			Strip.ComputeRanks();
			MObject.CopyNestingState(g1, m1, 0);
			g1.Breakpoints = null;
			Evaluate.Analyze(m1, 0);
			ValuesRhinoNest.BestIndex = m1.Slot * 3 + 3;
			ValuesRhinoNest.StartIndex = (int)(m1.Priority * 3 + ValuesRhinoNest.ScoreA * 1.5 / ValuesRhinoNest.CellHeight + 24);
			bbx = m1.Score / m1.Slot / m1.Priority;
			// boundArea compares Slot × CellWidth with Priority × CellHeight, and the test checks
			// both directions: with InitialBound 3, a ratio of 4 passes, and so does 0.25, since
			// 1/0.25 = 4.
			boundArea = m1.Slot * ValuesRhinoNest.CellWidth / (m1.Priority * ValuesRhinoNest.CellHeight);
			if (Math.Abs(boundArea) > (1e-8))
			{
				if (ValuesRhinoNest.Values.InitialBound <= boundArea
					|| ValuesRhinoNest.Values.InitialBound <= 1.0 / boundArea)
				{
					g.Orientation = 1;
					ValuesRhinoNest.Values.MaterialValues = null;
					m1.Strips = null;
					g.Criterion = 2;
					return;
				}
			}
			if (bbx > ValuesRhinoNest.MaxHeight)
			{
				g.Orientation = 3;
				ValuesRhinoNest.Values.MaterialValues = null;
				m1.Strips = null;
				g.Criterion = 4;
				return;
			}
			g.Orientation = 15;
			g.Criterion = 14;
			StripBox.BuildStrips(ValuesRhinoNest.BestIndex, ValuesRhinoNest.StartIndex);
			CopyMirrored(m1, m2, ValuesRhinoNest.CellWidth, ValuesRhinoNest.CellHeight);
			// The scans below take column and row offsets relative to x and y in cell units, e.g.
			// column i = x + 1 shifts by one CellWidth.
			x = m1.Slot + 2;
			y = m1.Priority;
			StripBox.PlaceObjectInStrips(x, y, m1, int.MaxValue, 0, ValuesRhinoNest.LastState);
			// Tries every column offset of an unturned second copy across twice the slot width, as
			// criteria 10 and 12 build their lattice or pair from an unturned copy. If both scans
			// find flips at the same offset, this selects Criterion 10 rather than 12.
			for (i = 2; i < 2 * m1.Slot + 3; i++)
			{
				FeasibleStrip strip2 = FeasibleStrip.CreateFeasibleStrips(m1, i, int.MaxValue);

				if (strip2 != null)
				{
					FeasibleStrip h = strip2, p = h;

					while (h != null)
					{
						// nflips and nflipsmin are passed by reference and never reset, so they
						// accumulate over all offsets and strips; p is the chain head only for its
						// first strip and null afterwards.
						int flip1 = Optimization.ScanStrips(1, 10, (i - x) * ValuesRhinoNest.CellWidth, (h.Bounds[0] - y) * ValuesRhinoNest.CellHeight, (h.Bounds[1] - y) * ValuesRhinoNest.CellHeight, ref dummy, ref x1, h.Next, p, ref nflips);
						int flip2 = Optimization.ScanStrips(nsides, 12, (i - x) * ValuesRhinoNest.CellWidth, (h.Bounds[0] - y) * ValuesRhinoNest.CellHeight, (h.Bounds[1] - y) * ValuesRhinoNest.CellHeight, ref dummy2, ref x2, h.Next, p, ref nflipsmin);
						if (nflipsmin != 0 && nflips != 0 && flip2 >= 0 && flip1 >= 0) both = 1;
						p = null;
						h = h.Next;
					}
					FeasibleStrip.ClearStrips(ref strip2);
				}
			}
			// Without any flips from the second scan, g keeps Criterion 14 from above.
			if (nflipsmin != 0)
			{
				g.Criterion = both != 0 ? 10 : 12;
			}
			ValuesRhinoNest.Strips = null;
			ValuesRhinoNest.Values.Evaluators = null;
			StripBox.ReleaseStrips();
			m2.Strips = null;
			m1.Strips = null;
			ValuesRhinoNest.Values.MaterialValues = null;
		}

		/// <summary>
		/// Fills o as a mirror of p. Anchor, extent and spacing are negated, rotation is turned by
		/// π, strip levels and row ranges are mirrored, Rank and Marked are swapped and the
		/// per-slot evaluations are reversed. With Slot 5 and Priority 4, level 1 becomes 3 and
		/// range [0, 2] becomes [1, 3].
		/// </summary>
		internal static void CopyMirrored(MObject p, MObject o, double dist, double dist2)
		{
			o.Evaluations = null;
			o.Evaluations = new List<Evaluate>();
			int i;
			for (i = 0; i < p.Slot; i++) o.Evaluations.Add(new Evaluate());

			o.Weight = p.Weight;
			o.SheetId = p.SheetId;
			o.Mirror = p.Mirror;
			o.Anchor[0] = -p.Anchor[0];
			o.Anchor[1] = -p.Anchor[1];
			o.Extent[0] = -p.Extent[0];
			o.Extent[1] = -p.Extent[1];
			o.Spacing = -p.Spacing;
			o.Rotation = p.Rotation + Math.PI;
			o.Score = p.Score;
			o.Progress = p.Progress;
			o.Mark = p.Mark;
			o.Tag = p.Tag;
			o.Order = p.Order;
			o.Rows = 0;
			o.Slot = p.Slot;
			o.Priority = p.Priority;
			o.Sequence = p.Sequence;
			o.Side = p.Side;
			o.Layer = p.Layer;
			o.Indexes = p.Indexes;
			o.StripCount = p.StripCount;
			// Offsets are mirrored across the whole grid, e.g. Slot 5, dist 2 and OffsetX 1 give
			// -11.
			o.OffsetX = -p.Slot * dist - p.OffsetX;
			o.OffsetY = -p.Priority * dist2 - p.OffsetY;
			o.Strips = new List<Strip>();
			// o gets one more strip than p; the extra entry keeps its default values.
			for (i = 0; i < o.StripCount + 1; i++)
				o.Strips.Add(new Strip());
			for (i = 0; i < p.StripCount; i++)
			{
				o.Strips[i].Level = p.Slot - p.Strips[i].Level - 1;
				o.Strips[i].Rank = p.Strips[i].Marked;
				o.Strips[i].Marked = p.Strips[i].Rank;
				o.Strips[i].Range[0] = p.Priority - p.Strips[i].Range[1] - 1;
				o.Strips[i].Range[1] = p.Priority - p.Strips[i].Range[0] - 1;
			}
			if (p.Evaluations != null)
			{
				for (i = 0; i < p.Slot; i++)
				{
					o.Evaluations[i].MaxLength = p.Evaluations[p.Slot - i - 1].MaxLength;
					o.Evaluations[i].TotalLength = p.Evaluations[p.Slot - i - 1].TotalLength;
				}
			}
		}

		internal static void ClearBreakpoints(NestingObject work2)
		{
			Side s = work2.Outline.Next, r;

			while (s != null)
			{
				r = s.Next;
				s = null;
				s = r;
			}
			work2.Breakpoints = null;
		}

		/// <summary>
		/// Drops sides lying wholly at or left of xw and keeps those that straddle it. The walk
		/// stops at the first side starting right of xw; with Start x sorted and not above End x,
		/// no later side can end at or before xw. Example with xw 5: side 2–4 is removed, 3–7 kept,
		/// and the walk ends at 6–8.
		/// </summary>
		internal static void TrimBefore(NestingObject work2, double xw)
		{
			Side r = work2.Outline.Next;
			Side s = work2.Outline;
			while (r != null && r.Start[0] <= xw)
			{
				if (r.End[0] <= xw)
				{
					s.Next = r.Next;
					r = null;
				}
				else s = r;
				// s advances only past kept sides, so after a removal s.Next is already the
				// following side.
				r = s.Next;
			}
		}
	}
}
