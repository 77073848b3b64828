using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace App.Rendering
{
/// <summary>
/// Plotter coordinates are integer steps. Example: 10 mm / 0.025 gives 400 steps.
/// </summary>
[CommandStyle(Style.ScriptRunner)]
static class HpglExporter
{
    internal const String FormatName = "hpgl";

    /// <summary>
    /// High density HPGL (HPGL/2) has a density of 40 steps per millimeter.
    /// </summary>
    private const double StepSize = 0.025;

    /// <summary>
    /// Exports the geometry to an HPGL 1.0 file
    /// High density HPGL (HPGL/2) has a density of 40 steps per millimeter!
    /// </summary>
    /// <returns>true if successful</returns>
    internal static bool WriteHpgl(String fileName, Curve[] curves, float transparency)
    {
      if (curves == null) { return false; }
    
      // Overwrites any existing file. Curves that fail to convert are skipped silently, while the
      // method still reports true.
      var writer= new StreamWriter(fileName, false);

      // write HPGL 1.0 file
      writer.WriteLine("IN;"); // INITIALIZE
      writer.WriteLine("SP1;"); // SELECT PEN
      writer.WriteLine("VS2;"); // VELOCITY SELECT
      // Invariant culture keeps the decimal point a dot whatever the system locale.
      writer.WriteLine(String.Format("TR{0};", transparency.ToString(System.Globalization.CultureInfo.InvariantCulture))); // TRANSPARENCY MODE

      foreach (var curve in curves)
      {
        String[] lines = null;
        if (ToHpglLines(curve, ref lines))
        {
          foreach (var l in lines) { writer.WriteLine(l); }
        }
      }

      writer.Close();

      return true;
    }

    /// <summary>
    /// Exports a curve into lines of HPGL 1.0 and returns them.
    /// </summary>
    internal static bool ToHpglLines(Curve curve, ref String[] lines)
    {
      var output = new List<String>();

      if (curve == null) { return false; }

      // Tolerance is taken from the active document, so a document must be open.
      PolylineCurve polylineCurve = curve.ToPolyline(0, 0, 0, 0, 0, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, 0, 0, true);
      if (polylineCurve == null) { return false; }

      //=============================================================================
      // get polyline
      //=============================================================================
      Polyline polyline;
      bool isPolyLine = polylineCurve.TryGetPolyline(out polyline);
      // The result of TryGetPolyline is not checked; only the polyline itself is checked for null.
      if (polyline == null) { return false; }

      //=============================================================================
      // write pen up command
      //=============================================================================
      // The pen is lifted before the first PA, so the move to the start point does not draw.
      output.Add("PU;");

      // write first point
      output.Add(String.Format("PA{0},{1};", Convert.ToInt32(polyline[0].X / StepSize), Convert.ToInt32(polyline[0].Y / StepSize)));

      // write pen down command, so the moves to all other points draw
      output.Add("PD;");

      // write all other points
      for (var i = 1; i < polyline.Count; i++)
      {
        // Convert.ToInt32 rounds half to even and throws if the scaled coordinate is outside the
        // Int32 range.
        output.Add(String.Format("PA{0},{1};", Convert.ToInt32(polyline[i].X / StepSize), Convert.ToInt32(polyline[i].Y / StepSize)));
      }

      // write pen up command
      output.Add("PU;");

      //=============================================================================
      // convert all to array of strings
      //=============================================================================
      lines = output.ToArray();
      return true;
    }
}

}
