/*
 * Static setup routines that fill the shared ValuesRhinoNest state before a nesting run.
 * IsDefaultMode sets SkipCount, which ParametersInitialisation and SetCriterion both read, so it
 * should be called before them. SetCriterion sets AttemptCount, ScaleFactor and Zoom, which
 * InitilizeBoxSheet later reads. PrepareNestingObjects checks that the objects fit and gathers
 * their converted MObjects into RemainingObjects. InitilizeSheet builds the strips, may shrink the
 * box and nest fixed polylines, then calls InitilizeBoxSheet, which moves strips and queued
 * placements into a fresh NestingState and exports its scalars back.
 */
using App.Rendering;
using Rhino.Geometry;
using RhinoNestKernel.Kernel.Items;
using RhinoNestKernel.Kernel.Sheet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoNestKernel.Kernel.Nesting
{
    public static class Allocate
    {
        /// <summary>
        /// Iteration limit set by ParametersInitialisation. A zero input becomes 20, and it is
        /// raised to at least 50 whenever SkipCount is positive.
        /// </summary>
        public static int MCustomMaxIteration;

        /// <summary>
        /// Sets the nesting mode value
        /// </summary>
        /// <param name="val"></param>
        public static void IsDefaultMode(int val)
        {
            // Stored in the shared SkipCount, so the value holds for every later call until it is
            // set again.
            ValuesRhinoNest.SkipCount = val;
        }

        /// <summary>
        /// Initial parameterisation of global params
        /// </summary>
        public static void ParametersInitialisation(int useTime, double itemToItemDistance, double itemToSheetDistance, int maxIteration)
        {
            ValuesRhinoNest.StripIndex = 0;
            ValuesRhinoNest.Usetime = useTime;

            // Example: maxIteration 0 with SkipCount 0 gives 20. With SkipCount 3 it gives 50. An
            // input of 80 stays 80 either way.
            MCustomMaxIteration = maxIteration;
            if (MCustomMaxIteration == 0)
            {
                MCustomMaxIteration = 20;
            }

            if (ValuesRhinoNest.SkipCount > 0 && MCustomMaxIteration < 50)
            {
                MCustomMaxIteration = 50;
            }

            // These copy the fields as they stand at this moment, and CellWidth and CellHeight are
            // only written by InitilizeSheet.
            ValuesRhinoNest.RunningLength = ValuesRhinoNest.CellWidth;
            ValuesRhinoNest.RunningWidth = ValuesRhinoNest.CellHeight;
            ValuesRhinoNest.PrevHeight = ValuesRhinoNest.ScoreA;
            // Clearance must take MaxHeight before the line below overwrites MaxHeight with 0.9,
            // or the earlier value is lost.
            ValuesRhinoNest.Clearance = ValuesRhinoNest.MaxHeight;
            ValuesRhinoNest.MaxWidth = ValuesRhinoNest.PrevWidth;
            ValuesRhinoNest.MaxHeight = 0.9f;
            ValuesRhinoNest.CurrentLevel = 2;


            Optimization.SetSheetSize(itemToItemDistance, itemToSheetDistance);
        }

        /// <summary>
        /// Sets the nesting criteria; criteria 5 and 6 use fixed scale settings
        /// </summary>
        /// <param name="criterion1"></param>
        /// <param name="criterion2"></param>
        public static void SetCriterion(int criterion1, int criterion2)
        {
            // Read later in InitilizeBoxSheet: any nonzero value computes BaseX and BaseY, and 2
            // also computes ScaleX.
            ValuesRhinoNest.AttemptCount = criterion2;

            // Criteria 5 and 6 fix SearchDepth at 10 and set ScaleFactor and Zoom. Any other value
            // is used as the search depth itself.
            switch (criterion1)
            {
                case 5:

                    ValuesRhinoNest.ScaleFactor = 0;
                    ValuesRhinoNest.Zoom = 0;

                    ValuesRhinoNest.SearchDepth = 10;

                    break;

                case 6:

                    ValuesRhinoNest.ScaleFactor = 2;
                    ValuesRhinoNest.Zoom = 0;

                    ValuesRhinoNest.SearchDepth = 10;

                    // IsFinished is set only when SkipCount is zero, so the mode chosen through
                    // IsDefaultMode changes what criterion 6 does.
                    if (ValuesRhinoNest.SkipCount == 0)
                    ValuesRhinoNest.IsFinished = true;

                    break;

                default:
                    ValuesRhinoNest.SearchDepth = criterion1;
                    break;
            }
        }

        /// <summary>
        /// Checks whether all objects fit on defined workpiece. If yes, collects their converted nesting objects
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="parameters"></param>
        /// <param name="objects"></param>
        /// <param name="distance"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        internal static bool PrepareNestingObjects(RhinoNestKernel.Kernel.Sheet.RhinoNestSheet sheet, RhinoNestKernel.Nesting.RhinoNestNestingParameters parameters, ref List<RhinoNestKernel.Kernel.Items.RhinoNestObject> objects, double distance, bool option = false)
        {
            // Each object starts with an empty list, so RemainingObjects only collects what this
            // call's fit check produces.
            foreach (RhinoNestKernel.Kernel.Items.RhinoNestObject obj in objects)
            {
                obj.ConvertedNestingObject = new List<MObject>();
            }
            // On failure this returns before RemainingObjects is replaced, so the previous list
            // stays in place.
            if (!RhinoNestSheet.InitializeSheetParametersAndCheckIfAllObjectsFitOnIt(sheet, parameters, objects, distance, option)) return false;
            ValuesRhinoNest.RemainingObjects = new List<MObject>();
            foreach (RhinoNestKernel.Kernel.Items.RhinoNestObject nestObject in objects)
            {
                if (nestObject.ConvertedNestingObject != null && nestObject.ConvertedNestingObject.Count > 0)
                {
                    ValuesRhinoNest.RemainingObjects.AddRange(nestObject.ConvertedNestingObject);
                }
            }
            // Scores are normalised only when at least one object was converted.
            if (ValuesRhinoNest.RemainingObjects.Count > 0)
            {
                MObject.NormalizeScores();
            }
            return true;
        }

        /// <summary>
        /// Initialize the sheet by selecting a sheet, making a box and ofsetting it
        /// </summary>
        /// <param name="distancePrecision"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="sheet"></param>
        /// <param name="fixedObjs"></param>
        public static bool InitilizeSheet(double distancePrecision, Point3d min, Point3d max, RhinoNestObject sheet, List<Polyline> fixedObjs)
        {
            ValuesRhinoNest.CellWidth = distancePrecision;

            ValuesRhinoNest.CellHeight = distancePrecision;

            bool foundResult = StripBox.InitializeStrips(min.X, min.Y, max.X, max.Y);

            // For an invalid outer curve, ElapsedTime is halved in the shared field and used as an
            // inset on every side. For example, 4 becomes 2, and the box (0,0)-(100,50) shrinks to
            // (2,2)-(98,48).
            if (!sheet.IsOuterCurveValid)
            {
                ValuesRhinoNest.ElapsedTime /= 2;

                min[0] += ValuesRhinoNest.ElapsedTime;
                min[1] += ValuesRhinoNest.ElapsedTime;
                max[0] -= ValuesRhinoNest.ElapsedTime;
                max[1] -= ValuesRhinoNest.ElapsedTime;

                if (!Packing.RunOptimization(sheet.GetLeftBounding(min, max, ValuesRhinoNest.PrevWidth, ValuesRhinoNest.ScoreA))) return false;
            }

            // Fixed polylines are nested before the box state is built, so they end up in the
            // queued placements that InitilizeBoxSheet writes. A failure aborts the setup.
            if (fixedObjs != null && fixedObjs.Count > 0)
            {
                if (!Packing.TryNestPolylines(fixedObjs)) return false;
            }

            InitilizeBoxSheet();
            return true;
        }

        /// <summary>
        /// Initilize a box sheet
        /// </summary>
        public static void InitilizeBoxSheet()
        {
            // A new NestingState is made on every call, so nothing from a previous sheet carries
            // over.
            ValuesRhinoNest.ProgressStateValue = new NestingState();

            // The strips are loaded into the state and then dropped from the shared field, so the
            // state becomes their only holder.
            ValuesRhinoNest.ProgressStateValue.LoadStrips(1, ValuesRhinoNest.BestIndex, ValuesRhinoNest.Strips, ValuesRhinoNest.Origin);

            ValuesRhinoNest.Strips = null;
            ValuesRhinoNest.Values.Evaluators = null;
            if (ValuesRhinoNest.AttemptCount != 0)
            {
                // Example: BestIndex 10, CellWidth 0.5 and ScaleFactor 2 give 10 * 0.5 * 0.5 * 2 =
                // 5. ScaleFactor 0 (criterion 5) gives 0.
                ValuesRhinoNest.BaseX = ValuesRhinoNest.BestIndex * ValuesRhinoNest.CellWidth * 0.5 * ValuesRhinoNest.ScaleFactor;

                ValuesRhinoNest.BaseY = ValuesRhinoNest.StartIndex * ValuesRhinoNest.CellHeight * 0.5 * ValuesRhinoNest.Zoom;
                if (ValuesRhinoNest.AttemptCount == 2)
                {
                    ValuesRhinoNest.ScaleX = ValuesRhinoNest.BaseY / ValuesRhinoNest.BaseX;
                }
            }

            // Each placed object's index list is written into the state with Int32.MaxValue. The
            // list is then replaced so the same placements are not written twice.
            for (int y = 0; y < ValuesRhinoNest.PlacedPlacements.Count; y++)
            {
                ValuesRhinoNest.ProgressStateValue.FillRange(ValuesRhinoNest.PlacedPlacements[y].Item1, ValuesRhinoNest.PlacedPlacements[y].Item1, ValuesRhinoNest.PlacedPlacements[y].Item2.ToArray(), Int32.MaxValue);
            }

            ValuesRhinoNest.PlacedPlacements = new List<Tuple<MObject, List<int>>>();

            for (int x = 0; x < ValuesRhinoNest.PendingPlacements.Count; x++)
            {
                ValuesRhinoNest.ProgressStateValue.FillRange(ValuesRhinoNest.PendingPlacements[x].Item1, ValuesRhinoNest.PendingPlacements[x].Item1, ValuesRhinoNest.PendingPlacements[x].Item2.ToArray(), Int32.MaxValue);
            }

            ValuesRhinoNest.PendingPlacements = new List<Tuple<MObject, List<int>>>();

            // The state's scalars are copied back by reference into the shared fields, so the
            // nesting that follows sees the values loaded above.
            ValuesRhinoNest.ProgressStateValue.ExportScalars(ref ValuesRhinoNest.StartIndex, ref ValuesRhinoNest.BestIndex, ref ValuesRhinoNest.DefaultSheet, ref ValuesRhinoNest.Values.Margin, ref ValuesRhinoNest.Origin);
        }
    }
}
