/*
 * Runs a minimization whose whole state lives in static fields. SolveProblem clears that state,
 * loads the problem, sizes the working lists in PrepareMatrix, and runs RunPivotLoop. If that
 * returns less than 2, it repeats SearchBranch until no branch makes progress or stopFlag is set.
 * RunPivotLoop alternates cut-pair selection, ResetMatrix and a simplex loop, then reports whether
 * baseValues at lastIndex moved by more than 0.01. SearchBranch walks the Layer chain from
 * headNode, pivots in zero-activation nodes and retries. Every method reads and writes the same
 * statics, so runs must not overlap and must follow this call order.
 */
using System;
using System.Collections.Generic;
using RhinoNestKernel.Kernel.Minimization.Objects;
using RhinoNestKernel.Kernel;
using RhinoNestKernel.Kernel.Nesting;
using Rhino.Geometry;
using System.Windows.Forms;
using App.Rendering;

namespace RhinoNestKernel.Kernel.Minimization
{
    public class Lmin
    {
        public static ValuesRhinoNest ValuesStructs;
        internal static backup savedState;
        internal static List<double> baseValues;
        internal static List<double> currentValues;
        internal static List<double> bestValues;
        internal static List<double> slackValues;
        internal static List<double> tempValues;
        internal static double tolerance;
        internal static double objectiveValue;
        internal static double bestObjective;
        internal static double[] pairBuffer;
        internal static List<List<double>> coefficientMatrix;
        internal static int stepCount;
        internal static int phaseIndex;
        internal static int variableCount;
        internal static int iterationCount;
        internal static int columnCount;
        internal static int pendingCount;
        internal static int startIndex;
        internal static int recursionLimit;
        internal static int offsetIndex;
        internal static int dimension;
        /// <summary>
        /// Row of coefficientMatrix and index into baseValues whose value RunPivotLoop tracks and
        /// SearchBranch tests.
        /// </summary>
        internal static int lastIndex;
        internal static int rowCount;
        internal static int pivotCount;
        internal static int vectorLength;
        internal static int slotCount;
        internal static int stepSize;
        internal static int auxCounter;
        internal static int auxIndex;
        internal static int solutionCount;
        internal static int trialCount;
        internal static int boundCount;
        internal static int cycleCount;
        internal static int retryCount;
        internal static int bufferCount;
        internal static int flagCount;
        internal static int markerIndex;
        internal static int probeIndex;
        /// <summary>
        /// Result of the last simplex loop; InitializeLists, PrepareMatrix and SolveProblem each
        /// set it to 2.
        /// </summary>
        internal static int status;
        internal static int sweepCount;
        internal static int maxIndex;
        internal static int spareCount;
        internal static int seedIndex;
        internal static int seedCount;
        internal static int activeCount;
        internal static int pivotIndex;
        internal static int probeCount;
        internal static int passCount;
        internal static int limitIndex;
        internal static int branchCount;
        /// <summary>
        /// A nonzero value makes SolveProblem return 0 right after PrepareMatrix, or ends its
        /// branch search loop.
        /// </summary>
        internal static int stopFlag;
        internal static List<int> rowIndices;
        internal static List<int> basisColumns;
        internal static Layer headNode;
        internal static Layer sourceNode;
        internal static Layer spareNode;
        internal static Layer tailNode;
        internal static List<Layer> nodeList;
        internal static List<parametr> parameters;
        internal static List<lobject> layoutObjects;
        internal static List<lobject> pendingObjects;
        internal static double lowerLimit;
        internal static double upperLimit;
        internal static double gapValue;
        internal static String labelText;
        internal static String nameText;
        internal static String titleText;
        internal static String captionText;
        internal static String noteText;
        internal static String pathText;
        internal static String formatText;
        internal static double epsilonLow;
        internal static double epsilonHigh;
        /// <summary>
        /// Counts SearchBranch calls since the last call made with reset above 0; only SearchBranch
        /// uses it.
        /// </summary>
        private static int searchDepth;
        static Lmin() { }

        /// <summary>
        /// Gives each list, array and Layer field a new empty instance and sets status to 2;
        /// PrepareMatrix later replaces most of these lists with sized ones.
        /// </summary>
        internal static void InitializeLists()
        {
            savedState = new backup();
            baseValues = new List<double>();
            currentValues = new List<double>();
            bestValues = new List<double>();
            slackValues = new List<double>();
            tempValues = new List<double>();
            pairBuffer = new double[2];
            coefficientMatrix = new List<List<double>>();
            rowIndices = new List<int>();
            basisColumns = new List<int>();
            headNode = new Layer();
            sourceNode = new Layer();
            spareNode = new Layer();
            tailNode = new Layer();
            nodeList = new List<Layer>();
            parameters = new List<parametr>();
            layoutObjects = new List<lobject>();
            pendingObjects = new List<lobject>();
            status = 2;
        }

        internal static int ValidateCount(int count)
        {
            return 0;
        }

        /// <summary>
        /// Sizes the working storage from rowCount, dimension, vectorLength and slotCount as they
        /// stand. basisColumns and nodeList get rowCount slots and the value lists get
        /// vectorLength. rowIndices gets slotCount * 2 + 2, so slotCount 3 gives 8.
        /// coefficientMatrix gets rowCount rows of dimension zeros.
        /// </summary>
        internal static void PrepareMatrix()
        {
            stepCount = 0;
            phaseIndex = 0;
            status = 2;
            stepSize = 1;

            // Runs on the old baseValues before the lists below are rebuilt; phaseIndex moves from
            // 0 to 1 only after it returns.
            Layer.ComputeActivations(sourceNode, baseValues);
            phaseIndex = 1;
            basisColumns = new List<int>(new int[rowCount]);
            slackValues = new List<double>(new double[vectorLength]);
            rowIndices = new List<int>(new int[slotCount * 2 + 2]);
            bestValues = new List<double>(new double[vectorLength]);
            nodeList = new List<Layer>(new Layer[rowCount]);
            currentValues = new List<double>(new double[vectorLength]);

            int i;
            // Only entries from dimension up to vectorLength are seeded here, so baseValues must
            // hold at least vectorLength items. Lower entries of bestValues stay 0 until
            // ResetMatrix copies indices below rowCount.
            for (i = dimension; i < vectorLength; ++i)
            {
                bestValues[i] = baseValues[i];
                currentValues[i] = baseValues[i];
                slackValues[i] = 0;
            }
            coefficientMatrix = new List<List<double>>(new List<double>[rowCount]);
            for (i = 0; i < rowCount; ++i)
            {
                coefficientMatrix[i] = new List<double>(new double[dimension]);
            }
        }

        /// <summary>
        /// The count argument only sets maxIndex to count - 1, so count 10 gives 9. It returns 0 if
        /// stopFlag is set after PrepareMatrix, otherwise the final status.
        /// </summary>
        internal static int SolveProblem(int count)
        {
            // Clears state from any previous run; headNode itself is kept and only its chain is
            // cut.
            layoutObjects = null;
            pendingObjects = null;
            headNode.Next = null;
            nodeList = null;
            sourceNode = null;
            currentValues = null;
            bestValues = null;
            tempValues = null;
            coefficientMatrix = null;
            slackValues = null;
            baseValues = null;
            objectiveValue = 0;
            parameters = null;
            dimension = 0;
            stepCount = 0;
            status = 2;
            lastIndex = 0;
            rowCount = 0;
            columnCount = 0;
            vectorLength = 0;
            iterationCount = 0;
            solutionCount = 0;
            slotCount = 0;
            stepSize = 1;
            pivotCount = 0;
            cycleCount = 0;
            retryCount = 0;
            bufferCount = 0;
            flagCount = 0;
            sweepCount = 0;
            maxIndex = 0;
            branchCount = 0;
            activeCount = 0;
            pivotIndex = 0;
            passCount = 0;
            recursionLimit = 0;
            offsetIndex = 0;
            startIndex = 0;
            stopFlag = 0;
            tolerance = 0.0001;
            epsilonLow = DateTime.Now.TimeOfDay.TotalSeconds;
            maxIndex = count - 1;
            // PrepareMatrix runs after these two calls and sizes its lists from whatever values
            // rowCount, dimension, vectorLength and slotCount hold then; if all are still 0 it
            // builds empty lists.
            Input.LoadProblem();
            lobject.ExpandBounds(layoutObjects, startIndex);
            //generate the column
            PrepareMatrix();

            if (stopFlag > 0)
            {
                return 0;
            }

            status = RunPivotLoop();
            // Branch search runs only when RunPivotLoop returned 0 or 1. Each SearchBranch(null,
            // 1) resets the depth count and walks the whole chain. The loop repeats while a branch
            // reports progress.
            if (status < 2)
            {
                int searchResult;
                do
                {
                    if (stopFlag != 0)
                    {
                        break;
                    }
                    searchResult = SearchBranch(null, 1);
                } while (searchResult > 0);
            }

            int viewResult = Screen.RunCommand('v');
            Screen.RunCommand('c');

            MinimizationHelper.ResetLminState();
            return status;
        }

        /// <summary>
        /// Repeats while status stays at 1 or above, leaving early on status 4. It returns 0 when
        /// the net change in baseValues[lastIndex] is within 0.01, otherwise the last status plus
        /// 1. For example, a start of 10.0 and an end of 9.5 give a change of 0.5, so a final
        /// status 5 returns 6.
        /// </summary>
        internal static int RunPivotLoop()
        {
            double startValue = baseValues[lastIndex];
            do
            {
                double previousValue = baseValues[lastIndex];
                // Cuts are chosen and the matrix rebuilt only after a positive status, so entering
                // with status 0 goes straight to the simplex loop.
                if (status > 0)
                {
                    PlaneColumnGen.SelectCutPairs(ref baseValues);
                    ResetMatrix(coefficientMatrix, basisColumns);
                }
                status = PlaneColumnGen.RunSimplexLoop(coefficientMatrix, slackValues, basisColumns, dimension, lastIndex);
                if (status == 4)
                {
                    break;
                }
                if (status == 5)
                {
                    // Status 5 ends the loop only if this pass moved the tracked value by less
                    // than 1E-6; otherwise the loop continues.
                    if (Math.Abs(previousValue - baseValues[lastIndex]) < 1E-6)
                    {
                        break;
                    }
                }
            } while (status >= 1);
            // startValue becomes the net change over all passes, compared against 0.01 in either
            // direction.
            startValue -= baseValues[lastIndex];
            if (startValue > 1E-2 || startValue < -1E-2)
            {
                return status + 1;
            }
            return 0;
        }

        /// <summary>
        /// Tries each zero-activation node from headNode.Next up to but not including stopNode that
        /// owns a column with a nonzero coefficient in row lastIndex. It returns 1 as soon as a
        /// pivot on such a node lets RunPivotLoop or a nested search report progress.
        /// </summary>
        internal static int SearchBranch(Layer stopNode, int reset)
        {
            // Only a call with reset above 0 starts the depth count afresh; the nested calls below
            // pass 0, so the count grows with each of them.
            if (reset > 0)
            {
                searchDepth = 0;
            }
            // After the first recursionLimit + 1 calls since the reset, every further call returns
            // 0 at once; a negative limit makes every call return 0 at once.
            if (searchDepth++ > recursionLimit)
            {
                return 0;
            }
            for (Layer node = headNode.Next;
                     node != stopNode;
                     node = node.Next)
            {
                if (Division.IsNonZero(node.Activation))
                {
                    continue;
                }
                // Linear search for the column whose nodeList entry is this node. column ends
                // equal to dimension when there is none, and such nodes are skipped.
                int column;
                for (column = 0;
                         column < dimension &&
                         nodeList[column] !=
                         node; ++column)
                {
                }
                if (column != dimension &&
                    !Division.IsNearZero(coefficientMatrix[lastIndex][column]))
                {
                    // A zero result skips the node without pivoting.
                    if (PlaneColumnGen.TryMoveNode(node, 0.0, 2) == 0)
                    {
                        continue;
                    }
                    PlaneColumnGen.PivotColumn(slackValues, coefficientMatrix, node, basisColumns, column, 0);
                    if (RunPivotLoop() > 0)
                    {
                        return 1;
                    }
                    // The nested search stops at this node, so it only revisits nodes earlier in
                    // the chain; recursionLimit also bounds it.
                    if (SearchBranch(node, 0) > 0)
                    {
                        return 1;
                    }
                }
            }
            return 0;
        }


        /// <summary>
        /// Builds the line a*x + b*y + c = 0 through both points, with a = y2 - y1, b = x1 - x2 and
        /// c = x2*y1 - x1*y2. It divides all three by sqrt(a*a + b*b), so normal holds a unit
        /// normal and the scaled offset and needs room for three values. For example, start (0,0)
        /// and end (0,2) give (2,0,0) with length 2, so normal is (1,0,0).
        /// </summary>
        internal static void ComputeUnitNormal(double[] start, double[] end, double[] normal)
        {
            double[] line = new double[3];
            line[0] = end[1] - start[1];
            line[1] = start[0] - end[0];
            line[2] = end[0] * start[1] - start[0] * end[1];
            double length = Math.Sqrt(line[0] * line[0] + line[1] * line[1]);
            // Points under 1E-12 apart give no direction, so they go to Division.ShowErrorAndExit
            // instead.
            if (length < 1E-12)
            {
                Division.ShowErrorAndExit(StringTable.ReadString(3923));
            }
            for (int i = 0; i < 3; i++)
            {
                normal[i] = line[i] / length;
            }
        }

        /// <summary>
        /// Clears the first rowCount rows across dimension columns and puts -1 on the diagonal of
        /// rows below dimension. It marks each basis entry -1, clears each node slot and copies
        /// bestValues from baseValues. The row at index dimension then takes sourceNode's inputs,
        /// so rowCount must exceed dimension when sourceNode is set. For example, with dimension 2
        /// and rowCount 3, rows 0 and 1 get -1 diagonals and row 2 gets the inputs.
        /// </summary>
        internal static void ResetMatrix(List<List<double>> coefficientMatrix, List<int> basisColumns)
        {
            for (int i = 0; i < rowCount; ++i)
            {
                for (int j = 0; j < dimension; ++j)
                {
                    coefficientMatrix[i][j] = 0.0;
                }
                //root column
                if (i < dimension)
                {
                    coefficientMatrix[i][i] = -1;
                }
                //initialize all array
                basisColumns[i] = -1;
                bestValues[i] = baseValues[i];
                nodeList[i] = null;
            }
            if (sourceNode != null)
            {
                for (int k = 0; k < sourceNode.Count; ++k)
                {
                    coefficientMatrix[dimension][sourceNode.InputIndices[k]] = sourceNode.Inputs[k];
                }
            }
            else
            {
                // With no sourceNode, the tracked row falls back to dimension - 1.
                lastIndex = dimension - 1;
            }
        }
    }
}
