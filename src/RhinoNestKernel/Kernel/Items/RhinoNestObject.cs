/*
 * Represents one part to be nested: a closed outer curve, the geometry it stands for, its nesting
 * parameters, an Id and the placements computed for it. Static factories build a part from a
 * surface, mesh, brep, extrusion or group of document objects by extracting a single closed outer
 * boundary, and DetectHoles picks closed inner curves that can serve as holes. The outline becomes
 * a cached closed polyline that is handed to NestingObject and Optimization. NestObjects links
 * every part into the shared ValuesRhinoNest.Values.Nesting list, runs one compact batch and hands
 * each MObject result back to the part whose Id matches, while TryComputeNesting nests one part
 * alone. Size helpers (smallest width under allowed rotations, area, lowest Z) feed limits and
 * positioning, and several statics read or reset counters on ValuesRhinoNest.Values, so their
 * results depend on call order.
 */
namespace RhinoNestKernel.Kernel.Items
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using App.Rendering;

  using RhinoNestKernel.Kernel.Nesting;
  using RhinoNestKernel.Nesting;

  using Rhino;
  using Rhino.Collections;
  using Rhino.Commands;
  using Rhino.DocObjects;
  using Rhino.Geometry;
  using Rhino.Geometry.Intersect;
  using Rhino.Input;
  using Rhino.Input.Custom;
  using Rhino.Runtime;

  public class RhinoNestObject
  {
    /// <summary>
    /// Geometry this part stands for; the group factory duplicates document geometry into it, and
    /// ContainedCurves and DetectHoles read the curves among it.
    /// </summary>
    public List<GeometryBase> ContainedGeometry;

    public RhinoNestObjectParameters Parameters;

    public List<ResultKernel> ResultOfHoles;

    /// <summary>
    /// Passed to IsBoundingBoxArea by IsOuterCurveValid; constructors taking an outline set it to
    /// -1.0, while the parameterless constructor leaves it at 0.
    /// </summary>
    private double cachedMinSizePolyline;

    private Curve externalCurveInternal;

    /// <summary>
    /// Lazy cache behind ExternalPolyline; null until first read or set.
    /// </summary>
    private Polyline exteriorPolyline;

    private List<RhinoNestObject> holes;

    private int id;

    /// <summary>
    /// Lowest Z over the bounding boxes given to UpdateMinZ; null while none has been given, and
    /// GetZCompensation is then the identity.
    /// </summary>
    private double? cachedMinZ;

    /// <summary>
    /// Placements for this part, appended to by NestObjects or replaced by TryComputeNesting; null
    /// until one of them succeeds.
    /// </summary>
    private List<MObject> convertedNestingObject;

    private bool isGroup;

    /// <summary>
    /// Absolute area of ExternalCurve; stays -1.0 until ComputeArea runs, which GetSmallestArea
    /// does for every item it scans.
    /// </summary>
    public double Area = -1.0;

    public RhinoNestObject()
    {
      ContainedGeometry = new List<GeometryBase>();
      Parameters = RhinoNestObjectParameters.Default;
    }

    /// <summary>
    /// Chains to the (id, curve) constructor, then replaces the contained geometry with the given
    /// curves (an empty list for null) and uses fresh parameters in place of the default set.
    /// </summary>
    public RhinoNestObject(int id, Curve externalCurve, List<Curve> curves = null)
      : this(id, externalCurve)
    {
      ContainedGeometry = curves == null ? new List<GeometryBase>() : curves.Cast<GeometryBase>().ToList();
      Parameters = new RhinoNestObjectParameters();

      cachedMinSizePolyline = -1.0;
    }

    public RhinoNestObject(Curve externalCurve)
      : this()
    {
      this.ExternalCurve = externalCurve;

      cachedMinSizePolyline = -1.0;
      Parameters = RhinoNestObjectParameters.Default;
    }

    /// <summary>
    /// Copies id, group flag and the contained-geometry list, with parameters set to Finished. The
    /// outline curve and the geometry objects are shared with other rather than duplicated; holes,
    /// caches and results start empty.
    /// </summary>
    public RhinoNestObject(RhinoNestObject other)
      : this(other.Id, other.ExternalCurve)
    {
      Parameters = RhinoNestObjectParameters.Finished;
      IsGroup = other.IsGroup;
      ContainedGeometry = new List<GeometryBase>(other.ContainedGeometry);
    }

    internal RhinoNestObject(int id, Curve extCrv)
      : this(extCrv)
    {
      this.Id = id;
    }

    internal RhinoNestObject(int id, Curve extCrv, RhinoNestObjectParameters valeurs)
      : this(id, extCrv)
    {
      Parameters = valeurs;
    }

    /// <summary>
    /// Each factory of this kind extracts a single outer boundary, builds a part with Id 0 from it
    /// and returns whether that outline is non-null, valid and closed; a null or invalid input
    /// returns false with a null out value.
    /// </summary>
    public static bool RhinoNestObjectFromSurface(
      System.Guid id, Surface surface, out RhinoNestObject rhinoNestObject)
    {
      rhinoNestObject = null;

      if (surface == null) { return false; }

      if (!surface.IsValid) { return false; }

      Curve outerCurve;
      bool isValid = CurveConversion.TryGetSurfaceOuterCurve(surface, out outerCurve);
      if (!isValid) { return false; }

      List<Polyline> polyline = CurveConversion.ToPolylines(new List<Curve> { outerCurve });

      rhinoNestObject = new RhinoNestObject(0, outerCurve);

      return rhinoNestObject.IsValid();
    }

    public static bool RhinoNestObjectFromMesh(
      System.Guid id, Mesh mesh, out RhinoNestObject rhinoNestObject)
    {
      rhinoNestObject = null;

      if (mesh == null) { return false; }

      if (!mesh.IsValid) { return false; }

      Curve outerCurve;
      bool isValid = CurveConversion.TryGetMeshOuterCurve(mesh, out outerCurve);
      if (!isValid) { return false; }

      rhinoNestObject = new RhinoNestObject(0, outerCurve);

      return rhinoNestObject.IsValid();
    }

    public static bool RhinoNestObjectFromBrep(
      System.Guid id, Brep brep, out RhinoNestObject rhinoNestObject)
    {
      rhinoNestObject = null;

      if (brep == null) { return false; }

      if (!brep.IsValid) { return false; }

      Curve outerCurve;
      bool isValid = CurveConversion.TryGetBrepOuterCurve(brep, out outerCurve);
      if (!isValid) { return false; }

      rhinoNestObject = new RhinoNestObject(0, outerCurve);

      return rhinoNestObject.IsValid();
    }

    public static bool RhinoNestObjectFromExtrusion(
      System.Guid id, Extrusion extrusion, out RhinoNestObject rhinoNestObject)
    {
      Curve outerCurve;
      CurveConversion.GetExtrusionOuterCurve(extrusion, out outerCurve);

      rhinoNestObject = new RhinoNestObject(0, outerCurve);

      return rhinoNestObject.IsValid();
    }

    /// <summary>
    /// Picks items in the order given, so a repeated index repeats the item, and indices at or past
    /// the array length are skipped. Example: indices {2, 7, 2} over 5 items yield item 2 twice.
    /// </summary>
    public static RhinoNestObject[] GetRhinoNestObjectsByIndices(RhinoNestObject[] allRhinoNestObjects, int[] indices)
    {
      var valuesToSend = new List<RhinoNestObject>();

      foreach (var i in indices)
      {
        if (i < allRhinoNestObjects.Length)
        {
          valuesToSend.Add(allRhinoNestObjects[i]);
        }
      }

      return valuesToSend.ToArray();
    }

    /// <summary>
    /// Builds one part from several document objects. Each geometry is duplicated into
    /// ContainedGeometry and may lower the tracked min Z, and it contributes one outline: curves
    /// are duplicated, meshes give their outer curve, and anything with a brep form is meshed with
    /// minimal settings first. Other geometry is kept but adds no outline. A single outline is used
    /// as is; several go through a boolean union and the outer curve of its result, and
    /// InvalidOperationException is thrown when either step fails.
    /// </summary>
    public static RhinoNestObject RhinoNestObjectFromRhinoObjectGroup(IEnumerable<RhinoObject> rhObjects)
    {
      var rhinoNestObject = new RhinoNestObject();
      var allCurves = new List<Curve>();

      foreach (var rhObject in rhObjects)
      {
        rhinoNestObject.ContainedGeometry.Add(rhObject.Geometry.Duplicate());
        rhinoNestObject.UpdateMinZ(rhObject.Geometry.GetBoundingBox(accurate : true));

        if (rhObject.Geometry is Curve)
        {
          allCurves.Add((rhObject.Geometry as Curve).DuplicateCurve());
        }
        else if (rhObject.Geometry is Mesh)
        {
          allCurves.Add(MeshToCurve(rhObject.Geometry as Mesh));
        }
        else if (rhObject.Geometry.HasBrepForm)
        {
          var mesh = Mesh.CreateFromBrep(Brep.TryConvertBrep(rhObject.Geometry), MeshingParameters.Minimal);

          var allMeshes = new Mesh();

          // CreateFromBrep returns an array that may be null or hold several meshes; they are
          // appended into one mesh so that a single outline comes out.
          mesh?.ToList().ForEach(m => allMeshes.Append(m));

          allCurves.Add(MeshToCurve(allMeshes));
        }
      }

      if (allCurves.Count == 1)
      {
        rhinoNestObject.ExternalCurve = allCurves[0];
      }
      else
      {
        // Several outlines are merged by a boolean union. A null or empty result means the inputs
        // could not be unioned, for example because they are open.
        var curves = Curve.CreateBooleanUnion(allCurves);

        if (curves == null || curves.Length == 0)
        {
          throw new InvalidOperationException("Only closed curves are supported.");
        }
        else if (curves.Length > 0)
        {
          Curve curve;

          if (CurveConversion.TryGetOuterCurve(curves, out curve))
          {
            rhinoNestObject.ExternalCurve = curve;
          }
          else
          {
            throw new InvalidOperationException("Only closed curves are supported.");
          }
        }
        else
        {
          rhinoNestObject.ExternalCurve = curves[0];
        }
      }

      return rhinoNestObject;
    }

    internal static Curve MeshToCurve(Mesh m)
    {
      Curve crv;

      bool result = CurveConversion.TryGetMeshOuterCurve(m, out crv);

      return crv;
    }

    /// <summary>
    ///   Gets the set of curves that are contained in this nesting object.
    /// </summary>
    public IEnumerable<Curve> ContainedCurves
    {
      get
      {
        return ContainedGeometry.Where(g => g is Curve).Cast<Curve>();
      }
    }

    public List<MObject> ConvertedNestingObject
    {
      get { return convertedNestingObject; }

      set { convertedNestingObject = value; }
    }

    /// <summary>
    ///   Curve defining the external boundary of the object represented by this nesting-relevant representation.
    /// </summary>
    public Curve ExternalCurve
    {
      get
      {
        return externalCurveInternal;
      }

      set
      {
        externalCurveInternal = value;
      }
    }

    /// <summary>
    /// Built from ExternalCurve by ConvertToClosedPolyline on first read and cached; assigning
    /// ExternalCurve later leaves the cached polyline unchanged unless this setter is used as well.
    /// </summary>
    public Polyline ExternalPolyline
    {
      get
      {
        var result = exteriorPolyline;

        if(result == null)
        {
          result = exteriorPolyline = CurveOperations.ConvertToClosedPolyline(externalCurveInternal);
        }

        return result;
      }

      set { this.exteriorPolyline = value; }
    }

    /// <summary>
    ///   Gets transformation that needs to be applied to the <see cref="ExternalCurve"/> to re-position the geometry
    ///   in a correct way on the Z=0 plane.
    /// </summary>
    public Transform GetZCompensation
    {
      get
      {
        if (this.cachedMinZ.HasValue)
        {
          // Example: a lowest Z of 5 gives a translation of (0, 0, -5), which moves the lowest
          // point onto Z=0.
          return Transform.Translation(0, 0, -this.cachedMinZ.Value);
        }

        return Transform.Identity;
      }
    }

    public List<RhinoNestObject> Holes { get { return holes; } set { this.holes = value; } }

    /// <summary>
    ///   Gets or sets the ID of this nesting object.
    ///   <remarks>
    ///     Each nesting object has a unique identifier so that is possible to match the result returned from invocation
    ///     of one of the nesting algorithms with the geometry contained in the parameter of such nesting operation.
    ///   </remarks>
    /// </summary>
    public int Id { get { return id; } set { this.id = value; } }

    /// <summary>
    ///   Gets or sets flag indicating whether this nesting object is a group (<code>true</code>) or just an object
    ///   ( <code>false</code>.
    /// </summary>
    public bool IsGroup { get { return isGroup; } set { this.isGroup = value; } }

    /// <summary>
    /// Flag handed to CreateBoundedObject and CreateNestingObject, computed from the outline by
    /// IsBoundingBoxArea with cachedMinSizePolyline and a 1E-3 tolerance; it is recomputed on every
    /// read.
    /// </summary>
    internal bool IsOuterCurveValid
    {
      get
      {
        return CurveOperations.IsBoundingBoxArea(externalCurveInternal, cachedMinSizePolyline, 1E-3);
      }
    }

    /// <summary>
    /// Runs three stages in order: closed contained curves lying inside the outline, then the
    /// outermost of those, then those large enough. A false return means there is no outline or a
    /// stage came out empty, and holes is then an empty list.
    /// </summary>
    public bool DetectHoles(double tolerance, double minLengthObjects, double minAreaObjects, out List<Curve> holes)
    {
      holes = new List<Curve>();

      if (this.externalCurveInternal == null) { return false; }

      List<Curve> innerCurves;
      if (!DetectInnerCurves(tolerance, ContainedCurves, out innerCurves)) { return false; }

      List<Curve> outermostCurves;
      if (!DetectOutermostCurves(tolerance, innerCurves, out outermostCurves)) { return false; }

      if (!FilterOutHolesBySizeAndArea(outermostCurves, minLengthObjects, minAreaObjects, out holes)) { return false; }

      return true;
    }

    /// <summary>
    /// Keeps a curve only when its bounding-box width and height both reach minLengthObjects and
    /// its absolute area reaches minAreaObjects. Example: with minimum length 2 and area 5, a 3 by
    /// 1 rectangle fails on height, while a 3 by 2 one passes with area 6.
    /// </summary>
    private bool FilterOutHolesBySizeAndArea(
      List<Curve> curves,
      double minLengthObjects,
      double minAreaObjects,
      out List<Curve> outCurves)
    {
      outCurves = new List<Curve>();

      foreach (var crv in curves)
      {
        var bb = crv.GetBoundingBox(true);

        if (bb.Max.X - bb.Min.X >= minLengthObjects && bb.Max.Y - bb.Min.Y >= minLengthObjects
            && Math.Abs(AreaMassProperties.Compute(crv).Area) >= minAreaObjects)
        {
          outCurves.Add(crv);
        }
      }

      return outCurves.Count > 0;
    }

    /// <summary>
    /// Keeps closed curves that do not cross or touch the outline within tolerance and whose start
    /// point lies strictly inside it; a start point on the outline counts as outside. Kept curves
    /// are duplicates, so changing them leaves ContainedGeometry untouched.
    /// </summary>
    private bool DetectInnerCurves(double tolerance, IEnumerable<Curve> allCurves, out List<Curve> outCurves)
    {
      outCurves = new List<Curve>();

      foreach (var crv in allCurves)
      {
        if (!crv.IsClosed) { continue; }

        if (Intersection.CurveCurve(ExternalCurve, crv, tolerance, tolerance).Count > 0) { continue; }

        if (ExternalCurve.Contains(crv.PointAtStart, Plane.WorldXY) != PointContainment.Inside) { continue; }

        outCurves.Add(crv.DuplicateCurve());
      }

      return (outCurves.Count > 0);
    }

    /// <summary>
    /// Returns the curves that lie inside no other. curvesToVisit holds indices skipped as
    /// candidates and ignored as containers. Later curves are tested first: crossing one drops
    /// both, the candidate now and the later curve through the set, and lying inside one drops the
    /// candidate. Earlier unmarked curves are then tested for containment. Example: A around B,
    /// with C apart, drops B because A contains its start point, leaving A and C.
    /// </summary>
    private bool DetectOutermostCurves(double tolerance, List<Curve> curves, out List<Curve> outCurves)
    {
      outCurves = new List<Curve>();

      var curvesToVisit = new HashSet<int>();

      for (int i = 0; i < curves.Count; ++i)
      {
        if (curvesToVisit.Contains(i))
        {
          continue;
        }

        bool isOutermost = true;
        var current = curves[i];

        for (int j = i + 1; j < curves.Count; ++j)
        {
          var other = curves[j];

          if (Intersection.CurveCurve(current, other, tolerance, tolerance).Count > 0)
          {
            curvesToVisit.Add(j);
            isOutermost = false;

            break;
          }

          // Containment is judged by the start point of the current curve only, which is enough when
          // the two curves do not intersect.
          if (!curvesToVisit.Contains(j) && other.Contains(current.PointAtStart, Plane.WorldXY) == PointContainment.Inside)
          {
            isOutermost = false;

            break;
          }
        }

        if (!isOutermost) { continue; }

        for (int j = 0; j < i; j++)
        {
          if (curvesToVisit.Contains(j))
          {
            continue;
          }

          var other = curves[j];

          if (other.Contains(current.PointAtStart, Plane.WorldXY) == PointContainment.Inside)
          {
            isOutermost = false;

            break;
          }
        }

        if (isOutermost)
        {
          outCurves.Add(current);
        }
      }

      return (outCurves.Count > 0);
    }

    /// <summary>
    /// Builds up to two closed polylines between the part's outline and the box from min to max,
    /// divided along its diagonal: a top region through corner (min.X, max.Y) and a bottom region
    /// through (max.X, min.Y). Each runs from the diagonal crossing with the greatest Y to max,
    /// round its corner to min, on to the crossing with the least Y, and closes along the outline
    /// arc on its side. The list is empty when the diagonal misses the outline.
    /// </summary>
    public List<Polyline> GetLeftBounding(
      Rhino.Geometry.Point3d min,
      Rhino.Geometry.Point3d max,
      double distanceSheetItem,
      double distanceItemItem
      )
    {
      var liste = new List<Polyline>();

      var centerCurve = this.ExternalCurve.DuplicateCurve();

      // The top and bottom regions below are told apart for a counter-clockwise outline.
      if (centerCurve.ClosedCurveOrientation(Plane.WorldXY) == CurveOrientation.Clockwise)
      {
        centerCurve.Reverse();
      }

      // lengthCenter is the diagonal vector; it spans the diagonal line below and, halved, finds
      // the box centre for the scaling fallback.
      var lengthCenter = max - min;

      if (Math.Abs(distanceSheetItem - distanceItemItem) > 1E-08)
      {
        var diff = distanceSheetItem - distanceItemItem;

        // A positive offset goes to the right of the counter-clockwise outline, outwards, so the
        // outline is offset by -diff to shrink it by diff.
        centerCurve = centerCurve.Offset(Plane.WorldXY, -diff, 0.001, CurveOffsetCornerStyle.None)?.FirstOrDefault();

        // When the offset fails, the outline is scaled about the box centre by the ratio of the
        // shrunken to the original box diagonal. Example: min (0,0), max (10,10) and diff 1 give
        // corners (1,1) and (9,9), diagonals 8√2 and 10√2, so the factor is 0.8.
        if (centerCurve == null)
        {
          centerCurve = this.ExternalCurve.DuplicateCurve();

          var newmin = new Rhino.Geometry.Point3d(min.X + diff, min.Y + diff, 0);
          var newMax = new Rhino.Geometry.Point3d(max.X - diff, max.Y - diff, 0);

          var factor = (((newmin - newMax).Length) / ((min - max).Length));

          centerCurve.Transform(
            Rhino.Geometry.Transform.Scale(min + lengthCenter / 2, factor));
        }
      }

      // A Line built from a point and a vector ends at min plus lengthCenter, which is max.
      var LineBB = new Rhino.Geometry.LineCurve(new Rhino.Geometry.Line(min, lengthCenter));

      var intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(centerCurve, LineBB, 0.000001, 0.000001);

      if (intersections != null)
      {
        if (intersections.Count > 0)
        {
          var topCurves = new List<Rhino.Geometry.Curve>();
          var bottomCurves = new List<Rhino.Geometry.Curve>();

          // The crossings with the least and greatest Y become the two split points, and their
          // parameters on the outline are kept for Split.
          double minPara = intersections[0].ParameterA;
          double maxPara = intersections[0].ParameterA;
          var minPoint = intersections[0].PointA;
          var maxPoint = intersections[0].PointA;

          //Get the biggest and smallest point in the y- direction of the sheet
          for (int i = 1; i < intersections.Count; i++)
          {
            if (intersections[i].PointA.Y < minPoint.Y)
            {
              minPara = intersections[i].ParameterA;
              minPoint = intersections[i].PointA;
            }
            else if (intersections[i].PointA.Y > maxPoint.Y)
            {
              maxPara = intersections[i].ParameterA;
              maxPoint = intersections[i].PointA;
            }
          }

          //Start to build the TOP Curve clockwise (so for the biggest point)

          topCurves.Add(new Rhino.Geometry.LineCurve(maxPoint, max));
          bottomCurves.Add(new Rhino.Geometry.LineCurve(maxPoint, max));

          topCurves.Add(new Rhino.Geometry.LineCurve(max, new Rhino.Geometry.Point3d(min.X, max.Y, 0)));
          bottomCurves.Add(new Rhino.Geometry.LineCurve(max, new Rhino.Geometry.Point3d(max.X, min.Y, 0)));

          topCurves.Add(new Rhino.Geometry.LineCurve(new Rhino.Geometry.Point3d(min.X, max.Y, 0), min));
          bottomCurves.Add(new Rhino.Geometry.LineCurve(new Rhino.Geometry.Point3d(max.X, min.Y, 0), min));

          topCurves.Add(new Rhino.Geometry.LineCurve(min, minPoint));
          bottomCurves.Add(new Rhino.Geometry.LineCurve(min, minPoint));

          // When three pieces come back, the first and last are joined into one arc, so
          // outsideCurve and checkOutside are the two outline arcs between the crossings.
          var splittedCenter = centerCurve.Split(new double[] { maxPara, minPara });

          Rhino.Geometry.Curve outsideCurve, checkOutside;

          if (splittedCenter.Length > 2)
          {
            outsideCurve = Rhino.Geometry.Curve.JoinCurves(new List<Rhino.Geometry.Curve>()
                    { splittedCenter[0],splittedCenter[2] })[0];
          }
          else
          {
            outsideCurve = splittedCenter[0];
          }

          checkOutside = splittedCenter[1].DuplicateCurve();

          // The arc whose end point is higher closes the top region; the other closes the bottom
          // one.
          if (checkOutside.PointAtEnd.Y > outsideCurve.PointAtEnd.Y)
          {
            topCurves.Add(outsideCurve);
            bottomCurves.Add(checkOutside);
          }
          else
          {
            topCurves.Add(checkOutside);
            bottomCurves.Add(outsideCurve);
          }

          //Join the Boundary Curves and add them to the result
          var topBoundary = Rhino.Geometry.Curve.JoinCurves(topCurves);

          // A region is added only if its pieces join into exactly one curve.
          if (topBoundary.Length == 1)
          {
            liste.Add(CurveOperations.ConvertToClosedPolyline(topBoundary[0]));
          }

          var bottomBoundary = Rhino.Geometry.Curve.JoinCurves(bottomCurves);

          if (bottomBoundary.Length == 1)
          {
            liste.Add(CurveOperations.ConvertToClosedPolyline(bottomBoundary[0]));
          }
        }
      }

      return liste;
    }

    /// <summary>
    /// Keeps the lowest Min.Z of all boxes passed in, the first call setting it. Example: boxes
    /// with Min.Z 3, then 1, then 2 leave 1.
    /// </summary>
    public void UpdateMinZ(BoundingBox bb)
    {
      if (this.cachedMinZ == null)
      {
        this.cachedMinZ = bb.Min.Z;
      }
      else if (bb.Min.Z < this.cachedMinZ)
      {
        this.cachedMinZ = bb.Min.Z;
      }
    }

    /// <summary>
    /// Rotates a copy of the outline by angle radians about its bounding-box centre in the XY plane
    /// and returns the shorter side of the new axis-aligned box; the outline itself is left
    /// unchanged.
    /// </summary>
    private double RotateAndGetWidth(double angle)
    {
      var bb = this.ExternalCurve.GetBoundingBox(true);

      var center = bb.Center;

      //Rotate the Geometry and get the bounding Box in the same step
      var transform = Transform.Rotation(angle, Vector3d.ZAxis, center);

      var curve = this.ExternalCurve.DuplicateCurve();

      curve.Transform(transform);

      var bound = curve.GetBoundingBox(true);

      return
          (bound.Max.X - bound.Min.X) < (bound.Max.Y - bound.Min.Y) ?
          (bound.Max.X - bound.Min.X) : (bound.Max.Y - bound.Min.Y);
    }

    /// <summary>
    /// Smallest bounding-box side over the unrotated outline and any extra rotations chosen by
    /// Parameters.Orientation; orientation values without a case add no rotation. Example: a 10 by
    /// 4 rectangle gives 4 unrotated, and a quarter turn still gives 4.
    /// </summary>
    public double GetMinLengthOfTheObject()
    {
      double result = float.MaxValue;

      var BB = this.ExternalCurve.GetBoundingBox(true);
      var compare = BB.Max.X - BB.Min.X < BB.Max.Y - BB.Min.Y ? BB.Max.X - BB.Min.X : BB.Max.Y - BB.Min.Y;

      if (compare < result)
      {
        result = compare;
      }

      // Rotations tried: π/2 for 2 and 3, π/3 for 5, π/4 for 7, π/6 and π/3 for 11, π/8, π/4 and
      // 3π/8 for 23, and i·π/70 for i from 1 to 70 for 71.
      switch ((int)this.Parameters.Orientation)
      {
        case 2: //(wenn parallel)
        case 3://(orthogonal)
          compare = RotateAndGetWidth(Math.PI / 2);

          if (compare < result)
          {
            result = compare;
          }

          break;

        case 5://(3er)
          compare = RotateAndGetWidth(Math.PI / 3);

          if (compare < result)
          {
            result = compare;
          }

          break;

        case 7://(4er)
          for (int i = 1; i < 2; i++)
          {
            compare = RotateAndGetWidth((Math.PI / 4) * i);
            if (compare < result)
            {
              result = compare;
            }
          }

          break;

        case 11://(6er)
          for (int i = 1; i < 3; i++)
          {
            compare = RotateAndGetWidth((Math.PI / 6) * i);

            if (compare < result)
            {
              result = compare;
            }
          }

          break;

        case 23://(8er)
          for (int i = 1; i < 4; i++)
          {
            compare = RotateAndGetWidth((Math.PI / 8) * i);

            if (compare < result)
            {
              result = compare;
            }
          }

          break;

        case 71:
          for (int i = 1; i < 71; i++)
          {
            compare = RotateAndGetWidth((Math.PI / 70) * i);

            if (compare < result)
            {
              result = compare;
            }
          }

          break;
        default: break;
      }

      return result;
    }

    /// <summary>
    /// A part counts as usable only with a non-null outline that is both valid and closed.
    /// </summary>
    public bool IsValid()
    {
      if (this.externalCurveInternal == null) { return false; }

      return this.externalCurveInternal.IsValid ? this.externalCurveInternal.IsClosed : false;
    }

    /// <summary>
    /// Nests a single polyline as modelParts copies with fresh parameters, resetting the shared
    /// CellX counter before the batch and RowCount after a successful one. It returns false when
    /// the batch fails or leaves resultPointsList null or empty; otherwise the placements are in
    /// resultPointsList.
    /// </summary>
    internal static bool TryNestPolyline(
      Polyline exteriorPolyline, int modelParts, ref List<MObject> resultPointsList)
    {
      var closedPolyline = CurveOperations.IsBoundingBoxArea(exteriorPolyline, -1.0, 1E-3);
      var parameters = new RhinoNestObjectParameters();
      var nestingObject = NestingObject.CreateNestingObject(exteriorPolyline, modelParts, parameters, closedPolyline, true);
      ValuesRhinoNest.Values.CellX = 0;

      if (!Optimization.TryNestBatch(nestingObject, 1, ref resultPointsList, true))
      {
        return false;
      }

      ValuesRhinoNest.Values.RowCount = 0;

      if (resultPointsList == null || resultPointsList.Count == 0)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Smallest GetMinLengthOfTheObject over all items; double.MaxValue for an empty dictionary.
    /// </summary>
    internal static double GetMinimumObjectLength(Dictionary<int, RhinoNestObject> items)
    {
      var result = double.MaxValue;

      foreach (var item in items.Values)
      {
        var compare = item.GetMinLengthOfTheObject();

        if (result > compare)
        {
          result = compare;
        }
      }

      return result;
    }

    /// <summary>
    /// Smallest absolute outline area over all items, refreshing each item's Area field on the way;
    /// double.MaxValue for an empty dictionary.
    /// </summary>
    internal static double GetSmallestArea(Dictionary<int, RhinoNestObject> items)
    {
      var result = double.MaxValue;

      foreach (var item in items.Values)
      {
        item.ComputeArea();

        var compare = item.Area;

        if (result > compare)
        {
          result = compare;
        }
      }

      return result;
    }

    /// <summary>
    /// Rebuilds the shared list in ValuesRhinoNest.Values.Nesting from every item in order, nests
    /// the whole list in one compact batch and appends each result to the ConvertedNestingObject of
    /// its item. Lists filled by an earlier run are appended to rather than cleared.
    /// </summary>
    internal static bool NestObjects(List<RhinoNestObject> items)
    {
      ValuesRhinoNest.Values.Nesting = new NestingObject();
      var current = ValuesRhinoNest.Values.Nesting;

      foreach (var item in items)
      {
        var nestingObject = NestingObject.CreateBoundedObject(
          new Polyline(item.ExternalPolyline), item.Parameters, item.Id, item.IsOuterCurveValid);

        // Only the node after the object that CreateBoundedObject returns is linked in, after the
        // current tail, and it becomes the new tail; the list still starts with the fresh
        // NestingObject made above.
        current.Next = nestingObject.Next;
        current = nestingObject.Next;

        NestingObject.OptimizeLayout(current);

        // A part nested in pairs (criterion 12 or 14) gets a single copy with a negated Id after
        // it, as CreateNestingObject adds, so that an odd copy left over is still placed.
        if (current.Criterion > 10)
        {
          current.Next = NestingObject.Rotate(current, 0);
          current = current.Next;
          current.Id = -current.Id;
          // Example: the copy's criterion 12 becomes 6 and 14 becomes 8, and CellX counts every
          // copy added this way.
          current.Criterion -= 6;
          ValuesRhinoNest.Values.CellX++;
        }
      }

      var resultPointsList = new List<MObject>();

      // A result's Side is the part's id; its absolute value finds the part in items. Side 0 is
      // skipped. A batch that fails (cancelled by the user) is reported as false.
      var nested = Optimization.TryNestBatchCompact(ValuesRhinoNest.Values.Nesting, ref resultPointsList);
      if (nested)
      {
        foreach (var result in resultPointsList)
        {
          int index = result.Side;

          if (index < 0)
          {
            index = -index;
          }

          if (index > 0)
          {
            var item = items.Find(i => i.Id == index);

            // The list is created on an item's first result and extended by each further one, so a
            // part placed several times collects several results.
            if (item.ConvertedNestingObject == null)
            {
              item.ConvertedNestingObject = new List<MObject>();
            }

            item.ConvertedNestingObject.Add(result);
          }
        }
      }

      return nested;
    }

    /// <summary>
    ///   Creates the <see cref="Items.RhinoNestObject"/> instances from the collection of <see cref="RhinoObject"/> instances.
    /// </summary>
    /// <param name="rhinoObjects">
    ///   Collection of <see cref="RhinoObject"/> instances defining the shape of the object that needs to be created.
    /// </param>
    /// <param name="nestingObject">
    ///   Out object of this method; represents the object created.
    /// </param>
    /// <param name="objectIds">
    ///   Out object of this method; represents the list of object unique IDs that underlie this object.
    /// </param>
    /// <returns>
    ///   <code>true</code> for success, <code>false</code> for failure.
    /// </returns>
    internal static bool TryCreateFromRhinoObjects(
      IEnumerable<RhinoObject> rhinoObjects, out RhinoNestObject nestingObject, out List<Guid> objectIds)
    {
      nestingObject = null;
      objectIds = new List<Guid>();

      var exteriorCurves = new List<Curve>();

      var curvesEnumerator = rhinoObjects.GetEnumerator();
      var memoryContainedGeometry = new List<GeometryBase>();

      // Each object's id and geometry are recorded before exploding, so an object that cannot be
      // exploded still appears in objectIds and the contained geometry but adds no outline
      // candidate.
      while (curvesEnumerator.MoveNext())
      {
        var nextRhinoObject = curvesEnumerator.Current;

        objectIds.Add(nextRhinoObject.Id);
        memoryContainedGeometry.Add(nextRhinoObject.Geometry);

        List<Curve> crvs;
        bool isValid;
        if (!CurveConversion.TryExplodeToCurves(nextRhinoObject.Geometry, out crvs, out isValid))
        {
          continue;
        }

        // Exploded curves join the contained geometry only when reported valid, yet the closed
        // ones are outline candidates either way.
        if (isValid)
        {
          memoryContainedGeometry.AddRange(crvs);
        }

        exteriorCurves.AddRange(crvs.Where(g => g.IsClosed));
      }

      if (exteriorCurves.Count > 0)
      {
        Curve exteriorCurve;
        // A part is created only when an outer curve is found among the closed candidates; the
        // parameterless constructor gives it Id 0 and the default parameters.
        if (CurveConversion.TryGetOuterCurve(exteriorCurves, out exteriorCurve))
        {
          nestingObject = new RhinoNestObject();
          nestingObject.ContainedGeometry = memoryContainedGeometry;
          nestingObject.ExternalCurve = exteriorCurve;
        }
      }

      return (nestingObject != null);
    }

    internal void ComputeArea()
    {
      var areaProperties = AreaMassProperties.Compute(ExternalCurve);

      // Taking the absolute value makes the area independent of the outline's orientation.
      Area = Math.Abs(areaProperties.Area);
    }

    /// <summary>
    ///   Runs the nesting of the <see cref="ExternalPolyline"/> and stores the result in
    ///   <see cref="ConvertedNestingObject"/>.
    /// </summary>
    /// <returns>
    ///   <code>true</code> in case the nesting produced a result,
    ///   <code>false</code> otherwise.
    /// </returns>
    internal bool TryComputeNesting()
    {
      // Nests this part alone, from a copy of its cached polyline and its own parameters; on
      // success ConvertedNestingObject is replaced by the results, and on failure the previous
      // results stay.
      if (this.externalCurveInternal == null) { return false; }

      var nestingObject = NestingObject.CreateNestingObject(new Polyline(ExternalPolyline), id, Parameters, IsOuterCurveValid, false);

      var resultPointsList = new List<MObject>();

      // A part with a paired copy linked after it takes a second slot.
      if (!Optimization.TryNestBatch(nestingObject, nestingObject.Next.Next == null ? 1 : 2, ref resultPointsList, false))
      {
        return false;
      }

      if (resultPointsList == null || resultPointsList.Count == 0) { return false; }

      convertedNestingObject = resultPointsList;

      return true;
    }

    internal void AddContainedGeometryFrom(RhinoNestObject other)
    {
      // Appends the other part's geometry references; the geometry objects become shared by both
      // parts.
      ContainedGeometry.AddRange(other.ContainedGeometry);
    }
  }
}
