/*
 * Lays profile curves and their source geometry out in a row along the X axis on the WorldXY
 * plane, recording the transform that moved each object. Input arrives either as document ids,
 * which SetObjectIds groups into RhinoNestObject profiles before handing the geometry to
 * SetObjects, or as geometry passed straight to SetObjects, which derives the curves. Compute then
 * takes each curve in order and, in sequence, lays it flat, optionally rotates it with
 * GetOptimalPlane, places it after the previous item, drops its geometry onto Z = 0 and optionally
 * flips it. Outputs are rebuilt on every Compute call, and GetTransformedGeometry reapplies the
 * stored transforms to the inputs. Progress is reported through an event, and Cancel sets a flag
 * that Compute checks before each item.
 */
using App.Rendering;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using RhinoNestKernel.Curves;
using RhinoNestKernel.Kernel.Items;
using RhinoNestKernel.Slice3D;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoNestKernel.Remap
{
    public class RhinoNestRemap
    {
        #region Properties

        /// <summary>
        /// Profiles found by the group sort; entry i pairs with input index i, which Compute relies
        /// on when it collects contained parts.
        /// </summary>
        public List<RhinoNestKernel.Kernel.Items.RhinoNestObject> ListObjects;

        /// <summary>
        /// Raised by Compute before each item, with progress as a whole percentage.
        /// </summary>
        private EventHandler<ProgressChangedEventArgs> _ProgressChanged;
        public event EventHandler<ProgressChangedEventArgs> OnProgressChanged
        {
            add { _ProgressChanged += value; }
            remove { _ProgressChanged -= value; }
        }

        private MinimizeCrtirion _Criterion;
        public MinimizeCrtirion Criterion
        {
            get { return _Criterion; }
            set { _Criterion = value; }
        }
        private bool _NegativeZ = false;
        public bool NegativeZ
        {
            get { return _NegativeZ; }
            set { _NegativeZ = value; }
        }
        /// <summary>
        /// Cleared to null by SetCurvesandGeometry once it has consumed the ids.
        /// </summary>
        private List<Guid> inputIds = null;
        public List<Guid> InputIds
        {
            get { return inputIds; }
            private set { inputIds = value; }
        }
        private List<Curve> _InputCurves = null;
        public List<Curve> InputCurves
        {
            get { return _InputCurves; }
            private set { _InputCurves = value; }
        }
        private List<GeometryBase> _InputGeometry = null;
        public List<GeometryBase> InputGeometry
        {
            get { return _InputGeometry; }
            private set { _InputGeometry = value; }
        }
        /// <summary>
        /// One flag per input curve, read as Flip[i] in Compute; the setter is private, but callers
        /// can still change the elements.
        /// </summary>
        private bool[] _Flip = null;
        public bool[] Flip
        {
            get { return _Flip; }
            private set { _Flip = value; }
        }

        /// <summary>
        /// One entry per input curve, including identity for null curves, so it stays index-aligned
        /// with InputGeometry for GetTransformedGeometry.
        /// </summary>
        private List<Transform> _OutPutTransforms = null;
        public List<Transform> OutPutTransforms
        {
            get { return _OutPutTransforms; }
            private set { _OutPutTransforms = value; }
        }
        /// <summary>
        /// Only items that carry contained parts add an entry, so indexes here do not follow input
        /// indexes.
        /// </summary>
        private List<List<Transform>> _OutPutTransformsSubObjects = null;
        public List<List<Transform>> OutPutTransformsSubObjects
        {
            get { return _OutPutTransformsSubObjects; }
            private set { _OutPutTransformsSubObjects = value; }
        }

        /// <summary>
        /// Null curves add no entry here, so this list can be shorter than OutPutTransforms.
        /// </summary>
        private List<GeometryBase> _OutPutObjects = null;
        public List<GeometryBase> OutPutObjects
        {
            get { return _OutPutObjects; }
            private set { _OutPutObjects = value; }
        }
        private List<List<GeometryBase>> _OutPutSubObjects = null;
        public List<List<GeometryBase>> OutPutSubObjects
        {
            get { return _OutPutSubObjects; }
            private set { _OutPutSubObjects = value; }
        }

        private List<Curve> _OutputCurves = null;
        public List<Curve> OutputCurves
        {
            get { return _OutputCurves; }
            private set { _OutputCurves = value; }
        }

        private bool _CancelPending = false;
        public bool CancelPending
        {
            get { return _CancelPending; }
            private set { _CancelPending = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the objects to be nested by their Guids
        /// </summary>
        /// <param name="inputIds">Ids of the objects to be nested</param>
        public void SetObjectIds(List<Guid> inputIds)
        {
            InputIds = inputIds;
            InputGeometry = new List<GeometryBase>();
            // A missing id yields a null entry, keeping positions aligned with the ids.
            foreach (Guid guid in InputIds)
            {
                RhinoObject rhObject = RhinoDoc.ActiveDoc.Objects.Find(guid);
                InputGeometry.Add(rhObject?.Geometry);
            }
            // The group sort runs first, and SetObjects then rebuilds InputCurves from the
            // geometry it produced.
            SetCurvesandGeometry();
            SetObjects(InputGeometry);
        }

        /// <summary>
        /// Sets the objects to be nested
        /// </summary>
        /// <param name="inputGeometry">The objects to be nested</param>
        public void SetObjects(List<GeometryBase> inputGeometry)
        {
            // The list is copied so later changes to the caller's list do not reach the layout;
            // null becomes an empty list.
            InputGeometry = new List<GeometryBase>(inputGeometry ?? new List<GeometryBase>());

            Curve[] rhinoCurves;
            bool skip = CurveConversion.TryConvertToCurves(InputGeometry, out rhinoCurves);

            // Curves are taken from the conversion output even when it reports failure.
            InputCurves = rhinoCurves.ToList();
            // Set the flip array
            if (Flip == null || Flip.Count() != InputCurves.Count) Flip = new bool[InputCurves.Count];
        }

        /// <summary>
        /// Sets the nestable curves and geometry
        /// </summary>
        public void SetCurvesandGeometry()
        {
            // Sort the profiles and extract the nestable curves and objects for remapping
            ListObjects = new List<RhinoNestObject>();
            // Without ids, ListObjects stays empty and InputCurves ends up empty, so this method
            // only has effect right after ids are assigned.
            if (InputIds != null)
            {
                GroupSorter sorter = new GroupSorter(InputIds);
                // ids is the same list as InputIds, so removing used ids also edits the list
                // passed to SetObjectIds.
                List<Guid> ids = InputIds;
                bool isContained = sorter.SortGroups();

                ListObjects.AddRange(sorter.GroupObjects);
                // Grouped profiles come first as their outer curves; ungrouped objects are
                // appended after them in id order.
                List<GeometryBase> geometry = ListObjects.Select(c => (GeometryBase)c.ExternalCurve).ToList();
                Curve[] rhinoCurves;
                for (int i = 0; i < ids.Count; i++)
                {
                    Guid guid = ids[i];
                    if (!sorter.UsedGuids.Contains(guid))
                    {
                        geometry.Add(RhinoDoc.ActiveDoc.Objects.Find(guid)?.Geometry);
                    }
                    else
                    {
                        bool removed = ids.Remove(guid);
                        // Stepping i back keeps the loop on the id that shifted into the removed
                        // slot.
                        i--;
                    }
                }
                bool skip = CurveConversion.TryConvertToCurves(geometry, out rhinoCurves);
                InputGeometry = geometry;
            }
            List<Curve> curves = ListObjects.Select(c => c.ExternalCurve.DuplicateCurve()).ToList();
            InputCurves = curves;
            InputIds = null;
            // Set the flip array
            if (Flip == null || Flip.Count() != InputCurves.Count) Flip = new bool[InputCurves.Count];
        }

        /// <summary>
        /// Performs the nesting
        /// </summary>
        /// <returns>True if nesting is successful</returns>
        public bool Compute()
        {
            // Clears any cancel request left from before this run.
            CancelPending = false;
            // Setup the outputs
            OutPutTransforms = new List<Transform>();
            OutputCurves = new List<Curve>();
            OutPutObjects = new List<GeometryBase>();
            OutPutSubObjects = new List<List<GeometryBase>>();
            OutPutTransformsSubObjects = new List<List<Transform>>();
            // Check the object lists
            if (InputCurves == null || !InputCurves.Any()) return false;
            if (InputGeometry == null || !InputGeometry.Any()) return false;
            // Check the counts
            if (InputCurves.Count != InputGeometry.Count) return false;
            // Accumulator for the x distance between shapes
            double accumulatedShift = 0;
            // Outputs already added remain in place if a cancel request ends the loop early.
            for (int i = 0; i < InputCurves.Count; i++)
            {
                // Check for cancelation
                if (CancelPending)
                {
                    CancelPending = false;
                    return false;
                }
                // Progress Indicator
                double percent = (((double)i / (double)InputCurves.Count) * 100);
                _ProgressChanged?.Invoke(this, new ProgressChangedEventArgs() { Progress = (int)percent });
                Curve curve = InputCurves[i];
                if (curve == null)
                {
                    // Identity keeps the transform list aligned, and accumulatedShift is not
                    // advanced for this item.
                    OutPutTransforms.Add(Transform.Identity);
                    OutputCurves.Add(null);
                    continue;
                }
                Curve workingCurve = curve.DuplicateCurve();
                Plane curvePlane;
                // For a non-planar curve, the plane is fitted through the points at the domain
                // start, quarter and midpoint.
                if (!workingCurve.TryGetPlane(out curvePlane))
                {
                    Point3d p0 = workingCurve.PointAt(workingCurve.Domain.Min);
                    Point3d p1 = workingCurve.PointAt((workingCurve.Domain.Min + workingCurve.Domain.Mid) / 2);
                    Point3d p2 = workingCurve.PointAt(workingCurve.Domain.Mid);
                    curvePlane = new Plane(p0, p1, p2);
                }
                // Lays the curve flat on WorldXY before any measuring.
                Transform trans0 = Transform.PlaneToPlane(curvePlane, Plane.WorldXY);
                bool calcTrans0 = workingCurve.Transform(trans0);
                Transform trans00 = Transform.Identity;
                // The None criterion keeps the curve as it was laid on WorldXY. X and Y search for
                // the rotation with the smallest width or height.
                if (Criterion != MinimizeCrtirion.None)
                {
                    // Any criterion other than None or X minimizes the Y extent.
                    Plane optimal = GetOptimalPlane(workingCurve, Criterion == MinimizeCrtirion.X);
                    trans00 = Transform.PlaneToPlane(Plane.WorldXY, optimal);
                    bool calcTrans00 = workingCurve.Transform(trans00);
                }
                BoundingBox bbox = workingCurve.GetBoundingBox(true);
                // Example: a box from (2,3) to (7,5) moves by (-2,-3) and then 2 further down in
                // Y, ending at X 0..5 and Y -2..0, with its top edge on the X axis.
                Vector3d trans1Direction = new Vector3d(-bbox.Min);
                trans1Direction.Y = trans1Direction.Y - (bbox.Max.Y - bbox.Min.Y);
                Transform trans1 = Transform.Translation(trans1Direction);
                bool calcTrans1 = workingCurve.Transform(trans1);
                // Measured from the box before the move: the item's width minus the current shift,
                // used below to size the gap.
                double deltaY = Math.Abs(bbox.Max.X - bbox.Min.X - accumulatedShift);
                Transform trans2 = Transform.Translation(Vector3d.XAxis * accumulatedShift);
                bool calcTrans2 = workingCurve.Transform(trans2);
                Transform composite = trans2 * trans1 * trans00 * trans0;
                GeometryBase gb = InputGeometry[i].Duplicate();
                bool calcComposite = gb.Transform(composite);
                gb = gb.Duplicate();
                // From here on, bbox describes the moved geometry rather than the curve.
                bbox = gb.GetBoundingBox(true);
                // NegativeZ puts the geometry's top on Z = 0; otherwise its bottom sits on Z = 0.
                double offsetz = NegativeZ ? -bbox.Max.Z : -bbox.Min.Z;
                Transform zTrans = Transform.Translation(Vector3d.ZAxis * offsetz);
                gb.Transform(zTrans);
                // Keeps the box in step with the dropped geometry; the flip centre and the next
                // shift are read from it.
                bool finalTransform = bbox.Transform(zTrans);
                List<GeometryBase> remainingObjects = new List<GeometryBase>();
                List<Curve> containedCurves;
                // Parts are only collected for the profiles that come from a group. Index 0 of
                // ContainedCurves is skipped, and the rest count as holes or inner parts.
                if (i < ListObjects?.Count)
                {
                    containedCurves = ListObjects[i].ContainedCurves.ToList().Cast<Curve>().ToList();
                    for (int j = 1; j < containedCurves.Count; j++)
                    {
                        remainingObjects.Add(containedCurves[j].DuplicateCurve());
                    }
                }
                BoundingBox[] containedBoxes = new BoundingBox[remainingObjects.Count];
                Transform[] containedTransforms = new Transform[remainingObjects.Count];
                for (int j = 0; j < remainingObjects.Count; j++)
                {
                    // Parts receive the profile's layout transform without its Z drop, because
                    // each part drops by its own box below.
                    containedTransforms[j] = composite;
                    bool calcCompositeJ = remainingObjects[j].Transform(containedTransforms[j]);
                    remainingObjects[j] = remainingObjects[j].Duplicate();
                    containedBoxes[j] = remainingObjects[j].GetBoundingBox(true);
                }
                Transform[] containedOffsets = new Transform[remainingObjects.Count];
                for (int j = 0; j < remainingObjects.Count; j++)
                {
                    containedOffsets[j] = Transform.Translation(Vector3d.ZAxis * (NegativeZ ? -containedBoxes[j].Max.Z : -containedBoxes[j].Min.Z));
                    remainingObjects[j].Transform(containedOffsets[j]);
                    containedBoxes[j].Transform(containedOffsets[j]);
                    containedTransforms[j] = containedOffsets[j] * containedTransforms[j];
                }
                // The stored transform now matches the output geometry's full movement.
                composite = zTrans * composite;
                if (Flip[i])
                {
                    // Rotating half a turn about X through the box centre mirrors Y and Z in
                    // place, so the object keeps the same X range and Z range.
                    Transform flipIt = Transform.Rotation(Math.PI, Vector3d.XAxis, bbox.Center);
                    gb.Transform(flipIt);
                    workingCurve.Rotate(Math.PI, Vector3d.XAxis, new Point3d(bbox.Center.X, bbox.Center.Y, 0));
                    // Once flipped, the stored transform has to include the Z drop and the flip,
                    // because the output geometry received both.
                    composite = flipIt * zTrans * trans2 * trans1 * trans00 * trans0;
                    if (remainingObjects.Count > 0)
                    {
                        Transform[] rftransforms = new Transform[remainingObjects.Count];
                        for (int j = 0; j < remainingObjects.Count; j++)
                        {
                            // Each part is flipped about the profile's centre line, so it keeps its
                            // place in the flipped profile, at the height of its own box centre.
                            rftransforms[j] = Transform.Rotation(Math.PI, Vector3d.XAxis, new Point3d(bbox.Center.X, bbox.Center.Y, containedBoxes[j].Center.Z));
                            bool transform = remainingObjects[j].Transform(rftransforms[j]);
                            containedTransforms[j] = rftransforms[j] * containedOffsets[j] * trans2 * trans1 * trans00 * trans0;
                        }
                    }
                }
                // Next start is the geometry's right edge plus a gap of deltaY/100; for example,
                // widths 10 then 4 give shifts 0, then 10.1, then about 14.16.
                accumulatedShift = bbox.Max.X + deltaY / 100;
                OutPutTransforms.Add(composite);
                OutputCurves.Add(workingCurve);
                OutPutObjects.Add(gb);
                if (remainingObjects.Count != 0)
                {
                    OutPutTransformsSubObjects.Add(containedTransforms.ToList());
                    OutPutSubObjects.Add(remainingObjects);
                }
            }
            // Only non-empty part lists are ever added, so this checks whether any item had parts.
            if (!OutPutSubObjects.Any(c => c.Count > 0))
            {
                OutPutSubObjects = null;
                OutPutTransformsSubObjects = null;
            }
            return true;
        }

        /// <summary>
        /// Cancels the nesting
        /// </summary>
        public void Cancel()
        {
            // Takes effect only when Compute reaches the check at the start of its next item.
            CancelPending = true;
        }

        /// <summary>
        /// Gets the transformed objects from the nesting
        /// </summary>
        /// <returns>List of transformed GeometryBase</returns>
        public List<GeometryBase> GetTransformedGeometry()
        {
            List<GeometryBase> transformedGeometry = new List<GeometryBase>();
            if (InputGeometry == null) return transformedGeometry;
            // Transforms must pair one-to-one with inputs; otherwise an empty list is returned.
            if (OutPutTransforms == null || InputGeometry.Count != OutPutTransforms.Count) return transformedGeometry;
            for (int i = 0; i < OutPutTransforms.Count; i++)
            {
                Transform t = OutPutTransforms[i];
                GeometryBase g = InputGeometry[i];
                // Null inputs are skipped, so the result can be shorter than InputGeometry.
                if (g == null) continue;
                GeometryBase dupe = g.Duplicate();
                bool transform = dupe.Transform(t);
                transformedGeometry.Add(dupe);
            }
            return transformedGeometry;
        }

        /// <summary>
        /// Gets a plane that minimizes on a specified criterion
        /// </summary>
        /// <param name="crv">Profile to test</param>
        /// <param name="minimizingX">If true - criterion is minimizing extents in X</param>
        /// <returns>Plane at the rotation with the minimum X or Y extents</returns>
        private static Plane GetOptimalPlane(Curve crv, bool minimizingX)
        {
            if (crv == null)
                return Plane.Unset;
            // Get an in memory duplicate curve so no side effects
            Curve dupe = crv.DuplicateCurve();
            // Start at the initial rotation
            double currentRotation = 0;
            double minRotation = 0;
            Point3d centroid = dupe.GetBoundingBox(false).Center;
            // Track the run min criterion
            double minCriterion = double.MaxValue;
            // Sweep the profile through a full turn in 0.25 degree steps
            // and check the extents each tick for the minimum criterion
            while (currentRotation < Math.PI * 2)
            {
                // The angle step is a quarter degree, about the bounding-box centre, in the XY
                // plane.
                dupe.Rotate(0.0043633231299858239, Plane.WorldXY.Normal, centroid);
                BoundingBox bbox = dupe.GetBoundingBox(false);
                double check = minimizingX ? bbox.Max.X - bbox.Min.X : bbox.Max.Y - bbox.Min.Y;
                // Strict comparison keeps the earliest rotation when extents tie.
                if (check < minCriterion)
                {
                    minCriterion = check;
                    minRotation = currentRotation;
                }
                currentRotation += 0.0043633231299858239;
            }
            // Set the plane where the profile should be
            Plane PP = new Plane(centroid, Vector3d.XAxis, Vector3d.YAxis);
            // The plane turns by the chosen angle about the same centre the sweep used.
            bool rotate0 = PP.Rotate(minRotation, Plane.WorldXY.Normal, centroid);
            // The sweep left the duplicate a full turn on; it is turned back to the chosen rotation
            dupe.Rotate(minRotation - currentRotation, Plane.WorldXY.Normal, centroid);
            // Line up the curve to the XY plane
            BoundingBox b = dupe.GetBoundingBox(false);
            // Three probe points on the box's left edge (bottom, middle, top) are projected onto
            // the curve.
            Point3d p0 = new Point3d(b.Min);
            Point3d p1 = new Point3d(b.Min.X, (b.Min.Y + b.Max.Y) / 2, b.Min.Z);
            Point3d p2 = new Point3d(b.Min.X, b.Max.Y, b.Min.Z);
            bool calc0 = dupe.ClosestPoint(p0, out double t0);
            bool calc1 = dupe.ClosestPoint(p1, out double t1);
            bool calc2 = dupe.ClosestPoint(p2, out double t2);
            p0 = dupe.PointAt(t0);
            p1 = dupe.PointAt(t1);
            p2 = dupe.PointAt(t2);
            // A bend under twice the document angle tolerance means the curve has a straight side
            // along the left edge, so that side is squared to the Y axis.
            if (Vector3d.VectorAngle(p0 - p1, p1 - p2) < RhinoDoc.ActiveDoc.ModelAngleToleranceRadians * 2)
            {
                Vector3d v = p0 - p2;
                v.Unitize();
                // Signed angle from world Y to the edge; both the plane and the duplicate are
                // turned back by it about p0.
                double rotation = Vector3d.VectorAngle(Vector3d.YAxis, v, Plane.WorldXY);
                p0.Transform(Transform.Rotation(-rotation, Plane.WorldXY.Normal, p0));
                dupe.Transform(Transform.Rotation(-rotation, Plane.WorldXY.Normal, p0));
                bool rotatePP = PP.Rotate(-rotation, Plane.WorldXY.Normal, p0);
                // This shift is later cancelled for the curve's position, because Compute moves it
                // by its own box minimum afterward.
                bool translate = PP.Translate(new Vector3d(-p0.X, -p0.Y, 0));
                bool moveDupe = dupe.Translate(new Vector3d(-p0.X, -p0.Y, 0));
            }
            return PP;
        }

        #endregion Methods
    }
}
