using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
// ReSharper disable ParameterHidesMember

namespace App.Rendering
{
[CommandStyle(Style.ScriptRunner)]
static class DxfExporter
{
    internal const string FormatName = "dxf";

    /// <summary>
    /// Selects the given objects and exports them to the given file with the Export command.
    /// No objects given ==> false
    /// </summary>
    internal static bool SelectAndExport(string fileName, List<Guid> objectIds)
    {
      // An empty or null id list exports nothing and returns false.
      if (objectIds == null || !objectIds.Any()) { return false; }

      // The name is wrapped in quotes in the script, so an embedded quote would break the command.
      if (fileName != null && fileName.Contains("\"")) { return false; }

      // deselect all objects
       RhinoDoc.ActiveDoc.Objects.UnselectAll();

      // select objects to export
      RhinoDoc.ActiveDoc.Objects.Select(objectIds);

      // The script runs against whatever is selected, which is why the selection is reset first.
      // Any selection made before this call is lost.
      RhinoApp.RunScript(String.Format("-_Export \"{0}\"", fileName), false);

      return true;
    }
}

}
