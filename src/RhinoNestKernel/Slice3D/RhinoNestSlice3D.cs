/*
 * Cuts each input mesh or Brep into horizontal layers spaced Parameters.Distance apart and returns
 * one list of curves or solids per layer. Compute checks the parameters, then hands each geometry
 * to the two-argument run, which steps a height up through the bounding box and reports progress.
 * For each height, the three-argument run intersects the object with a plane, joins and merges the
 * section curves, and can fold in sections from higher planes. It then keeps those curves or
 * extrudes them into solids. CancelPending is shared by both loops and checked before each
 * geometry and each layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;

namespace RhinoNestKernel.Slice3D
{
    public class RhinoNestSlice3D
    {
        public event EventHandler<ProgressChangedEventArgs> OnProgressChanged;

        /// <summary>
        /// Total number of outline curves kept across all layers. When CreateSolid is set it still
        /// counts curves, not the Breps added to the output.
        /// </summary>
        public int OutPutElements { get; private set; }
        public bool CancelPending { get; private set; }
        public List<Rhino.Geometry.GeometryBase> InputGeometry { get; private set; }
        /// <summary>
        /// Nested as geometry, then layer, then elements of that layer.
        /// </summary>
        public List<List<List<Rhino.Geometry.GeometryBase>>> OutputGeometry { get; private set; }

        public Slice3DParameters Parameters { get; set; }

        public RhinoNestSlice3D()
        {
            InputGeometry = new List<Rhino.Geometry.GeometryBase>();
        }

        public void ResetGeometry()
        {
            InputGeometry.Clear();
        }

        public void AddGeometry(IEnumerable<Rhino.Geometry.Mesh> meshes)
        {
            InputGeometry.AddRange(meshes);
        }

        public void AddGeometry(IEnumerable<Rhino.Geometry.Brep> breps)
        {
            InputGeometry.AddRange(breps);
        }

        /// <summary>
        /// Returns false on invalid parameters or cancellation. OutputGeometry is replaced only
        /// after validation passes, so a rejected call leaves the previous result in place.
        /// </summary>
        public bool Compute()
        {
            OutPutElements = 0;
            // Cleared here, so a Cancel issued before Compute has no effect.
            CancelPending = false;


            if (!validParameters())
                return false;

            OutputGeometry = new List<List<List<Rhino.Geometry.GeometryBase>>>();

            foreach (var geometry in InputGeometry)
            {
                if (CancelPending)
                    return false;

                if (!run(geometry, out var outputElement))
                    continue;

                OutputGeometry.Add(outputElement);
            }

            return true;
        }

        public void Cancel()
        {
            CancelPending = true;
        }

        /// <summary>
        /// Tries the Brep form first, so any geometry convertible to a Brep is cut as a Brep, and
        /// only other meshes use MeshPlane. Returns false when the plane misses the object.
        /// </summary>
        private static bool getOutline(Rhino.Geometry.GeometryBase geometry, Rhino.Geometry.Plane posPlane, out Rhino.Geometry.Curve[] outline)
        {
            outline = null;

            if (geometry.HasBrepForm)
            {
                // Tolerance comes from the active document, so a document must be open.
                if (!Rhino.Geometry.Intersect.Intersection.BrepPlane(Rhino.Geometry.Brep.TryConvertBrep(geometry), posPlane, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out outline, out var points))
                    return false;
            }
            else if (geometry is Rhino.Geometry.Mesh)
            {
                var plines = Rhino.Geometry.Intersect.Intersection.MeshPlane(geometry as Rhino.Geometry.Mesh, posPlane);

                if (plines == null || !plines.Any())
                    return false;

                outline = plines.Select(s => s.ToNurbsCurve()).OfType<Rhino.Geometry.Curve>().ToArray();
            }
            else
                return false;

            outline = Rhino.Geometry.Curve.JoinCurves(outline);
            var cop = new CurveMerger(outline);
            cop.Merge();
            outline = cop.MergedCurves.ToArray();

            return outline != null && outline.Any();
        }

        /// <summary>
        /// The cutting plane is parallel to world XY at the given Z.
        /// </summary>
        private bool run(Rhino.Geometry.GeometryBase inputObject, double height, out List<Rhino.Geometry.GeometryBase> page)
        {
            page = new List<Rhino.Geometry.GeometryBase>();

            Rhino.Geometry.Plane basePlane = new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, height), Rhino.Geometry.Vector3d.XAxis, Rhino.Geometry.Vector3d.YAxis);
            if (!getOutline(inputObject, basePlane, out var outline) || outline == null || !outline.Any())
                return false;

            var cop = new CurveMerger(outline);
            cop.Merge();
            outline = cop.MergedCurves.ToArray();

            // TopAndBottom projects the section at height + Distance, and with
            // IntermediateSections also the one at height + Distance / 2, down onto the base plane
            // so all contours land in one footprint.
            if (Parameters.TopAndBottom)
            {
                var outlineSegments = new List<Rhino.Geometry.Curve>(outline);

                #region outline 2
                if (getOutline(inputObject, new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, height + Parameters.Distance), Rhino.Geometry.Vector3d.XAxis, Rhino.Geometry.Vector3d.YAxis), out var outline2) && outline2 != null)
                {
                    for (int i = 0; i < outline2.Length; i++)
                    {
                        var o = outline2[i];
                        o.Transform(Rhino.Geometry.Transform.PlaneToPlane(new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, height + Parameters.Distance), Rhino.Geometry.Vector3d.XAxis, Rhino.Geometry.Vector3d.YAxis), basePlane));
                        outlineSegments.Add(o);
                    }
                }
                #endregion

                #region outline 3
                if (Parameters.IntermediateSections && getOutline(inputObject, new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, height + Parameters.Distance / 2), Rhino.Geometry.Vector3d.XAxis, Rhino.Geometry.Vector3d.YAxis), out var outline3) && outline3 != null)
                {
                    for (int i = 0; i < outline3.Length; i++)
                    {
                        var o = outline3[i];
                        o.Transform(Rhino.Geometry.Transform.PlaneToPlane(new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, height + Parameters.Distance / 2), Rhino.Geometry.Vector3d.XAxis, Rhino.Geometry.Vector3d.YAxis), basePlane));

                        outlineSegments.Add(o);
                    }
                }
                #endregion

                // Only the first nesting group is kept. If grouping yields nothing, outline stays
                // as the base section alone.
                var outlodic = CurveConversion.GroupCurvesByNesting(outlineSegments);
                if (outlodic.Any())
                {
                    cop = new CurveMerger(outlodic[0]);
                    cop.Merge();
                    outline = cop.MergedCurves.ToArray();

                }
            }

            if (Parameters.CreateSolid && outline.Any())
            {
                // Makes every closed curve counterclockwise in world XY before extrusion.
                foreach (var o in outline)
                    if (o.IsClosed && o.ClosedCurveOrientation(Rhino.Geometry.Plane.WorldXY) == Rhino.Geometry.CurveOrientation.Clockwise)
                        o.Reverse();

                foreach (var o in outline)
                {
                    // Extrudes upward by one Distance, so the solid spans from height to height +
                    // Distance.
                    var extrude = Rhino.Geometry.Surface.CreateExtrusion(o, new Rhino.Geometry.Vector3d(0, 0, Parameters.Distance))?.ToBrep();
                    if (extrude == null)
                        extrude = Rhino.Geometry.Surface.CreateExtrusion(o, new Rhino.Geometry.Vector3d(0, 0, Parameters.Distance))?.ToBrep();

                    if (extrude != null)
                    {
                        if (!extrude.IsSolid)
                        {
                            // An open extrusion is capped. If capping returns null, the open Brep
                            // is kept.
                            var capped = extrude.CapPlanarHoles(0.001);
                            if (capped != null)
                                extrude = capped;
                        }

                        page.Add(extrude);
                    }
                }
            }
            else
                page.AddRange(outline);

            OutPutElements += outline.Length;

            return true;
        }

        /// <summary>
        /// Heights start one Distance above the bottom of the box and stop before its top. For Z
        /// from 0 to 10 with Distance 3, the layers are at 3, 6 and 9. Z 0 is never cut.
        /// </summary>
        private bool run(Rhino.Geometry.GeometryBase inputObject, out List<List<Rhino.Geometry.GeometryBase>> page)
        {
            page = new List<List<Rhino.Geometry.GeometryBase>>();

            var bbox = inputObject.GetBoundingBox(true);

            var cHeight = bbox.Min.Z + Parameters.Distance;
            var totalHeight = bbox.Max.Z - bbox.Min.Z;

            var totalSteps = totalHeight / Parameters.Distance;

            // This geometry's starting share of overall progress, e.g. the second of four inputs
            // gives 25.
            var offHeight = (double)InputGeometry.IndexOf(inputObject) / InputGeometry.Count * 100;

            for (int i = 1; cHeight < bbox.Max.Z; i++)
            {
                if (CancelPending)
                    return false;

                // Example: with totalSteps 4 and i 2, 50 is divided by 4 inputs to give 12.5, then
                // 25 is added, so 37 is reported.
                var progress = (double)i / totalSteps * 100;
                // Scaling the "full" within the current geometry progress (calculated above)
                progress /= InputGeometry.Count;
                progress += offHeight;

                OnProgressChanged?.Invoke(this, new ProgressChangedEventArgs() { Progress = (int)progress });

                // A layer with no section is logged and skipped, so list positions do not map
                // directly to heights.
                if (run(inputObject, cHeight, out var page1))
                    page.Add(page1);
                else
                    Rhino.RhinoApp.WriteLine(Language.DataCollectionIssue);

                cHeight += Parameters.Distance;
            }

            return true;
        }

        private bool validParameters()
        {
            if (InputGeometry == null || !InputGeometry.Any())
                return false;

            if (Parameters == null)
                return false;

            // A zero or negative Distance would stop cHeight from rising, so the layer loop would
            // never end.
            if (Parameters.Distance <= 0)
                return false;

            return true;
        }
    }
}
