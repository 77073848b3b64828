/*
 * Turns grid placements into result records and gathers them for output. SetPlacement maps an
 * MObject's grid cell to sheet coordinates and writes one or two entries into the shared
 * ValuesRhinoNest.Values.Results at ResultIndex. CollectResults then copies the first
 * NewResultCount entries of PreviousResults, lowers the remaining copy counts and drops objects
 * that reach zero. ComputeGridCell goes the other way, from an object's offsets to a cell.
 * GetTransform and OffsetHoles turn a record into a placement, and OffsetHoles carries hole
 * contents into their parent's frame. All state lives in ValuesRhinoNest statics and its Values
 * instance.
 */
using Rhino.Geometry;
using RhinoNestKernel.Kernel.Items;
using System.Collections.Generic;
using System.Linq;

namespace RhinoNestKernel.Kernel.Nesting
{
    public class ResultKernel
    {
        #region Campos Públicos
        public int ItemIdent;
        public double X;
        public double Y;
        public double Angle;
        #endregion

        #region Campos /Propiedades Internas

        /// <summary>
        /// SetPlacement sets SheetIndex from ValuesRhinoNest.DefaultSheet. CollectResults uses
        /// SourceIndex as an index into ValuesRhinoNest.RemainingObjects, so it must stay within
        /// that list.
        /// </summary>
        internal int SheetIndex = 0;
        internal int SourceIndex = 0;
        #endregion

        #region Constructores
        internal ResultKernel(ResultKernel o)
        {
            ItemIdent = o.ItemIdent;
            SourceIndex = o.SourceIndex;
            SheetIndex = o.SheetIndex;
            X = o.X;
            Y = o.Y;
            Angle = o.Angle;
        }
        /// <summary>
        /// Scales only the position, and Angle and both indices are copied unchanged; for example,
        /// X 12 with scale 0.5 gives 6.
        /// </summary>
        internal ResultKernel(ResultKernel o, double scale)
        {
            ItemIdent = o.ItemIdent;
            SourceIndex = o.SourceIndex;
            SheetIndex = o.SheetIndex;
            X = o.X * scale;
            Y = o.Y * scale;
            Angle = o.Angle;
        }
        /// <summary>
        /// SourceIndex is not assigned here and keeps its field default of 0.
        /// </summary>
        internal ResultKernel()
        {
            ItemIdent = 0;
            SheetIndex = 0;
            X = 0d;
            Y = 0d;
            Angle = 0d;
        }

        #endregion

        #region Métodos Estáticos

        /// <summary>
        /// Keep the Results in Arrays
        /// </summary>
        internal static void SetPlacement(int[] result, MObject obj)
        {
            // When the Results list is full, nothing is written and ResultIndex does not advance.
            if (ValuesRhinoNest.Values.ResultIndex >= ValuesRhinoNest.Values.Results.Count) return;
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].SheetIndex = ValuesRhinoNest.DefaultSheet;
            // The sign of Side is dropped, and when its magnitude exceeds 10000 the record gets
            // Values.OverflowIdent instead.
            if (System.Math.Abs(obj.Side) > 10000)
                ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].ItemIdent = ValuesRhinoNest.Values.OverflowIdent;
            else
                ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].ItemIdent = System.Math.Abs(obj.Side);
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].SourceIndex = obj.StripIndex;
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].Angle = obj.Rotation;
            // Cell index times cell size, less the object's offset and anchor, plus the origin;
            // for example, cell 3, CellWidth 10, OffsetX 2, Origin 5 and Anchor[0] 1 give 30 − 2 +
            // 5 − 1 = 32.
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].X = result[0] * ValuesRhinoNest.CellWidth - obj.OffsetX
                                                                                      + ValuesRhinoNest.Origin[0] - obj.Anchor[0];
            // The post-increment here closes the first record, so the second record below goes
            // into the next slot.
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex++].Y = result[1] * ValuesRhinoNest.CellHeight
                                                                                         - obj.OffsetY + ValuesRhinoNest.Origin[1] - obj.Extent[0];
            // SheetId 1 yields a single record; otherwise a second record is written for the same
            // cell using Anchor[1] and Extent[1].
            if (obj.SheetId == 1)
                return;
            if (System.Math.Abs(obj.Side) > 10000)
                ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].ItemIdent = ValuesRhinoNest.Values.OverflowIdent;
            else
                ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].ItemIdent = System.Math.Abs(obj.Side);
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].SourceIndex = obj.StripIndex;
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].SheetIndex = ValuesRhinoNest.DefaultSheet;
            // With Mirror 1 the second copy is turned a further half turn, about π radians.
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].Angle = obj.Mirror == 1 ? obj.Rotation + 3.141592025756836 : obj.Rotation;
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex].X = result[0] * ValuesRhinoNest.CellWidth - obj.OffsetX
                                                                                      + ValuesRhinoNest.Origin[0] - obj.Anchor[1];
            ValuesRhinoNest.Values.Results[ValuesRhinoNest.Values.ResultIndex++].Y = result[1] * ValuesRhinoNest.CellHeight
                                                                                         - obj.OffsetY + ValuesRhinoNest.Origin[1] - obj.Extent[1];
        }

        /// <summary>
        /// Verify the remaining copies in strip and save result 
        /// </summary>
        internal static void CollectResults(ref Dictionary<int, RhinoNestObject> rno, out List<ResultKernel> o)
        {
            // Copies the new results from PreviousResults and takes one off the remaining count of
            // each copy's source object, and of its paired entry (Side negated), which counts the
            // same copies.
            o = new List<ResultKernel>(ValuesRhinoNest.Values.NewResultCount);
            if (ValuesRhinoNest.Values.NewResultCount > 0)
                for (int i = 0; i < ValuesRhinoNest.Values.NewResultCount; i++)
                {
                    o.Add(new ResultKernel(ValuesRhinoNest.Values.PreviousResults[i]));
                    int side = System.Math.Abs(ValuesRhinoNest.RemainingObjects[o[i].SourceIndex].Side);
                    foreach (var p in ValuesRhinoNest.RemainingObjects)
                        if (System.Math.Abs(p.Side) == side) p.Flag--;
                }
            // c follows the shrinking list, so the loop stops at the new end after removals.
            var c = ValuesRhinoNest.RemainingObjects.Count;

            for (int i = 0; i < c; i++)
            {
                var p = ValuesRhinoNest.RemainingObjects[i];
                // rno is keyed by the magnitude of Side, so every entry sharing that magnitude
                // writes to the same dictionary item.
                rno[System.Math.Abs(p.Side)].Parameters.RemainingCopies = p.Flag;
                if (p.Flag == 0)
                {
                    c--;
                    // i is stepped back so that the element sliding into this index is still
                    // visited.
                    ValuesRhinoNest.RemainingObjects.RemoveAt(i--);
                }
                else p.Indexes[0] = p.Flag;
            }

            ValuesRhinoNest.CompletedCopies += ValuesRhinoNest.Values.NewResultCount;
        }

        internal static void ComputeGridCell(int[] result, MObject obj)
        {
            // Gives the cell at which SetPlacement's first X and Y would be zero, and the int cast
            // truncates toward zero; for example, OffsetX 25, Origin 5, Anchor 0 and CellWidth 10
            // give 2.
            result[0] = (int)((obj.OffsetX - ValuesRhinoNest.Origin[0] + obj.Anchor[0]) / ValuesRhinoNest.CellWidth);
            result[1] = (int)((obj.OffsetY - ValuesRhinoNest.Origin[1] + obj.Extent[0]) / ValuesRhinoNest.CellHeight);
        }

        /// <summary>
        /// General Transform
        /// </summary>
        internal Transform GetTransform()
        {
            // RhinoCommon applies the right-hand factor first, so the part is rotated about the
            // world origin and then moved to (X, Y).
            return Transform.Translation(X, Y, 0d) * Transform.Rotation(Angle, Vector3d.ZAxis, Point3d.Origin);
        }

        /// <summary>
        /// Moves copies of the hole results into the parent's frame by turning them by its angle
        /// and adding its position, recursing for holes nested inside holes, and appends them to o.
        /// The holes nested inside holes are used up, so each is placed once.
        /// </summary>
        internal static void OffsetHoles(ResultKernel r, List<ResultKernel> h, Dictionary<int, RhinoNestObject> rno, ref List<ResultKernel> o)
        {
            foreach (ResultKernel hr in h)
            {
                var sr = new ResultKernel(hr);
                // A 2D rotation by the parent's angle followed by the parent's position; a parent
                // at (10, 0) with angle π/2 and a hole at (1, 0) gives (10, 1).
                sr.X = r.X + hr.X * System.Math.Cos(r.Angle) - hr.Y * System.Math.Sin(r.Angle);
                sr.Y = r.Y + hr.X * System.Math.Sin(r.Angle) + hr.Y * System.Math.Cos(r.Angle);
                sr.Angle += r.Angle;
                o.Add(sr);
                // The lookup is keyed by ItemIdent, so an identifier missing from rno throws
                // KeyNotFoundException.
                var ro = rno[sr.ItemIdent];
                if (ro.ResultOfHoles != null && ro.ResultOfHoles.Count > 0)
                {
                    OffsetHoles(sr, ro.ResultOfHoles, rno, ref o);
                    ro.ResultOfHoles = null;
                }
            }
        }

        #endregion
    }
}
