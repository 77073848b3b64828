/*
 * Works out a summary of one nested sheet as soon as it is constructed. The summary covers how
 * many items were placed, their combined area, the sheet's size and area, and what percentage of
 * the sheet the items cover. All statistic setters are private, so the values are fixed once
 * ComputeStatistics returns. ResultSheet is a public field, however, and replacing it does not
 * recompute anything.
 */
using System;
using RhinoNestKernel;
using RhinoNestKernel.Kernel.Nesting;
using RhinoNestKernel.Nesting;
using Rhino.Geometry;

namespace RhinoNestKernel.Nesting
{
    public class RhinoNestProject
    {
        private const int RoundingDecimals = 2;

        private int countObjects;
        public int CountObjects
        {
            get
            {
                return countObjects;
            }
            private set
            {
                countObjects = value;
            }
        }
        private double optimization;
        public double Optimitzation
        {
            get
            {
                return optimization;
            }
            private set
            {
                optimization = value;
            }
        }
        private double panelArea;
        public double PanelArea
        {
            get
            {
                return panelArea;
            }
            private set
            {
                panelArea = value;
            }
        }
        private SheetUserInfo panelSize;
        public SheetUserInfo PanelSize
        {
            get
            {
                return panelSize;
            }
            private set
            {
                panelSize = value;
            }
        }
        private double totalAreaObjects;
        public double TotalAreaObjects
        {
            get
            {
                return totalAreaObjects;
            }
            private set
            {
                totalAreaObjects = value;
            }
        }
        public SheetResults ResultSheet;

        public RhinoNestProject(SheetResults resultSheet, ObjectManager objects)
        {
            ResultSheet = resultSheet;
            ComputeStatistics(objects);
        }

        private void ComputeStatistics(ObjectManager objects)
        {
            // With no object results, the method returns early, and every statistic, including
            // PanelSize, keeps its default value.
            if (ResultSheet.ObjectsResults == null)
                return;

            CountObjects = ResultSheet.ObjectsResults.Length;
            TotalAreaObjects = 0;
            foreach (var result in ResultSheet.ObjectsResults)
            {
                // Each result's ItemIdent indexes into objects.Objects to find that item's
                // external curve. A null mass-properties result adds nothing, and Math.Abs keeps
                // each contribution non-negative.
                var massProperties = AreaMassProperties.Compute(objects.Objects[result.ItemIdent].ExternalCurve);
                if (massProperties != null)
                {
                    TotalAreaObjects += Math.Abs(massProperties.Area);
                }
            }
            // Rounding happens once, on the sum, so per-item rounding errors never build up.
            TotalAreaObjects = Math.Round(TotalAreaObjects, 2);

            PanelSize = new SheetUserInfo(Math.Round(ResultSheet.Sheet.LenX(), 2), Math.Round(ResultSheet.Sheet.LenY(), 2));
            PanelArea = Math.Round(ResultSheet.Sheet.AreaFromCurve(), 2);
            // Uses the already rounded areas and is itself left unrounded; for example, 1500.00
            // over 2000.00 gives 75. A zero PanelArea yields Infinity or NaN, not an exception.
            Optimitzation = 100 * TotalAreaObjects / PanelArea;
        }
    }
}
