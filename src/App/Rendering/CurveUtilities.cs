/*
 * Adds curves to the active Rhino document with per-object colours, and walks a WinForms control's
 * parent chain reading a non-public flag by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using System.Drawing;
using System.Windows.Forms;
using Rhino.DocObjects;


namespace App.Rendering
{
    internal static class CurveUtilities
    {
        /// <summary>
        /// Adds three lines from the plane origin along its X, Y and Z axes, coloured red, green
        /// and blue, each as long as its axis vector; the ids come back in X, Y, Z order.
        /// </summary>
        internal static List<Guid> AddPlaneAxes(Plane plane)
        {
            var ids = new List<Guid>();

            var X = plane.XAxis;
            var Y = plane.YAxis;
            var Z = plane.ZAxis;

            ids.Add(RhinoDoc.ActiveDoc.Objects.Add(new Line(plane.Origin, X).ToNurbsCurve(), new ObjectAttributes { ObjectColor = Color.Red, ColorSource = ObjectColorSource.ColorFromObject }));
            ids.Add(RhinoDoc.ActiveDoc.Objects.Add(new Line(plane.Origin, Y).ToNurbsCurve(), new ObjectAttributes { ObjectColor = Color.Green, ColorSource = ObjectColorSource.ColorFromObject }));
            ids.Add(RhinoDoc.ActiveDoc.Objects.Add(new Line(plane.Origin, Z).ToNurbsCurve(), new ObjectAttributes { ObjectColor = Color.Blue, ColorSource = ObjectColorSource.ColorFromObject }));

            return ids;
        }

        internal static bool IsAnyParentFlagged(Control control)
        {
            // The property name comes from StringTable entry 50. The result is true if this
            // control or any ancestor reports true, and the recursion climbs to the root even
            // after true is found.
            var get_IsFocus = control.GetType().GetProperty(StringTable.ReadString(50), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var isFocus = (bool)get_IsFocus.GetValue(control, null);
            if (control.Parent != null)
                isFocus |= IsAnyParentFlagged(control.Parent);
            return isFocus;
        }

        internal static List<Guid> AddCurves(IEnumerable<Curve> curves, System.Drawing.Color color)
        {
            var ids = new List<Guid>();
            if (curves == null) return ids;

            var atts = new ObjectAttributes { ObjectColor = color, ColorSource = ObjectColorSource.ColorFromObject };

            // An array is reused as is; any other sequence is enumerated once.
            var curveArray = curves as Curve[] ?? curves.ToArray();
            // Null entries are skipped, so there may be fewer ids than input curves; all added
            // curves share one attribute instance.
            ids.AddRange(curveArray.Where(c => c != null).Select(curve => RhinoDoc.ActiveDoc.Objects.Add(curve, atts)));

            return ids;
        }

        internal static Guid AddCurve(Curve curve, Color color)
        {
            // A null curve gives Guid.Empty; otherwise this returns the single id from AddCurves.
            if (curve == null) return Guid.Empty;

            var ids = AddCurves(new List<Curve> {curve}, color);
            return ids[0];
        }

    }
}
