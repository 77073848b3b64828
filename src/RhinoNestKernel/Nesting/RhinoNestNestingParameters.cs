/*
 * Holds the settings for one nesting run: spacing between items, sheets and sheet rows, tolerances
 * for approximating curves as polylines, a time-out and a variant limit, and several option flags.
 * Every property is a plain get/set over a private field with no validation. An instance comes
 * from the parameterless constructor, the copy constructor, or one of the two static factories.
 * Each factory builds a new object on every access, so changes made by one caller never reach
 * another. DistancePrecision is a fixed value that is neither stored nor copied.
 */
namespace RhinoNestKernel.Nesting
{
    public class RhinoNestNestingParameters
    {
        /// <summary>
        /// Sets the defaults shared by both factories. FillHoles is not assigned, so it keeps the
        /// field default of false.
        /// </summary>
        public RhinoNestNestingParameters()
        {
            Criterion = GlobalNestingCriterion.MinX;
            DistanceItemToItem = 0;
            DistanceItemToSheet = 0;
            DistanceSheetToSheetX = 0;
            DistanceSheetToSheetY = 0;
            SheetPerRow = 0;
            PolylineTolerance = 0.1;
            PolylineAngleTolerance = 10;
            TimeOut = 90;
            LimitVariants = 20;
            OptimizeTolerance = false;
            AutomaticNesting = false;
            RectangularShape = false;
            DeleteOriginal = false;
        }
        /// <summary>
        /// Copies every settable property, including FillHoles, which neither factory sets. Because
        /// it dereferences the argument right away, a null argument throws NullReferenceException.
        /// </summary>
        public RhinoNestNestingParameters(RhinoNestNestingParameters copyParameters)
        {
            Criterion = copyParameters.Criterion;
            DistanceItemToItem = copyParameters.DistanceItemToItem;
            DistanceItemToSheet = copyParameters.DistanceItemToSheet;
            DistanceSheetToSheetX = copyParameters.DistanceSheetToSheetX;
            DistanceSheetToSheetY = copyParameters.DistanceSheetToSheetY;
            SheetPerRow = copyParameters.SheetPerRow;
            TimeOut = copyParameters.TimeOut;
            LimitVariants = copyParameters.LimitVariants;
            PolylineTolerance = copyParameters.PolylineTolerance;
            PolylineAngleTolerance = copyParameters.PolylineAngleTolerance;
            OptimizeTolerance = copyParameters.OptimizeTolerance;
            AutomaticNesting = copyParameters.AutomaticNesting;
            RectangularShape = copyParameters.RectangularShape;
            DeleteOriginal = copyParameters.DeleteOriginal;
            FillHoles = copyParameters.FillHoles;
        }
        /// <summary>
        /// Runs the parameterless constructor and then re-assigns only some properties. The
        /// sheet-to-sheet distances and SheetPerRow keep the constructor's 0, so the result holds
        /// the same values as Default.
        /// </summary>
        public static RhinoNestNestingParameters RGDefault
        {
            get
            {
                return new RhinoNestNestingParameters()
                {
                    Criterion = GlobalNestingCriterion.MinX,
                    DistanceItemToItem = 0,
                    DistanceItemToSheet = 0,
                    PolylineTolerance = 0.1,
                    PolylineAngleTolerance = 10,
                    TimeOut = 90,
                    LimitVariants = 20,
                    OptimizeTolerance = false,
                    AutomaticNesting = false,
                    RectangularShape = false,
                    DeleteOriginal = false
                };
            }
        }
        /// <summary>
        /// Repeats every value the parameterless constructor already set, so the result equals new
        /// RhinoNestNestingParameters().
        /// </summary>
        public static RhinoNestNestingParameters Default
        {
            get
            {
                return new RhinoNestNestingParameters()
                {
                    Criterion = GlobalNestingCriterion.MinX,
                    DistanceItemToItem = 0,
                    DistanceItemToSheet = 0,
                    DistanceSheetToSheetX = 0,
                    DistanceSheetToSheetY = 0,
                    SheetPerRow = 0,
                    PolylineTolerance = 0.1,
                    PolylineAngleTolerance = 10,
                    TimeOut = 90,
                    LimitVariants = 20,
                    OptimizeTolerance = false,
                    AutomaticNesting = false,
                    RectangularShape = false,
                    DeleteOriginal = false
                };
            }
        }
        private bool automaticNesting;
        public bool AutomaticNesting
        {
            get
            {
                return automaticNesting;
            }
            set
            {
                automaticNesting = value;
            }
        }
        /// <summary>
        /// Starts as MinX in every construction path except the copy constructor, which takes the
        /// source's value.
        /// </summary>
        private GlobalNestingCriterion criterion;
        public GlobalNestingCriterion Criterion
        {
            get
            {
                return criterion;
            }
            set
            {
                criterion = value;
            }
        }

        /// <summary>
        /// Returns 0.005 on every call. The copy constructor does not need to carry it, and no
        /// caller can change it.
        /// </summary>
        public double DistancePrecision => 0.005;
        /// <summary>
        /// Starts at 20 in the constructor and in both factories.
        /// </summary>
        private int limitVariants;
        public int LimitVariants
        {
            get
            {
                return limitVariants;
            }
            set
            {
                limitVariants = value;
            }
        }
        /// <summary>
        /// Starts at 90. The unit is whatever the consumer of these parameters assumes, since
        /// nothing here converts it.
        /// </summary>
        private int timeOut;
        public int TimeOut
        {
            get
            {
                return timeOut;
            }
            set
            {
                timeOut = value;
            }
        }
        /// <summary>
        /// This distance and the three below it all start at 0, so with the defaults, items and
        /// sheets are placed with no gap.
        /// </summary>
        private double distanceItemToItem;
        public double DistanceItemToItem
        {
            get
            {
                return distanceItemToItem;
            }
            set
            {
                distanceItemToItem = value;
            }
        }
        private double distanceItemToSheet;
        public double DistanceItemToSheet
        {
            get
            {
                return distanceItemToSheet;
            }
            set
            {
                distanceItemToSheet = value;
            }
        }
        private double distanceSheetToSheetX;
        public double DistanceSheetToSheetX
        {
            get
            {
                return distanceSheetToSheetX;
            }
            set
            {
                distanceSheetToSheetX = value;
            }
        }
        private double distanceSheetToSheetY;
        public double DistanceSheetToSheetY
        {
            get
            {
                return distanceSheetToSheetY;
            }
            set
            {
                distanceSheetToSheetY = value;
            }
        }
        /// <summary>
        /// Starts at 0, and no range is enforced.
        /// </summary>
        private int sheetPerRow;
        public int SheetPerRow
        {
            get
            {
                return sheetPerRow;
            }
            set
            {
                sheetPerRow = value;
            }
        }
        /// <summary>
        /// Starts at 0.1. Together with PolylineAngleTolerance, which starts at 10, it is carried
        /// through unchanged to whatever reads these parameters.
        /// </summary>
        private double polylineTolerance;
        public double PolylineTolerance
        {
            get
            {
                return polylineTolerance;
            }
            set
            {
                polylineTolerance = value;
            }
        }
        private double polylineAngleTolerance;
        public double PolylineAngleTolerance
        {
            get
            {
                return polylineAngleTolerance;
            }
            set
            {
                polylineAngleTolerance = value;
            }
        }
        /// <summary>
        /// This flag and the other option flags start false in the constructor and both factories.
        /// </summary>
        private bool optimizeTolerance;
        public bool OptimizeTolerance
        {
            get
            {
                return optimizeTolerance;
            }
            set
            {
                optimizeTolerance = value;
            }
        }
        private bool rectangularShape;
        public bool RectangularShape
        {
            get
            {
                return rectangularShape;
            }
            set
            {
                rectangularShape = value;
            }
        }
        private bool deleteOriginal;
        public bool DeleteOriginal
        {
            get
            {
                return deleteOriginal;
            }
            set
            {
                deleteOriginal = value;
            }
        }
        /// <summary>
        /// The only property left out of the constructor and both factories. It is true only if set
        /// directly or copied from an instance where it was set.
        /// </summary>
        private bool fillHoles;
        public bool FillHoles
        {
            get
            {
                return fillHoles;
            }
            set
            {
                fillHoles = value;
            }
        }
    }
}
