/*
 * Loads a nesting problem from space-separated text files into the static fields of Lmin.
 * LoadProblem splits the main data file into tokens, reads a header, then moves one token cursor
 * through ReadPartData (part parameters, the two part lists and the efficiency values) and
 * ReadChain (a linked chain of Layer records). LoadPlacements then reads each part's outline from
 * the files named by titleText and captionText, rotating, mirroring and sharing repeated outlines.
 * The order matters: the file names must be read before ReadPartData compares them, and
 * ReadPartData must create each lobject and its Config before LoadPlacements reads them.
 */
using App.Rendering;
using RhinoNestKernel.Kernel.Nesting;
using RhinoNestKernel.Kernel.Minimization.Objects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RhinoNestKernel.Kernel.Minimization
{
    public static class Input
    {
        public static ValuesRhinoNest ValuesStructs;
        /// <summary>
        /// Throws an ArgumentException whose message is the key, so no value is returned on any
        /// path.
        /// </summary>
        public static string LoadOnCu(string key)
        {
            throw new ArgumentException(key);
        }

        /// <summary>
        /// Fills Lmin from the main data file, then loads the part outlines for the layout list
        /// and, if its file name differs, for the pending list.
        /// </summary>
        internal static void LoadProblem()
        {
            // The file sits in a Kernel subfolder of whatever directory GetDataDirectory returns.
            string[] lines = File.ReadAllLines(Path.Combine(GetDataDirectory(), "Kernel", "data1.nest.txt"));
            List<string> list = new List<string>();
            int count = 0;
            int i = 0;

            // Every line is split on single spaces and empty pieces are dropped, so runs of spaces
            // and blank lines add no tokens; tabs are not separators here.
            while (lines.Length > i)
            {
                foreach (string line in lines[i++].Split(' '))
                {
                    if (line != "")
                        list.Add(line);
                }
            }

            // Cursor trace: tokens 0, 1 and 2 give the title, caption and path, the pre-increment
            // makes token 4 the format (token 3 is passed over), and the next line moves the
            // cursor to token 5.
            Lmin.titleText = list[count++];
            Lmin.captionText = list[count++];
            Lmin.pathText = list[count++];
            Lmin.formatText = list[++count];
            count++;

            // At least one token must follow the format token before the numeric header is read.
            if (count >= list.Count)
            {
                Division.ShowErrorAndExit("invalid number of input parameters");
            }

            // A null format provider means the current culture is used. The returned flags are not
            // checked, and a token that does not parse stores 0.
            bool flag0_0 = Double.TryParse(list[count++], NumberStyles.Float, null, out Lmin.pairBuffer[0]);
            bool flag0_1 = Double.TryParse(list[count++], NumberStyles.Float, null, out Lmin.pairBuffer[1]);
            bool flag1_ = Double.TryParse(list[count++], NumberStyles.Float, null, out Lmin.objectiveValue);
            bool flag2_ = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.cycleCount);
            bool flag3_ = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.retryCount);
            bool flag4_ = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.bufferCount);
            // Euclidean length of the two-value pair, for example (3, 4) gives 5.
            Lmin.bestObjective = Math.Sqrt(DotProduct(Lmin.pairBuffer, Lmin.pairBuffer));

            // ReadPartData hands back how far it got, so ReadChain reads the tokens after the part
            // data.
            ReadPartData(0, list, ref count);
            // ReadChain takes the cursor by value, so nothing after it depends on how far it read.
            Lmin.sourceNode = ReadChain(list, count);
            LoadPlacements(Lmin.layoutObjects, Lmin.titleText, Lmin.startIndex, 1);

            // Ordinal comparison is exact and case-sensitive; only an identical string makes both
            // lists share one outline file.
            if (String.CompareOrdinal(Lmin.titleText, Lmin.captionText) != 0)
            {
                LoadPlacements(Lmin.pendingObjects, Lmin.captionText, Lmin.columnCount, 0);
            }
            else
            {
                // Both fields then refer to the same list and count, so outlines are loaded only
                // once, with order 1.
                Lmin.pendingObjects = Lmin.layoutObjects;
                Lmin.columnCount = Lmin.startIndex;
            }
        }

        /// <summary>
        /// Builds a singly linked chain of Layer records from the tokens at count and returns its
        /// head, or null when the chain length is 0.
        /// </summary>
        internal static Layer ReadChain(List<String> list, int count)
        {
            Int32 input_type;
            // The first token gives the number of layers to read.
            Boolean flag3 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out input_type);

            // This check runs before the zero test, so even a 0 must be followed by another token.
            if (count >= list.Count)
            {
                Division.ShowErrorAndExit("Insufficient number of input parameters");
            }

            if (input_type == 0)
            {
                return null;
            }

            Int32 cAcceptableBins;
            Int32 i, j, k;
            // One more Layer is created than is read so that the last read layer always has a
            // successor to link to.
            List<Layer> theStarts = new List<Layer>(input_type + 1);
            List<Layer> lastStart = new List<Layer>();

            for (i = 0; i <= input_type; i++)
                theStarts.Add(new Layer());

            for (i = 0; i < input_type; i++) {

                // The window starts at layer i, so lastStart[0] is the layer being filled and
                // lastStart[1] the one after it.
                lastStart = theStarts.GetRange(i, theStarts.Count - i);

                Boolean flag2_0 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out cAcceptableBins);

                if (count >= list.Count)
                {
                    Division.ShowErrorAndExit("Insufficient number of input parameters");
                }

                // Each layer needs between 1 and 256 bins; anything else is reported through
                // Division.ShowErrorAndExit.
                if (cAcceptableBins < 1 || cAcceptableBins > 256)
                {
                    Division.ShowErrorAndExit("invalid max No of fgo acceptable bins");
                }

                lastStart[0].Next = lastStart[1];

                // Inputs gets one slot more than there are bins; the extra last slot holds the
                // tail price read after the bin pairs.
                lastStart[0].Inputs = new List<Double>(new Double[cAcceptableBins + 1]);
                lastStart[0].InputIndices = new List<Int32>(new Int32[cAcceptableBins]);

                // Each bin takes two tokens, an integer index and a floating-point length, stored
                // at the same position in InputIndices and Inputs.
                for (j = 0; j < cAcceptableBins; j++)
                {
                    Boolean flag3_0 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out k);
                    Double dAcceptableLength;
                    Boolean flag3_1 = Double.TryParse(list[count++], NumberStyles.Float, null, out dAcceptableLength);
                    lastStart[0].Inputs[j] = dAcceptableLength;

                    if (count >= list.Count)
                    {
                        Division.ShowErrorAndExit("Insufficient number of input parameters");
                    }

                    lastStart[0].InputIndices[j] = k;
                }

                Double dUnfilledTailPrice;
                bool flag3_2 = Double.TryParse(list[count++], NumberStyles.Float, null, out dUnfilledTailPrice);
                lastStart[0].Inputs[cAcceptableBins] = dUnfilledTailPrice;

                if (count >= list.Count)
                {
                    Division.ShowErrorAndExit("Insufficient number of input parameters");
                }

                lastStart[0].Count = cAcceptableBins;

                // Every layer gets a fixed Height of 32000, and Channels is copied from it.
                lastStart[0].Height = 32000;
                lastStart[0].Channels = lastStart[0].Height;
            }

            // Cuts the link to the extra layer. With 2 layers, layers 0, 1 and 2 exist, 0 links to
            // 1, and 1's link to 2 is cleared, leaving the chain 0 then 1.
            lastStart[0].Next = null;
            
            return theStarts[0];
        }

        /// <summary>
        /// Reads the part section at the shared cursor in a fixed order and leaves count just past
        /// the last token it used, which ReadChain then starts from.
        /// </summary>
        internal static void ReadPartData(Int32 count0, List<String> list, ref Int32 count)
        {
            Int32 i, j, k;
            // 22 header tokens follow in this exact order, all integers except lowerLimit,
            // upperLimit and gapValue.
            Boolean flag0 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.dimension);
            Boolean flag1 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.rowCount);
            Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.pivotCount);
            Boolean flag2 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.vectorLength);
            Boolean flag3 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.lastIndex);
            Boolean flag4 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.iterationCount);
            Boolean flag5 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.solutionCount);
            Boolean flag6 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.slotCount);
            Boolean flag7 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.flagCount);
            Int32 ignored;
            // The token between flagCount and sweepCount is read and discarded so the cursor stays
            // aligned.
            Int32.TryParse(list[count++], NumberStyles.Integer, null, out ignored);
            Boolean flag8 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.sweepCount);
            Boolean flag9 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.spareCount);
            Boolean flag10 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.seedIndex);
            Double.TryParse(list[count++], NumberStyles.Float, null, out Lmin.lowerLimit);
            Double.TryParse(list[count++], NumberStyles.Float, null, out Lmin.upperLimit);
            Double.TryParse(list[count++], NumberStyles.Float, null, out Lmin.gapValue);
            Boolean flag11 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.activeCount);
            Boolean flag12 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.pivotIndex);
            Boolean flag13 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.probeCount);
            Boolean flag14 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.passCount);
            Boolean flag14_0 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.recursionLimit);
            Boolean flag14_1 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.offsetIndex);

            // solutionCount sets how many parameter records follow, 8 tokens each: Index, Row,
            // Type, three vertex indices, Weight and Column.
            Lmin.parameters = new List<Objects.parametr>(Lmin.solutionCount);
            i = 0;

            while (i < Lmin.solutionCount)
            {
                Lmin.parameters.Add(new Objects.parametr());
                Boolean flag15 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.parameters[i].Index);
                Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.parameters[i].Row);
                Boolean flag17 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.parameters[i].Type);
                Int32 temp;
                Int32.TryParse(list[count++], NumberStyles.Integer, null, out temp);
                Lmin.parameters[i].VertexIndices[0] = temp;
                Int32.TryParse(list[count++], NumberStyles.Integer, null, out temp);
                Lmin.parameters[i].VertexIndices[1] = temp;
                Int32.TryParse(list[count++], NumberStyles.Integer, null, out temp);
                Lmin.parameters[i].VertexIndices[2] = temp;
                // LoadPlacements passes Weight to Math.Cos and Math.Sin, so it is read as radians.
                Boolean flag21 = Double.TryParse(list[count++], NumberStyles.Float, null, out Lmin.parameters[i].Weight); //predetermined angle
                Boolean flag22 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.parameters[i].Column);
                // Group, Count and Label are not in the file and are reset for every record.
                Lmin.parameters[i].Group = 0;
                Lmin.parameters[i].Count = 0;
                Lmin.parameters[i].Label = null;

                for (k = 0; k < 2; k++)
                {
                    // Minimums start at +9.99999999e+08 and maximums at its negative, so any
                    // coordinate inside that range compares below the first and above the second.
                    Lmin.parameters[i].Bounds[k][0] = 9.99999999e+08;
                    Lmin.parameters[i].Bounds[k][1] = -9.99999999e+08;
                    Lmin.parameters[i].Minimums[k] = 9.99999999e+08;
                    Lmin.parameters[i].Maximums[k] = -9.99999999e+08;
                }

                i++;
            }
            
            // startIndex tokens follow, each an index into parameters; an index outside 0 to
            // solutionCount-1 makes the List indexer throw.
            Boolean flag16 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.startIndex);
            Lmin.layoutObjects = new List<Objects.lobject>(Lmin.startIndex);
            i = 0;

            while (i < Lmin.startIndex)
            {
                Lmin.layoutObjects.Add(new Objects.lobject());
                Boolean flag19 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out j);
                // Config refers to the record itself, so several parts with the same index share
                // one parameter object.
                Lmin.layoutObjects[i].Config = Lmin.parameters[j];
                i++;
            }

            // Uses the same condition as LoadProblem, so the pending list is read from the file
            // only when LoadProblem will load its outlines separately.
            if (String.CompareOrdinal(Lmin.titleText, Lmin.captionText) != 0)
            {
                Boolean flag23 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out Lmin.columnCount);
                Lmin.pendingObjects = new List<Objects.lobject>(Lmin.columnCount);
                i = 0;

                while (i < Lmin.columnCount)
                {
                    Lmin.pendingObjects.Add(new Objects.lobject());
                    Boolean flag24 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out k);
                    Lmin.pendingObjects[i].Config = Lmin.parameters[k];
                    i++;
                }
            }
            
            // Next comes the number of efficiency values, then the values, each stored in its own
            // slot of baseValues.
            Boolean flag25 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out j);
            i = 0;
            double dEfficiency = 0;
            Lmin.baseValues = new List<double>(new double[j]);
            
            // Each efficiency value is stored in its own slot of baseValues.
            while (i < j)
            {
                Boolean flag26 = Double.TryParse(list[count++], NumberStyles.Float, null, out dEfficiency);
                Lmin.baseValues[i] = dEfficiency;
                i++;
            }

            // When Lmin.maxIndex is positive, the values just read are overwritten with values
            // from the file named by pathText, tokenized the same way.
            if (Lmin.maxIndex > 0)
            {
                var lines = File.ReadAllLines(Lmin.pathText);
                list = new List<string>();
                // The first three tokens of that file are skipped, and values are taken from token
                // 3 onward.
                int position = 3;
                int idx = 0;

                while (lines.Length > idx)
                {
                    foreach (string line in lines[idx++].Split(' '))
                    {
                        if (line != "")
                            list.Add(line);
                    }
                }

                i = 0;

                while (i < j)
                {
                    Boolean flag27 = Double.TryParse(list[position++], NumberStyles.Float, null, out dEfficiency);
                    Lmin.baseValues[i] = dEfficiency;
                    i++;
                }
            }

        }

        /// <summary>
        /// Reads outlines for the first mnloadsheet parts from the named file. Each part has two
        /// skipped tokens, a point count and then x,y pairs. The points are rotated by the part's
        /// Weight, mirrored according to Group, and matched against earlier parts so that identical
        /// outlines share storage.
        /// </summary>
        internal static void LoadPlacements(List<Objects.lobject> mloadsheet, String mfilename_n, int mnloadsheet, int order)
        {
            Double dL, dW;

            // Reused as scratch space for the reversed outline of mirrored parts.
            List<Double>[] lines = new List<double>[2];

            char[] csBuffer = null;
            String[] FileContentsOnetoType = File.ReadAllLines(mfilename_n);
            List<String> list = new List<string>();
            int count = 0;
            int j = 0;

            while (FileContentsOnetoType.Length > j)
            {
                foreach (string line in FileContentsOnetoType[j++].Split(' '))
                {
                    if (line != "")
                        list.Add(line);
                }
            }

            // The file is also kept as a list of characters so the rest of a header line can be
            // located by character position while count keeps indexing tokens.
            var FileContentsOneAtATime = File.ReadAllText(mfilename_n).ToCharArray().ToList();

            int k = 0;
            int p;
            int j0, k0;
            for (int i = 0; i < mnloadsheet; i++)
            {
                var lobject = mloadsheet[i];

                // Get in the no, of outer points
                count += 2;
                // p is stored as PointCount even for skipped parts, where it is later set to 0.
                Boolean flag0_0 = Int32.TryParse(list[count++], NumberStyles.Integer, null, out p);

                lobject.Outputs = null;
                lobject.Normals = null;
                lobject.Centers = null;
                lobject.Extents = null;
                lobject.PointCount = p;

                // SkipWhitespace turns the token index into the character position of the next
                // token, and count then moves past every token from there to the end of that line.
                // Both scans treat only spaces and line breaks as separators, which keeps the
                // token index and character position in step.
                k = SkipWhitespace(FileContentsOneAtATime, count);
                int cbToParse = ReadLine(ref csBuffer, FileContentsOneAtATime, k, 99);
                count += CountNonWhitespace(FileContentsOneAtATime, k, cbToParse);
                k = cbToParse;

                // A part is skipped when its Type is 2, it has no points, or its Row is 0. Two
                // tokens per point are stepped over, and PointCount is set to 0 so that later
                // parts do not match against it.
                if (lobject.Config.Type == 2 || p == 0 || lobject.Config.Row == 0)
                {
                    for (j = 0; j < p; j++)
                        count += 2;
                    lobject.PointCount = 0;
                    continue;
                }

                // Each point gets its own two-element list, x at index 0 and y at index 1.
                lobject.Outputs = new List<Double>[p];

                for (int idx = 0; idx < p; idx++)
                {
                    lobject.Outputs[idx] = new List<double>(new double[2]);
                }

                for (j = 0; j < p; j++) // read in the outer points and start of transformation
                {
                    bool flag0_1 = Double.TryParse(list[count++], NumberStyles.Float, null, out dL);
                    bool flag0_2 = Double.TryParse(list[count++], NumberStyles.Float, null, out dW);
                    // Rotates each point clockwise by Weight radians; with Weight = pi/2 the point
                    // (1, 0) becomes (0, -1).
                    lobject.Outputs[j][0] = dL * Math.Cos(lobject.Config.Weight) + dW * Math.Sin(lobject.Config.Weight);
                    lobject.Outputs[j][1] = dW * Math.Cos(lobject.Config.Weight) - dL * Math.Sin(lobject.Config.Weight);
                    if (lobject.Config.Group == 1)
                        lobject.Outputs[j][1] = -lobject.Outputs[j][1]; // mirrored about x axis
                    if (lobject.Config.Group == 2)
                        lobject.Outputs[j][0] = -lobject.Outputs[j][0]; // mirrored about y aoxis
                }

                // A mirror flips the orientation of an outline, so reversing the point order for
                // mirrored parts restores the original winding.
                if (lobject.Config.Group > 0)
                {
                    lines = new List<double>[p];
                    for (int idx0 = 0; idx0 < p; idx0++)
                        lines[idx0] = new List<double>(new double[2]);
                    j = 0;
                    for (; j < p; j++)
                    {
                        lines[j][0] = lobject.Outputs[p - j - 1][0];
                        lines[j][1] = lobject.Outputs[p - j - 1][1];
                    }
                    lobject.Outputs = lines;
                }

                // FIND MATCHING FIRST SHAPE
                for (j0 = i - 1; j0 >= 0; j0--) // check all previous shapes
                {
                    // Only parts with the same point count are compared; skipped parts have
                    // PointCount 0 and never match, since parts with no points are skipped too.
                    if (mloadsheet[j0].PointCount == p)
                    {
                        // check all points are identical
                        for (k0 = 0; k0 < p; k0++)
                        {
                            // Points count as equal when both coordinates differ by at most 1e-05,
                            // so near-identical outlines still share storage.
                            if (Math.Abs(mloadsheet[j0].Outputs[k0][0] - lobject.Outputs[k0][0]) > 1e-05)
                                break; // the point is different
                            if (Math.Abs(mloadsheet[j0].Outputs[k0][1] - lobject.Outputs[k0][1]) > 1e-05)
                                break; // the point is different
                        }
                        // k0 reaches p only when the loop ran through every point without a break.
                        if (k0 == p) // this shape has been seen before for this layout
                        {
                            // The earlier part's array is reused, so both parts refer to the same
                            // outline storage.
                            lobject.Outputs = mloadsheet[j0].Outputs;
                            // With order 0 only the outline is shared. Otherwise the centers,
                            // extents and normals of the earlier part are shared as well.
                            if (order == 0)
                                break;
                            lobject.Centers = mloadsheet[j0].Centers;
                            lobject.Extents = mloadsheet[j0].Extents;
                            lobject.Normals = mloadsheet[j0].Normals;
                            break;
                        }
                    }
                }
                // j0 is below 0 only when no earlier part matched. Bounds are computed only when
                // order is not 0, so the pending list (order 0) never gets them.
                if (j0 < 0 && order != 0)// its a new vertex set:- find max and min limits
                    Objects.lobject.ComputeBounds(i, p);
            }
        }

        /// <summary>
        /// Uses only the first two elements of each array.
        /// </summary>
        internal static double DotProduct(double[] vect0, double[] vect1)
        {
            return vect0[0] * vect1[0] + vect0[1] * vect1[1];
        }

        /// <summary>
        /// Copies characters from pos into a new buffer of n characters until a newline, scanning
        /// at most n-1 positions, and returns the index just past that newline. Any '\r' it meets
        /// is removed from src itself, so later positions in src shift. For example, "ab\r\ncd"
        /// from 0 returns 3, which is where 'c' sits after the removal.
        /// </summary>
        internal static int ReadLine(ref char[] ptr, List<char> src, int pos, int n)
        {
            ptr = new char[n];
            int j = 0;
            for (int i = pos; i < pos + n - 1; i++)
            {
                if (src[i] == '\n')
                {
                    ptr[j] = src[i];
                    pos++;
                    break;
                }
                if (src[i] == '\r')
                {
                    src.RemoveAt(i); i--; continue;
                }
                ptr[j++] = src[i]; pos++;
            }
            return pos;
        }

        /// <summary>
        /// Returns the character index where token number pos (counting from 0) begins, by skipping
        /// pos runs of separators and token characters and then any separators after them; for "a
        /// b\nc" and pos 2 it returns 4, the 'c'.
        /// </summary>
        internal static int SkipWhitespace(List<char> src, int pos)
        {
            int j = 0;
            for (int i = 0; i < pos; i++)
            {
                while (src[j] == '\r' || src[j] == ' ' || src[j] == '\n')
                    j++;
                while (src[j] != '\r' && src[j] != ' ' && src[j] != '\n')
                    j++;
            }
            while (src[j] == '\r' || src[j] == ' ' || src[j] == '\n')
                j++;
            return j;
        }

        /// <summary>
        /// Counts the tokens that begin between pos and n; for "x y\n" from 0 to 4 it returns 2.
        /// </summary>
        internal static int CountNonWhitespace(List<char> src, int pos, int n)
        {
            int j = 0;
            int i = pos;
            while (i < n)
            {
                if (src[i] == '\r' || src[i] == ' ' || src[i] == '\n')
                {
                    i++;
                    continue;
                }
                while (src[i] != '\r' && src[i] != ' ' && src[i] != '\n')
                    i++;
                j++;
            }
            return j;
        }

        /// <summary>
        /// Passes a fixed key to LoadOnCu and returns its result.
        /// </summary>
        internal static String GetDataDirectory()
        {
            return Input.LoadOnCu("RhinoNestKernel");
        }
    }
}
