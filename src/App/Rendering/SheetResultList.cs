using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using RhinoNestKernel;
using RhinoNestKernel.Nesting;
using RhinoNestKernel.Kernel.Nesting;
using RhinoNestKernel.Kernel.Sheet;

namespace App.Rendering
{
    #region SheetResultList

    /// <summary>
    /// List of the results of nested sheets
    /// </summary>
    internal class SheetResultList : List<SheetResult>
    {
        #region Fields

        private int _sheetPerRow;
        private double _distanceSheetToSheetY;
        private double _distanceSheetToSheetX;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the instance of class.
        /// </summary>
        /// <param name="sheetPerRow">Number of sheets per row.</param>
        /// <param name="distanceSheetToSheetX">Distance between sheets in X.</param>
        /// <param name="distanceSheetToSheetY">Distance between sheets in Y.</param>
        internal SheetResultList(int sheetPerRow = -1, double distanceSheetToSheetX = -1, double distanceSheetToSheetY = -1)
        {
            _sheetPerRow = sheetPerRow;
            _distanceSheetToSheetX = distanceSheetToSheetX;
            _distanceSheetToSheetY = distanceSheetToSheetY;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Add the objects in Rhino Document
        /// </summary>
        /// <param name="doc">Reference to a Rhino Document</param>
        /// <param name="ObjectManager">Reference to ObjectManager</param>
        internal bool DrawSheets(RhinoDoc doc, ObjectManager ObjectManager)
        {
            // Each sheet outline is added as a new curve, but the parts are moved in place, so
            // calling this twice moves them again.
            ForEach(result =>
            {
                Curve curve = result.Sheet.OriginalCurve.DuplicateCurve();
                curve.Transform(result.SheetTransform);
                Guid idSheet = doc.Objects.AddCurve(curve);

                result.ObjectResults.ForEach(result2 =>
                {
                    // Rotation about the origin happens first, then the placement shift, then the
                    // sheet shift. Changing the order rotates parts about the wrong point.
                    Transform curTransform =
                        result.SheetTransform
                        * Transform.Translation(result2.X, result2.Y, 0)
                        * Transform.Rotation(result2.Angle, Vector3d.ZAxis, Point3d.Origin);

                    var layout = ObjectManager.Objects[result2.ItemIdent];
                    ObjectManager.GetRhinoObjects(layout)
                        .ForEach(rhinoObject => doc.Objects.Transform(rhinoObject, curTransform, false));
                });
            });

            return true;
        }

        /// <summary>
        /// Add the result of a nested sheet
        /// </summary>
        /// <param name="objectResults">Results of the nested objects.</param>
        /// <param name="sheet">Sheet properties.</param>
        /// <param name="objectManager">Reference to ObjectManager</param>
        internal void AddSheetResult(List<ResultKernel> objectResults, RhinoNestSheet sheet, ObjectManager objectManager)
        {
            // The sheet index is Count before adding, so the first sheet sits at the origin.
            Add(new SheetResult
                {
                    ObjectResults  = objectResults,
                    Sheet          = sheet,
                    SheetTransform = SheetShifting(Count, sheet),
                    ReportData     = SheetResultReport.GetReport(objectManager, objectResults, sheet)
                });
        }

        /// <summary>
        /// Shifting by distance between sheets
        /// </summary>
        internal void ArrangeSheets(double distance_sheet_to_sheet_x, double distance_sheet_to_sheet_y,
                                                      int sheet_per_row)
        {
            _distanceSheetToSheetX = distance_sheet_to_sheet_x;
            _distanceSheetToSheetY = distance_sheet_to_sheet_y;
            _sheetPerRow = sheet_per_row;

            int current_sheet = 0;
            ForEach(result =>
            {
                result.SheetTransform = SheetShifting(current_sheet, result.Sheet);
                current_sheet++;
            });
        }

        /// <summary>
        /// Shifting sheet by distance between sheets
        /// </summary>
        /// <param name="currSheet">Index of current sheet.</param>
        /// <param name="sheet">Sheet properties.</param>
        /// <returns>A specialized transformation matrix.</returns>
        private Transform SheetShifting(int currSheet,
                                                          RhinoNestSheet sheet)
        {
            int col   = currSheet;
            int row   = 0;

            if (_sheetPerRow > 0)
            {
                row = currSheet/_sheetPerRow;
                col = col%_sheetPerRow;
            }

            // Each step uses this sheet's own size, so sheets of mixed sizes can overlap or leave
            // uneven gaps.
            return Transform.Translation(col*(sheet.LenX() + _distanceSheetToSheetX),
                                         -row*(sheet.LenY() + _distanceSheetToSheetY), 0);
        }

        #endregion
    }

    #endregion

}
