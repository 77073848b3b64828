// Stand-in for Rhino's API (RhinoCommon), the host program's geometry: not Rhino.
// Internal helpers for planar polygonal faces: the faces of breps and surfaces, their areas,
// their triangulation (meshing) and their sections by a plane.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  /// <summary>A planar face: an outer loop and hole loops, each an open ring of points.</summary>
  internal sealed class Face
  {
    internal readonly List<List<Point3d>> Loops;

    internal Face(IEnumerable<IEnumerable<Point3d>> loops) { Loops = loops.Select(l => new List<Point3d>(l)).ToList(); }
    internal Face Clone() { return new Face(Loops); }
    internal IEnumerable<Point3d> Points { get { return Loops.SelectMany(l => l); } }
    internal void Transform(Transform xform)
    {
      foreach (var loop in Loops)
        for (int i = 0; i < loop.Count; i++) loop[i] = xform.Apply(loop[i]);
    }
    /// <summary>Newell normal of the outer loop: its length is twice the loop's area.</summary>
    internal Vector3d Normal { get { return Polygons.Newell(Loops[0]); } }
    internal Plane Plane { get { return Polygons.PlaneOf(Loops[0]); } }

    /// <summary>Area of the region (outer loop minus holes) and its centroid.</summary>
    internal double Area(out Point3d centroid)
    {
      Plane plane = Plane;
      double area = 0, cx = 0, cy = 0;
      for (int k = 0; k < Loops.Count; k++)
      {
        double x, y, a = Math.Abs(Polygons.Area(Polygons.ToLocal(Loops[k], plane), out x, out y));
        if (k > 0) a = -a;
        area += a; cx += a * x; cy += a * y;
      }
      centroid = area != 0 ? plane.ToWorld(cx / area, cy / area, 0) : Loops[0][0];
      return area;
    }
  }

  internal static class Polygons
  {
    internal static Vector3d Newell(IList<Point3d> ring)
    {
      double x = 0, y = 0, z = 0;
      for (int i = 0; i < ring.Count; i++)
      {
        Point3d a = ring[i], b = ring[(i + 1) % ring.Count];
        x += (a.Y - b.Y) * (a.Z + b.Z); y += (a.Z - b.Z) * (a.X + b.X); z += (a.X - b.X) * (a.Y + b.Y);
      }
      return new Vector3d(x, y, z);
    }

    /// <summary>The plane of a ring, its normal by the ring's winding (world XY when degenerate).</summary>
    internal static Plane PlaneOf(IList<Point3d> ring)
    {
      Vector3d n = Newell(ring);
      return ring.Count > 0 && n.Length > 1e-300 ? new Plane(ring[0], n) : new Plane(ring.Count > 0 ? ring[0] : Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
    }

    internal static List<Point3d> ToLocal(IEnumerable<Point3d> ring, Plane plane)
    {
      return ring.Select(p => { Point3d q = plane.ToLocal(p); return new Point3d(q.X, q.Y, 0); }).ToList();
    }

    /// <summary>Signed area of an open 2D ring (counter-clockwise positive) and its centroid.</summary>
    internal static double Area(IList<Point3d> ring, out double cx, out double cy)
    {
      double a = 0; cx = 0; cy = 0;
      for (int i = 0; i < ring.Count; i++)
      {
        Point3d p = ring[i], q = ring[(i + 1) % ring.Count];
        double f = p.X * q.Y - q.X * p.Y;
        a += f; cx += (p.X + q.X) * f; cy += (p.Y + q.Y) * f;
      }
      if (a != 0) { cx /= 3 * a; cy /= 3 * a; }
      else if (ring.Count > 0) { cx = ring.Average(p => p.X); cy = ring.Average(p => p.Y); }
      return a / 2;
    }
    static double Area(List<Point3d> pts, List<int> ring)
    {
      double x, y;
      return Area(ring.Select(i => pts[i]).ToList(), out x, out y);
    }

    static double Cross(Point3d o, Point3d a, Point3d b) { return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X); }

    #region triangulation
    /// <summary>
    /// Triangles covering a 2D region given as rings (ring 0 outer, the others holes), as indices
    /// into the rings' points taken one after another. Holes are bridged into the outer ring, then
    /// ears are clipped.
    /// </summary>
    internal static List<int[]> Triangulate(List<List<Point3d>> loops)
    {
      var pts = new List<Point3d>();
      var rings = new List<List<int>>();
      foreach (var loop in loops)
      {
        var ring = new List<int>();
        foreach (Point3d p in loop)
        {
          if (ring.Count == 0 || pts[ring[ring.Count - 1]].DistanceTo(p) > 0) ring.Add(pts.Count);
          pts.Add(p);
        }
        while (ring.Count > 1 && pts[ring[0]].DistanceTo(pts[ring[ring.Count - 1]]) == 0) ring.RemoveAt(ring.Count - 1);
        rings.Add(ring);
      }
      var tris = new List<int[]>();
      if (rings.Count == 0 || rings[0].Count < 3) return tris;
      double size = Math.Max(1e-300, new BoundingBox(pts).Diagonal.Length), same = 1e-9 * size, eps = 1e-12 * size * size;
      List<int> poly = rings[0];
      double outer = Area(pts, poly);
      if (Math.Abs(outer) <= eps) return tris;
      if (outer < 0) poly.Reverse();
      var holes = rings.Skip(1).Where(r => r.Count >= 3 && Math.Abs(Area(pts, r)) > eps).ToList();
      foreach (var h in holes) if (Area(pts, h) > 0) h.Reverse();
      holes = holes.OrderByDescending(h => h.Max(i => pts[i].X)).ToList();
      for (int k = 0; k < holes.Count; k++)
        poly = Bridge(pts, poly, holes[k], holes.Skip(k + 1), same, eps) ?? poly;
      return EarClip(pts, poly, same, eps);
    }

    /// <summary>The outer ring with a hole spliced in through a cut from the hole's rightmost point
    /// to the nearest ring vertex it sees; null when no such vertex is found.</summary>
    static List<int> Bridge(List<Point3d> pts, List<int> poly, List<int> hole, IEnumerable<List<int>> others, double same, double eps)
    {
      int m = 0;
      for (int i = 1; i < hole.Count; i++) if (pts[hole[i]].X > pts[hole[m]].X) m = i;
      Point3d M = pts[hole[m]];
      int n = poly.Count;
      foreach (int k in Enumerable.Range(0, n).OrderBy(k => (pts[poly[k]] - M).SquareLength))
      {
        Point3d P = pts[poly[(k + n - 1) % n]], V = pts[poly[k]], N = pts[poly[(k + 1) % n]];
        if (!InWedge(P, V, N, M)) continue;
        if (Blocked(pts, poly, M, V, same, eps) || Blocked(pts, hole, M, V, same, eps) || others.Any(o => Blocked(pts, o, M, V, same, eps))) continue;
        var result = poly.Take(k + 1).ToList();
        for (int i = 0; i <= hole.Count; i++) result.Add(hole[(m + i) % hole.Count]);
        result.Add(poly[k]);
        result.AddRange(poly.Skip(k + 1));
        return result;
      }
      return null;
    }

    /// <summary>Whether the direction from V to M points into the ring's interior at vertex V (ring counter-clockwise).</summary>
    static bool InWedge(Point3d P, Point3d V, Point3d N, Point3d M)
    {
      if (Cross(P, V, N) >= 0) return Cross(V, N, M) > 0 && Cross(V, M, P) > 0;
      return !(Cross(V, P, M) >= 0 && Cross(V, M, N) >= 0);
    }

    /// <summary>Whether the segment M-V meets an edge of the ring other than at M or V.</summary>
    static bool Blocked(List<Point3d> pts, List<int> ring, Point3d M, Point3d V, double same, double eps)
    {
      for (int i = 0; i < ring.Count; i++)
      {
        Point3d a = pts[ring[i]], b = pts[ring[(i + 1) % ring.Count]];
        bool aEnd = a.DistanceTo(M) <= same || a.DistanceTo(V) <= same, bEnd = b.DistanceTo(M) <= same || b.DistanceTo(V) <= same;
        if (aEnd && bEnd) continue;
        double o1 = Cross(M, V, a), o2 = Cross(M, V, b), o3 = Cross(a, b, M), o4 = Cross(a, b, V);
        if (((o1 > eps && o2 < -eps) || (o1 < -eps && o2 > eps)) && ((o3 > eps && o4 < -eps) || (o3 < -eps && o4 > eps))) return true;
        if (!aEnd && Math.Abs(o1) <= eps && Between(M, V, a)) return true;
        if (!bEnd && Math.Abs(o2) <= eps && Between(M, V, b)) return true;
      }
      return false;
    }
    static bool Between(Point3d a, Point3d b, Point3d p)
    {
      return (p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y) > 0 && (p.X - b.X) * (a.X - b.X) + (p.Y - b.Y) * (a.Y - b.Y) > 0;
    }

    static List<int[]> EarClip(List<Point3d> pts, List<int> poly, double same, double eps)
    {
      var tris = new List<int[]>();
      var v = new List<int>(poly);
      int start = 0;
      while (v.Count > 3)
      {
        int n = v.Count, cut = -1, best = -1;
        double bestCross = double.MinValue;
        for (int s = 0; s < n && cut < 0; s++)
        {
          int i = (start + s) % n;
          Point3d a = pts[v[(i + n - 1) % n]], b = pts[v[i]], c = pts[v[(i + 1) % n]];
          double cr = Cross(a, b, c);
          if (Math.Abs(cr) <= eps) { v.RemoveAt(i); cut = -2; start = i; break; } // straight or spike: no area to cover
          if (cr > bestCross) { bestCross = cr; best = i; }
          if (cr < 0) continue;
          bool ear = true;
          for (int j = 0; j < n && ear; j++)
          {
            Point3d p = pts[v[j]];
            if (p.DistanceTo(a) <= same || p.DistanceTo(b) <= same || p.DistanceTo(c) <= same) continue;
            if (Cross(a, b, p) >= -eps && Cross(b, c, p) >= -eps && Cross(c, a, p) >= -eps) ear = false;
          }
          if (ear) cut = i;
        }
        if (cut == -2) continue;
        if (cut < 0) cut = best; // numerically stuck: clip the most convex corner
        tris.Add(new[] { v[(cut + n - 1) % n], v[cut], v[(cut + 1) % n] });
        v.RemoveAt(cut);
        start = cut;
      }
      if (v.Count == 3 && Math.Abs(Cross(pts[v[0]], pts[v[1]], pts[v[2]])) > eps) tris.Add(v.ToArray());
      return tris;
    }
    #endregion

    #region sections
    /// <summary>
    /// Adds the segments where a planar region (loop 0 outer, the others holes) crosses the plane.
    /// A vertex counts as above the plane when its distance is zero (within eps), so faces lying in
    /// the plane give nothing and shared edges give the same crossing points in every face.
    /// </summary>
    internal static void Section(IList<List<Point3d>> loops, Plane plane, double eps, List<Curve> segments)
    {
      var hits = new List<Point3d>();
      foreach (var loop in loops)
        for (int i = 0; i < loop.Count; i++)
        {
          Point3d a = loop[i], b = loop[(i + 1) % loop.Count];
          double da = Distance(plane, a, eps), db = Distance(plane, b, eps);
          if ((da >= 0) == (db >= 0)) continue;
          if (da >= 0) { Point3d t = a; a = b; b = t; double d = da; da = db; db = d; } // from below to above
          hits.Add(a + (da / (da - db)) * (b - a));
        }
      if (hits.Count < 2) return;
      Vector3d dir = Vector3d.CrossProduct(Newell(loops[0]), plane.ZAxis);
      if (dir.Length == 0) dir = hits[1] - hits[0];
      hits = hits.OrderBy(p => new Vector3d(p) * dir).ToList();
      for (int k = 0; k + 1 < hits.Count; k += 2)
        if (hits[k].DistanceTo(hits[k + 1]) > eps) segments.Add(new LineCurve(hits[k], hits[k + 1]));
    }

    static double Distance(Plane plane, Point3d p, double eps)
    {
      double d = (p - plane.Origin) * plane.ZAxis;
      return Math.Abs(d) <= eps ? 0 : d;
    }
    #endregion
  }
}
