/*
 * Planar curve tools built on RhinoCommon that work on a closed curve together with a polyline of
 * its vertices, using only X and Y. The split methods look for two non-adjacent edges closer than
 * a separation. They cut the curve at the closest points, bridge each side with a tangent cubic
 * blend through EdgeCurves and TrimWithBlend, and recurse on both halves; the sweep variant first
 * rounds long corners through ApplyCornerTrim. RoundOffsetCurve rounds sharp corners the same way
 * and joins the pieces, and the offset methods build shifted-edge crossings or miter vectors, then
 * cut loops with RemoveSelfIntersections. Several methods change the polyline or curve passed to
 * them: they close it, reverse it, drop its closing vertex or reset its domain.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Rhino.Geometry.Intersect;
using System.Linq;
using Rhino;

namespace App.Rendering
{
    static class CurveOperations
    {
		#region inwards
		/// <summary>
		/// Returns the pieces of crv after it is cut wherever two non-adjacent edges of pl come
		/// closer than sep by more than 0.1. On the first such pair it splits the curve at the
		/// closest points and replaces the pinched stretch on each side with a blend. It then
		/// recurses on each side with its own sub-polyline, so the list holds one curve per final
		/// piece. When no pair leads to a split, or either side fails to join into one curve, the
		/// list holds only a copy of crv.
		/// </summary>
		internal static List<Curve> SplitCurveAtRadius(double sep, Curve crv, Polyline pl)
		{
			
			// Work on a copy, since EdgeCurves resets the domain of the curve it gets to [0,
			// length].
			var duplicatedCurve = crv.DuplicateCurve();
			var count = pl.Count;
			var isClosed = pl.IsClosed;
			// Dropping the repeated end vertex makes count the number of distinct corners, so (j +
			// 1) % count wraps the last edge back to vertex 0; the caller's polyline is changed by
			// this.
			if (pl.IsClosed) { pl.RemoveAt(count - 1);  count--; }
			var result = new List<Curve>();
			// Edge i runs from vertex i to i + 1 and is paired only with edges from i + 2 on, so
			// neighbours sharing a vertex are never compared and each pair is seen once.
			for (var i = 0; i < count-2; i++)
			{
				var p0 = new Point2d(pl[i].X, pl[i].Y);
				var p1 = new Point2d(pl[i + 1].X, pl[i + 1].Y);
				// The edge that closes the loop back to vertex 0 is paired with every edge but edge
				// 0, its neighbour. An open polyline (a piece of a split) closes with the chord of
				// its blend, which is left out.
				for (int j = i + 2; j < (i == 0 || !isClosed ? count - 1 : count); j++)
				{
					var p2 = new Point2d(pl[j].X, pl[j].Y);
					var p3 = new Point2d(pl[(j+1)%count].X, pl[(j + 1) % count].Y);
					Point2d ip00, ip01;
					// ip00 and ip01 receive the points used on edge i and edge j; edgeDist is the
					// distance between them.
					var edgeDist = DistOfEdges(p0, p1, p2, p3, out ip00, out ip01);

					// A pair counts only when it is closer than sep by more than 0.1 model units:
					// with sep 2, an edge distance of 1.95 is ignored and 1.8 splits.
					if ((sep - edgeDist) > 0.1)
					{
						var before = new Polyline();
						var after = new Polyline();
						List<Point3d> thrdpts, points;
						Vector3d edge0, edge1, edge2, edge3;
						// When the closest point on edge j is its end vertex j + 1, the segment
						// from ip01 to that vertex has no length, so this side's blend is aimed
						// along the following edge, j + 1 to j + 2, instead.
						if (VectorsAreSimilar(ip01, p3))
						{
							edge0 = (new Point3d(ip00.X, ip00.Y, 0) - pl[i]); edge0.Unitize();
							edge1 = pl[(j + 1) % count] - pl[(j + 2) % count]; edge1.Unitize();
							// thrdpts[0] lies between ip00 and vertex i, thrdpts[1] between vertex
							// j + 1 and j + 2; these are where this side's blend leaves and
							// rejoins the curve.
							thrdpts = DrivingCrvPoints(new Point3d(ip00.X, ip00.Y, 0), pl[i], pl[(j + 1) % count], pl[(j + 2) % count], sep, edgeDist);
							// before walks the side outside the two edges: from thrdpts[1] forward
							// past the wrap at vertex 0 up to vertex i, ending at thrdpts[0]. A
							// vertex is skipped when the blend point was clamped onto it, so no
							// point repeats.
							before.Add(thrdpts[1]);
							if (thrdpts[1] != pl[(j + 2) % count])
							{ before.Add(pl[(j + 2) % count]); }
							for (int down = j + 3; down < count; down++)
							{
								before.Add(pl[down]);
							}
							// Math.Max starts this run after any vertex already reached through
							// the modulo: with count 6 and j 4, vertex 0 was added as (j + 2) %
							// count, so this run starts at 1.
							for (int down = Math.Max(0, j + 3 - count); down < i + 1; down++)
							{
								before.Add(pl[down]);
							}
							before.Add(thrdpts[0]);

						}
						else
						{
							// The closest point on edge j lies before its end, so this side's
							// blend aims along edge j itself, from ip01 toward vertex j + 1.
							edge0 = (new Point3d(ip00.X, ip00.Y, 0) - pl[i]); edge0.Unitize();
							edge1 = (new Point3d(ip01.X, ip01.Y, 0) - pl[(j + 1) % count]); edge1.Unitize();
							thrdpts = DrivingCrvPoints(new Point3d(ip00.X, ip00.Y, 0), pl[i], new Point3d(ip01.X, ip01.Y, 0), pl[(j + 1) % count], sep, edgeDist);
							before.Add(thrdpts[1]);
							if (thrdpts[1] != pl[(j + 1) % count])
							{
								before.Add(pl[(j + 1) % count]);
							}
							for (int down = j + 2; down < count; down++)
							{
								before.Add(pl[down]);
							}
							for (int down = Math.Max(0, j + 2 - count); down < i + 1; down++)
							{
								before.Add(pl[down]);
							}
							before.Add(thrdpts[0]);
						}
						// The same choice on the other side: if ip00 is edge i's end vertex, the
						// blend uses edge i + 1.
						if (VectorsAreSimilar(ip00, p1))
						{
							edge2 = pl[i + 2] - pl[i + 1];  edge2.Unitize();
							edge3 = pl[j] - new Point3d(ip01.X, ip01.Y, 0); edge3.Unitize();
							// after walks the side between the two edges, from vertex i + 2 here
							// (i + 1 in the other branch) up to vertex j, framed by points[0] and
							// points[1].
							points = DrivingCrvPoints(pl[i + 1], pl[i + 2], new Point3d(ip01.X, ip01.Y, 0), pl[j], sep, edgeDist);
							after.Add(points[0]);
							if (points[0] != pl[i + 2]) { after.Add(pl[i + 2]); }
							for (int up = i + 3; up < j + 1; up++)
							{
								after.Add(pl[up]);
							}
							after.Add(points[1]);
						}
						else
						{
							edge2 = pl[i + 1] - new Point3d(ip00.X, ip00.Y, 0); edge2.Unitize();
							edge3 = pl[j] - new Point3d(ip01.X, ip01.Y, 0); edge3.Unitize();
							points = DrivingCrvPoints(new Point3d(ip00.X, ip00.Y, 0), pl[i + 1], new Point3d(ip01.X, ip01.Y, 0), pl[j], sep, edgeDist);
							after.Add(points[0]);
							if (points[0] != pl[i + 1])
							{
								after.Add(pl[i + 1]);
							}
							for (int up = i + 2; up < j + 1; up++)
							{
								after.Add(pl[up]);
							}
							after.Add(points[1]);
						}
						var edgeCurves = new List<Curve>();
						// edgeCurves gets four curves in this order: the stretch from the ip01
						// side round to the ip00 side, trimmed; its blend; the stretch from ip00
						// to ip01, trimmed; its blend. The indices below rely on that order.
						if (EdgeCurves(new Point3d(ip00.X, ip00.Y, 0), new Point3d(ip01.X, ip01.Y, 0), duplicatedCurve, thrdpts, points, edge0, edge1, edge2, edge3, ref edgeCurves))
						{
							// If the two blends cross each other (tolerances 1e-10 and 1e-9), both
							// are replaced by straight chords between the same end points.
							if (Rhino.Geometry.Intersect.Intersection.CurveCurve(edgeCurves[1], edgeCurves[3], 0.0000000001, 0.000000001).Count > 0)
							{
								edgeCurves[1] = new LineCurve(new Line(thrdpts[0], thrdpts[1]));
								edgeCurves[3] = new LineCurve(new Line(points[0], points[1]));
							}
							// Each trimmed stretch must join with its blend into a single curve.
							// If it does not, the whole call falls back to the unsplit copy and
							// drops any pieces already collected.
							var joinBefore = Curve.JoinCurves(new Curve[] { edgeCurves[0], edgeCurves[1] });
							if (joinBefore.Length > 1)
							{
								return new List<Curve>() { duplicatedCurve };
							}
							// Recursing with the piece's own polyline finds further pinches; that
							// polyline is open, so inside the call isClosed is false and its
							// closing chord is not tested.
							result.AddRange(SplitCurveAtRadius(sep, joinBefore[0], before));

							var joinAfter = Curve.JoinCurves(new Curve[] { edgeCurves[2], edgeCurves[3] });
							if (joinAfter.Length > 1)
							{
								return new List<Curve>() { duplicatedCurve };
							}
							result.AddRange(SplitCurveAtRadius(sep, joinAfter[0], after));

							// Only the first qualifying pair is handled at this level; all others
							// are left to the recursive calls.
							return result;
						}
					}
				}
			}
			// No pair produced a split, so the copy is returned unchanged.
			result.Add(duplicatedCurve);
			return result;
		}
		#region outward
		/// <summary>
		/// Runs the same pinch search and split as SplitCurveAtRadius, but first calls
		/// ApplyCornerTrim at each vertex, which blends corners whose cut would be long against
		/// their edges. The recursive calls go to SplitCurveAtRadius, so corner trimming happens
		/// only at this top level.
		/// </summary>
		internal static List<Curve> SplitCurveAtRadiusSweep(double sep, Curve crv, Polyline pl)
		{
			var duplicatedCurve = crv.DuplicateCurve();
			var count = pl.Count;
			var isClosed = pl.IsClosed;
			if (pl.IsClosed) { pl.RemoveAt(count - 1);  count--; }
			for (int i = 0; i < count; i++)
			{
				// A successful trim replaces both the curve and the polyline and can change the
				// vertex count, so count is refreshed and the loop goes on with index i in the new
				// polyline.
				if (ApplyCornerTrim(sep, ref duplicatedCurve, ref pl, i))
				{
					count = pl.Count;
				}
			}
			var result = new List<Curve>();
			for (var i = 0; i < count-2; i++)
			{
				var p0 = new Point2d(pl[i].X, pl[i].Y);
				var p1 = new Point2d(pl[i + 1].X, pl[i + 1].Y);
				for (int j = i + 2; j < (i == 0 || !isClosed ? count - 1 : count); j++)
				{
					var p2 = new Point2d(pl[j].X, pl[j].Y);
					var p3 = new Point2d(pl[(j+1)%count].X, pl[(j + 1) % count].Y);
					Point2d ip00, ip01;
					var edgeDist = DistOfEdges(p0, p1, p2, p3, out ip00, out ip01);

					if ((sep - edgeDist) > 0.1)
					{
						var before = new Polyline();
						var after = new Polyline();
						List<Point3d> thrdpts, points;
						Vector3d edge0, edge1, edge2, edge3;
						if (VectorsAreSimilar(ip01, p3))
						{
							edge0 = (new Point3d(ip00.X, ip00.Y, 0) - pl[i]); edge0.Unitize();
							edge1 = pl[(j + 1) % count] - pl[(j + 2) % count]; edge1.Unitize();
							thrdpts = DrivingCrvPoints(new Point3d(ip00.X, ip00.Y, 0), pl[i], pl[(j + 1) % count], pl[(j + 2) % count], sep, edgeDist);
							before.Add(thrdpts[1]);
							if (thrdpts[1] != pl[(j + 2) % count])
							{ before.Add(pl[(j + 2) % count]); }
							for (int down = j + 3; down < count; down++)
							{
								before.Add(pl[down]);
							}
							for (int down = Math.Max(0, j + 3 - count); down < i + 1; down++)
							{
								before.Add(pl[down]);
							}
							before.Add(thrdpts[0]);

						}
						else
						{
							edge0 = (new Point3d(ip00.X, ip00.Y, 0) - pl[i]); edge0.Unitize();
							edge1 = (new Point3d(ip01.X, ip01.Y, 0) - pl[(j + 1) % count]); edge1.Unitize();
							thrdpts = DrivingCrvPoints(new Point3d(ip00.X, ip00.Y, 0), pl[i], new Point3d(ip01.X, ip01.Y, 0), pl[(j + 1) % count], sep, edgeDist);
							before.Add(thrdpts[1]);
							if (thrdpts[1] != pl[(j + 1) % count])
							{
								before.Add(pl[(j + 1) % count]);
							}
							for (int down = j + 2; down < count; down++)
							{
								before.Add(pl[down]);
							}
							for (int down = Math.Max(0, j + 2 - count); down < i + 1; down++)
							{
								before.Add(pl[down]);
							}
							before.Add(thrdpts[0]);
						}
						if (VectorsAreSimilar(ip00, p1))
						{
							edge2 = pl[i + 2] - pl[i + 1];  edge2.Unitize();
							edge3 = pl[j] - new Point3d(ip01.X, ip01.Y, 0); edge3.Unitize();
							points = DrivingCrvPoints(pl[i + 1], pl[i + 2], new Point3d(ip01.X, ip01.Y, 0), pl[j], sep, edgeDist);
							after.Add(points[0]);
							if (points[0] != pl[i + 2]) { after.Add(pl[i + 2]); }
							for (int up = i + 3; up < j + 1; up++)
							{
								after.Add(pl[up]);
							}
							after.Add(points[1]);
						}
						else
						{
							edge2 = pl[i + 1] - new Point3d(ip00.X, ip00.Y, 0); edge2.Unitize();
							edge3 = pl[j] - new Point3d(ip01.X, ip01.Y, 0); edge3.Unitize();
							points = DrivingCrvPoints(new Point3d(ip00.X, ip00.Y, 0), pl[i + 1], new Point3d(ip01.X, ip01.Y, 0), pl[j], sep, edgeDist);
							after.Add(points[0]);
							if (points[0] != pl[i + 1])
							{
								after.Add(pl[i + 1]);
							}
							for (int up = i + 2; up < j + 1; up++)
							{
								after.Add(pl[up]);
							}
							after.Add(points[1]);
						}
						var edgeCurves = new List<Curve>();
						if (EdgeCurves(new Point3d(ip00.X, ip00.Y, 0), new Point3d(ip01.X, ip01.Y, 0), duplicatedCurve, thrdpts, points, edge0, edge1, edge2, edge3, ref edgeCurves))
						{
							if (Rhino.Geometry.Intersect.Intersection.CurveCurve(edgeCurves[1], edgeCurves[3], 0.0000000001, 0.000000001).Count > 0)
							{
								edgeCurves[1] = new LineCurve(new Line(thrdpts[0], thrdpts[1]));
								edgeCurves[3] = new LineCurve(new Line(points[0], points[1]));
							}
							var joinBefore = Curve.JoinCurves(new Curve[] { edgeCurves[0], edgeCurves[1] });
							if (joinBefore.Length > 1)
							{
								return new List<Curve>() { duplicatedCurve };
							}
							result.AddRange(SplitCurveAtRadius(sep, joinBefore[0], before));

							var joinAfter = Curve.JoinCurves(new Curve[] { edgeCurves[2], edgeCurves[3] });
							if (joinAfter.Length > 1)
							{
								return new List<Curve>() { duplicatedCurve };
							}
							result.AddRange(SplitCurveAtRadius(sep, joinAfter[0], after));

							return result;
						}
					}
				}
			}
			result.Add(duplicatedCurve);
			return result;
		}


		#region TRUEOFFSET
		/// <summary>
		/// Rounds each sharp corner of pls: where the cosine between the two edges at a vertex is
		/// above jointTolerance, the corner is cut back and bridged with a tangent blend. In pls,
		/// passed by ref, each such vertex is replaced by the two cut points. The blends and the
		/// remaining curve are then joined. When nothing was rounded, or the pieces do not join
		/// into one curve, the original crv is returned.
		/// </summary>
		internal static Curve RoundOffsetCurve(double jointTolerance, double sep, Curve crv, ref Polyline pls)
		{
			var duplicatedCurve = crv.DuplicateCurve();
			var count = pls.Count;
			// The closing vertex is removed from the caller's polyline, so indices wrap with the
			// modulo and WrapIndex.
			if (pls.IsClosed) { pls.RemoveAt(count - 1); count--; }
			var result = new List<Curve>();
			for (int i = 0; i < count; i++)
			{
				//local coordinates
				var v0 = new Vector2d(pls[WrapIndex(i - 1, pls.Count)].X - pls[i].X, pls[WrapIndex(i - 1, pls.Count)].Y - pls[i].Y);
				// v0 points from vertex i to the previous vertex and v1 to the next one.
				var v1 = new Vector2d(pls[(i + 1) % pls.Count].X - pls[i].X, pls[(i + 1) % pls.Count].Y - pls[i].Y);
				var ang01 = CosineOfAngle(v0, v1);
				// A cosine above jointTolerance means a narrow corner; with jointTolerance 0,
				// every corner under 90 degrees is rounded.
				if ((jointTolerance - ang01) < 0)
				{
					var d0 = v0.Length;
					var d1 = v1.Length;
					v0.Unitize(); v1.Unitize();
					var sumVector = new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
					// sumVector bisects the corner, so the sine is of half the corner angle θ, and
					// dv = sep / (2 sin(θ/2)) is the distance along each edge at which the two cut
					// points lie exactly sep apart. For θ = 60 degrees, sin 30 is 0.5 and dv
					// equals sep.
					var dv = (sep / (2 * AbsSineOfAngle(v0, sumVector)));
					var c0 = Point3d.Unset;
					var c1 = Point3d.Unset;
					Vector3d driveVector0, driveVector1;
					// If the cut would pass the previous vertex, that side switches to the edge
					// beyond it: driveVector0 runs from vertex i - 1 toward i - 2.
					if (dv > d0)
					{
						driveVector0 = pls[WrapIndex(i - 2, pls.Count)] - pls[WrapIndex(i - 1, pls.Count)];
						if (dv > d1)
						{
							// Both neighbouring edges are shorter than dv, so each side uses the
							// edge beyond, and vertices i - 1, i and i + 1 are replaced.
							driveVector1 = pls[(i + 2) % pls.Count] - pls[(i + 1) % pls.Count];
							//find intersectionPoint
							var cen = Point2d.Unset;
							// OneWayIntersection crosses the line through vertex i - 1 along
							// driveVector0 with the line through vertex i + 1 along driveVector1.
							// If they are parallel, nothing changes at this corner and c0 and c1
							// stay Unset.
							if (OneWayIntersection(new Point2d(pls[WrapIndex(i - 1, pls.Count)]), new Vector2d(driveVector0.X, driveVector0.Y), new Point2d(pls[(i + 1) % pls.Count]), new Vector2d(driveVector1.X, driveVector1.Y), ref cen))
							{
								driveVector0.Unitize(); driveVector1.Unitize();
								// c0 and c1 lie on those two lines, sep from their crossing point
								// cen.
								c0 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector0;
								c1 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector1;
								//put points into polyline
								var newpls = new Polyline();
								//clone points of pls, adding new correct ones
								if (i == 0)
								{
									// At vertex 0 the replaced vertices straddle the wrap (count -
									// 1, 0 and 1), so the new list starts with c1 and ends with
									// c0.
									newpls.Add(c1);
									for (int j = 2; j < count - 1; j++)
									{ newpls.Add(pls[j]); }
									newpls.Add(c0);
									pls = new Polyline(newpls);
									count = pls.Count;
									i--; //check again for drive intersation distance
								}
								else if (i == count - 1)
								{
									// At the last vertex the dropped ones are i - 1, i and vertex
									// 0, so copying starts at 1.
									for (int k = 1; k < i - 1; k++)
									{ newpls.Add(pls[k]); }
									newpls.Add(c0);
									newpls.Add(c1);
									for (int j = i + 2; j < count; j++)
									{ newpls.Add(pls[j]); }
									pls = new Polyline(newpls);
									count = pls.Count;
									i--;
								}
								else
								{
									// Middle case: vertices i - 1, i and i + 1 are replaced by c0
									// and c1.
									for (int m = 0; m < i - 1; m++)
									{ newpls.Add(pls[m]); }
									newpls.Add(c0);
									newpls.Add(c1);
									for (int j = i + 2; j < count; j++)
									{ newpls.Add(pls[j]); }
									pls = new Polyline(newpls);
									count = pls.Count;
									i--;
								}

							}
						}
						else
						{
							// Only the previous edge is too short here, so the next side keeps the
							// edge direction v1 from vertex i + 1, and vertices i - 1 and i are
							// replaced.
							driveVector1 = new Vector3d(v1.X, v1.Y, 0);
							//find intersectionPoint
							var cen = Point2d.Unset;
							if (OneWayIntersection(new Point2d(pls[WrapIndex(i - 1, pls.Count)]), new Vector2d(driveVector0.X, driveVector0.Y), new Point2d(pls[(i + 1) % pls.Count]), new Vector2d(driveVector1.X, driveVector1.Y), ref cen))
							{
								driveVector0.Unitize();
								driveVector1.Unitize();
								c0 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector0;
								c1 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector1;
								//put points into polyline
								var newpls = new Polyline();
								//clone points of pls, adding new correct ones
								if (i == 0)
								{
									newpls.Add(c1);
									for (int j = 1; j < count - 1; j++)
									{ newpls.Add(pls[j]); }
									newpls.Add(c0);
									pls = new Polyline(newpls);
									count = pls.Count;
									i--; //check again for drive intersation distance
								}
								else if (i == count - 1)
								{
									for (int k = 0; k < i - 1; k++)
									{ newpls.Add(pls[k]); }
									newpls.Add(c0);
									newpls.Add(c1);
									for (int j = i + 1; j < count; j++)
									{ newpls.Add(pls[j]); }
									pls = new Polyline(newpls);
									count = pls.Count;
									i--;
								}
								else
								{
									for (int m = 0; m < i - 1; m++)
									{ newpls.Add(pls[m]); }
									newpls.Add(c0);
									newpls.Add(c1);
									for (int j = i + 1; j < count; j++)
									{ newpls.Add(pls[j]); }
									pls = new Polyline(newpls);
									count = pls.Count;
									i--;
								}

							}

						}
					}
					else
					{
						// The previous edge is long enough, so this side keeps the direction v0
						// from vertex i.
						driveVector0 = new Vector3d(v0.X, v0.Y, 0);
						if (dv > d1)
						{
							// Only the next edge is too short, so vertices i and i + 1 are
							// replaced.
							driveVector1 = pls[(i + 2) % pls.Count] - pls[(i + 1) % pls.Count];
							//find intersectionPoint
							var cen = Point2d.Unset;
							if (OneWayIntersection(new Point2d(pls[WrapIndex(i - 1, pls.Count)]), new Vector2d(driveVector0.X, driveVector0.Y), new Point2d(pls[(i + 1) % pls.Count]), new Vector2d(driveVector1.X, driveVector1.Y), ref cen))
							{
								driveVector1.Unitize(); driveVector0.Unitize();
								c0 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector0;
								c1 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector1;
								//put points into polyline
								var newpls = new Polyline();
								//clone points of pls, adding new correct ones
								if (i == 0)
								{
									newpls.Add(c1);
									for (int j = 2; j < count; j++)
									{ newpls.Add(pls[j]); }
									newpls.Add(c0);
									pls = new Polyline(newpls);
									count = pls.Count;
									i--; //check again for drive intersation distance
								}
								else if (i == count - 1)
								{
									for (int k = 1; k < i; k++)
									{ newpls.Add(pls[k]); }
									newpls.Add(c0);
									newpls.Add(c1);
									for (int j = i + 2; j < count; j++)
									{ newpls.Add(pls[j]); }
									pls = new Polyline(newpls);
									count = pls.Count;
									i--;
								}
								else
								{
									for (int m = 0; m < i; m++)
									{ newpls.Add(pls[m]); }
									newpls.Add(c0);
									newpls.Add(c1);
									for (int j = i + 2; j < count; j++)
									{ newpls.Add(pls[j]); }
									pls = new Polyline(newpls);
									count = pls.Count;
									i--;
								}

							}
						}
						else
						{
							// Both edges are long enough: c0 and c1 sit dv from vertex i along
							// each edge and replace it. A right angle with sep 1 gives dv ≈ 0.707
							// and a chord of exactly 1.
							driveVector1 = new Vector3d(v1.X, v1.Y, 0);
							c0 = pls[i] + dv * driveVector0;
							c1 = pls[i] + dv * driveVector1;
							//put points into polyline
							var newpls = new Polyline();
							//clone points of pls, adding new correct ones
							if (i == 0)
							{
								newpls.Add(c1);
								for (int j = 1; j < count; j++)
								{ newpls.Add(pls[j]); }
								newpls.Add(c0);
								pls = new Polyline(newpls);
								count = pls.Count;
								i--; //check again for drive intersation distance
							}
							else
							{
								for (int m = 0; m < i; m++)
								{ newpls.Add(pls[m]); }
								newpls.Add(c0);
								newpls.Add(c1);
								for (int j = i + 1; j < count; j++)
								{ newpls.Add(pls[j]); }
								pls = new Polyline(newpls);
								count = pls.Count;
								i--;
							}


						}

					}
					// Unset on both means the outer lines were parallel and nothing was replaced.
					if (c0 == Point3d.Unset && c1 == Point3d.Unset)
					{
						continue;
					}
					// -driveVector0 follows the incoming edge toward the corner and driveVector1
					// the outgoing one, so the blend from c0 to c1 meets the curve tangentially.
					// trimmed[0] is the curve with the corner removed, which the next corners work
					// on, and trimmed[1] is the blend.
					var trimmed = TrimWithBlend(c0, c1, -driveVector0, driveVector1, duplicatedCurve);
					duplicatedCurve = trimmed[0];
					result.Add(trimmed[1]);
				}
			}
			// The remaining curve is added last; result now holds every blend plus this curve, and
			// they must join into one.
			result.Add(duplicatedCurve);
			// Fewer than two entries means no corner was rounded; the caller gets crv itself, not
			// a copy.
			if (result.Count < 2) { return crv; }
			var joined = Curve.JoinCurves(result);
			if (joined.Length == 1)
			{
				return joined[0];
			}
			return crv;
		}
		#endregion
		#endregion
		/// <summary>
		/// Rounds the corner at vertex i of pls as RoundOffsetCurve does, but only when dv is at
		/// least half the shorter adjacent edge. The new vertices are built on a copy. pls and
		/// newCrv are written back only when the trimmed curve and its blend join into one curve,
		/// and true is returned then; otherwise both stay as they were.
		/// </summary>
		private static bool ApplyCornerTrim(double sep, ref Curve newCrv, ref Polyline pls, int i) 
		{
			var newPoints = new Polyline(pls);
			var count = newPoints.Count;

			var v0 = new Vector2d(newPoints[WrapIndex(i - 1, newPoints.Count)].X - newPoints[i].X, newPoints[WrapIndex(i - 1, newPoints.Count)].Y - newPoints[i].Y);
			var v1 = new Vector2d(newPoints[(i+1)%newPoints.Count].X - newPoints[i].X, newPoints[(i + 1) % newPoints.Count].Y - newPoints[i].Y);
			var d0=v0.Length;
			var d1=v1.Length;
			v0.Unitize(); v1.Unitize();

			var sumVector= new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
			var dv = (sep/ (2*AbsSineOfAngle(v0, sumVector)));
			var min01 = Math.Min(d0, d1);
			// Short cuts are left alone. For a right angle with sep 1, dv ≈ 0.707: edges of 2 and
			// 3 give a limit of 1, so the corner is skipped, while edges of 1 and 3 give 0.5 and
			// it is trimmed.
			if (dv < min01/2) { return false; }
			Point3d c0 = Point3d.Unset;
			Point3d c1 = Point3d.Unset;
			Vector3d driveVector0, driveVector1;
			// The branches below mirror RoundOffsetCurve: a side whose edge is shorter than dv
			// uses the edge beyond it, and the vertices that edge spans are dropped.
			if (dv > d0)
			{
				driveVector0 = newPoints[WrapIndex(i - 2, newPoints.Count)] - newPoints[WrapIndex(i - 1, newPoints.Count)];
				if (dv > d1)
				{
					driveVector1 = newPoints[(i + 2)%newPoints.Count]- newPoints[(i + 1)%newPoints.Count];
					//find intersectionPoint
					var cen = Point2d.Unset;
					if (OneWayIntersection(new Point2d(newPoints[WrapIndex(i - 1, newPoints.Count)]), new Vector2d(driveVector0.X, driveVector0.Y), new Point2d(newPoints[(i + 1)%newPoints.Count]), new Vector2d(driveVector1.X, driveVector1.Y), ref cen))
					{
						driveVector0.Unitize();
						driveVector1.Unitize();
						c0 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector0;
						c1 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector1;
						//put points into polyline
						var newpls = new Polyline();
						//clone points of pls, adding new correct ones
						if (i == 0)
						{
							newpls.Add(c1);
							for (int j = 2; j < count-1; j++)
							{ newpls.Add(newPoints[j]); }
							newpls.Add(c0);
							newPoints = new Polyline(newpls);
						}
						else if (i == count - 1)
						{
							for (int k = 1; k < i - 1; k++)
							{ newpls.Add(newPoints[k]); }
							newpls.Add(c0);
							newpls.Add(c1);
							for (int j = i + 2; j < count; j++)
							{ newpls.Add(newPoints[j]); }
							newPoints = new Polyline(newpls);
						}
						else
						{
							for (int m = 0; m < i - 1; m++)
							{ newpls.Add(newPoints[m]); }
							newpls.Add(c0);
							newpls.Add(c1);
							for (int j = i + 2; j < count; j++)
							{ newpls.Add(newPoints[j]); }
							newPoints = new Polyline(newpls);
						}

					}
				}
				else
				{
					driveVector1 = new Vector3d(v1.X, v1.Y, 0);
					//find intersectionPoint
					var cen = Point2d.Unset;
					if (OneWayIntersection(new Point2d(newPoints[WrapIndex(i - 1, newPoints.Count)]), new Vector2d(driveVector0.X, driveVector0.Y), new Point2d(newPoints[(i + 1)%newPoints.Count]), new Vector2d(driveVector1.X, driveVector1.Y), ref cen))
					{
						driveVector0.Unitize();
						driveVector1.Unitize();
						c0 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector0;
						c1 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector1;
						//put points into polyline
						var newpls = new Polyline();
						//clone points of pls, adding new correct ones
						if (i == 0)
						{
							newpls.Add(c1);
							for (int j = 1; j < count-1; j++)
							{ newpls.Add(newPoints[j]); }
							newpls.Add(c0);
							newPoints = new Polyline(newpls);
						}
						else if (i == count - 1)
						{
							for (int k = 0; k < i-1; k++)
							{ newpls.Add(newPoints[k]); }
							newpls.Add(c0);
							newpls.Add(c1);
							for (int j = i + 1; j < count; j++)
							{ newpls.Add(newPoints[j]); }
							newPoints = new Polyline(newpls);
						}
						else
						{
							for (int m = 0; m < i - 1; m++)
							{ newpls.Add(newPoints[m]); }
							newpls.Add(c0);
							newpls.Add(c1);
							for (int j = i + 1; j < count; j++)
							{ newpls.Add(newPoints[j]); }
							newPoints = new Polyline(newpls);
						}

					}

				}
			}
			else
			{
				driveVector0 = new Vector3d(v0.X, v0.Y, 0);
				if (dv > d1)
				{
					driveVector1 = newPoints[(i + 2)%newPoints.Count]- newPoints[(i + 1)%newPoints.Count];
					//find intersectionPoint
					var cen = Point2d.Unset;
					if (OneWayIntersection(new Point2d(newPoints[WrapIndex(i - 1, newPoints.Count)]), new Vector2d(driveVector0.X, driveVector0.Y), new Point2d(newPoints[(i + 1) % newPoints.Count]), new Vector2d(driveVector1.X, driveVector1.Y), ref cen))
					{
						driveVector1.Unitize(); driveVector0.Unitize();
						c0 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector0;
						c1 = new Point3d(cen.X, cen.Y, 0) + sep * driveVector1;
						//put points into polyline
						var newpls = new Polyline();
						//clone points of pls, adding new correct ones
						if (i == 0)
						{
							newpls.Add(c1);
							for (int j = 2; j < count; j++)
							{ newpls.Add(newPoints[j]); }
							newpls.Add(c0);
							newPoints = new Polyline(newpls);
						}
						else if (i == count - 1)
						{
							for (int k = 1; k < i; k++)
							{ newpls.Add(newPoints[k]); }
							newpls.Add(c0);
							newpls.Add(c1);
							for (int j = i + 2; j < count; j++)
							{ newpls.Add(newPoints[j]); }
							newPoints = new Polyline(newpls);
						}
						else
						{
							for (int m = 0; m < i; m++)
							{ newpls.Add(newPoints[m]); }
							newpls.Add(c0);
							newpls.Add(c1);
							for (int j = i+2; j < count; j++)
							{ newpls.Add(newPoints[j]); }
							newPoints = new Polyline(newpls);
						}

					}
				}
				else
				{
					driveVector1 = new Vector3d(v1.X, v1.Y, 0);
					c0 = newPoints[i]+dv*driveVector0;
					c1 = newPoints[i]+dv*driveVector1;
					//put points into polyline
					var newpls = new Polyline();
					//clone points of pls, adding new correct ones
					if (i == 0) 
						{
							newpls.Add(c1);
							for (int j = 1; j < count; j++)
							{ newpls.Add(newPoints[j]); }
							newpls.Add(c0);
							newPoints = new Polyline(newpls);
						}
					else
						{
							for (int m = 0; m < i; m++)
							{ newpls.Add(newPoints[m]); }
							newpls.Add(c0);
							newpls.Add(c1);
							for (int j = i + 1; j < count; j++)
							{ newpls.Add(newPoints[j]); }
							newPoints = new Polyline(newpls);
						}
					
					
				}
				
			}
			if (c0 != Point3d.Unset || c1 != Point3d.Unset )
			{
				// TrimWithBlend returns the shortened curve and the blend; only when they join
				// into a single curve is the trim kept.
				var traverseTrimSeperatedAFIX = Curve.JoinCurves(TrimWithBlend(c0, c1, -driveVector0, driveVector1, newCrv));
				if (traverseTrimSeperatedAFIX.Length != 1)
				{
					return false;
				}
				pls = new Polyline(newPoints);
				newCrv = traverseTrimSeperatedAFIX[0];
				return true;
			}
			return false;

			
		}
		#region EdgeStuff
		/// <summary>
		/// Returns the points where a blend leaves the first segment (p0 toward p1) and meets the
		/// second (p2 toward p3). Both lie the same distance from their segment start: (sep -
		/// edgdist) / 2, divided by the cosine between v0 and the normal of the bisector v0 + v1.
		/// Each point is clamped to its segment's far end when that distance is longer than the
		/// segment.
		/// </summary>
		private static List<Point3d> DrivingCrvPoints(Point3d p0, Point3d p1, Point3d p2, Point3d p3, double sep, double edgdist)
		{
			// get unit vectors of the edges
			var v0 = p1 - p0;
			var v1 = p3 - p2;
			v0.Unitize();
			v1.Unitize();

			// if vectors are almost parallel return the end points
			if (Math.Abs(v0.X * v1.Y - v0.Y * v1.X) < 0.0000001)
			{ return new List<Point3d>() { p1, p3 }; }

			// get sum of vectors
			var vsum = v0 + v1;

			// get angle of sum vector with edge and compare with right angle
			var tempCos = CosineOfAngle(new Vector2d(-vsum.Y, vsum.X), new Vector2d(v0.X, v0.Y));

			// Only the size of the cosine matters, so the direction of the normal taken does not.
			if (tempCos < 0) { tempCos = tempCos * -1; }

			// get vector magnitude
			var length = (sep - edgdist) / 2 / tempCos;

			// return points
			Point3d e1, e2;
			// Example: perpendicular edges give a cosine of about 0.707. With sep 2 and edgdist
			// 0.5 the length is 0.75 / 0.707 ≈ 1.06, so a segment of length 1 is clamped to its
			// end.
			if (length > (p1 - p0).Length) { e1 = p1; }
			else { e1 = p0 + length * v0; }
			if (length > (p3 - p2).Length) { e2 = p3; }
			else { e2 = p2 + length * v1; }
			return new List<Point3d>() { e1, e2 };
		}

		/// <summary>
		/// Cuts crvy at the parameters closest to p0 and p2 into the stretch running forward from
		/// p2 to p0, across the seam when needed (before), and the stretch from p0 to p2 (after).
		/// Each is trimmed with TrimWithBlend and added to edgeCurves. Returns false only when the
		/// two end pieces of a three-way split fail to join.
		/// </summary>
		private static bool EdgeCurves(Point3d p0, Point3d p2, Curve crvy, List<Point3d> toEdgePtsBefore, List<Point3d> toEdgePtsAfter,
			Vector3d edge0, Vector3d edge1, Vector3d edge2, Vector3d edge3,
			ref List<Curve> edgeCurves)
		{
			// Setting Domain changes crvy itself, which is the caller's curve.
			crvy.Domain = new Interval(0, crvy.Domain.Length);
			double pt0;
			var rc0 = crvy.ClosestPoint(p0, out pt0);
			double pt2;
			var rc2 = crvy.ClosestPoint(p2, out pt2);
			Curve firstBeforeCrv, firstAfterCrv;
			if (pt0 < pt2)
			{
				var crvSplits = crvy.Split(new double[] { pt0, pt2 });

				if (crvSplits.Length == 3)
				{
					// Pieces 0 and 2 meet at the seam of the closed curve, so joining them gives
					// the stretch from pt2 round to pt0.
					var join = Curve.JoinCurves(new Curve[] { crvSplits[0], crvSplits[2] });
					if (join.Length == 1) { firstBeforeCrv = join[0]; }
					else return false;

					firstAfterCrv = crvSplits[1];
				}
				else
				{
					// Two pieces: pt0 lies on the seam, which Split keeps as an end, so the first
					// piece runs from pt0 to pt2.
					firstAfterCrv = crvSplits[0];
					firstBeforeCrv = crvSplits[1];
				}

			}
			else
			{
				var crvSplits = crvy.Split(new double[] { pt0, pt2 });

				if (crvSplits.Length == 3)
				{
					var join = Curve.JoinCurves(new Curve[] { crvSplits[0], crvSplits[2] });
					// Here pt2 comes first, so the joined seam pieces form the stretch from pt0
					// round to pt2.
					if (join.Length == 1) { firstAfterCrv = join[0]; }
					else return false;

					firstBeforeCrv = crvSplits[1];
				}
				else
				{
					// Two pieces: pt2 lies on the seam, so the first piece runs from pt2 to pt0.
					firstBeforeCrv = crvSplits[0];
					firstAfterCrv = crvSplits[1];
				}

			}

			// In each call the kept stretch runs from the second point forward to the first, and
			// the blend goes from the first point to the second. The tangents are therefore the
			// curve's forward directions at the cuts: edge0 into ip00 and -edge1 out of ip01 on
			// one side, -edge3 into ip01 and edge2 out of ip00 on the other.
			edgeCurves.AddRange(TrimWithBlend(toEdgePtsBefore[0], toEdgePtsBefore[1], edge0, -edge1, firstBeforeCrv));
			edgeCurves.AddRange(TrimWithBlend(toEdgePtsAfter[1], toEdgePtsAfter[0], -edge3, edge2, firstAfterCrv));
			return true;
		}

		/// <summary>
		/// Returns two curves. The first is the part of toDrive that runs forward from the point
		/// closest to c1 to the point closest to c0, crossing the seam when c1 comes later. The
		/// second is a cubic from c0 to c1 with the given end tangents, bridging the part removed.
		/// The domain of toDrive itself is reset.
		/// </summary>
		private static List<Curve> TrimWithBlend(Point3d c0, Point3d c1, Vector3d startTangent, Vector3d endTangent, Curve toDrive)
		{
			toDrive.Domain = new Interval(0, toDrive.Domain.Length);
			double para0;
			toDrive.ClosestPoint(c0, out para0);
			double para1;
			toDrive.ClosestPoint(c1, out para1);
			var parCurves = toDrive.Split(new double[] { para0, para1 });
			var result = new List<Curve> { };
			// c0 comes first, so the kept part is the outside of [para0, para1]: the two end
			// pieces joined across the seam.
			if (para0 < para1)
			{
				// With para0 on the seam only two pieces come back, and piece 1, from para1 to the
				// end, is the one ending at c0.
				if (para0 > 0)
				{
					if (parCurves.Length == 3)
                    {
						result.Add(Curve.JoinCurves(new Curve[] { parCurves[0], parCurves[2] })[0]);
					}
					else
					result.Add(parCurves[1]);
				}
				else { result.Add(parCurves[1]); }

			}
			else
			{
				// c1 comes first, so the middle piece, from para1 to para0, is kept; when para1 is
				// 0 there are only two pieces and the first one is it.
				result.Add(para1 > 0 ? parCurves[1] : parCurves[0]);
			}
			
			// The tangents are unitized, so only their directions shape the cubic through the two
			// points.
			startTangent.Unitize();
			endTangent.Unitize();
			result.Add(Curve.CreateInterpolatedCurve(new Point3d[] { c0, c1 }, 3, CurveKnotStyle.Chord, startTangent, endTangent));
			return result;
		}

		/// <summary>
		/// True when crv is a polyline whose area matches its XY bounding-box area within tol. A 2
		/// by 2 square gives 4 against 4 and passes, while the right triangle on half of it gives 2
		/// against 4 and fails. An area of -1 means the area is computed here; a curve that is not
		/// a polyline gives false.
		/// </summary>
		public static bool IsBoundingBoxArea(Curve crv, double area = -1, double tol = 0.001)
		{
			if (!crv.IsPolyline())
			{ return false; }
			if (area == -1)
			{ area = Math.Abs(GetArea(crv)); }

			var bBox = crv.GetBoundingBox(accurate: true);
			// Both differences are zero or negative, so their product is the box area as a
			// positive number.
			var bBArea = (bBox.Min.X - bBox.Max.X) * (bBox.Min.Y - bBox.Max.Y);
			return Math.Abs(area - bBArea) <= tol;


		}
		/// <summary>
		/// Converts to a NURBS curve and uses the Curve overload.
		/// </summary>
		public static bool IsBoundingBoxArea(Polyline crv, double area = -1, double tol = 0.001)
		{
			return IsBoundingBoxArea(crv.ToNurbsCurve(), area, tol);
		}
		#endregion EdgeStuff

		#region curveStuff
		
		/// <summary>
		/// Returns crv as a polyline: the exact one when crv already is a polyline, otherwise a
		/// segment approximation. The approximation gets its start point appended when it is closed
		/// but its point list is not. pl is then simplified in place with ReduceSegments at a
		/// tolerance of 0.001.
		/// </summary>
		internal static Polyline ConvertToClosedPolyline(Curve crv)
		{
			Polyline pl;
			var polyCheck = crv.TryGetPolyline(out pl);
			// A null pl means crv was not a polyline, and only then is it approximated.
			if (pl == null)
			{
				// The approximation keeps the start point (last argument true) and allows at most
				// 1 degree of turning per segment.
				var curVePolyLine = crv.ToPolyline(10, 10, RhinoMath.ToRadians(1), 0.1, 0.1, 0, 0.1, 0, true);

				var toPlCheck = curVePolyLine.TryGetPolyline(out pl);
				if (curVePolyLine.IsClosed & !pl.IsClosed) { pl.Add(pl[0]); }
			}
			var reducing = pl.ReduceSegments(0.001);

			return pl;
		}
		/// <summary>
		/// Returns 3 when either curve is open or neither contains the other, 2 when they
		/// intersect, 1 when toCmpCrv lies inside baseCrv, and 0 when baseCrv lies inside toCmpCrv.
		/// Once crossings are ruled out, one start point is enough to decide containment.
		/// </summary>
		internal static int ClassifyClosedCurvePair(Curve baseCrv, Curve toCmpCrv)
		{
			if (!baseCrv.IsClosed || !toCmpCrv.IsClosed)
			{ return 3; }
			var cci = Rhino.Geometry.Intersect.Intersection.CurveCurve(baseCrv, toCmpCrv, 0.00001, 0.00001);
			if (cci != null)
			{
				if (cci.Count > 0)
				{ return 2; }
			}
			if (baseCrv.Contains(toCmpCrv.PointAtStart)==Rhino.Geometry.PointContainment.Inside)
			{ return 1; }
			if (toCmpCrv.Contains(baseCrv.PointAtStart) == Rhino.Geometry.PointContainment.Inside)
			{ return 0; }
			return 3;
		}
		/// <summary>
		/// Returns 0 for counter-clockwise and 1 for clockwise or zero area, closing crv in place
		/// first. The sum of (x[i+1] + x[i])(y[i+1] - y[i]) is twice the signed area, positive when
		/// counter-clockwise: the unit square (0,0), (1,0), (1,1), (0,1) sums to 2, so it returns
		/// 0.
		/// </summary>
		internal static int GetPolylineOrientation(Polyline crv)
		{
			if (crv[0] != crv[crv.Count - 1])
			{
				crv.Add(crv[0]);
			}
			double total = 0.0;
			for (int i = 0; i < crv.Count - 1; i++)
			{
				total += (crv[i + 1].X + crv[i].X) * (crv[i + 1].Y - crv[i].Y);
			}

			if (total > 0.0) { return 0; }
			return 1;
		}

		/// <summary>
		/// Closes the polyline in place if its ends are more than 1e-12 apart, then reverses it
		/// when it is counter-clockwise, so despite the name it leaves the polyline clockwise.
		/// </summary>
		internal static void EnsureCounterClockwise(Polyline crv)
		{
			if ((crv[0] - crv[crv.Count - 1]).Length > 0.000000000001) { crv.Add(crv[0]); }
			if (GetPolylineOrientation(crv) == 0) { crv.Reverse(); }
		}

		/// <summary>
		/// Moves each vertex of the polyline form of crv along its miter vector by sep, then cuts
		/// loops with RemoveSelfIntersections. MiterVector puts each new vertex sep to the left of
		/// its outgoing edge, so a positive sep offsets a clockwise loop outward and a
		/// counter-clockwise one inward.
		/// </summary>
		internal static Curve OffsetCurveMitered(double sep, Curve crv)
		{
			var pl = ConvertToClosedPolyline(crv);
			var count = pl.Count;
			var newPoints = new Point3d[count];
			// Vertex 0's previous neighbour is pl[count - 2], since pl[count - 1] repeats pl[0];
			// the last new point is set equal to the first so the loop stays closed.
			newPoints[0] = pl[0] + MiterVector(pl[count-2], pl[0], pl[1]) * sep;
			newPoints[count - 1] = newPoints[0];

			for (int i = 1; i < pl.Count - 1; i++)
			{
				newPoints[i]=pl[i] + MiterVector(pl[i - 1], pl[i], pl[i + 1]) * sep;
			}
			return RemoveSelfIntersections(new Polyline(newPoints)).DuplicateCurve();
		}

		/// <summary>
		/// Converts to a polyline and uses the Polyline overload, which makes it clockwise and
		/// offsets outward for a positive sep.
		/// </summary>
		internal static Curve OffsetCurve(Curve crv, double sep)
		{
			return OffsetCurve(ConvertToClosedPolyline(crv),sep);
		}

		/// <summary>
		/// Offsets by sep on the side given by the polyline's orientation. apf is +1 for clockwise
		/// and -1 for counter-clockwise. When two shifted edges miss each other, the following
		/// edges are tried in turn until one meets, which skips short edges that the offset
		/// swallows. A search ends at the last edge: a corner whose shifted edge meets no later
		/// one adds no point, and when no corner gives a point the result is null.
		/// </summary>
		internal static Curve OffsetPolylineWithLoopTrim(Polyline pl, double sep)
		{
			if (pl[0] != pl[pl.Count - 1])
			{
				pl.Add(pl[0]);
			}
			//this list contains the new points that will create a new polyLine
			var newPoints = new List<Point3d>();

			var count = pl.Count;
			// The sign of apf flips the normals so that a positive sep always offsets outward: for
			// a counter-clockwise square, the edge from (0,0) to (1,0) is shifted toward negative
			// y.
			var apf = GetPolylineOrientation(pl);  //ACTUAL POLYLINE -- clockwise is 1
			if (apf == 0) { apf = -1; } //counterclockwise

			//local coordinates help to decide whether it is outward or inward
			var id = 0;//current id of the second point of the first edge
			var v0 = new Vector2d(pl[count - 2].X - pl[0].X, pl[count - 2].Y - pl[0].Y);
			var v1 = new Vector2d(pl[1][0] - pl[0][0], pl[1][1] - pl[0][1]);
			// multi0 and multi1 scale the raw edge vectors so each normal has length sep. v0
			// points back to the previous vertex, so its normal uses swapped signs to land on the
			// same side as v1's.
			var multi0 = sep / v0.Length;
			var multi1 = sep / v1.Length;
			var newVec0 = new Vector2d(multi0 * apf * v0.Y, -multi0 * apf * v0.X);
			var newVec1 = new Vector2d(-multi1 * apf * v1.Y, multi1 * apf * v1.X);
			var newStart0 = new Point2d(pl[count - 2][0] + newVec0.X, pl[count - 2][1] + newVec0.Y);
			var newStart1 = new Point2d(pl[0][0] + newVec0.X, pl[0][1] + newVec0.Y);
			var newEnd0 = new Point2d(pl[0][0] + newVec1.X, pl[0][1] + newVec1.Y);
			var newEnd1 = new Point2d(pl[1][0] + newVec1.X, pl[1][1] + newVec1.Y);
			//intersection of edges(pl - multi)
			var vv = new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
			// vv points into the angle between the two edges. A normal with a non-negative cosine
			// to it moves the shifted edges into that angle, where they overlap and must cross
			// within both segments. Otherwise they move apart and only their infinite lines can
			// meet.
			var limitToSegments = !(CosineOfAngle(newVec0, vv) < 0);
			var intersection = new Point2d();

			// Only code 0 gives a point; any other code starts the search over later edges.
			var intersect = SegmentIntersection(newStart0, newStart1, newEnd0, newEnd1, ref intersection, limitToSegments);
			if (intersect == 0)
			{
				newPoints.Add(new Point3d(intersection.X, intersection.Y, 0));
			}
			else
            {

                // The shifted chord from pl[count - 2] to pl[id] is tried against the shifted edge
                // from id to id + 1, so the vertices in between drop out of the offset.
                while (id < count - 2)
                {
					id++;
					//get local coordinates
					v0 = new Vector2d(pl[count - 2][0] - pl[id][0], pl[count - 2][1] - pl[id][1]);
					v1 = new Vector2d(pl[id + 1][0] - pl[id][0], pl[id + 1][1] - pl[id][1]);
					multi0 = sep / v0.Length;
					multi1 = sep / v1.Length;
					newVec0 = new Vector2d(multi0 * apf * v0.Y, -multi0 * apf * v0.X);
					newVec1 = new Vector2d(-multi1 * apf * v1.Y, multi1 * apf * v1.X);
					newStart0 = new Point2d(pl[count - 2][0] + newVec0.X, pl[count - 2][1] + newVec0.Y);
					newStart1 = new Point2d(pl[id][0] + newVec0.X, pl[id][1] + newVec0.Y);
					newEnd0 = new Point2d(pl[id][0] + newVec1.X, pl[id][1] + newVec1.Y);
					newEnd1 = new Point2d(pl[id + 1][0] + newVec1.X, pl[id + 1][1] + newVec1.Y);
					//intersection of edges(pl - multi)
					vv = new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
					limitToSegments = !(CosineOfAngle(newVec0, vv) < 0);
					intersect = SegmentIntersection(newStart0, newStart1, newEnd0, newEnd1, ref intersection, limitToSegments);
					if (intersect == 0)
					{
						newPoints.Add(new Point3d(intersection.X, intersection.Y, 0));
						break;
					}
				}

			}

			

			// Corners after the one found are handled in order; vertex count - 1 repeats vertex 0
			// and is not visited.
			for (int i = id + 1; i < pl.Count - 1; i++)
			{	
				//get local coordinates
				v0 = new Vector2d(pl[i - 1].X - pl[i].X, pl[i - 1].Y - pl[i].Y);
				v1 = new Vector2d(pl[i + 1][0] - pl[i][0], pl[i + 1][1] - pl[i][1]);
				multi0 = sep / v0.Length;
				multi1 = sep / v1.Length;
				 newVec0 = new Vector2d(multi0 * apf * v0.Y, -multi0 * apf * v0.X);
				 newVec1 = new Vector2d(-multi1 * apf * v1.Y, multi1 * apf * v1.X);
				newStart0 = new Point2d(pl[i - 1][0] + newVec0.X, pl[i - 1][1] + newVec0.Y);
				newStart1 = new Point2d(pl[i][0] + newVec0.X, pl[i][1] + newVec0.Y);
				newEnd0 = new Point2d(pl[i][0] + newVec1.X, pl[i][1] + newVec1.Y);
				newEnd1 = new Point2d(pl[i + 1][0] + newVec1.X, pl[i + 1][1] + newVec1.Y);
				 //intersection of edges(pl - multi)
				 vv = new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
				 limitToSegments = !(CosineOfAngle(newVec0, vv) < 0);
				 intersect = SegmentIntersection(newStart0, newStart1, newEnd0, newEnd1, ref intersection, limitToSegments);
				 if (intersect == 0)
				 {
					 newPoints.Add(new Point3d(intersection.X, intersection.Y, 0));
				 }
				 else
				 {
					 // On a miss, the chord from pl[i - 1] to each later vertex is tried. A hit
					 // moves i there, so the skipped corners add no points; a full miss leaves i
					 // unchanged and the next corner is tried normally.
					 id = i;
					 while (id < pl.Count - 2)
					 {
						 id++;
						 //get local coordinates
						 v0 = new Vector2d(pl[i - 1].X - pl[id].X, pl[i - 1].Y - pl[id].Y);
						 v1 = new Vector2d(pl[id + 1][0] - pl[id][0], pl[id + 1][1] - pl[id][1]);
						 multi0 = sep / v0.Length;
						 multi1 = sep / v1.Length;
						 newVec0 = new Vector2d(multi0 * apf * v0.Y, -multi0 * apf * v0.X);
						 newVec1 = new Vector2d(-multi1 * apf * v1.Y, multi1 * apf * v1.X);
						 newStart0 = new Point2d(pl[i - 1][0] + newVec0.X, pl[i - 1][1] + newVec0.Y);
						 newStart1 = new Point2d(pl[id][0] + newVec0.X, pl[id][1] + newVec0.Y);
						 newEnd0 = new Point2d(pl[id][0] + newVec1.X, pl[id][1] + newVec1.Y);
						 newEnd1 = new Point2d(pl[id + 1][0] + newVec1.X, pl[id + 1][1] + newVec1.Y);
						 //intersection of edges(pl - multi)
						 vv = new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
						 limitToSegments = !(CosineOfAngle(newVec0, vv) < 0);
						 intersect = SegmentIntersection(newStart0, newStart1, newEnd0, newEnd1, ref intersection, limitToSegments);
						 if (intersect == 0)
						 {
							 i = id;
							 newPoints.Add(new Point3d(intersection.X, intersection.Y, 0));
							 break;
						 }
					 }

				 }


				
				
			}
			// Repeating the first point closes the new loop before loops are cut out.
			if (newPoints.Count > 0) { newPoints.Add(newPoints[0]); }
			var pllin = new Polyline(newPoints);
			return newPoints.Count > 0 ? RemoveSelfIntersections(pllin) : pllin.ToNurbsCurve();
		}

		/// <summary>
		/// Offsets a closed polyline by sep. It first forces clockwise order, so the left
		/// normal (-y, x) of each forward edge points outward. Each new vertex is where the two
		/// neighbouring shifted edges cross, taken as infinite lines. The input polyline is
		/// modified in place.
		/// </summary>
		internal static Curve OffsetCurve(Polyline pl, double sep)
		{
			EnsureCounterClockwise(pl);
			//this polyline collects the offset corner points
			var newPoints = new Polyline();
			// count includes the closing point, which EnsureCounterClockwise makes sure of.
			var count = pl.Count;

			//local coordinates of the first corner
			var v0 = new Vector2d(pl[count - 2].X - pl[0].X, pl[count - 2].Y - pl[0].Y);
			v0.Unitize();
			var v1 = new Vector2d(pl[1][0] - pl[0][0], pl[1][1] - pl[0][1]);
			v1.Unitize();
			// v0 points back along the incoming edge, so (v0.Y, -v0.X) is the left normal of that
			// edge in its forward direction, the same side as newVec1 for the outgoing edge.
			var newVec0 = new Vector2d(sep * v0.Y, -sep * v0.X);
			var newVec1 = new Vector2d(-sep * v1.Y, sep * v1.X);
			var newStart0 = new Point2d(pl[count - 2][0] + newVec0.X, pl[count - 2][1] + newVec0.Y);
			var newStart1 = new Point2d(pl[0][0] + newVec0.X, pl[0][1] + newVec0.Y);
			var newEnd0 = new Point2d(pl[0][0] + newVec1.X, pl[0][1] + newVec1.Y);
			var newEnd1 = new Point2d(pl[1][0] + newVec1.X, pl[1][1] + newVec1.Y);
			var intersection = new Point2d();
			var intersect = SegmentIntersection(newStart0, newStart1, newEnd0, newEnd1, ref intersection, false);
			// Code 2 means the shifted edges meet end to end running exactly back on each other,
			// and their shared end is used as the point.
			if (intersect == 0 || intersect == 2)
			{
				newPoints.Add(new Point3d(intersection.X, intersection.Y, 0));
			}

			// Every other corner i uses its true neighbours i - 1 and i + 1; a corner whose
			// shifted edges are parallel adds no point.
			for (int i = 1; i < pl.Count - 1; i++)
			{
				//get local coordinates
				v0 = new Vector2d(pl[i - 1].X - pl[i].X, pl[i - 1].Y - pl[i].Y);
				v0.Unitize();
				v1 = new Vector2d(pl[i + 1][0] - pl[i][0], pl[i + 1][1] - pl[i][1]);
				v1.Unitize();
				newVec0 = new Vector2d(sep * v0.Y, -sep * v0.X);
				newVec1 = new Vector2d(-sep * v1.Y, sep * v1.X);
				newStart0 = new Point2d(pl[i - 1][0] + newVec0.X, pl[i - 1][1] + newVec0.Y);
				newStart1 = new Point2d(pl[i][0] + newVec0.X, pl[i][1] + newVec0.Y);
				newEnd0 = new Point2d(pl[i][0] + newVec1.X, pl[i][1] + newVec1.Y);
				newEnd1 = new Point2d(pl[i + 1][0] + newVec1.X, pl[i + 1][1] + newVec1.Y);
				intersection = new Point2d();
				intersect = SegmentIntersection(newStart0, newStart1, newEnd0, newEnd1, ref intersection, false);
				if (intersect == 0 || intersect == 2)
				{
					newPoints.Add(new Point3d(intersection.X, intersection.Y, 0));
				}
			}
			newPoints.Add(newPoints[0]);
			return newPoints.Count > 0 ? RemoveSelfIntersections(newPoints) : null;
		}

		
		/// <summary>
		/// Returns a vector from p1 along the corner's bisector, scaled so its component along
		/// (v1.Y, -v1.X) is exactly 1, where v1 is the unit vector from p2 to p1. Times sep, it
		/// moves p1 to sep from the line through p1 and p2, on the left of travel from p1 to p2. At
		/// a right angle its length is about 1.414.
		/// </summary>
		private static Vector3d MiterVector(Point3d p0, Point3d p1, Point3d p2)
		{
			var v0 = p1 - p0;
			v0.Unitize();
			var v1 = p1 - p2;
			v1.Unitize();
			v0 = v0 + v1; v0.Unitize();
			// The sum of the two unit vectors pointing into p1 points away from both neighbours;
			// if a step along it lands inside the triangle p0 p1 p2, it is reversed.
			if (IsInsideTriangle(p0, p1, p2, p1 + v0))
			{ v0 = v0 * -1; }

			// Angle Bission
			var do13d = v1.X;
			v1.X = v1.Y;
			v1.Y = -do13d;
			// Dividing by the signed cosine keeps the component along the normal at +1 whichever
			// way the bisector points, so the normal alone sets the side of the offset.
			var ang = Math.Cos(Vector3d.VectorAngle(v0, v1));
			return v0 / ang;

		}

		/// <summary>
		/// Same-side test: for each edge, testPoint must lie on the same side as the third vertex,
		/// checked through the sign of the dot product of two cross products. A point on an edge
		/// gives zero and counts as inside.
		/// </summary>
		private static bool IsInsideTriangle(Point3d p0, Point3d p1, Point3d p2, Point3d testPoint)
		{

			var cp00 = Vector3d.CrossProduct(p1 - p0, testPoint - p0);
			var cp01 = Vector3d.CrossProduct(p1 - p0, p2 - p0);
			if (cp00 * cp01 < 0) { return false; }

			var cp11 = Vector3d.CrossProduct(p2 - p1, testPoint - p1);
			cp01 = Vector3d.CrossProduct(p2 - p1, p0 - p1);
			if (cp11 * cp01 < 0) { return false; }

			var cp22 = Vector3d.CrossProduct(p0 - p2, testPoint - p2);
			// (p0 - p1) x (p1 - p2) equals (p0 - p2) x (p1 - p2), because the extra term (p1 - p2)
			// x (p1 - p2) is zero, so this is the side of p1 against the edge from p2 to p0.
			cp01 = Vector3d.CrossProduct(p0 - p1, p1 - p2);
			if (cp22 * cp01 < 0) { return false; }


			return true;
		}
		#endregion curveStuff
		#region polyLtCurveStuff
		/// <summary>
		/// Closes crv in place if needed, then compares every pair of edges. Where two cross, or
		/// meet end to end running straight back, the vertices between them are cut out. What
		/// remains is vertices 0 to i, the crossing point when there is one, and vertices j + 1
		/// onward. The scan goes on from edge i + 2 on the shortened polyline, and the result comes
		/// back as a NURBS curve.
		/// </summary>
		private static Curve RemoveSelfIntersections(Polyline crv)
		{
			if (crv[0] != crv[crv.Count - 1])
			{
				crv.Add(crv[0]);
			}
			var crvCount = crv.Count;
			for (int i = 0; i < crvCount - 1; i++)
			{
				for (int j = i + 1; j < crvCount - 1; j++)
				{
					var p0 = new Point2d(crv[i]);
					var v0 = new Vector2d(crv[i + 1].X - p0.X, crv[i + 1].Y - p0.Y);
					var p1 = new Point2d(crv[j]);
					var v1 = new Vector2d(crv[j + 1].X - p1.X, crv[j + 1].Y - p1.Y);
					var edgdist = new Point2d();
					// Adjacent edges share an end, so this overload returns -1 for them unless the
					// second exactly retraces the first.
					var intersect = SegmentIntersection(p0, v0, p1, v1, ref edgdist);
					if (intersect > -1)
					{
						var newPoints = new List<Point3d>();
						for (int v = 0; v <= i; v++)
						{
							newPoints.Add(crv[v]);
						}
						if (intersect == 0) { newPoints.Add(new Point3d(edgdist.X, edgdist.Y, 0)); }
						for (int v = j + 1; v < crvCount; v++) { newPoints.Add(crv[v]); }
						j = i + 1;
						crv = new Polyline(newPoints);
						crvCount = crv.Count;
					}

				}
			}
			
			return crv.ToNurbsCurve();

		}
		#endregion polyLineCurves
		/// <summary>
		/// Uses RhinoCommon's area computation and falls back to the shoelace area of the polyline
		/// form when that returns null.
		/// </summary>
		internal static double GetArea(Curve cY)
		{
			var amp = AreaMassProperties.Compute(cY);
			if (amp != null) { return amp.Area; }
			return GetArea(ConvertToClosedPolyline(cY));
		}
		/// <summary>
		/// Shoelace area of the polyline, closed in place first and always non-negative: the unit
		/// square sums to 2, which gives an area of 1.
		/// </summary>
		internal static double GetArea(Polyline pl)
		{
			if (pl[0] != pl[pl.Count - 1])
			{
				pl.Add(pl[0]);
			}
			double total = 0.0;
			for (int i = 0; i < pl.Count - 1; i++)
			{
				total += (pl[i + 1].X + pl[i].X) * (pl[i + 1].Y - pl[i].Y);
			}

			if (total < 0.0) { total = -total; }
			return total / 2.0;
		}
		/// <summary>
		/// Maps any index, negatives included, into 0 to count - 1, since C#'s % keeps the sign:
		/// WrapIndex(-1, 5) is 4 and WrapIndex(-7, 5) is 3.
		/// </summary>
		private static int WrapIndex(int index, int count)
		{
			int r = index % count;
			if (r < 0) { r = count + r; }
			return r;
		}
		#endregion
		#region GEOMETRYSTUFF
		/// <summary>
		/// Returns the distance between segments p0-p1 and p2-p3, with ip0 and ip1 the points used
		/// on each. When the sine between their directions is below 1e-4 they are treated as
		/// parallel. Otherwise the closest points of the infinite lines are found and each is
		/// clamped to its own segment.
		/// </summary>
		private static double DistOfEdges(Point2d p0, Point2d p1, Point2d p2, Point2d p3, out Point2d ip0, out Point2d ip1)
		{
			var v0 = p1 - p0;
			var v1 = p3 - p2;

			var v0len = v0.Length; v0.Unitize();
			var v1len = v1.Length; v1.Unitize();

			double A;
			double B;
			double C;
			double D;
			double E;
			double[] Xs;

			if (Math.Abs(v0.X * v1.Y - v0.Y * v1.X) < 0.0001)
			{
				//here's the section for when I think the lines are parallel.
				//For now, we're just going to examine distances between the start and end points
				var distS = Solve2x2(-v0.Y, -v1.X, v0.X, -v1.Y, p2.X - p0.X, p2.Y - p0.Y);
				var distE = Solve2x2(-v0.Y, -v1.X, v0.X, -v1.Y, p2.X - p1.X, p2.Y - p1.Y);
				// distS[1] and distE[1] are where p0 and p1 project onto the line of edge 2,
				// measured from p2 along v1, since each system solves p + s·n = p2 + t·v1 with n
				// the normal of edge 0. The edges overlap when either projection falls inside edge
				// 2 or the two straddle it.
				if ((0 < distS[1] && distS[1] < v1len) ||
					(0 < distE[1] && distE[1] < v1len) ||
					(distS[1] < 0 && distE[1] > v1len) ||
					(distS[1] > v1len && distE[1] < 0))
				{
					//the segments are parallel and overlap.  So we'll go with the start of the first segment
					ip0 = p0;
					ip1 = new Point2d()
					{
						X = p2.X + distS[1] * v1.X,
						Y = p2.Y + distS[1] * v1.Y
					};

					return (p0 - ip1).Length;
				}
				else
				{
					// No overlap, so the nearest of the four endpoint pairs is used.
					var dist = (p0 - p2).Length;
					ip0 = p0; ip1 = p2;
					var tempdist = (p1 - p2).Length;
					if (tempdist < dist)
					{
						dist = tempdist; ip0 = p1; ip1 = p2;
					}
					tempdist = (p1 - p3).Length;
					if (tempdist < dist)
					{
						dist = tempdist; ip0 = p1; ip1 = p3;
					}
					tempdist = (p0 - p3).Length;
					if (tempdist < dist)
					{
						dist = tempdist; ip0 = p0; ip1 = p3;
					}
					return dist;
				}
			}

			// Minimizing |p0 + s·v0 - p2 - t·v1|² with unit directions gives s - W·t = C and -W·s
			// + t = D, where W is their dot product. Edges (0,0)-(4,0) and (1,1)-(1,3) give s = 1
			// and t = -1. t is clamped to p2, so ip0 = (1,0), ip1 = (1,1) and the distance is 1.
			A = p0.X - p2.X;
			B = p0.Y - p2.Y;
			C = -(A * v0.X + B * v0.Y);
			D = A * v1.X + B * v1.Y;
			E = v1.X * v1.X + v1.Y * v1.Y;
			var F = v0.X * v0.X + v0.Y * v0.Y;
			var W = v0.X * v1.X + v0.Y * v1.Y;

			Xs = Solve2x2(F, -W, -W, E, C, D);

			// Each parameter is clamped on its own, snapping to the nearer end of its segment when
			// it falls outside.
			if (Xs[0] < 0) { ip0 = p0; }
			else if (Xs[0] > v0len) { ip0 = p1; }
			else
			{
				ip0 = new Point2d()
				{
					X = p0.X + Xs[0] * v0.X,
					Y = p0.Y + Xs[0] * v0.Y
				};
			}

			if (Xs[1] < 0) { ip1 = p2; }
			else if (Xs[1] > v1len) { ip1 = p3; }
			else
			{
				ip1 = new Point2d()
				{
					X = p2.X + Xs[1] * v1.X,
					Y = p2.Y + Xs[1] * v1.Y
				};
			}

			return (ip1 - ip0).Length;
		}

		/// <summary>
		/// Cramer's rule for a1·x + b1·y = e1 and a2·x + b2·y = e2, returning {x, y}: x + y = 3 and
		/// x - y = 1 give det -2 and {2, 1}. A zero determinant yields infinity or NaN rather than
		/// an exception, so callers test for near-parallel input first.
		/// </summary>
		private static double[] Solve2x2(double a1, double b1, double a2, double b2, double e1, double e2)
		{
			var det = a1 * b2 - b1 * a2;
			var detInv = 1 / det;

			var detB1 = e1 * b2 - b1 * e2;
			var detB2 = -e1 * a2 + a1 * e2;

			detB1 = detB1 * detInv;
			detB2 = detB2 * detInv;


			return new double[] { detB1, detB2 };
		}

		/// <summary>
		/// True when the two points differ by at most 1e-9 in both X and Y; the tolerance is
		/// absolute, not scaled to the geometry.
		/// </summary>
		private static bool VectorsAreSimilar(Point2d first, Point2d second)
		{
			var diff = first.X - second.X;
			if (diff < 0) { diff = -diff; }
			if (diff > 0.000000001) { return false; }
			diff = first.Y - second.Y;
			if (diff < 0) { diff = -diff; }
			if (diff > 0.000000001) { return false; }
			return true;
		}

		/// <summary>
		/// Dot product over both lengths; a zero-length vector gives NaN.
		/// </summary>
		private static double CosineOfAngle(Vector2d v0, Vector2d v1)
		{
			return (v0.X * v1.X + v0.Y * v1.Y) / (v0.Length * v1.Length);
		}

		/// <summary>
		/// The 2D cross product over both lengths, made positive, so the result lies in 0 to 1
		/// whichever way the vectors turn.
		/// </summary>
		private static double AbsSineOfAngle(Vector2d v0, Vector2d v1)
		{
			var angle = (v0.X * v1.Y - v0.Y * v1.X) / (v0.Length * v1.Length);
			return angle > 0 ? angle : -angle;
		}

		/// <summary>
		/// The z of the 3D cross product: positive when v1 turns counter-clockwise from v0, zero
		/// when the two are parallel.
		/// </summary>
		private static double Cross(Vector2d v0, Vector2d v1)
		{
			var angle = v0.X * v1.Y - v0.Y * v1.X;
			return angle;
		}

		/// <summary>
		/// Splits a closed curve along a line into pieces. The curve is first made
		/// counter-clockwise. Intersections are sorted along the line and paired as 0-1, 2-3 and so
		/// on. It needs an even number of at least two crossings, else it returns false. results
		/// receives the inner pieces followed by the joined chords.
		/// </summary>
		public static bool SplitCurveByLine(Curve curve, LineCurve line, ref List<Curve> results)
		{
			var crv = curve.DuplicateCurve();
			// The polyline form is used only to read the orientation; the copy is reversed and the
			// caller's curve stays as it was.
			if (GetPolylineOrientation(ConvertToClosedPolyline(crv)) == 1) { crv.Reverse(); }
			var dom0 = crv.Domain.Min;
			var dom1 = crv.Domain.Max;
			var ci = Rhino.Geometry.Intersect.Intersection.CurveCurve(crv, line, 0.0000001, 0.0000001);

			// Crossings are ordered by their parameter on the line; SortedList.Add throws if two
			// crossings share the same parameter.
			var csortedLst = new SortedList<double, int>();
			if (ci.Count > 1 && ci.Count % 2 == 0) 
			{
				for (var i0 = 0; i0 < ci.Count; i0++)
				{
					csortedLst.Add(ci[i0].ParameterB, i0);
				}
				var innercrvs = new List<Curve>();
				var outer = new List<Curve>();
				// First pass: the pairs 0-1, 2-3 and so on each give a chord along the line and
				// the arc of the curve running forward from the first crossing to the second; i0
				// steps by two.
				for (var i0 = 0; i0 < csortedLst.Count; i0++)
				{
					
					var firstI = csortedLst.Values[i0];
					var secndI = csortedLst.Values[i0+1];
					var pt0 = ci[firstI].PointA;
					var pt1 = ci[secndI].PointA;
					var lc = new Rhino.Geometry.LineCurve(new Rhino.Geometry.Line(pt0, pt1));
					innercrvs.Add(lc);
					outer.Add(lc);
					var par0 = ci[firstI].ParameterA;
					var par1 = ci[secndI].ParameterA;
					// An arc whose end parameter is smaller crosses the seam, so it is taken as
					// two trims, up to dom1 and from dom0.
					if (par0 < par1)
					{
						innercrvs.Add(crv.Trim(par0, par1));
					}
					else
					{
						innercrvs.Add(crv.Trim(par0, dom1));
						innercrvs.Add(crv.Trim(dom0, par1));
					}
					i0++;
				}
				// Second pass: the arcs between the pairs, 1-2, 3-4 and so on, ending with the
				// last crossing back to crossing 0, without chords.
				for(var i0=1;i0<csortedLst.Count;i0++)
                {
					var firstI = csortedLst.Values[i0];
					var secndI = csortedLst.Values[(i0 + 1) % csortedLst.Count];
					var par0 = ci[firstI].ParameterA;
					var par1 = ci[secndI].ParameterA;
					if (par0 < par1)
					{
						innercrvs.Add(crv.Trim(par0, par1));
					}
					else
					{
						innercrvs.Add(crv.Trim(par0, dom1));
						innercrvs.Add(crv.Trim(dom0, par1));
					}
					i0++;
				}
				var joincrvs = Curve.JoinCurves(innercrvs);
				// One joined curve is expected per pair of crossings; otherwise false is returned
				// with results left as it was.
				if (joincrvs.Length != ci.Count/2)
                {
					return false;
                }
				// results gets the joined pieces before the chord check, so a false return below
				// leaves them in the list.
				results.AddRange(joincrvs);
				var outerJoinCrvs=Curve.JoinCurves(outer);
				// The chords alone must join into one curve.
				if (outerJoinCrvs.Length >1) { return false; }
				results.Add(outerJoinCrvs[0]);
				return true;
			
				}
			return false;
		}

		/// <summary>
		/// Finds where the line through p0 along v0 meets the line through p1 along v1. Coinciding
		/// end points are taken directly; otherwise the crossing p0 + a·v0 is solved with a left
		/// unbounded, so it may lie behind p0 or beyond p0 + v0. For example, p0 (0,0), v0 (1,0),
		/// p1 (3,-1) and v1 (0,2) give a = 3, the point (3,0). Returns false only for parallel
		/// directions, leaving intersection unchanged.
		/// </summary>
		private static bool OneWayIntersection(Point2d p0, Vector2d v0, Point2d p1, Vector2d v1, ref Point2d intersection)
		{
			//one way intersecton to return the pt where the vector meets the second one
			if(VectorsAreSimilar(p0+v0,p1)||
				VectorsAreSimilar(p0 + v0, p1+ v1))
			{intersection = p0 + v0;
				return true;
			}
			if (VectorsAreSimilar(p0, p1) ||
					VectorsAreSimilar(p0, p1+ v1))
			{
				intersection = p0 ;
				return true;
			}
			if (Math.Abs(Cross(v0, v1)) >= 0.000000001)
			{
				//it is not parallel vectors
				var detM = Solve2x2(-v0.X, v1.X, -v0.Y, v1.Y, p0.X - p1.X, p0.Y - p1.Y);
				intersection.X = p0.X + detM[0] * v0.X;
				intersection.Y = p0.Y + detM[0] * v0.Y;
				return true;
			}
			return false;
		}

		/// <summary>
		/// This overload takes start points and segment vectors, so the solved parameters are
		/// fractions of the segments, tested against [0, 1]. The return codes are 0 for a
		/// crossing, 1 for touching ends that run back on each other, and -1 otherwise, touching
		/// ends that do not run back included.
		/// </summary>
		private static int SegmentIntersection(Point2d p0, Vector2d v0, Point2d p1, Vector2d v1, ref Point2d intersection)
		{
			if (VectorsAreSimilar(p0+ v0, p1) ||
					VectorsAreSimilar(p0+ v0, p1+ v1))
			{
				
				// The raw vectors are summed, so a sum shorter than 1e-5 means the second segment
				// retraces the first at equal length.
				var vec01 = new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
				if (vec01.Length < 0.00001)
				{
					intersection = p0 + v0;
					return 1;
				}
				return -1;
			}
			if (VectorsAreSimilar(p0, p1) ||
					VectorsAreSimilar(p0, p1+ v1))
			{
				var vec01 = new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
				if (vec01.Length < 0.00001)
				{
					intersection = p0;
					return 1;
				}
				return -1;
			}

			if (Math.Abs(Cross(v0, v1)) >= 0.000000001)
			{//it is not parallel vectors
				var ip = Solve2x2(-v0.X, v1.X, -v0.Y, v1.Y, p0.X - p1.X, p0.Y - p1.Y);
				// A crossing down to 1e-6 before a start still counts, but only 1e-10 past an end
				// is allowed.
				if (ip[0] > -0.000001 && ip[0] < 1.0000000001 && ip[1] > -0.000001 && ip[1] < 1.0000000001)
				{
					intersection.X = p0.X + ip[0] * v0.X;
					intersection.Y = p0.Y + ip[0] * v0.Y;
					return 0;
				}
				else { return -1; }
			}
			else { return -1; }
		}

		/// <summary>
		/// Intersects segments p0-p1 and p2-p3, or their infinite lines when limitToSegments is
		/// false. Returns 0 with the crossing point. A shared end whose unit directions sum to
		/// under 1e-5 gives 1, or 2 when their cross product is also under 1e-12. A zero-length
		/// segment, parallel lines, or a crossing outside the segments gives -1.
		/// </summary>
		private static int SegmentIntersection(Point2d p0, Point2d p1, Point2d p2, Point2d p3, ref Point2d intersection, bool limitToSegments=true)
		{
			var v0 = new Vector2d(p1.X - p0.X, p1.Y - p0.Y);
			var v1 = new Vector2d(p3.X - p2.X, p3.Y - p2.Y);

			if (v0.Length < 0.000000000001 || v1.Length < 0.000000000001)
			{ return -1; }
			var l0 = v0.Unitize();
			var l1 = v1.Unitize();

			// After unitizing, the sum of the two directions is under 1e-5 only when they nearly
			// oppose each other; a shared end at any other angle falls through to the general
			// test.
			if (VectorsAreSimilar(p1, p2) ||
					VectorsAreSimilar(p1, p3))
			{
				var vec01 = new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
				if (vec01.Length < 0.00001)
				{
					intersection = p1;
					var cross = Cross(v0, v1);
					if (Math.Abs(cross) < 0.000000000001) { return 2; }
					return 1;
				}
			}
			if (VectorsAreSimilar(p0, p2) ||
					VectorsAreSimilar(p0, p3))
			{
				var vec01 = new Vector2d(v0.X + v1.X, v0.Y + v1.Y);
				if (vec01.Length < 0.00001)
				{
					intersection = p0;
					var cross = Cross(v0, v1);
					if (Math.Abs(cross) < 0.000000000001) { return 2; }
					return 1;
				}
			}

			if (Math.Abs(Cross(v0, v1)) >= 0.000000001)
			{//it is not parallel vectors
				// The segments are solved, not their unit directions, so the parameters are fractions
				// of the segments.
				var ip = Solve2x2(p0.X - p1.X, p3.X - p2.X, p0.Y - p1.Y, p3.Y - p2.Y, p0.X - p2.X, p0.Y - p2.Y);
				if (limitToSegments)
				{
					// The start tolerance is 1e-6 on the first segment and 1e-5 on the second.
					if (ip[0] > -0.000001 && ip[0] < 1.0000000001 && ip[1] > -0.00001 && ip[1] < 1.0000000001)
					{
						intersection.X = p0.X + ip[0] * (p1.X - p0.X);
						intersection.Y = p0.Y + ip[0] * (p1.Y - p0.Y);
						return 0;
					}
				}
				else
				{
					intersection.X = p0.X + ip[0] * (p1.X - p0.X);
					intersection.Y = p0.Y + ip[0] * (p1.Y - p0.Y);
					return 0;
				}
			}
			return -1;
		}
		#endregion
	}
}
