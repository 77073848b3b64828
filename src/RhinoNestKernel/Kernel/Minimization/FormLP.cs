/*
 * Writes a nesting problem's point strips to a text writer as one closed point list. A single
 * strip is written directly. With more strips, the first strip becomes a circular PPoint list, and
 * each strip's lowest point is found and sorted with QuickSort. Each later strip is spliced into
 * the ring through a narrow bridge dropped straight down from its lowest point. The merged ring is
 * then written as precision, id, point count and X/Y pairs.
 */
using System;

using System.IO;

using System.Windows.Forms;

using System.Collections.Generic;

using RhinoNestKernel.Kernel.Nesting;

using RhinoNestKernel.Kernel.Minimization.Objects;

using RhinoNestKernel.Kernel.InputOutput;

using App.Rendering;



namespace RhinoNestKernel.Kernel.Minimization

{

    public static class FormLP

    {

        public static ValuesRhinoNest ValuesStructs;



        /// <summary>
        /// Returns false only after showing a message when a strip's lowest point has no ring edge
        /// below it. Each strip needs Count of at least one and at least Count points.
        /// </summary>
        internal static bool TryWriteNesting(NestProblem properties, TextWriter writer, int precision)

        {

            // One strip needs no bridging, so its points go out in input order.
            if (properties.Strips.Count == 1) // Only one nesting item

            {

                string s = Write.TrimAndCombinePath(precision.ToString(), 0);

                writer.Write(s);

                s = Write.TrimAndCombinePath(properties.Id.ToString(), 0);

                writer.Write(s);

                s = Path.Combine(properties.Strips[0].Count.ToString(), StringTable.ReadString(3678));

                writer.Write(s);

                for (int i = 0; i < properties.Strips[0].Count; i++)

                {

                    s = Write.TrimAndCombinePath(properties.Strips[0].Points[i].X.ToString(), 0);

                    writer.Write(s);

                    s = Write.TrimAndCombinePath(properties.Strips[0].Points[i].Y.ToString(), 0);

                    writer.Write(s);

                }

                writer.Write(StringTable.ReadString(3678));

                return true;

            }



            // Start is a dummy head that is reused for every strip built later. Only p keeps the
            // entry of the merged ring.
            PPoint Start = new PPoint(0, 0, null);



            PPoint Start2 = Start;

            PPoint split = null;

            PPoint reference = null;

            PPoint next;

            List<SortEntry> proj = new List<SortEntry>(properties.Strips.Count);

            // Build a ring list of the first strip's points

            for (int i = 0; i < properties.Strips[0].Count; i++)

            {

                Start2.Next = new PPoint(0, 0, null);



                Start2 = Start2.Next;



                // Start2-node ist das aktuelle Element

                Start2.Coordinates = properties.Strips[0].Points[i];

            }



            Start2.Next = Start.Next;

            PPoint p = Start.Next;



            // Key becomes the strip's lowest Y and Position the first index holding it, since only
            // strictly smaller values replace it.
            for (int i = 0; i < properties.Strips.Count; i++)

            {

                proj.Add(new SortEntry());

                proj[i].Index = i;

                proj[i].Key = properties.Strips[i].Points[0].Y;

                proj[i].Position = 0;



                for (int k = 1; k < properties.Strips[i].Count; k++)

                {

                    if (proj[i].Key > properties.Strips[i].Points[k].Y)

                    {

                        proj[i].Key = properties.Strips[i].Points[k].Y;

                        proj[i].Position = k;

                    }

                }

            }



            QuickSort(proj, 0, properties.Strips.Count - 1);



            // Entries are bridged from the lowest upward, starting after the entry sorted first.
            for (int j = 1; j < properties.Strips.Count; j++)

            {

                int i = proj[j].Index;



                Start2 = Start;

                split = null;

                reference = null;



                // Nodes are added in reverse point order, so this strip's ring runs opposite to
                // its input sequence.
                for (int k = properties.Strips[i].Count - 1; k >= 0; k--)

                {

                    Start2.Next = new PPoint(0, 0, null);



                    Start2 = Start2.Next;

                    Start2.Coordinates = properties.Strips[i].Points[k];



                    // The lowest point is doubled into nodes 0.02 apart, e.g. (5, 3) becomes
                    // (4.99, 3) then (5.01, 3), forming the bridge ends. Assigning a new
                    // Coordinate leaves the input point unchanged.
                    if (k == proj[j].Position)

                    {

                        split = Start2;

                        split.Coordinates = new Coordinate(split.Coordinates.X - 0.01, split.Coordinates.Y);



                        Start2.Next = new PPoint(0, 0, null);



                        Start2 = Start2.Next;

                        Start2.Coordinates = new Coordinate(properties.Strips[i].Points[k].X + 0.01, properties.Strips[i].Points[k].Y);

                    }

                }



                if (split != null)

                {

                    Start2.Next = Start.Next;



                    // y holds the X and x the Y of the lowest point, so the scan looks for ring
                    // edges crossing the vertical line X = y beneath height x.
                    double y = properties.Strips[i].Points[proj[j].Position].X;

                    double x = properties.Strips[i].Points[proj[j].Position].Y;

                    double yqbest = -1e+16;

                    PPoint q = p;



                    // A hit is kept when it is higher than the best so far but still below x,
                    // which gives the nearest edge underneath. With hits at Y 0, 2 and 4 under a
                    // point at Y 3, the edge hit at 2 wins.
                    while (q != null)

                    {

                        if ((q.Coordinates.X <= y && q.Next.Coordinates.X >= y) || (q.Coordinates.X >= y && q.Next.Coordinates.X <= y))

                        {

                            double df = q.Coordinates.X - q.Next.Coordinates.X;



                            // Edges narrower than 0.02 in X count as vertical. Their endpoint
                            // heights are compared instead of dividing by a near-zero width.
                            if (df < 0.02 && df > -0.02)

                            {

                                if (yqbest < q.Next.Coordinates.Y && q.Next.Coordinates.Y < x)

                                {

                                    yqbest = q.Next.Coordinates.Y;



                                    reference = q;

                                }



                                if (yqbest < q.Coordinates.Y && q.Coordinates.Y < x)

                                {

                                    yqbest = q.Coordinates.Y;

                                    reference = q;

                                }

                            }

                            else

                            {

                                // For edge (0,0)-(10,4) and y = 5, qy = 0 + 4 * 5 / 10 = 2.
                                double qy = q.Coordinates.Y + ((q.Next.Coordinates.Y - q.Coordinates.Y) * (y - q.Coordinates.X) / (q.Next.Coordinates.X - q.Coordinates.X));



                                if (yqbest < qy && qy < x)

                                {

                                    yqbest = qy;



                                    reference = q;

                                }

                            }

                        }



                        if (q.Next == p)

                        {

                            break;

                        }



                        q = q.Next;

                    }



                    if (reference == null)

                    {

                        MessageBox.Show(StringTable.ReadString(3707));

                        return false;

                    }



                    double df1 = reference.Coordinates.X - reference.Next.Coordinates.X;



                    // A near-vertical edge is widened by shifting its endpoints 0.01 each in
                    // opposite X directions. Coordinate is a class, so these objects may be shared
                    // with the input strips' point lists.
                    if (df1 < 0.02 && df1 > -0.02)

                    {

                        reference.Coordinates.X += 0.01;

                        reference.Next.Coordinates.X -= 0.01;

                    }

                    else

                    {

                        // Otherwise two nodes at the hit height, at y + 0.01 and y - 0.01, are
                        // inserted after reference, and reference moves to the first of them.
                        next = reference.Next;



                        reference.Next = new PPoint(y + 0.01, yqbest, null);



                        reference.Next.Coordinates.X = y + 0.01;

                        reference.Next.Coordinates.Y = yqbest;



                        reference = reference.Next;

                        reference.Next = new PPoint(y - 0.01, yqbest, next);

                    }



                    // Splice: for point (5, 3) above a hit at 2, the ring runs (5.01, 2), (5.01,
                    // 3), the strip's points, (4.99, 3), (4.99, 2), then the old successor.
                    next = reference.Next;

                    reference.Next = split.Next;

                    split.Next = next;

                }

            }



            // The count includes p and each further node until the ring returns to p, matching the
            // nodes the loop below writes.
            int count = 1;

            PPoint refq = p;



            while (refq != null && refq.Next != p)

            {

                refq = refq.Next;

                count++;

            }



            // Write the result of the optimization

            string text = Write.TrimAndCombinePath(precision.ToString(), 0);

            writer.Write(text);

            text = Write.TrimAndCombinePath(properties.Id.ToString(), 0);

            writer.Write(text);

            writer.Write(Path.Combine(count.ToString(), StringTable.ReadString(3678)));



            for (refq = p; refq != null; refq = refq.Next)

            {

                text = Write.TrimAndCombinePath(refq.Coordinates.X.ToString(), 0);

                writer.Write(text);



                text = Write.TrimAndCombinePath(refq.Coordinates.Y.ToString(), 0);

                writer.Write(text);



                if (refq.Next == p)

                {

                    break;

                }

            }



            writer.Write(StringTable.ReadString(3678));



            return true;

        }



        /// <summary>
        /// Sorts p[left..right] in place ascending by Key, using Hoare partitioning around the
        /// middle element. The scans stop at entries equal to the pivot, which keeps i and j inside
        /// the range.
        /// </summary>
        internal static void QuickSort(List<SortEntry> p, int left, int right)

        {

            int i = left;

            int j = right;

            SortEntry pivot = p[(left+right)/2];



            while(i <= j)

            {

                while (SortEntry.CompareKeys(p[i], pivot) < 0)

                {

                    i = i + 1;

                }



                while (SortEntry.CompareKeys(p[j], pivot) > 0)

                {

                    j = j - 1;

                }



                if (i <= j)

                {

                    var tmp = p[i];



                    p[i] = p[j];

                    p[j] = tmp;



                    i = i + 1;

                    j = j - 1;

                }

            }



            if(left < j)

            {

                QuickSort(p, left, j);

            }



            if(i < right)

            {

                QuickSort(p, i, right);

            }

        }



        internal class Coordinate

        {

            internal double X;

            internal double Y;



            internal Coordinate(double _x = 0, double _y = 0)

            {

                X = _x;

                Y = _y;

            }

        }



        internal class Strip2

        {

            internal List<Coordinate> Points;

            /// <summary>
            /// Count limits how many entries of Points are read, so it must not exceed
            /// Points.Count.
            /// </summary>
            internal int Count;

            internal int Id;



            public Strip2(List<Coordinate> _points = null, int _count = 0, int _id = 0)

            {

                Points = _points;

                Count = _count;

                Id = _id;

            }

        }



        internal class NestProblem

        {

            internal int Id;

            internal List<Strip2> Strips;



            public NestProblem(List<Strip2> _strips = null, int _id = 0)

            {

                Strips = _strips;

                Id = _id;

            }

        }



        internal class SortEntry

        {

            /// <summary>
            /// Index is the strip's position in Strips, Position the index of its lowest point, and
            /// Key that point's Y.
            /// </summary>
            internal int Index;

            internal int Position;

            internal double Key;



            internal SortEntry(int _index = 0, int _position = 0, double _key = 0)

            {

                Index = _index;

                Position = _position;

                Key = _key;

            }



            /// <summary>
            /// Keys within 0.000001 compare equal, e.g. 1.0 and 1.0000005 give 0, so their order
            /// after sorting is not fixed.
            /// </summary>
            internal static int CompareKeys(SortEntry _x, SortEntry _y)

            {

                if (Math.Abs((_x.Key - _y.Key)) < 0.000001)

                    return 0;

                else if (_x.Key < _y.Key)

                    return -1;

                else

                    return 1;

            }

        }

    }

}
