using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using RhinoNestKernel.TabsByCurves;
using Xunit;

namespace RhinoNestKernel.Tests
{
  public class TabsTests
  {
    static Curve Rect(double x0, double y0, double x1, double y1) { return new Rectangle3d(Plane.WorldXY, new Point3d(x0, y0, 0), new Point3d(x1, y1, 0)).ToNurbsCurve(); }
    static Curve Circle(double x, double y, double r) { return new Arc(Plane.WorldXY, new Point3d(x, y, 0), r, 2 * Math.PI).ToNurbsCurve(); }
    static Curve Line(double x0, double y0, double x1, double y1) { return new LineCurve(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0)); }

    static void Run(List<Curve> outlines, List<Curve> markers, float length, out List<List<Curve>> tabs, out List<List<Curve>> gaps)
    {
      var t = new TabsByCurves.TabsByCurves();
      t.Intersections(outlines, markers);
      t.SetLenghtPoints(length);
      gaps = t.GetTrims();
      tabs = t.GetInternalTrims();
      Assert.Equal(outlines.Count, tabs.Count);
      Assert.Equal(outlines.Count, gaps.Count);
    }

    /// <summary>One tab 2 x length long centred on each crossing; the gaps run from tab to tab and cover the rest of the outline.</summary>
    static void AssertTabs(Curve outline, List<Curve> tabs, List<Curve> gaps, double length, params Point3d[] crossings)
    {
      Assert.Equal(crossings.Length, tabs.Count);
      Assert.Equal(crossings.Length, gaps.Count);
      foreach (Point3d c in crossings)
        Assert.Single(tabs, t => t.PointAtLength(t.GetLength() / 2).DistanceTo(c) < 1e-3);
      Assert.All(tabs, t => Assert.Equal(2 * length, t.GetLength(), 3));
      Assert.All(gaps, g => Assert.Contains(tabs, t => t.PointAtEnd.DistanceTo(g.PointAtStart) < 1e-6));
      Assert.All(gaps, g => Assert.Contains(tabs, t => t.PointAtStart.DistanceTo(g.PointAtEnd) < 1e-6));
      Assert.Equal(outline.GetLength(), tabs.Concat(gaps).Sum(c => c.GetLength()), 3);
    }

    [Fact]
    public void TabsOnARectangleAndACircle()
    {
      var outlines = new List<Curve> { Rect(0, 0, 10, 6), Circle(20, 0, 5) };
      var markers = new List<Curve> { Line(3, -1, 3, 7), Line(20, -8, 20, 8) };
      List<List<Curve>> tabs, gaps;
      Run(outlines, markers, 1, out tabs, out gaps);
      AssertTabs(outlines[0], tabs[0], gaps[0], 1, new Point3d(3, 0, 0), new Point3d(3, 6, 0));
      AssertTabs(outlines[1], tabs[1], gaps[1], 1, new Point3d(20, -5, 0), new Point3d(20, 5, 0));
      // the rectangle's pieces between the tabs: along the bottom, right and top edges, and along the top, left and bottom edges
      Assert.Equal(new[] { 10.0, 18.0 }, gaps[0].Select(g => Math.Round(g.GetLength(), 6)).OrderBy(l => l));
    }

    [Fact]
    public void OutlinesWithoutTabsKeepTheirPlace()
    {
      // a square no marker crosses and an open outline that a marker crosses give no pieces; the outline after them keeps its tabs
      var outlines = new List<Curve> { Rect(40, 0, 44, 4), Line(0, 20, 10, 20), Rect(0, 0, 10, 6) };
      List<List<Curve>> tabs, gaps;
      Run(outlines, new List<Curve> { Line(3, -1, 3, 30) }, 1, out tabs, out gaps);
      Assert.Empty(tabs[0]); Assert.Empty(gaps[0]);
      Assert.Empty(tabs[1]); Assert.Empty(gaps[1]);
      AssertTabs(outlines[2], tabs[2], gaps[2], 1, new Point3d(3, 0, 0), new Point3d(3, 6, 0));
    }

    [Fact]
    public void TabsAcrossTheSeam()
    {
      // the rectangle's seam is at (0,0) and the circle's at (25,0); the rectangle's top crossing comes before its bottom one
      var outlines = new List<Curve> { Rect(0, 0, 10, 6), Circle(20, 0, 5) };
      var markers = new List<Curve> { Line(7, 5, 7, 7), Line(0.5, -1, 0.5, 1), Line(12, 0, 30, 0) };
      List<List<Curve>> tabs, gaps;
      Run(outlines, markers, 1, out tabs, out gaps);
      AssertTabs(outlines[0], tabs[0], gaps[0], 1, new Point3d(0.5, 0, 0), new Point3d(7, 6, 0));
      AssertTabs(outlines[1], tabs[1], gaps[1], 1, new Point3d(15, 0, 0), new Point3d(25, 0, 0));
      // the tab at the rectangle's seam runs from the left edge round the corner onto the bottom edge
      Assert.Contains(tabs[0], t => t.PointAtStart.DistanceTo(new Point3d(0, 0.5, 0)) < 1e-6 && t.PointAtEnd.DistanceTo(new Point3d(1.5, 0, 0)) < 1e-6);
    }
  }
}
