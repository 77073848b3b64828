using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using App.Rendering;
using RhinoNestKernel.Kernel.Items;
using RhinoNestKernel.Kernel.Nesting;
using RhinoNestKernel.Nesting;

namespace RhinoNestKernel.Kernel.Sheet
{
    /// <summary>
    /// Hold the data for a sheet
    /// </summary>
    public class RhinoNestSheet
    {
        private Polyline _originalCurvePolyline;
        private List<Curve> _permanentFixedObj;
        private List<Polyline> _permanentFixedObjPolyLine;
        private BoundingBox _sheetBox;
        private Color _color;
        private string _comments;
        private Curve _originalCurve;
        private double _panelThickness;
        private UnitSystem _sheetUnits;
        private string _sheetUnitsAbbreviation;

        /// <summary>
        /// Construct a new sheet with default, internal values
        /// </summary>
        /// <param name="unitSystem">Sheet UnitSystem</param>
        public RhinoNestSheet(UnitSystem unitSystem = UnitSystem.None)
        {
            SetRhinoNestSheet(unitSystem);
        }

        /// <summary>
        /// Construct a new sheet based on width and height
        /// </summary>
        /// <param name="width">Sheet width</param>
        /// <param name="height">Sheet height</param>
        /// <param name="unitSystem">Sheet UnitSystem</param>
        public RhinoNestSheet(double width, double height, UnitSystem unitSystem = UnitSystem.None)
            : this(new Rectangle3d(Plane.WorldXY, width, height).ToNurbsCurve(), unitSystem)
        {
        }

        /// <summary>
        /// Construct a new sheet based on start point and height
        /// </summary>
        /// <param name="startPt">Start point</param>
        /// <param name="width">Sheet width</param>
        /// <param name="height">Sheet height</param>
        /// <param name="unitSystem">Sheet UnitSystem</param>
        public RhinoNestSheet(PointF startPt, double width, double height, UnitSystem unitSystem = UnitSystem.None)
            : this(new Rectangle3d(
                Plane.WorldXY,
                new Point3d(startPt.X, startPt.Y, 0),
                new Point3d(startPt.X + width, startPt.Y + height, 0)).ToNurbsCurve(), unitSystem)
        {
        }

        /// <summary>
        /// Construct a new sheet based on minimum point and maximum point
        /// </summary>
        /// <param name="minPt">Minimum point</param>
        /// <param name="maxPt">Maximum point</param>
        /// <param name="unitSystem">Sheet UnitSystem</param>
        public RhinoNestSheet(PointF minPt, PointF maxPt, UnitSystem unitSystem = UnitSystem.None)
            : this(new Rectangle3d(Plane.WorldXY,
                new Point3d(minPt.X, minPt.Y, 0), new Point3d(maxPt.X, maxPt.Y, 0)).ToNurbsCurve(), unitSystem)
        {
        }

        /// <summary>
        /// Construct a new sheet based on a polyline
        /// </summary>
        /// <param name="polyLineSheet">Sheet as polyline, the polyline need to be closed</param>
        /// <param name="unitSystem">Sheet UnitSystem</param>
        public RhinoNestSheet(Polyline polyLineSheet, UnitSystem unitSystem)
            : this(polyLineSheet.ToNurbsCurve(), unitSystem)
        {
        }

        /// <summary>
        /// Construct a new sheet based on a curve
        /// </summary>
        /// <param name="curve">Outline curve must be a closed curve and planar</param>
        /// <param name="unitSystem">Sheet UnitSystem</param>
        public RhinoNestSheet(Curve curve, UnitSystem unitSystem)
        {
            SetValuesByCurve(curve.DuplicateCurve());
            SetRhinoNestSheet(unitSystem);
        }

        /// <summary>
        /// Construct a new sheet based on a curve
        /// </summary>
        /// <param name="curve">Outline curve must be a closed curve and planar</param>
        /// <param name="translate">If true, the curve sheet will be translate to world 0,0 at left inferior point</param>
        public RhinoNestSheet(Curve curve, bool translate = true)
        {
            // This constructor never sets units or their abbreviation, so SheetUnits keeps its
            // default.
            SetValuesByCurve(curve.DuplicateCurve(), translate);
        }

        /// <summary>
        /// Construct a new independently copy of the given sheet
        /// </summary>
        /// <param name="sheet">Sheet to be duplicated</param>
        public RhinoNestSheet(RhinoNestSheet sheet)
        {
            PanelThickness = sheet.PanelThickness;
            Color = sheet.Color;
            Comments = sheet.Comments;
            OriginalCurve = sheet.OriginalCurve.DuplicateCurve();
            SheetBox = new BoundingBox(sheet.SheetBox.Min, sheet.SheetBox.Max);
            SetRhinoNestSheet(sheet.SheetUnits);
            // The source polyline is read through its lazy getter and copied, so the copy has its
            // own polyline rather than sharing the source's.
            _originalCurvePolyline = new Polyline(sheet.OriginalCurvePolyline);
            if (sheet.PermanentFixedObj != null)
            {
                PermanentFixedObj = new List<Curve>(sheet.PermanentFixedObj.Count);
                foreach (var curve in sheet.PermanentFixedObj)
                    PermanentFixedObj.Add(curve.DuplicateCurve());
            }
        }

        /// <summary>
        /// Color the sheet
        /// </summary>
        public Color Color
        {
            get => _color;
            set => _color = value;
        }

        /// <summary>
        /// Sheet comment
        /// </summary>
        public string Comments
        {
            get => _comments;
            set => _comments = value;
        }

        /// <summary>
        /// Sheet original curve
        /// </summary>
        public Curve OriginalCurve
        {
            get => _originalCurve;
            private set => _originalCurve = value;
        }

        /// <summary>
        /// Sheet original curve thickness
        /// </summary>
        public double PanelThickness
        {
            get => _panelThickness;
            set => _panelThickness = value;
        }

        /// <summary>
        /// RhinoNestSheet UnitSystem
        /// </summary>
        public UnitSystem SheetUnits
        {
            get => _sheetUnits;
            set => _sheetUnits = value;
        }

        /// <summary>
        /// RhinoNestSheet UnitSystem abbreviation
        /// </summary>
        public string SheetUnitsAbbreviation
        {
            get => _sheetUnitsAbbreviation;
            set => _sheetUnitsAbbreviation = value;
        }

        /// <summary>
        /// Get unit scale factor
        /// </summary>
        public double GetScaleUnit => RhinoMath.UnitScale(SheetUnits, RhinoDoc.ActiveDoc.ModelUnitSystem);

        private void SetRhinoNestSheet(UnitSystem unitSystem = UnitSystem.None)
        {
            // UnitSystem.None means no unit was given, so the sheet takes the active document's
            // model units.
            if (unitSystem == UnitSystem.None)
            {
                SheetUnits = RhinoDoc.ActiveDoc.ModelUnitSystem;
            }
            else
            {
                SheetUnits = unitSystem;
            }

            // The abbreviation is read from the document's unit name, so the model unit system is
            // switched to the sheet units for one call and then restored; skipping the restore
            // would leave the document in the sheet's units.
            UnitSystem tempUnitSystem = RhinoDoc.ActiveDoc.ModelUnitSystem;
            RhinoDoc.ActiveDoc.ModelUnitSystem = SheetUnits;
            SheetUnitsAbbreviation = RhinoDoc.ActiveDoc.GetUnitSystemName(true, false, true, true);
            RhinoDoc.ActiveDoc.ModelUnitSystem = tempUnitSystem;
        }

        /// <summary>
        /// Sheet box, maximum
        /// </summary>
        public PointF Max => new PointF((float)SheetBox.Max.X, (float)SheetBox.Max.Y);

        /// <summary>
        /// Sheet box, minimum
        /// </summary>
        public PointF Min => new PointF((float)SheetBox.Min.X, (float)SheetBox.Min.Y);

        /// <summary>
        /// Sheet original curve as a polyline
        /// </summary>
        public Polyline OriginalCurvePolyline
        {
            get
            {
                // The polyline is cached on first use. An exact polyline is tried first, then an
                // approximation. It stays null only when the curve is null or both conversions
                // fail.
                if (_originalCurvePolyline == null)
                {
                    if (OriginalCurve == null) return null;
                    _ = OriginalCurve.TryGetPolyline(out _originalCurvePolyline);
                    if (_originalCurvePolyline == null)
                        _ = OriginalCurve.ToPolyline(10, 10, RhinoMath.ToRadians(1), .1, .1, 0, .1, 0, true)
                            .TryGetPolyline(out _originalCurvePolyline);
                }

                return _originalCurvePolyline;
            }
        }

        /// <summary>
        /// Permanent fixed objects inside the sheet that can't be moved or rotated
        /// <para><indent> For example, a hole in the original sheet curve</indent></para>
        /// </summary>
        public List<Curve> PermanentFixedObj
        {
            get {
                if (_permanentFixedObj == null)
                    _permanentFixedObj = new List<Curve>();
                return _permanentFixedObj;
            }
            set
            {
                // The allocated list is replaced right away, so null can still be stored here. The
                // getter then hands out a fresh empty list. The polylines are rebuilt from the new
                // list on their next read.
                if (_permanentFixedObj == null)
                    _permanentFixedObj = new List<Curve>();
                _permanentFixedObj = value;
                _permanentFixedObjPolyLine = null;
            }
        }

        /// <summary>
        /// Permanent fixed objects inside the sheet transform to polylines
        /// <para><indent> This <see cref="List{T}"/> have the same index order from <see cref="PermanentFixedObj"/> list </indent></para>
        /// </summary>
        public List<Polyline> PermanentFixedObjPolyLine
        {
            get
            {
                // An empty cache is rebuilt on every read, and so is one whose count no longer
                // matches PermanentFixedObj after curves were added or removed. Entries keep the
                // index order of PermanentFixedObj, and a failed conversion adds a null entry.
                if (_permanentFixedObjPolyLine == null || _permanentFixedObjPolyLine.Count == 0
                    || (_permanentFixedObj != null && _permanentFixedObjPolyLine.Count != _permanentFixedObj.Count))
                {
                    _permanentFixedObjPolyLine = new List<Polyline>();
                    if (_permanentFixedObj != null)
                    {
                        if (_permanentFixedObj.Count > 0)
                        {
                            foreach (var item in _permanentFixedObj)
                            {
                                item.TryGetPolyline(out var pl);
                                if (pl == null)
                                    _ = item.ToPolyline(10, 10, RhinoMath.ToRadians(1), .1, .1, 0, .1, 0, true)
                                        .TryGetPolyline(out pl);
                                _permanentFixedObjPolyLine.Add(pl);
                            }
                        }
                    }
                }

                return _permanentFixedObjPolyLine;
            }
            set => _permanentFixedObjPolyLine = value;
        }

        /// <summary>
        /// Apply the values of a nesting state
        /// </summary>
        /// <param name="state">Nesting state to be applied</param>
        internal static void ApplyNestingValues(NestingState state)
        {
            // The state is copied before export, so the shared progress state does not alias the
            // caller's object.
            ValuesRhinoNest.ProgressStateValue = new NestingState(state);
            ValuesRhinoNest.ProgressStateValue.ExportState(
                ref ValuesRhinoNest.StartIndex,
                ref ValuesRhinoNest.BestIndex,
                ref ValuesRhinoNest.DefaultSheet,
                ref ValuesRhinoNest.Values.Margin,
                ref ValuesRhinoNest.Origin,
                ref ValuesRhinoNest.Strips,
                ref ValuesRhinoNest.Values.Evaluators);
            ValuesRhinoNest.ProgressStateValue.GetBounds(out var baseX, out var baseY, out var cellWidth, out var cellHeight);
            ValuesRhinoNest.BaseX = baseX;
            ValuesRhinoNest.BaseY = baseY;
            ValuesRhinoNest.CellWidth = cellWidth;
            ValuesRhinoNest.CellHeight = cellHeight;
        }

        /// <summary>
        /// Sheet bounding box
        /// </summary>
        public BoundingBox SheetBox
        {
            get
            {
                // The box is computed lazily from the outline only while the stored box is
                // invalid. A box set through the setter is kept even if the curve later changes.
                if (!_sheetBox.IsValid)
                    _sheetBox = OriginalCurve.GetBoundingBox(true);
                return _sheetBox;
            }
            set => _sheetBox = value;
        }

        /// <summary>
        /// Initialize all parameters and check if all objects fit in the given sheet
        /// </summary>
        /// <returns>True if all objects fit</returns>
        public static bool InitializeSheetParametersAndCheckIfAllObjectsFitOnIt(RhinoNestSheet sheet, RhinoNestNestingParameters parameters, List<RhinoNestObject> objects,
            double minLength, bool isHole)
        {
            // An empty or null object list returns false, as does a sheet with no outline.
            if (objects == null || objects.Count == 0) return false;

            // The shared nesting values are reset before any check. A later early return therefore
            // still leaves them cleared.
            ValuesRhinoNest.ResetValues();

            if (sheet.OriginalCurve == null) return false;
            Allocate.IsDefaultMode(parameters.AutomaticNesting ? 1 : 0);
            var distanceItemToItem = parameters.DistanceItemToItem;
            // A hole used as a sheet keeps item spacing at its border, so it uses the item-to-item
            // distance rather than the sheet distance.
            var distanceToSheet = isHole ? parameters.DistanceItemToItem : parameters.DistanceItemToSheet;
            // 180 angle steps give 181 material slots, covering both ends of a half turn. The
            // weight is π/180, one degree in radians.
            const int divAng = 180;
            ValuesRhinoNest.Values.MaterialValues = new List<MObject.Mvalue>(divAng + 1);
            for (var i = 0; i < divAng + 1; i++)
                ValuesRhinoNest.Values.MaterialValues.Add(new MObject.Mvalue());
            ValuesRhinoNest.Values.Weight = 3.141592f / divAng;
            var rhinoNestObject = new RhinoNestObject(sheet.OriginalCurve);
            ValuesRhinoNest.ElapsedTime = minLength + distanceToSheet + distanceItemToItem;
            // A positive SkipCount forces criterion 12 and nests all objects in one call.
            // Otherwise each object must compute its nesting. Either way a failure ends the run
            // with false.
            if (ValuesRhinoNest.SkipCount > 0)
                Allocate.SetCriterion(12, 1);
            else
                Allocate.SetCriterion((int)parameters.Criterion, 1);
            Allocate.ParametersInitialisation(parameters.TimeOut, distanceItemToItem, distanceToSheet, parameters.LimitVariants);
            if (!InitializeAllocationSheet(sheet, rhinoNestObject, distanceToSheet, distanceItemToItem, parameters.DistancePrecision))
                return false;

            ValuesRhinoNest.Values.CellX = 0;
            if (ValuesRhinoNest.SkipCount > 0)
            {
                if (!RhinoNestObject.NestObjects(objects))
                    return false;
            }
            else
            {
                if (objects.Any(item => !item.TryComputeNesting()))
                    return false;
            }

            return true;
        }

        internal static bool InitializeAllocationSheet(RhinoNestSheet sheet, RhinoNestObject sheetObject, double distanceToSheet,
            double distanceItemToItem, double precision)
        {
            var min = sheet.SheetBox.Min;
            var max = sheet.SheetBox.Max;
            if (!sheetObject.IsOuterCurveValid)
            {
                // If the engine rejects the sheet outline, the bounds are widened on every side by
                // ElapsedTime. That value holds minLength plus both distances, set during
                // initialisation.
                min.X -= ValuesRhinoNest.ElapsedTime;
                min.Y -= ValuesRhinoNest.ElapsedTime;
                max.X += ValuesRhinoNest.ElapsedTime;
                max.Y += ValuesRhinoNest.ElapsedTime;
            }

            var fixedObjects = sheet.GetFixedObjects(new Point3d(min.X, min.Y, 0), new Point3d(max.X, max.Y, 0),
                distanceToSheet, distanceItemToItem);
            return Allocate.InitilizeSheet(precision, min, max, sheetObject, fixedObjects);
        }

        /// <summary>
        /// Sheet area
        /// </summary>
        /// <returns>Absolute value</returns>
        public double Area()
        {
            return Math.Abs(LenY() * LenX());
        }

        /// <summary>
        /// Sheet area from a <see cref="OriginalCurve"/>.
        /// </summary>
        /// <returns> Sheet area diminished by <see cref="PermanentFixedObjPolyLine"/>.</returns>
        public double AreaFromCurve()
        {
            // The area is computed on each call from the current outline and fixed objects, as
            // the caller may add or remove fixed objects at any time. Hole areas are subtracted
            // without checking that they lie inside the sheet.
            var areaSheet = AreaMassProperties.Compute(OriginalCurve).Area;
            if (PermanentFixedObjPolyLine != null)
            {
                if (PermanentFixedObjPolyLine.Count > 0)
                {
                    foreach (var item in PermanentFixedObjPolyLine)
                    {
                        var area = AreaMassProperties.Compute(item.ToNurbsCurve()).Area;
                        areaSheet -= area;
                    }
                }
            }

            return areaSheet;
        }

        /// <summary>
        /// Sheet box diagonal 
        /// </summary>
        /// <returns>> Value as a double </returns>
        public double Diagonal()
        {
            return (SheetBox.Diagonal).Length;
        }

        internal RhinoNestSheet Duplicate()
        {
            return new RhinoNestSheet(this);
        }

        /// <summary>
        /// Edit the sheet lenght
        /// </summary>
        /// <param name="lengthX">Desired X lenght</param>
        /// <param name="lengthY">Desired Y lenght</param>
        public void EditSheetCurveFromLengths(double lengthX, double lengthY)
        {
            if (OriginalCurvePolyline == null) return;
            var oldWidth = LenX();
            var oldHeigth = LenY();
            // A zero current length gives an infinite or NaN factor. Factors within 1e-13 of 1
            // skip scaling, and only the curve is rebuilt from the polyline.
            var scaleWidth = lengthX / oldWidth;
            var scaleHeigth = lengthY / oldHeigth;
            var scaleApply = false;
            if (Math.Abs(scaleWidth - 1) > 1e-13 || Math.Abs(scaleHeigth - 1) > 1e-13) scaleApply = true;
            if (scaleApply)
            {
                // The outline is scaled about its own centre, then moved so its box minimum sits
                // at the origin.
                var center = _originalCurvePolyline.BoundingBox.Center;
                var pl = new Polyline(_originalCurvePolyline);
                var xform = Transform.Scale(Plane.WorldXY, scaleWidth, scaleHeigth, 1) *
                    Transform.Translation(-new Vector3d(center));
                pl.Transform(xform);
                pl.Transform(Transform.Translation(new Vector3d(center)));
                var min = pl.BoundingBox.Min;
                pl.Transform(Transform.Translation(-new Vector3d(min)));

                _originalCurvePolyline = new Polyline(pl);

                if (PermanentFixedObjPolyLine != null)
                {
                    if (PermanentFixedObjPolyLine.Count > 0)
                    {
                        for (var i = 0; i < PermanentFixedObjPolyLine.Count; i++)
                        {
                            // Each hole is scaled about its own centre, shifted by the same origin
                            // offset, then moved so its centre keeps its scaled position relative
                            // to the sheet centre. Example: a hole centre 10 right of the sheet
                            // centre with scaleWidth 2 ends 20 right.
                            var centerFixed = _permanentFixedObjPolyLine[i].BoundingBox.Center;
                            pl = new Polyline(_permanentFixedObjPolyLine[i]);
                            var xformFixed = Transform.Scale(Plane.WorldXY, scaleWidth, scaleHeigth, 1) *
                                Transform.Translation(-new Vector3d(centerFixed));
                            pl.Transform(xformFixed);
                            pl.Transform(Transform.Translation(new Vector3d(centerFixed)));
                            pl.Transform(Transform.Translation(-new Vector3d(min)));
                            var vt = centerFixed - center;
                            vt.X *= scaleWidth;
                            vt.Y *= scaleHeigth;
                            vt = center + vt - centerFixed;
                            pl.Transform(Transform.Translation(vt));

                            _permanentFixedObjPolyLine[i] = new Polyline(pl);
                            // The curve list is rewritten from the polylines, so it must hold at
                            // least as many entries as the polyline cache.
                            _permanentFixedObj[i] = _permanentFixedObjPolyLine[i].ToNurbsCurve().DuplicateCurve();
                        }
                    }
                }
            }

            // The box is refreshed from the new outline, so LenX, LenY and AreaFromCurve give the
            // new size.
            OriginalCurve = _originalCurvePolyline.ToNurbsCurve().DuplicateCurve();
            SheetBox = OriginalCurve.GetBoundingBox(true);
        }

        /// <summary>
        /// Get a bound polyline from the sheet
        /// </summary>
        /// <returns>Bound polyline from the sheet</returns>
        public Polyline GetBounds()
        {
            return new Polyline(new[]
            {
                SheetBox.Min, new Point3d(SheetBox.Max.X, SheetBox.Min.Y, 0), SheetBox.Max,
                new Point3d(SheetBox.Min.X, SheetBox.Max.Y, 0), SheetBox.Min
            });
        }

        /// <summary>
        /// Get fixed objects with min and max point
        /// </summary>
        /// <param name="min">Minimum point</param>
        /// <param name="max">Maximum point</param>
        /// <param name="distanceItemToSheet">Minimum distance to sheet</param>
        /// <param name="distanceItemToItem">Minimum distance to fixed objects</param>
        /// <returns>List of fixed objects</returns>
        public List<Polyline> GetFixedObjects(Point3d min, Point3d max, double distanceItemToSheet, double distanceItemToItem)
        {
            var rs = new List<Polyline>();
            if (PermanentFixedObj != null)
            {
                if (PermanentFixedObj.Count > 0)
                {
                    // The engine keeps the item-to-item distance from these polylines itself, as it
                    // does between parts, so they are passed on as drawn.
                    rs.AddRange(PermanentFixedObjPolyLine);
                }
            }

            return rs;
        }

        /// <summary>
        /// A scale of zero means the sheet units are converted to the model units. A factor within
        /// 1e-12 of 1 returns the same instance rather than a copy.
        /// </summary>
        internal static RhinoNestSheet ScaleSheet(RhinoNestSheet sheet, double scale = 0d)
        {
            if (Math.Abs(scale) <= 1e-12)
                scale = sheet.GetScaleUnit;

            if (Math.Abs(scale - 1) <= 1e-12)
                return sheet;

            // A copy of the outline is scaled, so the input sheet is left as it is. The new sheet
            // moves the outline's box minimum to the origin, and the holes, copied and scaled,
            // are moved with it.
            var outline = sheet.OriginalCurve.DuplicateCurve();
            _ = outline.Scale(scale);
            var move = Transform.Translation(-new Vector3d(outline.GetBoundingBox(true).Min));
            var sh = new RhinoNestSheet(outline, RhinoDoc.ActiveDoc.ModelUnitSystem)
            {
                PanelThickness = sheet.PanelThickness,
                Color = sheet.Color,
                Comments = sheet.Comments
            };
            if (sheet.PermanentFixedObj != null)
            {
                sh.PermanentFixedObj = new List<Curve>(sheet.PermanentFixedObj.Count);
                foreach (var curve in sheet.PermanentFixedObj)
                {
                    var dupCurve = curve.DuplicateCurve();
                    _ = dupCurve.Scale(scale);
                    _ = dupCurve.Transform(move);
                    sh.PermanentFixedObj.Add(dupCurve);
                }
            }

            return sh;
        }

        /// <summary>
        /// LenghtX from bouding box <see cref="SheetBox"/>
        /// </summary>
        /// <returns>Value as a double</returns>
        public double LenX()
        {
            return SheetBox.Max.X - SheetBox.Min.X;
        }

        /// <summary>
        /// LenghtY from bouding box <see cref="SheetBox"/>
        /// </summary>
        /// <returns>Value as a double</returns>
        public double LenY()
        {
            return SheetBox.Max.Y - SheetBox.Min.Y;
        }

        /// <summary>
        /// Set the <see cref="OriginalCurve"/> polyline from the <see cref="OriginalCurve"/> curve
        /// </summary>
        public void SetOriginalCurvePolyline()
        {
            // The approximated polyline always overwrites the exact one, so this always yields the
            // approximation.
            _ = OriginalCurve.TryGetPolyline(out _originalCurvePolyline);
            _ = OriginalCurve.ToPolyline(10, 10, RhinoMath.ToRadians(1), .1, .1, 0, .1, 0, true)
                .TryGetPolyline(out _originalCurvePolyline);
        }

        /// <summary>
        /// Set the sheet values from dimensions
        /// </summary>
        /// <param name="width">Sheet width</param>
        /// <param name="height">Sheet height</param>
        /// <param name="thickness">Panel thickness</param>
        public void SetValues(double width, double height, double thickness)
        {
            PanelThickness = thickness;
            // Only the box changes here. The outline curve and its polyline keep their old shape.
            SheetBox = new BoundingBox(new Point3d(), new Point3d(width, height, 0));
        }

        /// <summary>
        /// Set sheet values from a given curve 
        /// </summary>
        /// <param name="curve">Outline curve must be a closed curve and planar</param>
        /// <param name="translate">If true, the curve sheet will be translate to world 0,0 at left inferior point</param>
        public void SetValuesByCurve(Curve curve, bool translate = true)
        {
            if (curve == null) return;
            var box = curve.GetBoundingBox(true);
            if (translate)
            {
                var xform = Transform.Translation(-new Vector3d(box.Min));
                _ = curve.Transform(xform);
            }

            // The outline is duplicated after the optional move to the origin, so later edits to
            // the argument do not reach the sheet.
            OriginalCurve = curve.DuplicateCurve();
            SheetBox = OriginalCurve.GetBoundingBox(true);
        }
    }
}
