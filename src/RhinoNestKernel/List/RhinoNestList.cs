/*
 * Builds one label per input object: a text dot, a text entity or text outline curves, placed at a
 * point inside the object's outline. Compute first reduces each input to a single curve, using the
 * largest face boundary for Breps. It then takes a height for each input from its bounding box,
 * according to TextPosition. Last, it walks the curves in order, raising OnProgressChanged before
 * each one, and stops early once Cancel has set CancelPending. The document-driven grouping
 * helpers at the end read curves from the active Rhino document instead of InputGeometry.
 */
using App.Rendering;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using RhinoNestKernel.Slice3D;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace RhinoNestKernel.List {
  public class RhinoNestList {
    public RhinoNestList() {
    }
    /// <summary>
    /// TextPositions is sized here, but Compute rebuilds it from InputGeometry anyway.
    /// </summary>
    public RhinoNestList(List<GeometryBase> inputGeometry, ListType outputType) {
      InputGeometry = inputGeometry;
      ListType = outputType;
      TextPositions = new double[inputGeometry.Count];
    }
    public event EventHandler<ProgressChangedEventArgs> OnProgressChanged;
    public double TextSize { get; set; }
    public TextPosition TextPosition { get; set; }
    public List<string> OneByOneStrings { get; set; }
    public string Prefix { get; set; }
    public ListType ListType { get; set; }
    /// <summary>
    /// Indexed in step with InputGeometry. An entry stays 0 when its geometry is null or
    /// TextPosition is none of Top, Mid or Bottom.
    /// </summary>
    public double[] TextPositions { get; private set; }
    public List<GeometryBase> InputGeometry { get; set; }
    public List<Curve> InputCurves { get; private set; }
    /// <summary>
    /// A null curve adds an empty list. A Text or Curve label that can't be created adds nothing,
    /// so after a failure, indexes here no longer match input indexes.
    /// </summary>
    public List<List<GeometryBase>> OutPut { get; private set; }
    public bool CancelPending { get; private set; }
    public void Compute() {
      CancelPending = false;
      GetCurves();
      GetTextPositions();
      OutPut = new List<List<GeometryBase>>();
      // In both early exits OutPut is left empty but not null.
      if (InputCurves == null || !InputCurves.Any())
        return;
      if (ListType == ListType.None)
        return;
      for (var i = 0; i < InputCurves.Count; i++) {
        if (CancelPending) { CancelPending = false; return; }
        // For 4 curves the reports are 0, 25, 50 and 75; the loop itself never reports 100.
        var progress = (i / (double)InputCurves.Count) * 100;
        OnProgressChanged?.Invoke(
          this,
          new ProgressChangedEventArgs { Progress = (int)progress });
        var curve = InputCurves[i];
        if (curve == null) { OutPut.Add(new List<GeometryBase>()); continue; }
        var c = curve.DuplicateCurve();
        Plane plane;
        // The fallback plane passes through three points on the first half of the curve's domain.
        // Its origin and axes are replaced just below, so labels face world X and Y.
        if (!c.TryGetPlane(out plane)) {
          var start = c.PointAt(c.Domain.Min);
          var mid = c.PointAt((c.Domain.Min + c.Domain.Mid) / 2);
          var end = c.PointAt(c.Domain.Mid);
          plane = new Plane(start, mid, end);
        }
        // GetOutputElementPoint returns Point3d.Unset for open or non-planar curves, and that
        // point is then used as the label origin.
        plane.Origin = GetOutputElementPoint(c, TextPositions[i]);
        plane.XAxis = Vector3d.XAxis;
        plane.YAxis = Vector3d.YAxis;
        // With Prefix "A" and i = 2 the label is "A-3". With a null Prefix, concatenation treats
        // it as empty, giving "3".
        var s = Prefix;
        if (!string.IsNullOrEmpty(Prefix)) {
          s = s + "-";
        }
        if (OneByOneStrings != null) {
          // Per-curve strings are used only when there is exactly one for every curve; otherwise
          // the 1-based index is used.
          if (OneByOneStrings.Count == InputCurves.Count) {
            s = s + OneByOneStrings[i];
          }
          else {
            s = s + (i + 1).ToString(CultureInfo.InvariantCulture);
          }
        }
        else {
          s = s + (i + 1).ToString(CultureInfo.InvariantCulture);
        }
        switch (ListType) {
          case ListType.TextDot:
            var td = new TextDot(s, plane.Origin);
            OutPut.Add(new List<GeometryBase> { td });
            break;
          case ListType.Text:
            Rhino.Geometry.TextEntity te;
            if (!CurveConversion.TryCreateTextEntity(s, plane, TextSize, out te))
              continue;
            OutPut.Add(new List<GeometryBase> { te });
            break;
          case ListType.Curve:
            List<Curve> textCurves;
            if (!CurveConversion.TryCreateCenteredText(s, plane, TextSize, out textCurves, true))
              continue;
            if (textCurves == null)
              continue;
            if (!textCurves.Any())
              continue;
            OutPut.Add(textCurves.Cast<GeometryBase>().ToList());
            break;
          default:
            break;
        }
      }
    }
    public void Cancel() {
      CancelPending = true;
    }
    /// <summary>
    /// Approximates the interior point farthest from the outline. It samples an 8 by 8 grid over
    /// the bounding box and keeps the inside point with the largest squared distance to the curve.
    /// Rows and columns start at the minimum and stop at 7/8 of the width or height, so the max
    /// edges are never sampled.
    /// </summary>
    private static Point3d GetOutputElementPoint(Curve curve, double z) {
      if (!curve.IsClosed) {
        return Point3d.Unset;
      }
      if (!curve.IsPlanar(0.001)) {
        return Point3d.Unset;
      }
      var pointCurve = curve.DuplicateCurve();
      var plane = Plane.WorldXY;
      // Moving the curve into world XY lets the grid points use z = 0 for Contains and
      // ClosestPoint. If the curve is already in XY, plane stays WorldXY and the back-transform
      // does nothing.
      if (!pointCurve.IsInPlane(Plane.WorldXY)) {
        var b = pointCurve.TryGetPlane(out plane);
        pointCurve.Transform(Transform.PlaneToPlane(plane, Plane.WorldXY));
      }
      var bbox = pointCurve.GetBoundingBox(false);
      var sizeX = bbox.Max.X - bbox.Min.X;
      var sizeY = bbox.Max.Y - bbox.Min.Y;
      var maxSize = Math.Max(sizeX, sizeY);
      var gapX = sizeX / 8;
      var gapY = sizeY / 8;
      double maxDistance = 0;
      var resultPoint = Point3d.Unset;
      for (var i = 0; i < 8; i++) {
        var x = bbox.Min.X + gapX * i;
        for (var j = 0; j < 8; j++) {
          var y = bbox.Min.Y + gapY * j;
          var point = new Point3d(x, y, 0);
          if (pointCurve.Contains(point) == PointContainment.Inside) {
            double t;
            // maxSize bounds the search, so a grid point only counts if a curve point lies within
            // that distance.
            if (pointCurve.ClosestPoint(point, out t, maxSize)) {
              var d = (pointCurve.PointAt(t) - point).SquareLength;
              if (d > maxDistance) {
                maxDistance = d;
                resultPoint = point;
              }
            }
          }
        }
      }
      // Reached when no grid point falls inside, for example with very thin shapes. It uses the
      // untransformed curve's area centroid, or its bounding-box center if area properties can't
      // be computed.
      if (resultPoint == Point3d.Unset) {
        var amp = AreaMassProperties.Compute(curve);
        var center = amp == null ? curve.GetBoundingBox(false).Center : amp.Centroid;
        center.Z = z;
        return center;
      }

      // The point is mapped back to the curve's own plane, then its Z is replaced by the requested
      // height.
      resultPoint.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
      resultPoint.Z = z;
      return resultPoint;
    }
    private void GetTextPositions() {
      if (InputGeometry == null) {
        TextPositions = null;
        return;
      }
      TextPositions = new double[InputGeometry.Count];
      for (var i = 0; i < InputGeometry.Count; i++) {
        var geometry = InputGeometry[i];
        if (geometry == null)
          continue;
        // The accurate bounding box gives tight Z extents for Top, Mid and Bottom.
        var bbox = geometry.GetBoundingBox(true);
        switch (TextPosition) {
          case TextPosition.Top:
            TextPositions[i] = bbox.Max.Z;
            break;
          case TextPosition.Mid:
            TextPositions[i] = bbox.Center.Z;
            break;
          case TextPosition.Bottom:
            TextPositions[i] = bbox.Min.Z;
            break;
          default:
            break;
        }
      }
    }
    /// <summary>
    /// Keeps one entry per input, null where no single curve could be taken, so curve indexes match
    /// TextPositions and OneByOneStrings.
    /// </summary>
    private void GetCurves() {
      if (InputGeometry == null) {
        InputCurves = null;
        return;
      }
      InputCurves = new List<Curve>();
      foreach (var geometry in InputGeometry) {
        if (geometry == null) { InputCurves.Add(null); continue; }
        if (geometry.ObjectType == Rhino.DocObjects.ObjectType.Brep) {
          InputCurves.Add(CurveConversion.GetLargestFaceBoundary(geometry as Brep));
          continue;
        }
        Curve curve;
        List<Curve> duplicates;
        if (!CurveConversion.TryGetSingleCurve(geometry, out curve, out duplicates)) { InputCurves.Add(null); continue; }
        InputCurves.Add(curve.DuplicateCurve());
      }
    }
    /// <summary>
    /// Yields one curve per group from the active document, choosing among the group's curves by
    /// size.
    /// </summary>
    private List<Curve> GetCurvesFromLayer() {
        return GetGroups().Select(SelectCloseCurve).ToList();
    }
    /// <summary>
    /// Picks the curve whose longer bounding-box side is largest. For sides 3 by 5 and 4 by 4, the
    /// first wins with 5. On ties, or when all sizes are zero, the earliest curve is kept.
    /// </summary>
    private Curve ExtractCloseCurve(List<Curve> curves) {
      var count = 0;
      var sizeIndex = 0;
      double maxSize = 0;
      foreach (var curve in curves) {
        var bbox = curve.GetBoundingBox(false);
        var x = Math.Abs(bbox.Max.X - bbox.Min.X);
        var y = Math.Abs(bbox.Max.Y - bbox.Min.Y);
        var size = x > y ? x : y;
        if (size > maxSize) {
          maxSize = size;
          sizeIndex = count;
        }
        count++;
      }
      return curves[sizeIndex];
    }
    /// <summary>
    /// Curves that share a first group index go into one list; each ungrouped curve gets a list of
    /// its own. Output follows the order the document returns the objects.
    /// </summary>
    private List<List<Curve>> GetGroups() {

      var objects = RhinoDoc.ActiveDoc.Objects.FindByObjectType(Rhino.DocObjects.ObjectType.Curve);

      // Maps a group index to that group's position in result.
      var dict = new Dictionary<int, int>();
      var result = new List<List<Curve>>();

      foreach (var obj in objects) {
        if (obj.ObjectType == Rhino.DocObjects.ObjectType.Curve) {
          var list = new List<Curve>();
          Curve c;

          CurveConversion.TryGetSingleCurve(obj.DuplicateGeometry(), out c, out list);
          c = c.DuplicateCurve();
          var groupList = obj.GetGroupList();
          //obj has its group
          if (groupList != null) {
            //if dict contains the object's group
            if (dict.ContainsKey(groupList[0])) {
              var index = dict[groupList[0]];
              result[index].Add(c);
              continue;
            }
            // Recording result.Count before the Add makes the stored value the index the new list
            // will occupy.
            dict.Add(groupList[0], result.Count);
            var ll = new List<Curve> {c};
            result.Add(ll);
            continue;
          }
          //add another list with this curve into result
          var l = new List<Curve> {c};
          result.Add(l);
          continue;
        }
        if (obj.ObjectType == Rhino.DocObjects.ObjectType.Brep) {
          InputCurves.Add(CurveConversion.GetLargestFaceBoundary(obj.DuplicateGeometry() as Brep));
          continue;
        }
      }

      return result;
    }
    /// <summary>
    /// A single curve is returned as is; any other count goes to the size comparison.
    /// </summary>
    private Curve SelectCloseCurve(List<Curve> curves) {
      if (curves.Count != 1)
        return ExtractCloseCurve(curves);
      return curves[0];
    }
  }
}
