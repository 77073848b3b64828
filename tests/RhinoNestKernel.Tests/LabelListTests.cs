using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using RhinoNestKernel.List;
using Xunit;

namespace RhinoNestKernel.Tests
{
  public class LabelListTests
  {
    static Curve Rect(double x, double y, double w, double h) { return ObjectManagerTests.Rectangle(x, y, w, h); }

    static Curve Circle(double x, double y, double r) { return new Arc(Plane.WorldXY, new Point3d(x, y, 0), r, 2 * Math.PI).ToNurbsCurve(); }

    /// <summary>A closed box: the rectangle at height z0 extruded up to z1.</summary>
    static Brep Box(double x, double y, double w, double h, double z0, double z1)
    {
      Curve bottom = Rect(x, y, w, h);
      bottom.Translate(new Vector3d(0, 0, z0));
      return Surface.CreateExtrusion(bottom, new Vector3d(0, 0, z1 - z0)).ToBrep().CapPlanarHoles(0.01);
    }

    static RhinoNestList Compute(List<GeometryBase> parts, ListType type, TextPosition position = TextPosition.Top, string prefix = "P", List<string> names = null)
    {
      var list = new RhinoNestList(parts, type) { TextSize = 8, TextPosition = position, Prefix = prefix, OneByOneStrings = names };
      list.Compute();
      return list;
    }

    static bool Inside(Curve outline, BoundingBox box)
    {
      return new[] { box.Min, box.Max, new Point3d(box.Min.X, box.Max.Y, 0), new Point3d(box.Max.X, box.Min.Y, 0) }
        .All(p => outline.Contains(p, Plane.WorldXY) == PointContainment.Inside);
    }

    [Fact]
    public void EachListTypeLabelsEveryPartInsideItsOutline()
    {
      var outlines = new[] { Rect(0, 0, 80, 40), Circle(200, 0, 30) };
      var parts = outlines.Cast<GeometryBase>().ToList();

      var dots = Compute(parts, ListType.TextDot).OutPut.Select(e => (TextDot)e.Single()).ToList();
      Assert.Equal(new[] { "P-1", "P-2" }, dots.Select(d => d.Text));
      Assert.True(dots[1].Point.DistanceTo(new Point3d(200, 0, 0)) < 1e-6, "the circle's label at its centre");

      var texts = Compute(parts, ListType.Text).OutPut.Select(e => (TextEntity)e.Single()).ToList();
      Assert.Equal(new[] { "P-1", "P-2" }, texts.Select(t => t.Text));
      Assert.All(texts, t => Assert.Equal(8, t.TextHeight));

      var letters = Compute(parts, ListType.Curve).OutPut;
      Assert.Equal(2, letters.Count);
      for (int i = 0; i < 2; i++)
      {
        Assert.Equal(PointContainment.Inside, outlines[i].Contains(dots[i].Point, Plane.WorldXY));
        Assert.True(Inside(outlines[i], texts[i].GetBoundingBox(true)), "text " + i + " inside its part");
        Assert.NotEmpty(letters[i]);
        Assert.All(letters[i], c => Assert.True(Inside(outlines[i], c.GetBoundingBox(true)), "letters inside their part"));
        // centred on the dot's point
        BoundingBox box = BoundingBox.Empty;
        foreach (GeometryBase c in letters[i]) box.Union(c.GetBoundingBox(true));
        Assert.True(box.Center.DistanceTo(dots[i].Point) < 0.5);
      }
    }

    [Fact]
    public void TextPositionRaisesLabelsToThePartsTopMiddleOrBottom()
    {
      var parts = new List<GeometryBase> { Box(0, 0, 80, 40, 2, 12), Rect(100, 0, 50, 50) };
      var expected = new Dictionary<TextPosition, double> { { TextPosition.Top, 12 }, { TextPosition.Mid, 7 }, { TextPosition.Bottom, 2 } };
      foreach (var kv in expected)
      {
        var dot = (TextDot)Compute(parts, ListType.TextDot, kv.Key).OutPut[0].Single();
        Assert.Equal(kv.Value, dot.Point.Z, 6);
        Assert.Equal(PointContainment.Inside, Rect(0, 0, 80, 40).Contains(dot.Point, Plane.WorldXY));
        var text = (TextEntity)Compute(parts, ListType.Text, kv.Key).OutPut[0].Single();
        Assert.Equal(kv.Value, text.Plane.Origin.Z, 6);
        Assert.All(Compute(parts, ListType.Curve, kv.Key).OutPut[0], c => Assert.Equal(kv.Value, c.GetBoundingBox(true).Center.Z, 6));
        // a flat part stays at its own height
        Assert.Equal(0, ((TextDot)Compute(parts, ListType.TextDot, kv.Key).OutPut[1].Single()).Point.Z, 6);
      }
    }

    [Fact]
    public void NamesComeFromOneByOneStringsOnlyWhenThereIsOnePerPart()
    {
      var parts = new List<GeometryBase> { Rect(0, 0, 80, 40), Rect(100, 0, 80, 40) };
      Func<RhinoNestList, IEnumerable<string>> texts = l => l.OutPut.Select(e => ((TextDot)e.Single()).Text);

      Assert.Equal(new[] { "A-door", "A-lid" }, texts(Compute(parts, ListType.TextDot, prefix: "A", names: new List<string> { "door", "lid" })));
      Assert.Equal(new[] { "door", "lid" }, texts(Compute(parts, ListType.TextDot, prefix: null, names: new List<string> { "door", "lid" })));
      // one name too few: parts are numbered instead
      Assert.Equal(new[] { "A-1", "A-2" }, texts(Compute(parts, ListType.TextDot, prefix: "A", names: new List<string> { "door" })));
      Assert.Equal(new[] { "1", "2" }, texts(Compute(parts, ListType.TextDot, prefix: "")));
    }

    [Fact]
    public void LetterOutlinesAreClosedEvenWhereAContourEndsWithAStraightEdge()
    {
      // H, L, E, the dash and the 1 all close with a straight edge; O and 8 with curves and holes
      var letters = Compute(new List<GeometryBase> { Rect(0, 0, 200, 40) }, ListType.Curve, prefix: "HLE-O8").OutPut.Single();
      Assert.True(letters.Count >= 9, "one outline per contour, holes included: " + letters.Count);
      Assert.All(letters, c => Assert.True(((Curve)c).IsClosed));
      Assert.All(letters, c => Assert.NotNull(AreaMassProperties.Compute((Curve)c)));
    }

    [Fact]
    public void ASkippedInputKeepsTheOtherPartsHeightsAndNumbers()
    {
      // a null and a text dot (no outline) between two parts
      var parts = new List<GeometryBase> { Rect(0, 0, 80, 40), null, new TextDot("x", Point3d.Origin), Box(100, 0, 80, 40, 0, 10) };
      var list = Compute(parts, ListType.TextDot);
      Assert.Equal(4, list.OutPut.Count);
      Assert.Empty(list.OutPut[1]);
      Assert.Empty(list.OutPut[2]);
      var dot = (TextDot)list.OutPut[3].Single();
      Assert.Equal("P-4", dot.Text);
      Assert.Equal(10, dot.Point.Z, 6);
      Assert.Equal(PointContainment.Inside, Rect(100, 0, 80, 40).Contains(dot.Point, Plane.WorldXY));

      var names = new List<string> { "a", "b", "c", "d" };
      Assert.Equal("P-d", ((TextEntity)Compute(parts, ListType.Text, names: names).OutPut[3].Single()).Text);
    }
  }
}
