/*
 * Holds the shared state of a nesting run, split between static fields that span the run and one
 * instance, Values, for the current pass. ResetValues replaces Values with a fresh instance and
 * links its three origin points to InfinitePoint. ResetInitialValues restores the statics,
 * including the grid cell size and origin, and clears the cancel flag on Packing.eventArgs.
 * ResultKernel reads and writes both halves: Results and ResultIndex when placing, PreviousResults
 * and NewResultCount when collecting, and RemainingObjects, CellWidth, CellHeight, Origin and
 * DefaultSheet throughout. Values stays null until ResetValues runs.
 */
using System;
using RhinoNestKernel.Kernel.Items;
using System.Collections.Generic;

namespace RhinoNestKernel.Kernel.Nesting
{
    public class ValuesRhinoNest
    {
        #region Campos Públicos

        /// <summary>
        /// The single shared instance behind every ValuesRhinoNest.Values access in ResultKernel,
        /// so ResetValues must run before any of them.
        /// </summary>
        public static ValuesRhinoNest Values;
        /// <summary>
        /// Sets the length of the StripSlots array.
        /// </summary>
        internal const int MaxStripCount = 6;
        internal static int StepCounter;
        /// <summary>
        /// Grows by NewResultCount on each CollectResults call; ResetInitialValues sets it back to
        /// 0.
        /// </summary>
        internal static int CompletedCopies;
        internal static App.Rendering.NestingState ProgressStateValue;
        internal static double ElapsedTime;
        public static int Usetime;
        internal static int Generation;
        internal static int ResultCount;
        /// <summary>
        /// Objects still to be placed; CollectResults lowers their Flag and removes those that
        /// reach 0. A reset sets it to null, so it must be assigned again before collecting.
        /// </summary>
        internal static List<MObject> RemainingObjects;
        internal static double RunningLength;
        internal static double RunningWidth;
        internal static int StartIndex;
        internal static int BestIndex;
        internal static int SearchDepth;
        internal static int AttemptCount;
        internal static int SkipCount;
        internal static double ScoreA;
        internal static double ScoreB;
        internal static double ScoreC;
        internal static int LastState;
        internal static double PrevWidth;
        internal static double PrevHeight;
        internal static double MaxWidth;
        internal static double MaxHeight;
        internal static double Clearance;
        internal static bool IsNested;
        internal static int StripIndex;
        internal static List<Strip> Strips;
        internal static bool IsFinished;
        #endregion

        #region Campos Internos
        internal int GridX;
        internal int GridY;
        internal int CellX;
        internal int CellY;
        internal int RowCount;
        /// <summary>
        /// The next slot that SetPlacement writes in Results; it advances by one or two per call.
        /// </summary>
        internal int ResultIndex;
        internal int ColumnCount;
        /// <summary>
        /// The number of leading PreviousResults entries that CollectResults copies out.
        /// </summary>
        internal int NewResultCount;
        internal int Rotations;
        internal int Iteration;
        internal List<int> CellsX;
        internal List<int> CellsY;
        internal double Spacing;
        internal double Margin;
        internal double StepSize;
        internal double InitialAngle;
        internal double MaxAngle;
        internal List<ResultKernel> Results;
        internal List<ResultKernel> PreviousResults;
        internal NestingObject Nesting;
        internal List<Evaluate> Evaluators;
        internal int MinGap;
        internal int MaxGap;
        /// <summary>
        /// The identifier written in place of the Side magnitude when that magnitude exceeds 10000.
        /// </summary>
        internal int OverflowIdent;
        internal int TargetCount;
        internal double Weight;
        internal Strip CurrentStrip;
        internal int Phase;
        internal List<MObject.Mvalue> MaterialValues;
        internal double Ratio;
        internal int PopSize;
        internal int BestCount;
        internal long StartTicks;
        internal long EndTicks;
        internal long ElapsedTicks;
        internal long TotalTicks;
        internal int Attempts;
        internal int Stage;
        /// <summary>
        /// Seeded from the hash of a new GUID, so each instance draws a different sequence.
        /// </summary>
        internal Random RandomSource = new Random(Guid.NewGuid().GetHashCode());
        /// <summary>
        /// One slot list per strip; ResetValues leaves every entry null.
        /// </summary>
        internal List<PlacementSlot>[] StripSlots = new List<PlacementSlot>[MaxStripCount];
        internal int MaxIterations = 320000;
        internal int Threshold = 10000;
        /// <summary>
        /// A point at double.MaxValue that ResetValues links OriginA, OriginB and OriginC to.
        /// </summary>
        internal Point InfinitePoint = new Point(double.MaxValue, null);
        internal Point OriginA = new Point();
        internal Point OriginB = new Point();
        internal Point OriginC = new Point();
        /// <summary>
        /// A float literal widened to double, so the value is close to 0.001 but not exactly equal
        /// to it.
        /// </summary>
        internal double Epsilon = 1e-3f;
        internal double[] Offsets = new double[2];
        internal int MaxCost = int.MaxValue;
        internal double InitialBound = 4000000D;
        internal MObject CurrentObject = new MObject();
        internal List<RhinoNestObject> NestObjects = new List<RhinoNestObject>();
        internal List<int> SelectedIds = new List<int>();
        #endregion

        #region Campos Privados
        internal static List<System.Tuple<MObject, List<int>>> PendingPlacements = new List<System.Tuple<MObject, List<int>>>();

        internal static List<System.Tuple<MObject, List<int>>> PlacedPlacements = new List<System.Tuple<MObject, List<int>>>();
        #endregion

        #region Campos Estáticos Internos
        /// <summary>
        /// The grid cell width and height used by SetPlacement and ComputeGridCell;
        /// ResetInitialValues restores them to 10 and 0.5.
        /// </summary>
        internal static double CellWidth = 10;
        internal static double CellHeight = 0.5;
        /// <summary>
        /// The [x, y] grid origin that SetPlacement adds when mapping cells to coordinates.
        /// </summary>
        internal static double[] Origin = new double[2];
        /// <summary>
        /// The sheet index given to every record SetPlacement writes.
        /// </summary>
        internal static int DefaultSheet = 0;
        internal static double BaseX = 0;
        internal static double BaseY = 0;
        internal static double ScaleX = 1;
        internal static int CurrentLevel = 0;
        internal static double ScaleFactor = 1;
        internal static double Zoom = 1;
        #endregion

        #region Construtores
        public ValuesRhinoNest()
        {
        }
        #endregion


        #region Métodos Públicos

        public static void ResetValues()
        {
            Values = new ValuesRhinoNest();
            // Each origin starts at −1 and is linked by reference to the new instance's
            // InfinitePoint.
            Values.OriginA = new Point(-1d, ref Values.InfinitePoint);
            Values.OriginB = new Point(-1d, ref Values.InfinitePoint);
            Values.OriginC = new Point(-1d, ref Values.InfinitePoint);

            for (int i = 0; i < MaxStripCount; i++)
                Values.StripSlots[i] = null;
        }
        /// <summary>
        /// Resets the run-wide statics but leaves Values, StepCounter, DefaultSheet, BaseX, BaseY,
        /// ScaleX and CurrentLevel as they are.
        /// </summary>
        public static void ResetInitialValues()
        {
            CompletedCopies = 0;
            ProgressStateValue = null;
            ElapsedTime = 0d;
            Generation = 0;
            RemainingObjects = null;
            ResultCount = 0;
            CellWidth = 10;
            CellHeight = 0.5;
            RunningLength = 0;
            RunningWidth = 0;
            Origin = new double[2];
            StartIndex = 0;
            BestIndex = 0;
            SearchDepth = 0;
            AttemptCount = 0;
            SkipCount = 0;
            ScoreA = 0;
            ScoreB = 0;
            ScoreC = 0;
            PrevWidth = 0;
            PrevHeight = 0;
            MaxWidth = 0;
            MaxHeight = 0;
            Clearance = 0;
            IsNested = false;
            StripIndex = 0;
            LastState = 0;
            // Creates fresh lists rather than clearing the old ones, so references taken earlier
            // keep their previous contents.
            PendingPlacements = new List<System.Tuple<MObject, List<int>>>();
            PlacedPlacements = new List<System.Tuple<MObject, List<int>>>();
            Strips = new List<Strip>();
            Usetime = 0;
            ScaleFactor = 1.0D;
            Zoom = 1.0D;
            IsFinished = false;
            // This is the only state outside this class that the reset touches.
            Packing.eventArgs.Cancel = false;
        }
        #endregion
        #region Structs internos
        /// <summary>
        /// Pairs a distance with a repeat count; both constructor parameters default to 0.
        /// </summary>
        internal struct PlacementSlot 
        {
            internal double Distance;
            internal int Repeats;

            public PlacementSlot(double b = 0, int index = 0)
            {
                this.Distance = b;
                this.Repeats = index;
            }
        }
        #endregion

    }
}
