/*
 * Saves and loads two kinds of XML file: one holding a RhinoNestNestingParameters object, and one
 * holding a list of RhinoNestSheet objects with their outlines, fixed objects, colour, thickness
 * and units. Each save method writes one flat element per value under a single root. Each load
 * method reads the whole document into an XElement tree and walks the root's direct children,
 * matching names read from StringTable. The sheet loader is a small state machine: outline and
 * fixed-object points arrive as separate X and Y elements and are committed only when a later
 * element shows that the point is complete. Save and load must use the same StringTable ids and
 * element order, or saved files stop loading.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;

using RhinoNestKernel.Kernel.Sheet;
using RhinoNestKernel.Nesting;


namespace App.Rendering
{
    /// <summary>
    /// Holds no state of its own, and each method opens and disposes its own reader or writer, so
    /// calls can be made in any order.
    /// </summary>
    internal static class NestingXmlFile
    {
        #region private constants
        #region sheet
        private const string SheetXKey = "SheetX";
        private const string SheetYKey = "SheetY";
        private const string PanelThicknessKey = "PanelThickness";
        private const string CommentsKey = "KeyComments";
        private const string ColorAKey = "ColorA";
        private const string ColorRKey = "ColorR";
        private const string ColorGKey = "ColorG";
        private const string ColorBKey = "ColorB";
        #endregion
        #region nesting settings
        private const string ParametersRootKey = "RhinoNestParameters";
        private const string DistanceItemToSheetKey = "DistanceItemToSheet";
        private const string DistanceItemToItemKey = "KeyDistanceItemToItem";
        private const string DistanceSheetToSheetXKey = "KeyDistanceSheetToSheetX";
        /// <summary>
        /// SaveNestingParameters and the private loader both use DistanceSheetToSheetYKey directly
        /// rather than a StringTable entry, so changing this text changes the element name in new
        /// files and stops older files from supplying that value.
        /// </summary>
        private const string DistanceSheetToSheetYKey = "KeyDistanceSheetToSheetY";
        private const string SheetPerRowKey = "KeySheetPerRow";
        private const string TimeOutKey = "TimeOut";
        private const string LimitVariantsKey = "LimitVariants";
        private const string CriterionKey = "Criterion";
        private const string AutomaticNestingKey = "AutomaticNesting";
        private const string RectangularShapeKey = "RectangularShape";
        private const string DeleteOriginalKey = "DeleteOriginal";
        private const string PolylineToleranceKey = "PolylineTolerance";
        private const string PolylineAngleToleranceKey = "PolylineAngleTolerance";
        private const string OptimizePolylineKey = "OptimizePolyline";
        #endregion
        #region sheet List
        private const string SheetKey = "Sheet";
        private const string FixObjectsXKey = "FixObjectsX";
        private const string FixObjectsYKey = "FixObjectsY";
        private const string NextKey = "Next";
        private const string ListSheetsKey = "ListSheets"; // Saving sheets file
        private const string SheetUnitsKey = "SheetUnits";
        #endregion
        #endregion
        #region internal methods
        /// <summary>
        /// Writes every parameter as a child element of one root, converting numbers with the
        /// invariant culture so that the private LoadNestingParameters can parse them on any
        /// locale.
        /// </summary>
        internal static void SaveNestingParameters(string path, RhinoNestNestingParameters parameters)
        {
            // XmlWriter.Create with a path creates the file or overwrites an existing one.
            var settings = new XmlWriterSettings { Indent = true };
            var xmlWriter = XmlWriter.Create(path, settings);
            var writer = xmlWriter;

            // Disposing the writer at the end of the block flushes the output and closes the file.
            using (writer)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(StringTable.ReadString(2925)); // RhinoNestParameters

                // With null parameters the file gets an empty root element; loading it later
                // returns true with a default RhinoNestNestingParameters.
                if (parameters != null)
                {
                    // Invariant culture always writes a dot as the decimal mark, e.g. 2.5 becomes
                    // "2.5" even where the local culture uses a comma.
                    writer.WriteElementString(StringTable.ReadString(2964), parameters.DistanceItemToItem.ToString(CultureInfo.InvariantCulture)); // KeyDistanceItemToItem
                    writer.WriteElementString(StringTable.ReadString(3007), parameters.DistanceItemToSheet.ToString(CultureInfo.InvariantCulture)); // DistanceItemToSheet
                    writer.WriteElementString(StringTable.ReadString(3046), parameters.DistanceSheetToSheetX.ToString(CultureInfo.InvariantCulture)); // KeyDistanceSheetToSheetX
                    writer.WriteElementString(DistanceSheetToSheetYKey, parameters.DistanceSheetToSheetY.ToString(CultureInfo.InvariantCulture)); // KeyDistanceSheetToSheetY
                    writer.WriteElementString(StringTable.ReadString(3095), parameters.SheetPerRow.ToString(CultureInfo.InvariantCulture)); // KeySheetPerRow
                    writer.WriteElementString(StringTable.ReadString(3124), parameters.TimeOut.ToString(CultureInfo.InvariantCulture)); // TimeOut
                    writer.WriteElementString(StringTable.ReadString(3139), parameters.LimitVariants.ToString(CultureInfo.InvariantCulture)); // LimitVariants
                    // The enum is stored as its integer value and cast back on load, so
                    // renumbering GlobalNestingCriterion changes how existing files are read.
                    writer.WriteElementString(StringTable.ReadString(3166), ((int)parameters.Criterion).ToString(CultureInfo.InvariantCulture)); // Criterion
                    // bool.ToString writes "True" or "False", which bool.TryParse in the loader
                    // accepts.
                    writer.WriteElementString(StringTable.ReadString(3185), parameters.AutomaticNesting.ToString()); // AutomaticNesting
                    writer.WriteElementString(StringTable.ReadString(3218), parameters.RectangularShape.ToString()); // RectangularShape
                    writer.WriteElementString(StringTable.ReadString(3251), parameters.DeleteOriginal.ToString()); // DeleteOriginal
                    writer.WriteElementString(StringTable.ReadString(3280), parameters.PolylineTolerance.ToString(CultureInfo.InvariantCulture)); // PolylineTolerance
                    writer.WriteElementString(StringTable.ReadString(3315), parameters.PolylineAngleTolerance.ToString(CultureInfo.InvariantCulture)); // PolylineAngleTolerance
                    // The OptimizeTolerance property is stored under the OptimizePolyline element
                    // name; the loader maps that element back to the same property.
                    writer.WriteElementString(StringTable.ReadString(3360), parameters.OptimizeTolerance.ToString()); // OptimizePolyline
                }
                writer.WriteEndElement(); // RhinoNestParameters
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Stream overload: the caller keeps ownership of the stream, because CloseInput is left at
        /// its default of false and disposing the reader leaves the stream open.
        /// </summary>
        internal static bool LoadNestingParameters(Stream stream, out RhinoNestNestingParameters parameters)
        {
            XElement root;
            // With DTD processing prohibited, a document carrying a DOCTYPE throws XmlException.
            // Nothing here catches it, so it reaches the caller.
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, IgnoreWhitespace = true }))
            {
                root = XElement.Load(reader);
            }
            // Only the root's direct children are passed on, and the root's name is not checked,
            // so any root element with matching child names loads.
            var elements = root.Elements();
            return LoadNestingParameters(elements, out parameters);
        }

        /// <summary>
        /// A missing file gives false and null parameters without throwing. An existing file with
        /// malformed XML throws instead, because only the existence check is handled here.
        /// </summary>
        internal static bool LoadNestingParameters(string path, out RhinoNestNestingParameters parameters)
        {
            if (!File.Exists(path))
            {
                parameters = null;
                return false;
            }
            XElement root;
            using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, IgnoreWhitespace = true }))
            {
                root = XElement.Load(reader);
            }
            var elements = root.Elements();
            return LoadNestingParameters(elements, out parameters);
        }
        #endregion
        #region internal methods
        /// <summary>
        /// Writes the sheets under one root element and returns false only when the path has no
        /// directory part. The loader depends on the exact child order: outline X/Y pairs,
        /// thickness, comments, colour, fixed-object pairs each ended by Next, then units.
        /// </summary>
        internal static bool SaveSheets(string path, List<RhinoNestSheet> sheets)
        {
            // crear direccion y path del archivo si no existe 

            string directoryName = Path.GetDirectoryName(path);
            // Path.GetDirectoryName returns an empty string for a bare file name such as
            // "sheets.xml" and null for a root path. In both cases the method returns before
            // anything is written.
            if (string.IsNullOrEmpty(directoryName)) return false;
            var directory = new DirectoryInfo(directoryName);
            if (!directory.Exists)
            {
                // DirectoryInfo.Create also creates any missing parent directories.
                directory.Create();
            }

            // proceder a guardar las hojas


            var settings = new XmlWriterSettings { Indent = true };
            var xmlWriter = XmlWriter.Create(path, settings);
            var writer = xmlWriter;
            using (writer)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(StringTable.ReadString(3393)); // ListSheets

                // Null entries are skipped, so the file can hold fewer Sheet elements than the
                // list has items.
                foreach (RhinoNestSheet sheet in sheets)
                {
                    if (sheet != null)
                    {
                        writer.WriteStartElement(StringTable.ReadString(3414)); // Sheet

                        // Only X and Y are written, each X before its Y. The loader treats every
                        // new X as the start of the next point and rebuilds all points with Z set
                        // to 0.
                        foreach (Point3d point in sheet.OriginalCurvePolyline)
                        {
                            writer.WriteElementString(StringTable.ReadString(3425), point.X.ToString(CultureInfo.InvariantCulture)); // SheetX
                            writer.WriteElementString(StringTable.ReadString(3438), point.Y.ToString(CultureInfo.InvariantCulture)); // SheetY
                        }

                        writer.WriteElementString(StringTable.ReadString(3451), sheet.PanelThickness.ToString(CultureInfo.InvariantCulture)); // PanelThickness
                        writer.WriteElementString(StringTable.ReadString(3480), sheet.Comments); // KeyComments

                        // Each channel of the sheet colour is a byte, so each value is written as
                        // an integer from 0 to 255.
                        writer.WriteElementString(StringTable.ReadString(3503), sheet.Color.A.ToString(CultureInfo.InvariantCulture)); // ColorA
                        writer.WriteElementString(StringTable.ReadString(3516), sheet.Color.R.ToString(CultureInfo.InvariantCulture)); // ColorR
                        writer.WriteElementString(StringTable.ReadString(3529), sheet.Color.G.ToString(CultureInfo.InvariantCulture)); // ColorG
                        writer.WriteElementString(StringTable.ReadString(3542), sheet.Color.B.ToString(CultureInfo.InvariantCulture)); // ColorB

                        // guardar objeto fijo
                        if (sheet.PermanentFixedObj != null)
                        {
                            // The guard checks PermanentFixedObj, while the points come from
                            // PermanentFixedObjPolyLine. When the former is null or empty, no
                            // fixed-object elements are written for the sheet.
                            if (sheet.PermanentFixedObj.Count > 0)
                            {
                                foreach (Polyline polyline in sheet.PermanentFixedObjPolyLine)
                                {
                                    foreach (Point3d point in polyline)
                                    {
                                        writer.WriteElementString(StringTable.ReadString(3555), point.X.ToString(CultureInfo.InvariantCulture)); // FixObjectsX
                                        writer.WriteElementString(StringTable.ReadString(3578), point.Y.ToString(CultureInfo.InvariantCulture)); // FixObjectsY
                                    }
                                    // An empty Next element ends each fixed polyline. The loader
                                    // builds one curve from the points gathered before each Next,
                                    // so points after the last Next never become a curve.
                                    writer.WriteElementString(StringTable.ReadString(3601), ""); // Next
                                }
                            }
                        }

                        // Units are stored as the integer value of UnitSystem, under the element
                        // the loader matches with the same StringTable id.
                        writer.WriteElementString(StringTable.ReadString(3610), ((int)sheet.SheetUnits).ToString(CultureInfo.InvariantCulture));
                        // fin
                        writer.WriteEndElement(); // Sheet

                    }
                }
                writer.WriteEndElement(); // ListSheets
                writer.WriteEndDocument();
            }
            // Any failure while writing surfaces as an exception; the method never returns false
            // once writing has begun.
            return true;
        }

        /// <summary>
        /// Rebuilds sheets from a file written by SaveSheets. Returns true only when the file
        /// exists, parses completely and every value converts.
        /// </summary>
        internal static bool LoadSheets(string path, out List<RhinoNestSheet> sheets)
        {
            // The out list is always non-null, even when the method returns false.
            sheets = new List<RhinoNestSheet>();
            if (!File.Exists(path))
            {
                return false;
            }

            // Any exception in the block returns false, including malformed XML and colour
            // channels outside 0 to 255, which make Color.FromArgb throw. Sheets already added to
            // the list stay in it.
            try
            {
                XElement root;
                using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, IgnoreWhitespace = true }))
                {
                    root = XElement.Load(reader);
                }
                // These variables live outside the sheet loop. Comments, thickness, colour and
                // units are not reset between Sheet elements, so a Sheet missing one of those
                // elements takes the value from the Sheet before it.
                bool success = true;
                string ckey = string.Empty;
                // cSheetX and cSheetY are shared by outline points and fixed-object points;
                // cSheetZ is only ever 0.
                double cSheetX = 0, cSheetY = 0, cSheetZ = 0, cThickness = 0;
                var csheetPoints = new List<Point3d>();
                bool cKeyA = false;
                var cFixObjs = new List<Curve>();
                var cFixObjspoints = new List<Point3d>();
                bool cFixObjtrue = false;
                int colorA = 0;
                int colorR = 0;
                int colorG = 0;
                int colorB = 0;
                //UNIT: Sheets
                UnitSystem csheetnit = UnitSystem.None;
                // Children of the root that are not Sheet elements are ignored.
                foreach (XElement sheetElement in root.Elements())
                {
                    // add a hoja a la lista
                    // segun xml rhinonest archivo (listaHojas)
                    if (sheetElement.Name == StringTable.ReadString(3414)) // Sheet
                    {
                        foreach (XElement xmlElement in sheetElement.Elements())
                        {
                            if (cKeyA)
                            {
                                // A pending outline point is flushed when the element is a new
                                // SheetX, or anything other than SheetX, SheetY or PanelThickness.
                                // PanelThickness does not flush; it is kept apart in cThickness,
                                // so every outline point keeps Z = 0.
                                if (xmlElement.Name != StringTable.ReadString(3425) && xmlElement.Name != StringTable.ReadString(3438) && xmlElement.Name != StringTable.ReadString(3451) || xmlElement.Name == StringTable.ReadString(3425))
                                {
                                    cKeyA = false;
                                    // Example: SheetX 0, SheetY 0, SheetX 100, SheetY 0,
                                    // PanelThickness 18, KeyComments. The second SheetX flushes
                                    // (0,0); PanelThickness leaves (100,0) pending; KeyComments
                                    // flushes it.
                                    csheetPoints.Add(new Point3d(cSheetX, cSheetY, cSheetZ));
                                    // Resetting to 0 means a point given only an X, such as X, X,
                                    // Y, gets Y = 0 rather than the previous point's Y.
                                    cSheetX = 0;
                                    cSheetY = 0;
                                    cSheetZ = 0;
                                }
                            }

                            // The flush runs before the element is dispatched below. On a Next
                            // element this adds the last fixed point before the curve is built
                            // from the list.
                            if (cFixObjtrue)
                            {
                                if (xmlElement.Name != StringTable.ReadString(3555) && xmlElement.Name != StringTable.ReadString(3578) || xmlElement.Name == StringTable.ReadString(3555))
                                {
                                    cFixObjtrue = false;
                                    cFixObjspoints.Add(new Point3d(cSheetX, cSheetY, 0));
                                    cSheetX = 0;
                                    cSheetY = 0;
                                }
                            }
                            if (xmlElement.Name == StringTable.ReadString(3425)) // SheetX
                            {
                                if (!double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out cSheetX))
                                {
                                    success = false;
                                }

                                if (success)
                                {
                                    cKeyA = true;
                                }
                            }
                            else if (xmlElement.Name == StringTable.ReadString(3438)) // SheetY
                            {
                                if (!double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out cSheetY))
                                {
                                    success = false;
                                }

                                if (success)
                                {
                                    cKeyA = true;
                                }
                            }
                            else if (xmlElement.Name == StringTable.ReadString(3451)) // PanelThickness
                            {
                                // Thickness goes into its own variable and is assigned to the
                                // sheet after all children are read.
                                if (!double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out cThickness))
                                {
                                    success = false;
                                }
                            }
                            // OBJETOS FIJOS
                            else if (xmlElement.Name == StringTable.ReadString(3555)) // FixObjectsX
                            {
                                if (!double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out cSheetX))
                                {
                                    success = false;
                                }

                                if (success)
                                {
                                    cFixObjtrue = true;
                                }
                            }
                            else if (xmlElement.Name == StringTable.ReadString(3578)) // FixObjectsY
                            {
                                if (!double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out cSheetY))
                                {
                                    success = false;
                                }

                                if (success)
                                {
                                    cFixObjtrue = true;
                                }
                            }
                            else if (xmlElement.Name == StringTable.ReadString(3601)) // Next
                            {
                                //ADD objeto fijo a la lista
                                var fixedCurve = new Polyline(cFixObjspoints).ToNurbsCurve();
                                // The points gathered since the previous Next become one open
                                // polyline curve, used as given with no closing point added.
                                cFixObjs.Add(fixedCurve);
                                // A fresh list gives each fixed curve only its own points.
                                cFixObjspoints = new List<Point3d>();
                                cFixObjtrue = false;
                            }
                            // Key
                            else if (xmlElement.Name == StringTable.ReadString(3480)) // KeyComments
                            {
                                // The raw text is kept, so an empty element gives an empty
                                // comment.
                                ckey = xmlElement.Value;
                            }
                            else if (xmlElement.Name == StringTable.ReadString(3503)) // ColorA
                            {
                                // The value is parsed as an int; a range check happens only later,
                                // when Color.FromArgb throws for anything outside 0 to 255.
                                if (!int.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out colorA))
                                {
                                    success = false;
                                }
                            }
                            else if (xmlElement.Name == StringTable.ReadString(3516)) // ColorR
                            {
                                if (!int.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out colorR))
                                {
                                    success = false;
                                }
                            }
                            else if (xmlElement.Name == StringTable.ReadString(3529)) // ColorG
                            {
                                if (!int.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out colorG))
                                {
                                    success = false;
                                }
                            }
                            else if (xmlElement.Name == StringTable.ReadString(3542)) // ColorB
                            {
                                if (!int.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out colorB))
                                {
                                    success = false;
                                }
                            }
                            else if (xmlElement.Name == StringTable.ReadString(3610)) // SheetUnit
                            {
                                int iUnit;
                                // Any integer is accepted and cast to UnitSystem without checking
                                // its range.
                                if (!int.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out iUnit))
                                    success = false;
                                else
                                    csheetnit = (UnitSystem)iUnit;
                            }
                            // fin
                        }

                        // add a hoja a la lista
                        var csheet = new RhinoNestSheet(csheetnit)
                        {
                            Comments = ckey,
                            PanelThickness = cThickness,
                            Color = Color.FromArgb(colorA, colorR, colorG, colorB),

                        };
                        // The outline is an open polyline through the collected points in file
                        // order.
                        var sheetCurve = new Polyline(csheetPoints).ToNurbsCurve();
                        // A duplicate of the curve is passed to SetValuesByCurve rather than
                        // sheetCurve itself.
                        csheet.SetValuesByCurve(sheetCurve.DuplicateCurve(), true);
                        // agregar objeto fijos a hoja
                        if (cFixObjs.Count > 0)
                        {
                            // The sheet takes this list as it is, and a new list is started so
                            // that the next Sheet's fixed curves are not added to it. A sheet
                            // without fixed objects keeps whatever its constructor set.
                            csheet.PermanentFixedObj = cFixObjs;
                            cFixObjs = new List<Curve>();
                        }
                        // add a la lista
                        csheetPoints = new List<Point3d>();
                        // A point still pending when a Sheet's children run out, for example a
                        // Sheet ending right after SheetY, is dropped here.
                        cKeyA = false;
                        cFixObjtrue = false;
                        sheets.Add(csheet);
                    }
                }
                // A false result still comes with every sheet that was built, using 0 for each
                // value that failed to parse.
                return success;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Builds parameters from the given elements, starting from defaults so that any value
        /// absent from the file keeps its default.
        /// </summary>
        private static bool LoadNestingParameters(IEnumerable<XElement> elements, out RhinoNestNestingParameters parameters)
        {
            parameters = new RhinoNestNestingParameters();
            bool success = true;
            // Unknown element names are ignored, and when a name repeats, the last valid value
            // wins.
            foreach (XElement xmlElement in elements)
            {
                double value;
                if (xmlElement.Name == StringTable.ReadString(2964)) // KeyDistanceItemToItem
                {
                    // NumberStyles.Any with the invariant culture accepts a thousands separator
                    // and exponent, e.g. "1,000.5" gives 1000.5. On failure the default value
                    // stays and success becomes false.
                    if (double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        parameters.DistanceItemToItem = value;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3007)) // DistanceItemToSheet
                {
                    if (double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        parameters.DistanceItemToSheet = value;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3046)) // KeyDistanceSheetToSheet_X
                {
                    if (double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        parameters.DistanceSheetToSheetX = value;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == DistanceSheetToSheetYKey) // KeyDistanceSheetToSheetY
                {
                    if (double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        parameters.DistanceSheetToSheetY = value;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3095)) // KeySheetPerRow
                {
                    int iValue;
                    // The integer fields are parsed with the current culture and integer style, so
                    // "12" parses but "1.5" fails; SheetPerRow then keeps its default and the
                    // result is false.
                    if (int.TryParse(xmlElement.Value, out iValue))
                    {
                        parameters.SheetPerRow = iValue;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3124)) // TimeOut
                {
                    int iValue;
                    if (int.TryParse(xmlElement.Value, out iValue))
                    {
                        parameters.TimeOut = iValue;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3139)) // LimitVariants
                {
                    int iValue;
                    if (int.TryParse(xmlElement.Value, out iValue))
                    {
                        parameters.LimitVariants = iValue;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3166)) // Criterion
                {
                    int iValue;
                    if (int.TryParse(xmlElement.Value, out iValue))
                    {
                        // The integer is cast to GlobalNestingCriterion without a range check.
                        parameters.Criterion = (GlobalNestingCriterion)iValue;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3185)) // AutomaticNesting
                {
                    bool booleanValue;
                    // bool.TryParse ignores case, so "True" and "false" both parse, but "1" fails.
                    if (bool.TryParse(xmlElement.Value, out booleanValue))
                    {
                        parameters.AutomaticNesting = booleanValue;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3218)) // RectangularShape
                {
                    bool booleanValue;
                    if (bool.TryParse(xmlElement.Value, out booleanValue))
                    {
                        parameters.RectangularShape = booleanValue;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3251)) // DeleteOriginal
                {
                    bool booleanValue;
                    if (bool.TryParse(xmlElement.Value, out booleanValue))
                    {
                        parameters.DeleteOriginal = booleanValue;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3280)) // PolylineTolerance
                {
                    if (double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        parameters.PolylineTolerance = value;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3315)) // PolylineAngleTolerance
                {
                    if (double.TryParse(xmlElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        parameters.PolylineAngleTolerance = value;
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (xmlElement.Name == StringTable.ReadString(3360)) // OptimizePolyline
                {
                    bool booleanValue;
                    if (bool.TryParse(xmlElement.Value, out booleanValue))
                    {
                        // The OptimizePolyline element fills the OptimizeTolerance property,
                        // matching the name used by SaveNestingParameters.
                        parameters.OptimizeTolerance = booleanValue;
                    }
                    else
                    {
                        success = false;
                    }
                }
            }
            // False when any recognised element failed to parse; the other fields are still
            // filled.
            return success;
        }
        #endregion
    }
}
