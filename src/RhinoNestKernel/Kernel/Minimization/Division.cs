/*
 * Reads contour records from a text file whose folder comes from the registry, offsets each
 * contour, splits it into convex pieces or segment outlines, and appends the results to one output
 * file. RunMinimization drives each record in turn. BuildContourRing builds a doubly linked ring
 * of conturs in ContourRing, and ApplyOffsetStep moves its corners, linking in spare vertices from
 * InsertedContours. ResolveHullEdges then splits the ring where it touches itself and cuts off
 * convex pieces found by ClassifyEdge, writing each through WriteSegmentPoints; rings of one or
 * two points go through WriteSegmentResult or WriteSingleResult. Every edge line is kept in its
 * start vertex's Offsets as a unit normal plus constant, and all state lives in static fields
 * shared by these methods, so they rely on being called in this order by one caller at a time.
 */
using RhinoNestKernel.Kernel.InputOutput;
using RhinoNestKernel.Kernel.Minimization.Objects;
using App.Rendering;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Globalization;

namespace RhinoNestKernel.Kernel.Minimization
{
    /// <summary>
    /// Класс выполняет разделение контуров
    /// </summary>
    public static class Division
    {
        #region Fields
        /// <summary>
        /// Offset inputs set by RunMinimization; MaxOffset holds twice the maxOffset argument.
        /// ApplyOffsetStep and WriteSegmentResult use MinOffset when CaseId is positive and
        /// MaxOffset - MinOffset otherwise. For example, minOffset 1 and maxOffset 3 give 1 for
        /// CaseId 4, and 6 - 1 = 5 for CaseId -2 or 0.
        /// </summary>
        internal static double MinOffset;
        internal static double MaxOffset;

        // Грани контуров
        internal static List<conturs> ContourRing;
        /// <summary>
        /// After RunMinimization these name the same list object as ContourRing, so setting
        /// HullVertices[0] also changes ContourRing[0]. Element 0 is the vertex from which rings
        /// are walked, and it is reassigned while ResolveHullEdges splits and cuts.
        /// </summary>
        internal static List<conturs> HullVertices;
        internal static List<conturs> SourceContours;

        /// <summary>
        /// ScratchContour is the cursor of WriteSegmentResult. ScanStart and ScanNext bound the
        /// chord searched in ResolveHullEdges, and PairLeft and PairRight hold that chord's ends
        /// while a piece is written.
        /// </summary>
        internal static conturs ScratchContour;
        internal static conturs ScanStart;
        internal static conturs ScanNext;
        internal static conturs PairLeft;
        internal static conturs PairRight;

        /// <summary>
        /// Pool of spare vertices, one per input point, that the offset methods link into the ring
        /// when a corner becomes two points; each vertex adds at most one, so PointCount entries
        /// are enough.
        /// </summary>
        internal static List<conturs> InsertedContours;

        /// <summary>
        /// Header of the current record. CaseId picks the offset and, together with the sign of
        /// CaseVariant, the winding and the output path. PointCount is the vertex count, lowered
        /// when duplicates are dropped.
        /// </summary>
        internal static int CaseId;
        internal static int CaseVariant;
        internal static int PointCount;

        internal static string PendingText;
        /// <summary>
        /// Ring size counted at the start of ResolveHullEdges; it is not lowered as pieces are cut
        /// off, so it only bounds the chord search loosely.
        /// </summary>
        internal static int HullSize;
        internal static TextWriter TraceWriter;
        internal static TextWriter OutputWriter;

        /// <summary>
        /// Row values for the eight-point outline written by WriteSegmentResult.
        /// </summary>
        internal static double SinAngle = (double)Math.Sin(0.3942699);
        /// <summary>
        /// Absolute tolerance for side tests and near-zero checks; twice this value is also the x
        /// and y step to the extra point given to a single-point record.
        /// </summary>
        internal static double Epsilon = 1e-4;
        #endregion
        /// <summary>
        /// Gives every list and scan field a new non-null value; RunMinimization replaces
        /// ContourRing and InsertedContours for each record with lists sized to its point count.
        /// </summary>
        internal static void InitializeContours()
        {
            ContourRing = new List<conturs>();
            HullVertices = new List<conturs>();
            SourceContours = new List<conturs>();
            InsertedContours = new List<conturs>();
            ScratchContour = new conturs();
            ScanStart = new conturs();
            ScanNext = new conturs();
            PairLeft = new conturs();
            PairRight = new conturs();
        }
        /// <summary>
        /// Chooses the offset for the current record and moves its ring: a value of at least
        /// Epsilon goes to OffsetInward, one of at most -Epsilon goes to OffsetOutward, and
        /// anything between leaves the ring unchanged.
        /// </summary>
        internal static void ApplyOffsetStep()
        {
            // Проверка количества вершин в контуре
            if (PointCount < 3)
                return;

            // Характерный размер системы
            double offset = CaseId > 0 ? MinOffset : MaxOffset - MinOffset;

            if (IsNearZero(offset))
                return;

            // Если размер системы больше нуля, то выполняем уменьшение контуров
            if (offset >= 0)
                OffsetInward(offset);
            // иначе увеличение
            else
                OffsetOutward(offset);
        }
        // Разделение контуров для системы при отрицательном увеличении
        internal static void OffsetInward(double distance)
        {
            // Each corner is moved so that both adjacent edge lines shift against their normals by
            // distance. Where the next vertex lies on the normal side of the previous edge line,
            // the corner is replaced by two points, the second taken from InsertedContours.
            conturs current;
            double[] bisector = new double[2];
            double[] direction = new double[2];
            int inserted = 0;

            // PointCount is recounted from the ring, and the walk leaves current at
            // ContourRing[0].Parent, so the pass below starts at the last vertex and visits the
            // PointCount original vertices.
            PointCount = 1;
            current = ContourRing[0];
            while (current != ContourRing[0].Parent)
            {
                current = current.Next;
                PointCount++;
            }

            for (int i = 0; i < PointCount; i++, current = current.Next)
            {
                // The next vertex lies on or behind the previous edge line (value ≤ 0), so a
                // single moved corner, where the two shifted lines meet, is enough.
                if (DotHomogeneous(current.Parent.Offsets, current.Next.Corner) <= 0)
                {
                    // 2D cross product of the two unit normals; a value near zero means the edges
                    // are parallel, so the corner simply moves by -normal·distance.
                    double cross = current.Parent.Offsets[0] * current.Offsets[1] - current.Parent.Offsets[1] * current.Offsets[0];
                    if (IsNearZero(cross))
                    {
                        current.Corner[0] -= current.Offsets[0] * distance;
                        current.Corner[1] -= current.Offsets[1] * distance;
                    }
                    else
                    {
                        // Solving n_prev·s = n_cur·s = -distance gives this shift. For example,
                        // n_prev (0,1), n_cur (1,0) and distance 1 give cross = -1 and shift
                        // (-1,-1), and both dot products are -1.
                        double shiftX = (current.Parent.Offsets[1] - current.Offsets[1]) * distance / cross;
                        double shiftY = (current.Offsets[0] - current.Parent.Offsets[0]) * distance / cross;
                        current.Corner[0] += shiftX;
                        current.Corner[1] += shiftY;
                    }
                }
                else
                {
                    // Average of the two edge directions, each normal turned a quarter turn. Its
                    // length is the cosine of half the angle between the edges: 1 for a straight
                    // continuation and 0 for a full reversal.
                    bisector[0] = 0.5 * (-current.Parent.Offsets[1] - current.Offsets[1]);
                    bisector[1] = 0.5 * (current.Parent.Offsets[0] + current.Offsets[0]);

                    double length = DotProduct2D(bisector, bisector);
                    if (length > 0)
                        length = Math.Sqrt(length);

                    // For reversing edges the average vanishes, so the corner falls back to moving
                    // along the previous edge's negated normal.
                    if (length < 1e-5)
                    {
                        direction[0] = -current.Parent.Offsets[0];
                        direction[1] = -current.Parent.Offsets[1];
                    }
                    else
                    {
                        bisector[0] /= length;
                        bisector[1] /= length;

                        // A quarter turn of the unit average direction equals the negated average
                        // normal, so the corner moves against both normals.
                        direction[0] = -bisector[1];
                        direction[1] = bisector[0];
                    }

                    // With c the cosine above, (1 - c)/(1 + c) is the squared tangent of the half
                    // angle. Edges at right angles give c ≈ 0.7071, ratio ≈ 0.1716 and a
                    // half-spread of 0.4142·distance along the average direction.
                    double ratio = (1 - length) / (1 + length);
                    if (ratio > 0.1e-5)
                    {
                        ratio = Math.Sqrt(ratio);
                    }
                    else
                    {
                        // A nearly straight corner needs only one shifted point, and nothing is
                        // inserted.
                        current.Corner[0] += direction[0] * distance;
                        current.Corner[1] += direction[1] * distance;
                        continue;
                    }

                    ratio *= distance;

                    bisector[0] *= ratio;
                    bisector[1] *= ratio;

                    // The corner first moves by distance against the average normal, then splits
                    // into two points placed ±ratio along the average direction, with the new one
                    // ahead.
                    current.Corner[0] += direction[0] * distance;
                    current.Corner[1] += direction[1] * distance;

                    InsertedContours[inserted].Corner[0] = current.Corner[0] + bisector[0];
                    InsertedContours[inserted].Corner[1] = current.Corner[1] + bisector[1];

                    current.Corner[0] -= bisector[0];
                    current.Corner[1] -= bisector[1];

                    // The new vertex takes current's edge line and zeroed flags, and is then
                    // linked between current and current's old successor.
                    InsertedContours[inserted].Offsets[0] = current.Offsets[0];
                    InsertedContours[inserted].Offsets[1] = current.Offsets[1];
                    InsertedContours[inserted].Offsets[2] = current.Offsets[2];

                    InsertedContours[inserted].Index = 0;
                    InsertedContours[inserted].EdgeCount = 0;

                    InsertedContours[inserted].Parent = current;
                    InsertedContours[inserted].Next = current.Next;
                    current.Next.Parent = InsertedContours[inserted];
                    current.Next = InsertedContours[inserted++];

                    // Stepping onto the new vertex makes the loop's advance skip it, so only
                    // original vertices are processed.
                    current = current.Next;
                }
            }
        }
        // Разделение контуров для системы при положительном увеличении
        internal static void OffsetOutward(double distance)
        {
            // Mirror of OffsetInward for a negative distance. It starts at ContourRing[0] and uses
            // PointCount as BuildContourRing left it, without recounting the ring.
            int inserted = 0;

            conturs current = ContourRing[0];
            double[] bisector = new double[2];
            double[] direction = new double[2];

            for (int i = 0; i < PointCount; i++, current = current.Next)
            {
                double length;

                // Here the single-point case is for a next vertex on or in front of the previous
                // edge line (value ≥ 0).
                if (DotHomogeneous(current.Parent.Offsets, current.Next.Corner) >= 0)
                {
                    // Difference of the two normals, turned a quarter turn; its unit vector times
                    // the negative distance is the corner's shift. Equal normals make it vanish,
                    // so the corner then moves by -normal·distance.
                    bisector[0] = -current.Parent.Offsets[1] + current.Offsets[1];
                    bisector[1] = current.Parent.Offsets[0] - current.Offsets[0];

                    length = Math.Sqrt(DotProduct2D(bisector, bisector));
                    if (IsNearZero(length))
                    {
                        current.Corner[0] -= current.Offsets[0] * distance;
                        current.Corner[1] -= current.Offsets[1] * distance;
                    }
                    else
                    {
                        current.Corner[0] += bisector[0] / length * distance;
                        current.Corner[1] += bisector[1] / length * distance;
                    }
                }
                else
                {
                    bisector[0] = 0.5 * (-current.Parent.Offsets[1] - current.Offsets[1]);
                    bisector[1] = 0.5 * (current.Parent.Offsets[0] + current.Offsets[0]);

                    length = DotProduct2D(bisector, bisector);
                    if (length > 0)
                        length = Math.Sqrt(length);

                    if (length < 1e-5)
                    {
                        direction[0] = -current.Parent.Offsets[0];
                        direction[1] = -current.Parent.Offsets[1];
                    }
                    else
                    {
                        bisector[0] /= length;
                        bisector[1] /= length;

                        direction[0] = -bisector[1];
                        direction[1] = bisector[0];
                    }

                    double ratio = (1 - length) / (1 + length);
                    if (ratio > 0.1e-5)
                    {
                        ratio = Math.Sqrt(ratio);
                    }
                    else
                    {
                        current.Corner[0] += direction[0] * distance;
                        current.Corner[1] += direction[1] * distance;
                        continue;
                    }

                    // Because distance is negative, the scaled bisector points backwards.
                    // Subtracting it below therefore still places the inserted vertex ahead of
                    // current along the average direction, the same order as in OffsetInward.
                    ratio *= distance;

                    bisector[0] *= ratio;
                    bisector[1] *= ratio;

                    current.Corner[0] += direction[0] * distance;
                    current.Corner[1] += direction[1] * distance;

                    InsertedContours[inserted].Corner[0] = current.Corner[0] - bisector[0];
                    InsertedContours[inserted].Corner[1] = current.Corner[1] - bisector[1];

                    current.Corner[0] += bisector[0];
                    current.Corner[1] += bisector[1];

                    InsertedContours[inserted].Offsets[0] = current.Offsets[0];
                    InsertedContours[inserted].Offsets[1] = current.Offsets[1];
                    InsertedContours[inserted].Offsets[2] = current.Offsets[2];

                    InsertedContours[inserted].Index = 0;
                    InsertedContours[inserted].EdgeCount = 0;

                    InsertedContours[inserted].Parent = current;
                    InsertedContours[inserted].Next = current.Next;
                    current.Next.Parent = InsertedContours[inserted];
                    current.Next = InsertedContours[inserted++];

                    current = current.Next;
                }
            }
        }
        /// <summary>
        /// Returns 1 when the vertex after second or the vertex before first lies on line within
        /// Epsilon. It returns 0 otherwise, or when second directly follows first. first and second
        /// are passed by value, so only the returned flag reaches the caller.
        /// </summary>
        internal static int AdvancePairPointer(conturs first, conturs second, double[] line)
        {
            int advanced = 0;

            if (first.Next == second)
                return 0;

            if (IsNearZero(DotHomogeneous(line, second.Next.Corner)))
            {
                second = second.Next;
                advanced = 1;
            }
            if (IsNearZero(DotHomogeneous(line, first.Parent.Corner)))
            {
                first = first.Parent;
                advanced = 1;
            }
            return advanced;
        }

        /// <summary>
        /// Drops each vertex whose incoming and outgoing edges have the same unit normal, so that
        /// it sits inside a straight run. It then recomputes the normals and writes the new ring
        /// size to count. Normals are refreshed first because offsetting moved corners without
        /// updating their edge lines.
        /// </summary>
        internal static void RemoveDuplicateVertices(ref int count)
        {
            conturs current;
            conturs next;

            int i;

            int removed = 0;
            int remaining = count;

            current = HullVertices[0];

            for (i = 0; i < remaining; i++)
            {
                bool computed = ComputeUnitNormal(current.Corner, current.Next.Corner, ref current.Offsets);
                current = current.Next;
            }

            current = HullVertices[0];
            next = current.Next;

            i = 0;
            // The loop makes count - 1 comparisons from HullVertices[0] on and never tests the
            // closing pair, so HullVertices[0] itself is kept. After a removal current stays put,
            // so the merged edge is tested against its new successor.
            while (i < count - 1)
            {
                // Equal normals within Epsilon mean the two edges share a direction. Since they
                // meet at next they also share a line, so current's Offsets stay valid for the
                // merged edge.
                if (IsNearZero(current.Offsets[0] - next.Offsets[0]) && IsNearZero(current.Offsets[1] - next.Offsets[1]))
                {
                    conturs following = next.Next;
                    current.Next = following;
                    following.Parent = current;

                    remaining--;
                    removed = 1;
                }
                else
                {
                    current = current.Next;
                }

                i++;
                next = current.Next;
            }

            // Without a removal the ring and count are already correct.
            if (removed <= 0)
                return;

            current = HullVertices[0];
            i = 0;
            while (i < remaining)
            {
                bool recomputed = ComputeUnitNormal(current.Corner, current.Next.Corner, ref current.Offsets);
                i++;
                current = current.Next;
            }

            count = remaining;
        }

        /// <summary>
        /// Returns 0 when a neighbour of other falls into the wedge formed by the two edges meeting
        /// at edge, and 1 otherwise. At a convex corner a neighbour counts when it is no more than
        /// Epsilon behind either edge line; otherwise it counts when it is strictly on the normal
        /// side of either line. ResolveHullEdges calls this both ways for two coincident vertices
        /// and splits the ring on a 0.
        /// </summary>
        internal static int CheckEdgeOverlap(conturs edge, conturs other)
        {
            double first;

            if (IsConvexChain(edge.Parent, edge.Next) > 0)
            {
                first = DotHomogeneous(edge.Parent.Offsets, other.Parent.Corner);
                double second = DotHomogeneous(edge.Offsets, other.Parent.Corner);

                if ((first > -Epsilon) && (second > -Epsilon) && (first + second > -Epsilon))
                    return 0;

                first = DotHomogeneous(edge.Parent.Offsets, other.Next.Corner);
                second = DotHomogeneous(edge.Offsets, other.Next.Corner);

                if ((first > -Epsilon) && (second > -Epsilon) && (first + second > -Epsilon))
                    return 0;
            }
            else
            {
                if (DotHomogeneous(edge.Parent.Offsets, other.Parent.Corner) > 0)
                    return 0;
                if (DotHomogeneous(edge.Offsets, other.Parent.Corner) > 0)
                    return 0;
                if (DotHomogeneous(edge.Parent.Offsets, other.Next.Corner) > 0)
                    return 0;
                if (DotHomogeneous(edge.Offsets, other.Next.Corner) > 0)
                    return 0;
            }
            return 1;
        }

        /// <summary>
        /// Writes the line through start and end as (a, b, c), where (a, b) is the edge direction
        /// turned clockwise. DotHomogeneous is then zero at both ends and positive to the right of
        /// the direction in y-up axes; start (0,0) and end (2,0) give (0,-2,0), scaled to (0,-1,0).
        /// Returns false, leaving the unscaled values, when the points are within 1e-7 of each
        /// other.
        /// </summary>
        internal static bool ComputeUnitNormal(double[] start, double[] end, ref double[] normal)
        {
            normal[0] = end[1] - start[1];
            normal[1] = start[0] - end[0];
            normal[2] = end[0] * start[1] - start[0] * end[1];

            double length = Math.Sqrt(DotProduct2D(normal, normal));

            if (length < 1e-7)
                return false;

            for (int i = 0; i < 3; i++)
            {
                normal[i] = normal[i] / length;
            }

            return true;
        }
        // Считывание данных о контуре
        internal static bool RunMinimization(double minOffset, double maxOffset)
        {
            // Each record is a header of CaseId, CaseVariant and PointCount, followed by
            // coordinate pairs that BuildContourRing reads. The results for all records are
            // appended to one output file, which is closed at the end. TryParse turns an
            // unreadable header value into 0, and numbers are parsed with the current culture.
            char[] lineBuffer = null;

            MinOffset = minOffset;
            // MaxOffset is doubled here, so the MaxOffset - MinOffset used by ApplyOffsetStep is
            // built from 2·maxOffset.
            MaxOffset = maxOffset * 2.0;

            // The base folder is a value under the current user's registry key; an empty string
            // leaves both paths relative to the working directory.
            string folder = GetRegistryPath();

            string inputPath = Path.Combine(folder, StringTable.ReadString(3631), StringTable.ReadString(3634));

            string[] lines = File.ReadAllLines(inputPath);
            List<string> tokens = new List<string>();
            int position = 0;
            int lineIndex = 0;
            // Every line is split on single spaces and empty pieces are dropped, giving one flat
            // token list for all records.
            while (lines.Length > lineIndex)
            {
                string[] parts = lines[lineIndex++].Split(' ');
                tokens.AddRange(parts.Where(n => n != ""));
            }
            // The whole file as characters, for the header-line reader used below.
            List<char> characters = File.ReadAllText(inputPath).ToCharArray().ToList();

            // The argument true opens the file for appending, so earlier results stay in it.
            OutputWriter = new StreamWriter(Path.Combine(folder, StringTable.ReadString(3631), StringTable.ReadString(3657)), true);

            while (position < tokens.Count)
            {
                int.TryParse(tokens[position++], NumberStyles.Integer, null, out CaseId);

                while (tokens[position] == "")
                    position++;

                int.TryParse(tokens[position++], NumberStyles.Integer, null, out CaseVariant);

                while (tokens[position] == "")
                    position++;

                bool parsed = int.TryParse(tokens[position++], NumberStyles.Integer, null, out PointCount);

                if (tokens.Count > 0)
                {
                    // The rest of the header is read as one line of at most 123 characters, and
                    // position moves past the tokens on it.
                    int lineStart = Input.SkipWhitespace(characters, position);
                    int lineEnd = Input.ReadLine(ref lineBuffer, characters, lineStart, 124);
                    position += Input.CountNonWhitespace(characters, lineStart, lineEnd);
                }

                if (PointCount != 0)
                {
                    // One slot more than the points, because BuildContourRing links each vertex to
                    // slot i + 1 before closing the ring.
                    ContourRing = new List<conturs>(PointCount + 1);
                    InsertedContours = new List<conturs>(PointCount);
                    for (int i = 0; i <= PointCount; i++)
                        ContourRing.Add(new conturs());
                    for (int i = 0; i < PointCount; i++)
                        InsertedContours.Add(new conturs());
                    BuildContourRing(tokens, ref position);

                    SourceContours = ContourRing;
                    HullVertices = ContourRing;
                    // PointCount here is the count after consecutive duplicates were dropped, so
                    // three points with two equal ones go to WriteSegmentResult.
                    if (PointCount > 2)
                    {
                        ApplyOffsetStep();
                        // CaseId negative with CaseVariant non-negative, or CaseId positive with
                        // CaseVariant negative: such records are written edge by edge after
                        // offsetting. All others, including CaseId 0, are split into convex
                        // pieces.
                        if ((CaseId < 0 && CaseVariant >= 0) || (CaseId > 0 && CaseVariant < 0))
                            WriteSingleResult();
                        else
                            ResolveHullEdges();
                    }
                    else
                        WriteSegmentResult();
                }
                else
                {
                    // A record with no points still writes a header with CaseId and the absolute
                    // CaseVariant.
                    string emptyRecord = string.Concat(StringTable.ReadString(3678), CaseId.ToString(), StringTable.ReadString(2439), Math.Abs(CaseVariant).ToString(), StringTable.ReadString(3681));
                    OutputWriter.Write(emptyRecord);
                }
            }
            OutputWriter.Close();
            return true;
        }
        /// <summary>
        /// Splits the ring at HullVertices[0] recursively wherever it touches itself, then cuts off
        /// convex pieces one at a time and writes each. Every call recounts HullSize and removes
        /// straight-run vertices first.
        /// </summary>
        internal static void ResolveHullEdges()
        {
            conturs current;

            double[] line = new double[3];
            HullSize = 1;

            current = HullVertices[0];
            while (current != HullVertices[0].Parent)
            {
                current = current.Next;
                HullSize++;
            }

            RemoveDuplicateVertices(ref HullSize);

            current = HullVertices[0];
            // Checks every pair of vertices; two within 1e-7 in both coordinates are candidates
            // for a split.
            for (; current.Next != HullVertices[0]; current = current.Next)
            {
                conturs other = current.Next;
                for (; other != HullVertices[0]; other = other.Next)
                {
                    if (Math.Abs(current.Corner[0] - other.Corner[0]) > 1e-7)
                        continue;
                    if (Math.Abs(current.Corner[1] - other.Corner[1]) > 1e-7)
                        continue;

                    if ((CheckEdgeOverlap(current, other) <= 0) || (CheckEdgeOverlap(other, current) <= 0))
                    {
                        // Swapping the successors of current and other turns one ring into two.
                        // For example, ring v0…v5 with v2 on v5 becomes v2→v0→v1→v2 and
                        // v5→v3→v4→v5. HullVertices[0] holds current's old successor in the
                        // meantime.
                        current.Next.Parent = other;
                        other.Next.Parent = current;

                        HullVertices[0] = current.Next;
                        current.Next = other.Next;
                        other.Next = HullVertices[0];

                        // Each half is resolved, and its pieces written, in its own recursive
                        // call; this call then ends.
                        HullVertices[0] = current;
                        ResolveHullEdges();
                        HullVertices[0] = other;
                        ResolveHullEdges();
                        return;
                    }
                }
            }
            while (true)
            {
                // When no vertex lies behind any edge line of the ring other than its closing
                // edge, the whole ring is written as one piece.
                if (IsConvexChain(HullVertices[0], HullVertices[0].Parent) > 0)
                {
                    WriteSegmentPoints(HullVertices[0], HullVertices[0].Parent);
                    return;
                }

                int result = 0;
                // Looks for a start whose chord to the vertex two ahead closes a convex piece with
                // nothing inside. HullSize + 2 tries without success leave only the edge-by-edge
                // output.
                for (ScanStart = HullVertices[0]; result < HullSize + 2; result++)
                {
                    ScanNext = ScanStart.Next.Next;
                    if (ClassifyEdge(ScanStart, ScanNext) == 0)
                        break;

                    ScanStart = ScanStart.Next;
                }

                if (result == HullSize + 2)
                {
                    WriteSingleResult();
                    return;
                }

                // The chord is then widened backwards and forwards as long as the piece stays
                // valid; the last failed forward test decides what happens next.
                while ((result = ClassifyEdge(ScanStart.Parent, ScanNext)) == 0)
                {
                    ScanStart = ScanStart.Parent;
                }

                while ((result = ClassifyEdge(ScanStart, ScanNext.Next)) == 0)
                {
                    ScanNext = ScanNext.Next;
                }

                // A vertex lies on the widened chord away from its ends, so the walk restarts from
                // ScanNext without cutting.
                if (result == 2)
                {
                    HullVertices[0] = ScanNext;
                    continue;
                }

                // Line of the chord from ScanStart to ScanNext, used to find vertices lying on it.
                bool found = ComputeUnitNormal(ScanStart.Corner, ScanNext.Corner, ref line);

                // A vertex is written only while its EdgeCount or Index is zero. When no
                // neighbouring vertex lies on the chord, the piece's start gets EdgeCount and its
                // end gets Index for this write, and the saved values are restored afterwards.
                PairRight = ScanNext;
                PairLeft = ScanStart;
                int advanced = AdvancePairPointer(PairRight, PairLeft, line);
                int savedIndex = PairRight.Index;
                int savedEdgeCount = PairLeft.EdgeCount;

                if (advanced == 0)
                {
                    PairLeft.EdgeCount = 1;
                    PairRight.Index = 1;
                }

                WriteSegmentPoints(PairLeft, PairRight);

                PairRight.Index = savedIndex;
                PairLeft.EdgeCount = savedEdgeCount;

                // After the write, the vertices between ScanStart and ScanNext are unlinked and
                // the chord becomes ScanStart's edge. The loop then goes on with the smaller ring
                // from ScanStart. The cut's ends get flags only when neither check found a vertex
                // on the chord.
                if (advanced + AdvancePairPointer(ScanStart, ScanNext, line) == 0)
                {
                    ScanStart.Index = 1;
                    ScanNext.EdgeCount = 1;
                }

                bool updated = ComputeUnitNormal(ScanStart.Corner, ScanNext.Corner, ref ScanStart.Offsets);

                HullVertices[0] = ScanStart;
                ScanStart.Next = ScanNext;
                ScanNext.Parent = ScanStart;
            }
        }

        /// <summary>
        /// Coordinates are read from tokens starting at index, and index is left after them, at the
        /// next record. Consecutive duplicate points are dropped, the ring is closed, normals are
        /// set, and the winding is made to match the case.
        /// </summary>
        internal static void BuildContourRing(List<string> tokens, ref int index)
        {
            int i, j, k;
            double area = 0.0;

            for (i = 0; i < PointCount; i++)
            {
                // Running out of tokens shows a message and asks the application to exit.
                if (tokens.Count <= index)
                {
                    ShowErrorAndExit(StringTable.ReadString(3688));
                }

                bool parsedX = double.TryParse(tokens[index++], NumberStyles.Float, null, out ContourRing[i].Corner[0]);
                bool parsedY = double.TryParse(tokens[index++], NumberStyles.Float, null, out ContourRing[i].Corner[1]);

                // A point within 1e-6 of the previous one in both coordinates reuses that slot and
                // lowers PointCount, so the loop bound shrinks too. Points (0,0),(0,0),(1,0) fill
                // slots 0 and 1 and leave PointCount at 2.
                if (i > 0)
                {
                    if (Math.Abs(ContourRing[i].Corner[0] - ContourRing[i - 1].Corner[0]) < 1e-6)
                    {
                        if (Math.Abs(ContourRing[i].Corner[1] - ContourRing[i - 1].Corner[1]) < 1e-6)
                        {
                            i--;
                            PointCount--;
                            continue;
                        }
                    }
                }

                ContourRing[i].Next = ContourRing[i + 1];
                if (i > 0)
                    ContourRing[i].Parent = ContourRing[i - 1];

                ContourRing[i].EdgeCount = 0;
                ContourRing[i].Index = 0;
            }

            // The loop ends with i equal to PointCount, so i-- names the last kept slot, which is
            // then closed back onto slot 0.
            i--;
            ContourRing[i].Next = ContourRing[0];
            ContourRing[0].Parent = ContourRing[i];

            // A single point forms a ring of one vertex linked to itself, and needs no normals or
            // winding.
            if (PointCount == 1)
                return;

            conturs current = ContourRing[0];
            for (j = 0; j < PointCount; j++)
            {
                bool computed = ComputeUnitNormal(current.Corner, current.Next.Corner, ref current.Offsets);

                current = current.Next;
            }

            current = ContourRing[i];
            do
            {
                current = current.Next;

                ContourRing[i].VertexCount = (IsConvexChain(current.Parent, current.Next) > 0) ? 1 : 0;
            } while (current != ContourRing[i]);

            // This shoelace-style sum is minus twice the signed area in y-up axes. The unit square
            // listed counterclockwise, (0,0),(1,0),(1,1),(0,1), sums to -2, and any two points sum
            // to 0.
            for (j = 0, k = PointCount - 1; j < PointCount; k = j++)
            {
                area += (ContourRing[j].Corner[1] + ContourRing[k].Corner[1]) * (ContourRing[j].Corner[0] - ContourRing[k].Corner[0]);
            }

            // Opposite-sign records and two-point records keep a sum ≤ 0 (counterclockwise); all
            // others keep a sum ≥ 0 (clockwise). Any other ring falls through and is reversed.
            if ((CaseId < 0 && CaseVariant >= 0) || (CaseId > 0 && CaseVariant < 0) || PointCount == 2)
            {
                if (area <= 0.0)
                    return;
            }
            else
            {
                if (area >= 0.0)
                    return;
            }

            // Reversal swaps coordinates between mirrored slots and leaves the links as they are,
            // so the ring is walked in the opposite order. The normals are then rebuilt from
            // current, the last slot, all the way round.
            for (i = 0; i < PointCount / 2; i++)
            {
                double x = ContourRing[i].Corner[0];
                double y = ContourRing[i].Corner[1];
                ContourRing[i].Corner[0] = ContourRing[PointCount - i - 1].Corner[0];
                ContourRing[i].Corner[1] = ContourRing[PointCount - i - 1].Corner[1];
                ContourRing[PointCount - i - 1].Corner[0] = x;
                ContourRing[PointCount - i - 1].Corner[1] = y;
            }

            for (j = 0; j < PointCount; j++)
            {
                bool recomputed = ComputeUnitNormal(current.Corner, current.Next.Corner, ref current.Offsets);
                current = current.Next;
            }
        }
        /// <summary>
        /// Writes the vertices from start to end inclusive, following Next, as one piece record: a
        /// header with CaseId, the absolute CaseVariant and the point count, then x and y for each
        /// vertex. A vertex is left out when both its EdgeCount and Index are set, and fewer than
        /// two written points produce nothing. Numbers go through the current-culture ToString.
        /// </summary>
        internal static void WriteSegmentPoints(conturs start, conturs end)
        {
            conturs current;

            int count = 0;

            current = start.Parent;

            do
            {
                current = current.Next;
                if (current.EdgeCount == 0 || current.Index == 0)
                {
                    count++;
                }

            } while (current != end);

            if (count < 2)
                return;

            OutputWriter.Write(string.Concat(StringTable.ReadString(3678), Write.TrimAndCombinePath(CaseId.ToString(), 0), Write.TrimAndCombinePath(Math.Abs(CaseVariant).ToString(), 0), count.ToString(), StringTable.ReadString(3678)));

            current = start.Parent;
            do
            {
                current = current.Next;
                if (current.EdgeCount <= 0 || current.Index <= 0)
                {
                    OutputWriter.Write(Write.TrimAndCombinePath(current.Corner[0].ToString(), 0));
                    OutputWriter.Write(Write.TrimAndCombinePath(current.Corner[1].ToString(), 0));
                }
            } while (current != end);
        }
        /// <summary>
        /// Returns 1 when every vertex from first to last is no more than 1e-6 on the negative side
        /// of the edge line of each vertex from first up to, but not including, last. Otherwise it
        /// returns 0. When first equals last, no edge is tested and the result is 1.
        /// </summary>
        internal static int IsConvexChain(conturs first, conturs last)
        {
            for (conturs current = first; current != last; current = current.Next)
            {
                conturs other = first.Parent;
                do
                {
                    other = other.Next;
                    if (DotHomogeneous(current.Offsets, other.Corner) < -1e-6)
                    {
                        return 0;
                    }
                } while (other != last);
            }
            return 1;
        }
        /// <summary>
        /// This returns 1 when the chord from start to next is unusable: a zero-length chord, a
        /// non-convex chain, start equal to next, or a remaining vertex inside the piece. A vertex
        /// on the chord gives 0 when it neighbours the chord's ends and 2 otherwise. It returns 0
        /// when no remaining vertex falls inside the piece.
        /// </summary>
        internal static int ClassifyEdge(conturs start, conturs next)
        {
            conturs current, edge;
            double[] line = new double[3];

            // line is oriented from next back to start, the direction in which the chord closes
            // the piece.
            if ((start == next) || (IsConvexChain(start, next) == 0) || (ComputeUnitNormal(next.Corner, start.Corner, ref line) == false))
                return 1;


            // Only vertices outside the piece are tested, from next.Next round to start.Parent; a
            // vertex more than Epsilon behind the chord is passed over.
            for (current = next.Next; current != start; current = current.Next)
            {
                double distance = DotHomogeneous(line, current.Corner);

                if (!(distance < -Epsilon))
                {
                    // The inner walk stops at the first piece edge the vertex is not at least
                    // Epsilon in front of; reaching next means the vertex is in front of every
                    // edge line.
                    for (edge = start; edge != next; edge = edge.Next)
                    {
                        if (DotHomogeneous(edge.Offsets, current.Corner) < Epsilon)
                            break;
                    }

                    if (edge == next)
                    {
                        if (distance < Epsilon)
                        {
                            if ((current == next.Next) || (current == start.Parent))
                            {
                                return 0;
                            }
                            else
                            {
                                return 2;
                            }
                        }
                        else
                        {
                            return 1;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes each edge of the ring at HullVertices[0] as its own record: CaseId and the
        /// absolute CaseVariant, then the edge's start and end coordinates. A lone vertex first
        /// gets an extra vertex 2·Epsilon away in x and y. A two-vertex ring writes its one edge
        /// once rather than once in each direction.
        /// </summary>
        internal static void WriteSingleResult()
        {
            conturs current;
            conturs extra = new conturs();

            int count = 1;
            current = HullVertices[0];
            while (current != HullVertices[0].Parent)
            {
                current = current.Next;
                count++;
            }

            if (count == 1)
            {
                current = HullVertices[0];
                current.Next = extra;
                current.Parent = extra;
                extra.Next = current;
                extra.Parent = current;

                extra.Corner[0] = current.Corner[0] + 2.0 * Epsilon;
                extra.Corner[1] = current.Corner[1] + 2.0 * Epsilon;
            }

            if (count == 2)
                count = 1;


            current = HullVertices[0];
            for (int i = 0; i < count; i++)
            {
                OutputWriter.Write(StringTable.ReadString(3678));
                OutputWriter.Write(string.Concat(CaseId.ToString(), StringTable.ReadString(2439), Math.Abs(CaseVariant).ToString(), StringTable.ReadString(3697)));
                OutputWriter.Write(string.Concat(current.Corner[0].ToString(), StringTable.ReadString(2439), current.Corner[1].ToString(), StringTable.ReadString(2439)));
                OutputWriter.Write(string.Concat(current.Next.Corner[0].ToString(), StringTable.ReadString(2439), current.Next.Corner[1].ToString(), StringTable.ReadString(2439)));
                current = current.Next;
            }
        }
        /// <summary>
        /// Handles records of one or two points. A zero or negative offset falls back to
        /// WriteSingleResult; for a negative one, both ends of a two-point segment are first moved
        /// by offset times its edge normal. A positive offset writes an eight-point outline around
        /// each segment. ScratchContour is HullVertices[0], so these moves change the ring's own
        /// vertices.
        /// </summary>
        internal static void WriteSegmentResult()
        {
            conturs extra = new conturs();

            double offset = CaseId > 0 ? MinOffset : MaxOffset - MinOffset;

            if (IsNearZero(offset))
            {
                WriteSingleResult();
                return;
            }

            int count = 1;

            conturs current = HullVertices[0];
            while (current != HullVertices[0].Parent)
            {
                current = current.Next;
                count++;
            }

            if (offset < 0.0)
            {
                if (count == 2)
                {
                    ScratchContour = HullVertices[0];
                    ScratchContour.Corner[0] += ScratchContour.Offsets[0] * offset;
                    ScratchContour.Corner[1] += ScratchContour.Offsets[1] * offset;

                    ScratchContour.Next.Corner[0] += ScratchContour.Offsets[0] * offset;
                    ScratchContour.Next.Corner[1] += ScratchContour.Offsets[1] * offset;
                }

                WriteSingleResult();
                return;
            }

            if (count == 1)
            {
                ScratchContour = HullVertices[0];
                ScratchContour.Next = extra;
                ScratchContour.Parent = extra;
                extra.Next = ScratchContour;
                extra.Parent = ScratchContour;

                extra.Corner[0] = ScratchContour.Corner[0] + 2.0 * Epsilon;
                extra.Corner[1] = ScratchContour.Corner[1] + 2.0 * Epsilon;
            }

            if (count == 2)
                count = 1;


            ScratchContour = HullVertices[0];
            for (int i = 0; i < count; i++)
            {
                // Each row (a, b) places a point around an end in units of the offset, a along the
                // segment and b across it; row (1, SinAngle) at the start becomes start - axis -
                // SinAngle·normal.
                double[][] corners = new double[4][];
                for (int row = 0; row < 4; row++)
                {
                    corners[row] = new double[2];
                }

                corners[0][0] = SinAngle;
                corners[0][1] = 1;
                corners[1][0] = 1;
                corners[1][1] = SinAngle;
                corners[2][0] = 1;
                corners[2][1] = -SinAngle;
                corners[3][0] = SinAngle;
                corners[3][1] = -1;


                double[] axis = new double[] { ScratchContour.Next.Corner[0] - ScratchContour.Corner[0], ScratchContour.Next.Corner[1] - ScratchContour.Corner[1] };
                double length = (double)Math.Sqrt(axis[0] * axis[0] + axis[1] * axis[1]);
                // Segments shorter than 1e-5 write nothing; the extra point of a single-point
                // record is about 2.83e-4 away, so it passes.
                if (!(length < 1e-5))
                {
                    // Dividing the length by offset rescales axis to length offset along the
                    // segment. For example, (0,0)→(10,0) with offset 2 gives length 5, axis (2,0)
                    // and normal (0,2). Row (SinAngle, 1) then yields (-2·SinAngle, -2) at the
                    // start and (10 + 2·SinAngle, 2) at the end.
                    length /= offset;
                    axis[0] /= length;
                    axis[1] /= length;

                    double[] normal = new double[] { -axis[1], axis[0] };

                    OutputWriter.Write(string.Concat(StringTable.ReadString(3678), Write.TrimAndCombinePath(CaseId.ToString(), 0), Write.TrimAndCombinePath(Math.Abs(CaseVariant).ToString(), 0), StringTable.ReadString(3702)));

                    // Start points are placed backwards along axis and across against normal,
                    // mirroring the end points, which go forwards, so the outline has eight
                    // points.
                    for (int c = 0; c < 4; c++)
                    {
                        OutputWriter.Write(string.Concat(Write.TrimAndCombinePath((ScratchContour.Corner[0] - corners[c][0] * axis[0] - corners[c][1] * normal[0]).ToString(), 0), Write.TrimAndCombinePath((ScratchContour.Corner[1] - corners[c][0] * axis[1] - corners[c][1] * normal[1]).ToString(), 0)));
                    }

                    for (int c = 0; c < 4; c++)
                    {
                        OutputWriter.Write(string.Concat(Write.TrimAndCombinePath((ScratchContour.Next.Corner[0] + corners[c][0] * axis[0] + corners[c][1] * normal[0]).ToString(), 0), Write.TrimAndCombinePath((ScratchContour.Next.Corner[1] + corners[c][0] * axis[1] + corners[c][1] * normal[1]).ToString(), 0)));
                    }
                }
                ScratchContour = ScratchContour.Next;
            }
        }
        #region Static methods
        internal static double DotProduct2D(double[] first, double[] second)
        {
            return first[0] * second[0] + first[1] * second[1];
        }

        /// <summary>
        /// Value of line (a, b, c) at point. With a unit (a, b) from ComputeUnitNormal, it is the
        /// signed distance, positive to the right of the line's direction.
        /// </summary>
        internal static double DotHomogeneous(double[] line, double[] point)
        {
            return line[0] * point[0] + line[1] * point[1] + line[2];
        }

        internal static double Distance2D(double[] first, double[] second)
        {
            double dx = first[0] - second[0];
            double dy = first[1] - second[1];

            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Both tests are strict, so a value of exactly Epsilon is neither near zero nor non-zero.
        /// </summary>
        internal static bool IsNearZero(double value)
        {
            return Math.Abs(value) < Epsilon;
        }

        internal static bool IsNonZero(double value)
        {
            return Math.Abs(value) > Epsilon;
        }
        #endregion
        #region Errors
        /// <summary>
        /// Shows the message with a caption from StringTable; Application.Exit asks the message
        /// loops to close and returns, so the caller keeps running afterwards.
        /// </summary>
        internal static void ShowErrorAndExit(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, StringTable.ReadString(3707));
            System.Windows.Forms.Application.Exit();
        }
        #endregion
        #region Configs
        /// <summary>
        /// Reads a string value from a read-only current-user registry subkey named by StringTable.
        /// An exception on opening, a missing subkey or a missing value all give an empty string.
        /// </summary>
        public static string LoadOnCu(string key)
        {
            RegistryKey rk = null;

            try
            {
                rk = Registry.CurrentUser.OpenSubKey(StringTable.ReadString(3718), false);
            }
            catch
            {
                return string.Empty;
            }

            if (rk == null)
                return string.Empty;

            return rk.GetValue(key, string.Empty).ToString();
        }
        /// <summary>
        /// The value name comes from StringTable; the result is the folder that RunMinimization
        /// combines with its file names.
        /// </summary>
        internal static string GetRegistryPath()
        {
            return LoadOnCu(StringTable.ReadString(3793));
        }
        #endregion
    }
}
