using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using RhinoNestKernel.Curves;
using Xunit;

namespace RhinoNestKernel.Tests
{
  public class OrganizeCurvesTests
  {
    static Curve Rect(double x, double y, double w, double h) { return ObjectManagerTests.Rectangle(x, y, w, h); }

    static Curve Line(double x0, double y0, double x1, double y1) { return new LineCurve(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0)); }

    /// <summary>A square whose last point stops the gap short of its start.</summary>
    static Curve OpenSquare(double x, double size, double gap)
    {
      return new Polyline(new[] { new Point3d(x, 0, 0), new Point3d(x + size, 0, 0), new Point3d(x + size, size, 0),
        new Point3d(x, size, 0), new Point3d(x, gap, 0) }).ToNurbsCurve();
    }

    /// <summary>The curves added to the document, each with its object id.</summary>
    static List<Tuple<Curve, Guid>> InDocument(params Curve[] curves)
    {
      return curves.Select(c => Tuple.Create(c, RhinoDoc.ActiveDoc.Objects.AddCurve(c))).ToList();
    }

    static double Area(Curve c) { return AreaMassProperties.Compute(c).Area; }

    [Fact]
    public void DocumentCurvesAreSortedIntoPartsWithHoles()
    {
      // an outline with a hole and an open curve inside, a second outline, an open curve outside both
      var input = InDocument(Rect(0, 0, 100, 50), Rect(10, 10, 10, 10), Rect(200, 0, 50, 50), Line(30, 30, 60, 30), Line(500, 0, 560, 0));
      Guid outline = input[0].Item2, hole = input[1].Item2, second = input[2].Item2, outside = input[4].Item2;
      var om = new ObjectManager();
      var organizer = new OrganizeCurves2(input, om);

      Assert.Equal(CheckCurvesResult.InvalidCurves, organizer.Sort());

      Assert.Equal(2, organizer.Result.Length);
      var part = organizer.Result.Single(p => Area(p.ExternalCurve) == 5000);
      Assert.Equal(2, part.ContainedCurves.Count());
      Assert.Contains(part.ContainedCurves, c => c.IsClosed && Area(c) == 100);
      Assert.Contains(part.ContainedCurves, c => !c.IsClosed && c.GetLength() == 30);
      var other = organizer.Result.Single(p => p != part);
      Assert.Equal(2500, Area(other.ExternalCurve));
      Assert.Empty(other.ContainedGeometry);
      Assert.Equal(new[] { outside }, organizer.NonNestedCurvesGuid);

      // the guid map links each document object to the part that holds it, and the manager holds the parts
      Assert.Equal(part.Id, om.GuidInternalRootIdMap[outline]);
      Assert.Equal(part.Id, om.GuidInternalRootIdMap[hole]);
      Assert.Equal(other.Id, om.GuidInternalRootIdMap[second]);
      Assert.Same(part, om.Objects[part.Id]);
      Assert.Same(other, om.Objects[other.Id]);
    }

    [Fact]
    public void CurvesOnlyAreSortedIntoParts()
    {
      // the manager already holds parts: new ids follow its last used id
      var om = new ObjectManager();
      for (int i = 0; i < 3; i++) om.Add(Layout.Part(Rect(0, 0, 10, 10), 1));
      int lastId = om.GetLastUsedId;
      var organizer = new OrganizeCurves2(new List<Curve> { Rect(0, 0, 100, 50), Line(30, 30, 60, 30) }, om);

      Assert.Equal(CheckCurvesResult.OK, organizer.Sort());
      var part = Assert.Single(organizer.Result);
      Assert.True(part.Id > lastId);
      Assert.Equal(5000, Area(part.ExternalCurve));
      Assert.Equal(30, Assert.Single(part.ContainedCurves).GetLength());
      Assert.Empty(organizer.NonNestedCurvesGuid);
    }

    [Fact]
    public void ALaterSortReusesTheStoredPartsAndStoresItsOwn()
    {
      // a manager that holds a part already; an outline, then the outline again with a new island in it and a new frame around it
      var om = new ObjectManager();
      om.Add(Layout.Part(Rect(0, 0, 10, 10), 1));
      var outline = InDocument(Rect(0, 0, 100, 50));
      var organizer = new OrganizeCurves2(outline, om);
      Assert.Equal(CheckCurvesResult.OK, organizer.Sort());
      var part = Assert.Single(organizer.Result);
      Assert.Same(part, om.Objects[part.Id]);

      var input = outline.Concat(InDocument(Rect(10, 10, 10, 10), Rect(-50, -50, 200, 150))).ToList();
      organizer = new OrganizeCurves2(input, om);
      Assert.Equal(CheckCurvesResult.OK, organizer.Sort());
      var frame = Assert.Single(organizer.Result);
      Assert.Equal(30000, Area(frame.ExternalCurve));
      Assert.Equal(2, frame.ContainedCurves.Count());
      Assert.All(input, t => Assert.Equal(frame.Id, om.GuidInternalRootIdMap[t.Item2]));
      Assert.Equal(2, om.Objects.Count);
      Assert.Same(frame, om.Objects[frame.Id]);
      // only stored curves: their part again
      organizer = new OrganizeCurves2(outline, om);
      Assert.Equal(CheckCurvesResult.OK, organizer.Sort());
      Assert.Same(frame, Assert.Single(organizer.Result));
    }

    [Fact]
    public void HolesGoToTheOutlineWhicheverCurveComesFirst()
    {
      // a hole listed before its outline; an outline listed before its hole and an island inside that hole
      foreach (var input in new[] { InDocument(Rect(10, 10, 10, 10), Rect(0, 0, 100, 50)),
        InDocument(Rect(0, 0, 100, 50), Rect(50, 10, 20, 20), Rect(55, 15, 5, 5)) })
      {
        var om = new ObjectManager();
        var organizer = new OrganizeCurves2(input, om);

        Assert.Equal(CheckCurvesResult.OK, organizer.Sort());
        var part = Assert.Single(organizer.Result);
        Assert.Equal(5000, Area(part.ExternalCurve));
        Assert.Equal(input.Count - 1, part.ContainedCurves.Count());
        Assert.Equal(input.Count, om.GuidInternalRootIdMap.Count);
        Assert.All(input, t => Assert.Equal(part.Id, om.GuidInternalRootIdMap[t.Item2]));
        Assert.Equal(new[] { part.Id }, om.Objects.Keys);
      }
    }

    [Fact]
    public void OpenCurvesAreClosedOnlyWithinTheDocumentTolerance()
    {
      double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
      var input = InDocument(OpenSquare(0, 20, tolerance / 2), OpenSquare(100, 20, 1));
      var organizer = new OrganizeCurves2(input, new ObjectManager());

      Assert.Equal(CheckCurvesResult.InvalidCurves, organizer.Sort());
      var part = Assert.Single(organizer.Result);
      Assert.True(part.ExternalCurve.IsClosed);
      Assert.Equal(400, Area(part.ExternalCurve), 6);
      Assert.Equal(new[] { input[1].Item2 }, organizer.NonNestedCurvesGuid);

      Assert.Equal(CheckCurvesResult.NoClosedCures, new OrganizeCurves2(InDocument(OpenSquare(100, 20, 1)), new ObjectManager()).Sort());
    }
  }
}
