/*
 * Turns Rhino geometry of many kinds (curves, breps, extrusions, surfaces, meshes, hatches, text,
 * dimensions, text dots and points) into planar curves, and builds curve constructions such as
 * text outlines, split curves, bridged loops and two-sided offsets. Most extraction follows two
 * steps: a TryGet…Curves method breaks an object into a curve list, and TryGetOuterCurve then
 * picks the one closed curve that no other curve contains. The TryGet…OuterCurve wrappers chain
 * those two steps. CountEnclosingCurves and GroupCurvesByNesting sort curves by nesting depth, and
 * GroupEnclosedObjects uses a similar containment test to put document objects into the group of
 * the closed curve around them. The only shared state is the pair of fonts that
 * TryCreateCenteredText passes down to TryBuildTextCurves and GetCharacterCurves, and many methods
 * read RhinoDoc.ActiveDoc, so they need an active document.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using RhinoNestKernel.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace App.Rendering
{
    internal static class CurveConversion
    {
        /// <summary>
        /// Font used for glyph outlines when TryCreateCenteredText is asked for the primary font.
        /// Only its family and style affect the outlines, because GetCharacterCurves passes the
        /// requested text height as the em size.
        /// </summary>
        private static readonly System.Drawing.Font primaryFont;

        /// <summary>
        /// Font used for glyph outlines in every other case. It is also the family the primary font
        /// falls back to when the check in the static constructor fails.
        /// </summary>
        private static readonly System.Drawing.Font fallbackFont;

        /// <summary>
        /// Builds both fonts once, on first use of the class. The primary font is created at size
        /// 15 from one string-table entry and the fallback at size 1 from another. Their sizes do
        /// not matter for the outlines this class makes.
        /// </summary>
        static CurveConversion()
        {
            primaryFont = new System.Drawing.Font(StringTable.ReadString(1), 15f);
            fallbackFont = new System.Drawing.Font(StringTable.ReadString(22), 1f);
            // System.Drawing can substitute another family when the requested one is missing, so
            // the resolved name is lower-cased and checked for a third table string. When the
            // check fails, the primary becomes a font of the fallback family, and both fields then
            // give the same glyph shapes.
            if (!primaryFont.Name.ToLower().Contains(StringTable.ReadString(33)))
            {
                primaryFont = new System.Drawing.Font(StringTable.ReadString(22), 1f);
            }
        }

        /// <summary>
        /// Finds the single outermost closed curve. A closed curve counts as outer when it lies
        /// inside none of the other non-null candidates. Success needs exactly one such curve. For
        /// example, a rectangle with two holes gives true and a copy of the rectangle, while two
        /// separate rectangles give two outer curves and so return false. A null or empty input, or
        /// input with only open curves, also returns false. Every pair of curves is compared, so
        /// the cost grows with the square of the count.
        /// </summary>
        internal static bool TryGetOuterCurve(System.Collections.Generic.IEnumerable<Curve> curves, out Curve outerCurve)
        {
            outerCurve = null;
            bool result;
            if (curves == null)
            {
                result = false;
            }
            else
            {
                // The sequence is turned into an array once, so that a lazy enumerable is not
                // enumerated again by Any and by the loops below.
                Curve[] curveArray = curves as Curve[] ?? Enumerable.ToArray<Curve>(curves);
                if (!Enumerable.Any<Curve>(curveArray))
                {
                    return false;
                }
                System.Collections.Generic.List<Curve> outerCurves = new System.Collections.Generic.List<Curve>();
                Curve[] candidates = curves as Curve[] ?? Enumerable.ToArray<Curve>(curveArray);
                int count = Enumerable.Count<Curve>(candidates);
                for (int i = 0; i <= count - 1; i++)
                {
                    Curve curve = candidates[i];
                    if (curve != null)
                    {
                        // Open and null curves are never outer candidates, but the inner loop
                        // still compares candidates against any non-null curve, including open
                        // ones.
                        if (curve.IsClosed)
                        {
                            bool isOuter = true;
                            for (int j = 0; j <= candidates.Length - 1; j++)
                            {
                                if (j != i)
                                {
                                    Curve other = candidates[j];
                                    if (other != null)
                                    {
                                        // The containment test runs in the WorldXY plane with the
                                        // document's absolute tolerance. One curve found
                                        // containing this one is enough to reject it, so the loop
                                        // stops at the first hit.
                                        if (Curve.PlanarClosedCurveRelationship(curve, other, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == RegionContainment.AInsideB)
                                        {
                                            isOuter = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (isOuter)
                            {
                                outerCurves.Add(curve);
                            }
                        }
                    }
                }
                // Zero outer curves, or more than one, both mean the set has no single boundary,
                // and the out value stays null.
                if (outerCurves.Count == 1)
                {
                    // A duplicate is returned so that the caller can change it without touching
                    // the input curve.
                    outerCurve = outerCurves[0].DuplicateCurve();
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Breaks one geometry object into a curve list. Objects with a brep form are meshed and
        /// outlined through TryGetBrepCurves, meshes are outlined directly, and a curve is wrapped
        /// in a one-item list. isMeshed tells the caller that the curves come from an outline
        /// rather than from the object's own edges. Any other object type leaves curves null and
        /// returns false.
        /// </summary>
        internal static bool TryExplodeToCurves(GeometryBase geometry, out System.Collections.Generic.List<Curve> curves, out bool isMeshed)
        {
            curves = null;
            isMeshed = false;
            bool result;
            if (geometry == null)
            {
                result = false;
            }
            else
            {
                // The brep-form test comes before the mesh and curve tests, so every object type
                // that reports a brep form, such as an extrusion or a surface, takes the meshing
                // path.
                if (geometry.HasBrepForm)
                {
                    isMeshed = true;
                    Brep brep = Brep.TryConvertBrep(geometry);
                    TryGetBrepCurves(brep, out curves);
                }
                else
                {
                    if (geometry.ObjectType == ObjectType.Mesh)
                    {
                        isMeshed = true;
                        TryGetMeshOutlineCurves(geometry as Mesh, out curves);
                    }
                    else
                    {
                        if (geometry.ObjectType == ObjectType.Curve)
                        {
                            curves = new System.Collections.Generic.List<Curve>(new Curve[]
                            {
                                geometry as Curve
                            });
                        }
                    }
                }
                // Success needs at least one curve. An empty outline or edge list therefore
                // returns false even though curves is not null.
                result = (curves != null && Enumerable.Any<Curve>(curves));
            }
            return result;
        }

        /// <summary>
        /// For callers that do not care whether meshing happened.
        /// </summary>
        internal static bool TryExplodeToCurves(GeometryBase geometry, out System.Collections.Generic.List<Curve> curves)
        {
            bool isMeshed = false;
            return TryExplodeToCurves(geometry, out curves, out isMeshed);
        }

        /// <summary>
        /// Makes one closed planar outline for each input geometry. The output array has the same
        /// length and order as the input, so outlines[i] belongs to geometries[i]. It holds null
        /// where the geometry is null, of an unsupported type, or could not be converted. The
        /// method returns true when at least one outline was produced.
        /// </summary>
        internal static bool TryConvertToCurves(System.Collections.Generic.IList<GeometryBase> geometries, out Curve[] outlines)
        {
            outlines = new Curve[geometries.Count];
            bool result;
            if (!Enumerable.Any<GeometryBase>(geometries))
            {
                result = false;
            }
            else
            {
                for (int i = 0; i < geometries.Count; i++)
                {
                    Curve curve;
                    GeometryBase geometry = geometries[i];
                    outlines[i] = null;
                    if (geometry == null)
                    {
                        continue;
                    }
                    switch (geometry.ObjectType)
                    {
                        case ObjectType.Curve:
                            {
                                Curve source = geometry as Curve;
                                if (source == null)
                                {
                                    break;
                                }
                                Curve closed = source.DuplicateCurve();
                                // An open curve is closed by adding a straight line from its end
                                // point back to its start point and joining the two. For example,
                                // an open U shape becomes a closed loop whose top is that straight
                                // line.
                                if (!closed.IsClosed)
                                {
                                    LineCurve closingLine = new LineCurve(closed.PointAtStart, closed.PointAtEnd);
                                    Curve[] joined = Curve.JoinCurves(new Curve[]
                                    {
                                        closed,
                                        closingLine
                                    });
                                    // If the join does not give exactly one curve, this slot stays
                                    // null.
                                    if (joined == null || Enumerable.Count<Curve>(joined) != 1)
                                    {
                                        break;
                                    }
                                    closed = joined[0];
                                }
                                // A non-planar closed curve is flattened onto the plane through
                                // three of its points, taken at the start, quarter and middle
                                // parameters. For a domain of [0, 4] these are the parameters 0, 1
                                // and 2.
                                if (!closed.IsPlanar())
                                {
                                    Point3d first = closed.PointAt(closed.Domain.Min);
                                    Point3d second = closed.PointAt((closed.Domain.Min + closed.Domain.Mid) / 2.0);
                                    Point3d third = closed.PointAt(closed.Domain.Mid);
                                    Plane plane = new Plane(first, second, third);
                                    closed.Transform(Transform.PlanarProjection(plane));
                                }
                                outlines[i] = closed;
                                break;
                            }
                        case ObjectType.Brep:
                            {
                                Brep brep = geometry as Brep;
                                // For a brep, the outline is the outer loop of its largest planar
                                // face, found by GetLargestFaceBoundary. The slot stays null when
                                // there is no planar face.
                                outlines[i] = GetLargestFaceBoundary(brep);
                                break;
                            }
                        case ObjectType.Extrusion:
                            {
                                Extrusion extrusion = geometry as Extrusion;
                                if (extrusion != null)
                                {
                                    // An extrusion is turned into a brep first and then handled
                                    // the same way as a brep.
                                    outlines[i] = GetLargestFaceBoundary(extrusion.ToBrep());
                                }
                                break;
                            }
                        case ObjectType.Mesh:
                            {
                                Mesh mesh = geometry as Mesh;
                                // For a mesh, the outline is the single outer curve of its outline
                                // seen from WorldXY, copied so that the slot owns its curve.
                                if (mesh != null && TryGetMeshOuterCurve(mesh, out curve))
                                {
                                    outlines[i] = curve.DuplicateCurve();
                                }
                                break;
                            }
                        case ObjectType.Hatch:
                            {
                                Hatch hatch = geometry as Hatch;
                                // For a hatch, the outline is the single outermost curve among its
                                // outer and inner boundary loops.
                                if (hatch != null && TryGetHatchOuterCurve(hatch, out curve))
                                {
                                    outlines[i] = curve.DuplicateCurve();
                                }
                                break;
                            }
                        case ObjectType.Annotation:
                            {
                                // Only text entities are converted. Other annotations, such as
                                // dimensions, leave the slot null.
                                TextEntity textEntity = geometry as TextEntity;
                                if (textEntity != null)
                                {
                                    // The text's bounding box corners are used to build a
                                    // rectangle on the text's own plane, so the outline is a box
                                    // around the text rather than the glyph shapes.
                                    BoundingBox boundingBox = textEntity.GetBoundingBox(true);
                                    Rectangle3d rectangle3d = new Rectangle3d(textEntity.Plane, boundingBox.Min, boundingBox.Max);
                                    outlines[i] = rectangle3d.ToNurbsCurve();
                                }
                                break;
                            }
                    }
                }
                result = Enumerable.Any<Curve>(outlines, c => c != null);
            }
            return result;
        }

        /// <summary>
        /// Sends a linear dimension or a text entity to its own curve builder. Any other annotation
        /// type, or null, returns false with a null list.
        /// </summary>
        internal static bool TryGetAnnotationCurves(AnnotationBase annotation, out System.Collections.Generic.List<Curve> curves)
        {
            curves = null;
            bool result;
            if (annotation == null)
            {
                result = false;
            }
            else
            {
                if (annotation is LinearDimension)
                {
                    result = TryGetDimensionCurves(annotation as LinearDimension, out curves);
                }
                else
                {
                    if (annotation is TextEntity)
                    {
                        result = TryExplodeText(annotation as TextEntity, out curves);
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds curves for a linear dimension. A new text entity is placed on the dimension's
        /// plane at the dimension's text height and exploded. When that explosion gives curves, a
        /// straight line between the two extension-line end points is added. A null or invalid
        /// dimension returns false.
        /// </summary>
        internal static bool TryGetDimensionCurves(LinearDimension dimension, out System.Collections.Generic.List<Curve> curves)
        {
            curves = null;
            bool result;
            if (dimension == null || !dimension.IsValid)
            {
                result = false;
            }
            else
            {
                TextEntity textEntity = new TextEntity();
                textEntity.Plane = new Plane(dimension.Plane);
                textEntity.TextHeight = dimension.TextHeight;
                if (TryExplodeText(textEntity, out curves))
                {
                    curves.Add(new LineCurve(dimension.ExtensionLine1End, dimension.ExtensionLine2End));
                }
                // When the explosion gives nothing, the extension line is not added, so the method
                // returns false.
                result = (curves != null && Enumerable.Any<Curve>(curves));
            }
            return result;
        }

        /// <summary>
        /// The list holds whatever curves the text entity's Explode returns, and the result is true
        /// only when that list is not empty.
        /// </summary>
        internal static bool TryExplodeText(TextEntity textEntity, out System.Collections.Generic.List<Curve> curves)
        {
            curves = Enumerable.ToList<Curve>(textEntity.Explode());
            return Enumerable.Any<Curve>(curves);
        }

        /// <summary>
        /// Builds the mesh's outline polylines as seen looking down the WorldXY plane and converts
        /// each polyline to a NURBS curve. A null mesh, an invalid mesh or an empty outline leaves
        /// curves null and returns false.
        /// </summary>
        internal static bool TryGetMeshOutlineCurves(Mesh mesh, out System.Collections.Generic.List<Curve> curves)
        {
            curves = null;
            bool result;
            if (mesh == null)
            {
                result = false;
            }
            else
            {
                if (!mesh.IsValid)
                {
                    result = false;
                }
                else
                {
                    // GetOutlines projects the mesh along the plane's normal, so a mesh that
                    // stands vertically gives its side silhouette rather than its top view.
                    Polyline[] outlines = mesh.GetOutlines(Plane.WorldXY);
                    if (outlines == null || !Enumerable.Any<Polyline>(outlines))
                    {
                        result = false;
                    }
                    else
                    {
                        System.Collections.Generic.IEnumerable<NurbsCurve> nurbsCurves = Enumerable.Select<Polyline, NurbsCurve>(outlines, p => p.ToNurbsCurve());
                        System.Collections.Generic.IEnumerable<Curve> outlineCurves = Enumerable.Cast<Curve>(nurbsCurves);
                        curves = Enumerable.ToList<Curve>(outlineCurves);
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Stands in for a point object with a 2 by 2 square centred on the point, lying in a plane
        /// parallel to WorldXY. Point3d.Unset is tested before IsValid, so both checks fail fast
        /// for an unset point.
        /// </summary>
        internal static bool TryGetPointMarkerCurves(Point3d point, out System.Collections.Generic.List<Curve> curves)
        {
            curves = null;
            bool result;
            if (Point3d.Unset == point)
            {
                result = false;
            }
            else
            {
                if (!point.IsValid)
                {
                    result = false;
                }
                else
                {
                    // The interval from -1 to 1 on both axes gives a square of side 2 whose centre
                    // is the plane origin.
                    Interval size = new Interval(-1.0, 1.0);
                    Plane plane = new Plane(point, Vector3d.XAxis, Vector3d.YAxis);
                    Rectangle3d rectangle3d = new Rectangle3d(plane, size, size);
                    curves = new System.Collections.Generic.List<Curve>
                    {
                        rectangle3d.ToNurbsCurve()
                    };
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Draws a text dot as its exploded text inside a stadium outline: two half circles joined
        /// by two straight lines around the text's bounding box. A null or invalid dot returns
        /// false.
        /// </summary>
        internal static bool TryGetTextDotCurves(TextDot textDot, out System.Collections.Generic.List<Curve> curves)
        {
            curves = null;
            bool result;
            if (textDot == null)
            {
                result = false;
            }
            else
            {
                if (!textDot.IsValid)
                {
                    result = false;
                }
                else
                {
                    TextEntity textEntity = new TextEntity();
                    // The text is placed at the dot's point on a plane parallel to WorldXY. No
                    // text height is set, so the entity's default height applies.
                    textEntity.Plane = new Plane(textDot.Point, Vector3d.XAxis, Vector3d.YAxis);
                    textEntity.Text = textDot.Text;
                    curves = Enumerable.ToList<Curve>(textEntity.Explode());
                    // Starting from an empty box and growing it with each glyph's tight box gives
                    // the box around all of the text.
                    BoundingBox bounds = BoundingBox.Empty;
                    foreach (Curve curve in curves)
                    {
                        bounds.Union(curve.GetBoundingBox(true));
                    }
                    // The two half-circle centres sit on the left and right edges of the box at
                    // mid height. Their Z is fixed at 0, whatever the dot's own Z.
                    Point3d leftCenter = new Point3d(bounds.Min.X, (bounds.Min.Y + bounds.Max.Y) / 2.0, 0.0);
                    Point3d rightCenter = new Point3d(bounds.Max.X, (bounds.Min.Y + bounds.Max.Y) / 2.0, 0.0);
                    // The radius is half the box height. The left arc's X axis points down (-Y)
                    // and it sweeps π through -X, so it runs from the bottom-left point around to
                    // the top-left point. The right arc starts at the top right and sweeps through
                    // +X to the bottom right. For a text box 4 units tall, both radii are 2.
                    Arc leftArc = new Arc(new Plane(Point3d.Origin, -Vector3d.YAxis, -Vector3d.XAxis), leftCenter, bounds.Center.Y - bounds.Min.Y, 3.141592653589793);
                    Arc rightArc = new Arc(new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.XAxis), rightCenter, bounds.Center.Y - bounds.Min.Y, 3.141592653589793);
                    // This line joins the bottom ends of the two arcs, and the next joins their
                    // top ends, which closes the stadium outline.
                    LineCurve lineCurve = new LineCurve(leftArc.StartPoint, rightArc.EndPoint);
                    LineCurve lineCurve2 = new LineCurve(leftArc.EndPoint, rightArc.StartPoint);
                    curves.Add(leftArc.ToNurbsCurve());
                    curves.Add(rightArc.ToNurbsCurve());
                    curves.Add(lineCurve);
                    curves.Add(lineCurve2);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns a valid extrusion into a brep and outlines it through TryGetBrepCurves. A null or
        /// invalid extrusion, or a failed conversion, returns false with an empty list.
        /// </summary>
        internal static bool TryGetExtrusionCurves(Extrusion extrusion, out System.Collections.Generic.List<Curve> curves)
        {
            curves = new System.Collections.Generic.List<Curve>();
            bool result;
            if (extrusion == null || !extrusion.IsValid)
            {
                result = false;
            }
            else
            {
                Brep brep = extrusion.ToBrep();
                if (brep == null || !brep.IsValid)
                {
                    result = false;
                }
                else
                {
                    // TryGetBrepCurves replaces the list set at the top of this method, and it can
                    // leave it null, which the check below allows for.
                    TryGetBrepCurves(brep, out curves);
                    result = (curves != null && Enumerable.Any<Curve>(curves));
                }
            }
            return result;
        }

        /// <summary>
        /// Gathers all of the hatch's boundary loops. The outer loops come first and the inner
        /// loops follow, so the list carries no flag telling which is which.
        /// </summary>
        internal static bool TryGetHatchCurves(Hatch hatch, out System.Collections.Generic.List<Curve> curves)
        {
            curves = new System.Collections.Generic.List<Curve>();
            bool result;
            if (hatch == null)
            {
                result = false;
            }
            else
            {
                curves.AddRange(hatch.Get3dCurves(true));
                curves.AddRange(hatch.Get3dCurves(false));
                result = Enumerable.Any<Curve>(curves);
            }
            return result;
        }

        /// <summary>
        /// Gives a surface's outline by turning it into a brep, meshing that with smooth settings,
        /// merging the meshes and outlining the result from WorldXY. It returns false when meshing
        /// gives nothing or the outline is empty.
        /// </summary>
        internal static bool TryGetSurfaceMeshCurves(Surface surface, out System.Collections.Generic.List<Curve> curves)
        {
            curves = null;
            bool result;
            if (surface == null)
            {
                result = false;
            }
            else
            {
                Mesh[] meshes = Mesh.CreateFromBrep(surface.ToBrep(), MeshingParameters.Smooth);
                if (meshes == null)
                {
                    result = false;
                }
                else
                {
                    // The render meshes are combined into one mesh so that a single GetOutlines
                    // call traces the silhouette of the whole surface.
                    Mesh mesh = new Mesh();
                    for (int i = 0; i < meshes.Length; i++)
                    {
                        Mesh other = meshes[i];
                        mesh.Append(other);
                    }
                    result = TryGetMeshOutlineCurves(mesh, out curves);
                }
            }
            return result;
        }

        /// <summary>
        /// Outlines a brep the same way as a surface, by smooth meshing, merging the meshes and
        /// taking the WorldXY silhouette. When no outline comes out, it falls back to the brep's
        /// edge curves. It returns false for a null brep or when meshing returns null.
        /// </summary>
        internal static bool TryGetBrepCurves(Brep brep, out System.Collections.Generic.List<Curve> curves)
        {
            curves = null;
            bool result;
            if (brep == null)
            {
                result = false;
            }
            else
            {
                Mesh[] meshes = Mesh.CreateFromBrep(brep, MeshingParameters.Smooth);
                if (meshes == null)
                {
                    result = false;
                }
                else
                {
                    Mesh mesh = new Mesh();
                    for (int i = 0; i < meshes.Length; i++)
                    {
                        Mesh other = meshes[i];
                        mesh.Append(other);
                    }
                    // The fallback also covers an outline that is empty but not null, so edge
                    // curves are used whenever the silhouette gives nothing.
                    if (!TryGetMeshOutlineCurves(mesh, out curves) || curves == null || !Enumerable.Any<Curve>(curves))
                    {
                        curves = Enumerable.ToList<Curve>(ExtensionMethods.GetEdgeCurves(brep));
                    }
                    result = Enumerable.Any<Curve>(curves);
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the planar face with the largest area and returns its outermost joined edge loop.
        /// Faces that are not planar within twice the document tolerance are skipped, and the
        /// method returns null when no face qualifies. The area test is strictly greater, so among
        /// equal faces the first one wins. For a 10×10×5 box, the first 10×10 face is kept.
        /// </summary>
        internal static Curve GetLargestFaceBoundary(Brep brep)
        {
            Curve result;
            if (brep == null || !Enumerable.Any<BrepFace>(brep.Faces))
            {
                result = null;
            }
            else
            {
                double largestArea = double.MinValue;
                Curve boundary = null;
                for (int i = 0; i < brep.Faces.Count; i++)
                {
                    BrepFace brepFace = brep.Faces[i];
                    Surface surface = brepFace;
                    double planarTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 2.0;
                    if (surface.IsPlanar(planarTolerance))
                    {
                        AreaMassProperties areaMassProperties = AreaMassProperties.Compute(surface);
                        if (areaMassProperties != null)
                        {
                            double area = areaMassProperties.Area;
                            // largestArea is raised before the edges are joined. If the new face's
                            // edges give no loops, the boundary already picked from an earlier
                            // face stays in place.
                            if (!(area <= largestArea))
                            {
                                largestArea = area;
                                System.Collections.Generic.List<Curve> edges = new System.Collections.Generic.List<Curve>();
                                // The face's adjacent edges are joined into loops. A face with
                                // holes gives one loop for its outside and one loop for each hole.
                                int[] edgeIndices = brepFace.AdjacentEdges();
                                for (int j = 0; j < edgeIndices.Length; j++)
                                {
                                    int index = edgeIndices[j];
                                    edges.Add(brep.Edges[index]);
                                }
                                Curve[] loops = Curve.JoinCurves(edges);
                                if (loops != null)
                                {
                                    if (Enumerable.Any<Curve>(loops))
                                    {
                                        double largestLoopArea = double.MinValue;
                                        Curve largestLoop = null;
                                        // When there are several loops, the one enclosing the most
                                        // area is kept, which is the face's outside edge. Open
                                        // loops have no area and are skipped. A single loop is
                                        // taken without computing its area.
                                        if (Enumerable.Count<Curve>(loops) > 1)
                                        {
                                            for (int k = 0; k < loops.Length; k++)
                                            {
                                                Curve loop = loops[k];
                                                AreaMassProperties loopProperties = AreaMassProperties.Compute(loop);
                                                if (loopProperties != null)
                                                {
                                                    double loopArea = loopProperties.Area;
                                                    if (!(loopArea <= largestLoopArea))
                                                    {
                                                        largestLoopArea = loopArea;
                                                        largestLoop = loop;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            largestLoop = loops[0];
                                        }
                                        boundary = largestLoop;
                                    }
                                }
                            }
                        }
                    }
                }
                result = boundary;
            }
            return result;
        }

        /// <summary>
        /// Gives one representative curve for any geometry. A single exploded curve is returned as
        /// it is, open or closed and not copied. Several curves go through TryGetOuterCurve.
        /// Nothing exploded returns false with a null outer curve.
        /// </summary>
        internal static bool TryGetSingleCurve(GeometryBase geometry, out Curve outerCurve, out System.Collections.Generic.List<Curve> curves)
        {
            TryExplodeToCurves(geometry, out curves);
            bool result;
            if (curves == null || !Enumerable.Any<Curve>(curves))
            {
                outerCurve = null;
                result = false;
            }
            else
            {
                if (curves.Count == 1)
                {
                    outerCurve = curves[0];
                    result = true;
                }
                else
                {
                    result = TryGetOuterCurve(curves, out outerCurve);
                }
            }
            return result;
        }

        /// <summary>
        /// Gives the outer curve of an annotation's curves. A null list from an unsupported
        /// annotation makes TryGetOuterCurve return false.
        /// </summary>
        internal static bool TryGetAnnotationOuterCurve(AnnotationBase annotation, out Curve outerCurve)
        {
            System.Collections.Generic.List<Curve> list;
            TryGetAnnotationCurves(annotation, out list);
            return TryGetOuterCurve(list, out outerCurve);
        }

        internal static bool TryGetDimensionOuterCurve(LinearDimension dimension, out Curve outerCurve)
        {
            System.Collections.Generic.List<Curve> list;
            TryGetDimensionCurves(dimension, out list);
            return TryGetOuterCurve(list, out outerCurve);
        }

        internal static bool TryGetTextOuterCurve(TextEntity textEntity, out Curve outerCurve)
        {
            System.Collections.Generic.List<Curve> list;
            TryExplodeText(textEntity, out list);
            return TryGetOuterCurve(list, out outerCurve);
        }

        internal static bool TryGetMeshOuterCurve(Mesh mesh, out Curve outerCurve)
        {
            System.Collections.Generic.List<Curve> list;
            TryGetMeshOutlineCurves(mesh, out list);
            return TryGetOuterCurve(list, out outerCurve);
        }

        /// <summary>
        /// The boolean result is dropped, so on failure the caller sees only a null outerCurve.
        /// </summary>
        internal static void GetExtrusionOuterCurve(Extrusion extrusion, out Curve outerCurve)
        {
            System.Collections.Generic.List<Curve> list;
            TryGetExtrusionCurves(extrusion, out list);
            TryGetOuterCurve(list, out outerCurve);
        }

        internal static bool TryGetHatchOuterCurve(Hatch hatch, out Curve outerCurve)
        {
            System.Collections.Generic.List<Curve> list;
            TryGetHatchCurves(hatch, out list);
            return TryGetOuterCurve(list, out outerCurve);
        }

        /// <summary>
        /// Checks the mesh outline first, so a failed meshing returns false before the outer-curve
        /// search runs.
        /// </summary>
        internal static bool TryGetSurfaceOuterCurve(Surface surface, out Curve outerCurve)
        {
            outerCurve = null;
            System.Collections.Generic.List<Curve> list;
            bool result;
            if (!TryGetSurfaceMeshCurves(surface, out list))
            {
                result = false;
            }
            else
            {
                result = TryGetOuterCurve(list.ToArray(), out outerCurve);
            }
            return result;
        }

        internal static bool TryGetBrepOuterCurve(Brep brep, out Curve outerCurve)
        {
            System.Collections.Generic.List<Curve> list;
            TryGetBrepCurves(brep, out list);
            return TryGetOuterCurve(list, out outerCurve);
        }

        /// <summary>
        /// Approximates each curve with a polyline at fixed settings, including a one-degree angle
        /// limit and an edge length of at least 0.1, and then removes segments that deviate by less
        /// than 0.1. The output follows the input order. Null or empty input returns null rather
        /// than an empty list.
        /// </summary>
        internal static System.Collections.Generic.List<Polyline> ToPolylines(System.Collections.Generic.IEnumerable<Curve> curves)
        {
            if (curves == null)
            {
                return null;
            }
            Curve[] curveArray = curves as Curve[] ?? Enumerable.ToArray<Curve>(curves);
            System.Collections.Generic.List<Polyline> result;
            if (!Enumerable.Any<Curve>(curveArray))
            {
                result = null;
            }
            else
            {
                System.Collections.Generic.List<Polyline> list = new System.Collections.Generic.List<Polyline>();
                for (int i = 0; i < curveArray.Length; i++)
                {
                    Curve curve = curveArray[i];
                    Polyline polyline;
                    curve.ToPolyline(10, 10, RhinoMath.ToRadians(1.0), 0.1, 0.1, 0.0, 0.1, 0.0, true).TryGetPolyline(out polyline);
                    polyline.ReduceSegments(0.1);
                    list.Add(polyline);
                }
                result = list;
            }
            return result;
        }

        /// <summary>
        /// Groups document objects by containment. Closed curves that lie inside no other curve
        /// become outer boundaries, and every remaining object, including open curves and non-curve
        /// geometry, is tested against each boundary. A contained object is added to the boundary
        /// object's first group and its attributes are written back to the document. An object
        /// inside several boundaries is added once for each. The method returns true for any
        /// non-null input.
        /// </summary>
        internal static bool GroupEnclosedObjects(ObjRef[] objRefs)
        {
            bool result;
            if (objRefs == null)
            {
                result = false;
            }
            else
            {
                System.Collections.Generic.List<ObjRef> outerRefs = new System.Collections.Generic.List<ObjRef>();
                System.Collections.Generic.List<ObjRef> innerRefs = new System.Collections.Generic.List<ObjRef>();
                // Every object starts out as an inner candidate, and each one chosen as a boundary
                // is then removed.
                innerRefs.AddRange(objRefs);
                for (int i = 0; i <= objRefs.Length - 1; i++)
                {
                    Curve curve = objRefs[i].Curve();
                    if (curve != null)
                    {
                        if (curve.IsClosed)
                        {
                            bool isOuter = true;
                            for (int j = 0; j <= objRefs.Length - 1; j++)
                            {
                                if (j != i)
                                {
                                    Curve other = objRefs[j].Curve();
                                    if (other != null)
                                    {
                                        if (Curve.PlanarClosedCurveRelationship(curve, other, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == RegionContainment.AInsideB)
                                        {
                                            isOuter = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (isOuter)
                            {
                                outerRefs.Add(objRefs[i]);
                                innerRefs.Remove(objRefs[i]);
                            }
                        }
                    }
                }
                foreach (ObjRef outerRef in outerRefs)
                {
                    Curve outerCurve = outerRef.Curve();
                    // An outer object in several groups lends only the first one. The index is -1
                    // when it belongs to no group.
                    int[] groupList = outerRef.Object().Attributes.GetGroupList();
                    int groupIndex = -1;
                    if (Enumerable.Count<int>(groupList) > 0)
                    {
                        groupIndex = groupList[0];
                    }
                    for (int k = 0; k <= innerRefs.Count - 1; k++)
                    {
                        bool checkBoundingBox = true;
                        if (innerRefs[k].Object().Geometry is Curve)
                        {
                            Curve innerCurve = innerRefs[k].Curve();
                            if (innerCurve == null)
                            {
                                break;
                            }
                            // An open curve counts as enclosed when 51 points spread evenly along
                            // it, ends included, are not outside the boundary. Points lying on the
                            // boundary count, and the first outside point ends the test.
                            if (!innerCurve.IsClosed)
                            {
                                // Dividing into 50 spans with the ends included gives 51
                                // parameters, which matches the loop bounds 0 to 50.
                                double[] t = innerCurve.DivideByCount(50, true);
                                bool isInside = true;
                                for (int l = 0; l <= 50; l++)
                                {
                                    if (outerCurve.Contains(innerCurve.PointAt(t[l])) == PointContainment.Outside)
                                    {
                                        isInside = false;
                                        break;
                                    }
                                }
                                if (isInside)
                                {
                                    ObjectAttributes attributes = innerRefs[k].Object().Attributes;
                                    attributes.AddToGroup(groupIndex);
                                    RhinoDoc.ActiveDoc.Objects.ModifyAttributes(innerRefs[k], attributes, true);
                                }
                            }
                            else
                            {
                                // A closed inner curve is accepted when its region lies inside the
                                // boundary's region. When it is, the bounding-box test below is
                                // skipped so that the object is not grouped twice.
                                if (Curve.PlanarClosedCurveRelationship(outerCurve, innerCurve, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == RegionContainment.BInsideA)
                                {
                                    ObjectAttributes attributes2 = innerRefs[k].Object().Attributes;
                                    attributes2.AddToGroup(groupIndex);
                                    RhinoDoc.ActiveDoc.Objects.ModifyAttributes(innerRefs[k], attributes2, true);
                                    checkBoundingBox = false;
                                }
                            }
                        }
                        // Non-curve objects, open curves and closed curves not found inside all
                        // reach this test. It checks only two opposite corners of the object's
                        // bounding box and uses the non-short-circuit &, so both containment calls
                        // always run.
                        if (checkBoundingBox)
                        {
                            BoundingBox boundingBox = innerRefs[k].Object().Geometry.GetBoundingBox(true);
                            if (outerCurve.Contains(boundingBox.Min) == PointContainment.Inside & outerCurve.Contains(boundingBox.Max) == PointContainment.Inside)
                            {
                                ObjectAttributes attributes3 = innerRefs[k].Object().Attributes;
                                attributes3.AddToGroup(groupIndex);
                                RhinoDoc.ActiveDoc.Objects.ModifyAttributes(innerRefs[k], attributes3, true);
                            }
                        }
                    }
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Maps each non-null curve to the number of other curves in the collection that contain
        /// it, tested in WorldXY with a fixed 0.001 tolerance. A rectangle holding a hole that
        /// holds an island gives 0, 1 and 2. A null collection gives an empty dictionary. The same
        /// curve instance listed twice makes Dictionary.Add throw.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<Curve, int> CountEnclosingCurves(System.Collections.Generic.ICollection<Curve> curves)
        {
            System.Collections.Generic.Dictionary<Curve, int> dictionary = new System.Collections.Generic.Dictionary<Curve, int>();
            System.Collections.Generic.Dictionary<Curve, int> result;
            if (curves == null)
            {
                result = dictionary;
            }
            else
            {
                foreach (Curve curve in curves)
                {
                    if (curve == null)
                    {
                        continue;
                    }
                    dictionary.Add(curve, 0);
                    foreach (Curve other in curves)
                    {
                        // Reference inequality skips the curve itself. The count goes up only for
                        // AInsideB, so curves that overlap or merely touch do not add depth.
                        if (other != null && curve != other && Curve.PlanarClosedCurveRelationship(curve, other, Plane.WorldXY, 0.001) == RegionContainment.AInsideB)
                        {
                            dictionary[curve] = dictionary[curve] + 1;
                        }
                    }
                }
                result = dictionary;
            }
            return result;
        }

        /// <summary>
        /// Turns the depth map from CountEnclosingCurves the other way round, into depth followed
        /// by the curves at that depth. The example above gives {0: [rectangle], 1: [hole], 2:
        /// [island]}. Curves within each list keep the dictionary's enumeration order.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Curve>> GroupCurvesByNesting(System.Collections.Generic.ICollection<Curve> curves)
        {
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Curve>> dictionary = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Curve>>();
            foreach (System.Collections.Generic.KeyValuePair<Curve, int> current in CountEnclosingCurves(curves))
            {
                if (dictionary.ContainsKey(current.Value))
                {
                    dictionary[current.Value].Add(current.Key);
                }
                else
                {
                    dictionary.Add(current.Value, new System.Collections.Generic.List<Curve>
                    {
                        current.Key
                    });
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Looks up a document object by id and returns its geometry as a curve. A non-planar curve
        /// is first projected flat onto WorldXY. A missing object, or one that is not a curve,
        /// returns null.
        /// </summary>
        internal static Curve GetPlanarCurveById(Guid objectId)
        {
            RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.Find(objectId);
            Curve result;
            if (rhinoObject == null)
            {
                result = null;
            }
            else
            {
                Curve curve = rhinoObject.Geometry as Curve;
                // A planar curve off the XY plane, for example a circle raised to Z = 5, is
                // returned as it is, because only non-planar curves are projected.
                if (curve != null && !curve.IsPlanar())
                {
                    curve.Transform(Transform.PlanarProjection(Plane.WorldXY));
                }
                result = curve;
            }
            return result;
        }

        /// <summary>
        /// Only text entities have an anchor, their plane origin. Every other annotation, such as a
        /// dimension, gives Point3d.Unset.
        /// </summary>
        internal static Point3d GetTextAnchorPoint(AnnotationBase annotation)
        {
            Point3d result;
            if (annotation is TextEntity)
            {
                result = (annotation as TextEntity).Plane.Origin;
            }
            else
            {
                result = Point3d.Unset;
            }
            return result;
        }

        /// <summary>
        /// Gives a placement point for a document object according to its type. A point gives its
        /// location, a non-empty point cloud its bounding-box centre, an annotation its text
        /// anchor, a text dot its point and a hatch the minimum corner of its bounding box.
        /// Anything else, or a missing object, gives Point3d.Unset.
        /// </summary>
        internal static Point3d GetObjectAnchorPoint(Guid objectId)
        {
            RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.Find(objectId);
            if (rhinoObject == null)
            {
                return Point3d.Unset;
            }
            switch (rhinoObject.ObjectType)
            {
                case ObjectType.Point:
                    {
                        PointObject pointObject = rhinoObject as PointObject;
                        if (pointObject != null)
                        {
                            return pointObject.PointGeometry.Location;
                        }
                        break;
                    }

                case ObjectType.PointSet:
                    {
                        PointCloud pointCloud = rhinoObject.Geometry as PointCloud;
                        if (pointCloud != null)
                        {
                            if (Enumerable.Any<PointCloudItem>(pointCloud))
                            {
                                return pointCloud.GetBoundingBox(true).Center;
                            }
                        }
                        break;
                    }

                case ObjectType.Annotation:
                    {
                        AnnotationBase annotation = rhinoObject.Geometry as AnnotationBase;
                        if (annotation != null)
                        {
                            return GetTextAnchorPoint(annotation);
                        }
                        break;
                    }

                case ObjectType.TextDot:
                    {
                        TextDot textDot = rhinoObject.Geometry as TextDot;
                        if (textDot != null)
                        {
                            return textDot.Point;
                        }
                        break;
                    }

                case ObjectType.Hatch:
                    {
                        Hatch hatch = rhinoObject.Geometry as Hatch;
                        if (hatch != null)
                        {
                            return hatch.GetBoundingBox(true).Min;
                        }
                        break;
                    }
            }
            return Point3d.Unset;
        }

        /// <summary>
        /// Builds three parallel lines across the gap between curveA and curveB. The centre line
        /// runs from the point on curveA nearest to the given point to that point. The other two
        /// copies of it are shifted by half the width to either side and then fitted between the
        /// curves. The result array holds the upper line, the centre line and the lower line. The
        /// method fails when curveA is not planar or when a side line misses either curve.
        /// </summary>
        internal static bool TryBuildBisectorLines(Curve curveA, Curve curveB, Point3d point, double width, out Curve[] lines)
        {
            lines = new Curve[3];
            double t;
            curveA.ClosestPoint(point, out t);
            Point3d closestPoint = curveA.PointAt(t);
            LineCurve centerLine = new LineCurve(closestPoint, point);
            Point3d midPoint = (closestPoint + point) / 2.0;
            Plane plane;
            bool result;
            if (!curveA.TryGetPlane(out plane))
            {
                result = false;
            }
            else
            {
                // The new plane sits at the midpoint. Its X axis runs along the centre line, and
                // its Y axis is square to that line within curveA's plane, so the shifts below
                // move the side lines sideways, not off the plane.
                plane = new Plane(midPoint, closestPoint - point, Vector3d.CrossProduct(closestPoint - point, plane.Normal));
                // For a width of 2, the side lines sit 1 unit either side of the centre line.
                Transform shiftUp = Transform.Translation(plane.YAxis * width / 2.0);
                Transform shiftDown = Transform.Translation(plane.YAxis * -width / 2.0);
                // Stretching twenty times along the line, about the midpoint, makes the side
                // copies long enough to cross both curves. A 10-unit centre line gives 200-unit
                // side copies.
                Transform stretch = Transform.Scale(plane, 20.0, 1.0, 1.0);
                LineCurve upperLine = new LineCurve(centerLine);
                LineCurve lowerLine = new LineCurve(centerLine);
                // The composed transform shifts and stretches each copy. The stretch scales only
                // along the plane's X axis, so the sideways shift is kept.
                upperLine.Transform(stretch * shiftUp);
                lowerLine.Transform(stretch * shiftDown);
                // Each side line is cut down to run from its crossing with curveA nearest its
                // middle to its crossing with curveB nearest its middle.
                if (!TryFitLineBetweenCurves(curveA, curveB, ref upperLine))
                {
                    result = false;
                }
                else
                {
                    if (!TryFitLineBetweenCurves(curveA, curveB, ref lowerLine))
                    {
                        result = false;
                    }
                    else
                    {
                        lines[0] = upperLine;
                        lines[1] = centerLine;
                        lines[2] = lowerLine;
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Cuts a gap of gapLength into the curve at the curve point nearest the given point. The
        /// first piece returned spans the gap itself, and the rest of the curve follows. That is
        /// one more piece for a closed curve, and up to two for an open one. A gap at least as long
        /// as the curve returns the curve unsplit in the first slot, with the other slots null.
        /// </summary>
        internal static bool TrySplitCurveAtPoint(Curve curve, Point3d point, double gapLength, out Curve[] curves)
        {
            System.Collections.Generic.List<Curve> pieces = new System.Collections.Generic.List<Curve>();
            curves = new Curve[3];
            bool result;
            if (curve == null)
            {
                result = false;
            }
            else
            {
                // Gaps whose size is below 0.001 are refused. Only the size is tested, so a
                // negative length gets past this check.
                if (Math.Abs(gapLength) < 0.001)
                {
                    result = false;
                }
                else
                {
                    if (gapLength >= curve.GetLength())
                    {
                        curves[0] = curve;
                        result = true;
                    }
                    else
                    {
                        // Half of the gap goes on each side of the split point. A gap of 4 puts
                        // the gap ends 2 units along the curve either way.
                        double halfGap = gapLength / 2.0;
                        Curve copy = curve.DuplicateCurve();
                        double splitParameter;
                        if (!curve.ClosestPoint(point, out splitParameter))
                        {
                            result = false;
                        }
                        else
                        {
                            double startParameter;
                            double endParameter;
                            Point3d gapStart = default(Point3d);
                            Point3d gapEnd = default(Point3d);
                            // This parameter-space bound decides whether the split point is close
                            // enough to the curve's start to treat as a start cut. For example,
                            // with a gap of 4 and a split at parameter 0.5 on [0, 20], the bound
                            // is -0.5, so the gap runs from the curve's start to 2 units past the
                            // split.
                            double lowerBound = splitParameter - halfGap / 2.0;
                            if (copy.IsClosed)
                            {
                                // Moving the seam of the closed copy to the split point puts the
                                // gap across the seam: the gap starts halfGap before the end of
                                // the copy and ends halfGap after its start.
                                if (copy.ChangeClosedCurveSeam(splitParameter))
                                {
                                    gapStart = copy.PointAtLength(copy.GetLength() - halfGap);
                                    gapEnd = copy.PointAtLength(halfGap);
                                }
                            }
                            else
                            {
                                if (lowerBound < copy.Domain.Min)
                                {
                                    // A split exactly at the start leaves no left piece, so the
                                    // gap is measured as the whole gap length from the start.
                                    if (splitParameter == copy.Domain.Min)
                                    {
                                        gapEnd = copy.PointAtLength(halfGap * 2.0);
                                    }
                                    else
                                    {
                                        gapEnd = copy.Split(splitParameter)[1].PointAtLength(halfGap);
                                    }
                                    gapStart = copy.PointAtStart;
                                }
                                else
                                {
                                    // This is the same test at the far end. Near the end, the gap
                                    // runs from halfGap before the split to the curve's end point.
                                    if (splitParameter + halfGap / 2.0 > copy.Domain.Max)
                                    {
                                        if (splitParameter == copy.Domain.Max)
                                        {
                                            gapStart = copy.PointAtLength(copy.GetLength() - halfGap * 2.0);
                                        }
                                        else
                                        {
                                            // The part before the split is reversed so that
                                            // PointAtLength measures backwards from the split
                                            // point.
                                            Curve[] parts = copy.Split(splitParameter);
                                            parts[0].Reverse();
                                            gapStart = parts[0].PointAtLength(halfGap);
                                        }
                                        gapEnd = copy.PointAtEnd;
                                    }
                                    else
                                    {
                                        // A split in the middle measures halfGap back along the
                                        // first part and halfGap forward along the second. For a
                                        // line of length 20 split at 10 with a gap of 4, the gap
                                        // ends sit at 8 and 12.
                                        Curve[] parts = copy.Split(splitParameter);
                                        parts[0].Reverse();
                                        gapStart = parts[0].PointAtLength(halfGap);
                                        gapEnd = parts[1].PointAtLength(halfGap);
                                    }
                                }
                            }
                            // The gap end points are mapped back to parameters on the unchanged
                            // original curve, because the copy may have been re-seamed or split.
                            curve.ClosestPoint(gapStart, out startParameter);
                            curve.ClosestPoint(gapEnd, out endParameter);
                            // In the line example, this gives the gap piece 8..12 first, followed
                            // by 0..8 and 12..20.
                            pieces.Add(curve.Trim(startParameter, endParameter));
                            // For a closed curve, the reversed interval trims the wrap-around
                            // part, which is everything outside the gap.
                            if (copy.IsClosed)
                            {
                                pieces.Add(curve.Trim(endParameter, startParameter));
                            }
                            else
                            {
                                // Open-curve pieces are added only when they have length. A gap
                                // touching an end leaves just one piece besides the gap.
                                if (curve.Domain.Min < startParameter)
                                {
                                    pieces.Add(curve.Trim(curve.Domain.Min, startParameter));
                                }
                                if (endParameter < curve.Domain.Max)
                                {
                                    pieces.Add(curve.Trim(endParameter, curve.Domain.Max));
                                }
                            }
                            curves = pieces.ToArray();
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Makes one closed curve out of two curves and two bridging lines. Each line starts on
        /// curveA and ends on curveB. Each curve is trimmed to its longer part between the two line
        /// ends, and the four pieces are joined. The result is null if any input is null, if a trim
        /// fails, or if the join does not give exactly one curve.
        /// </summary>
        internal static Curve JoinFourCurves(Curve curveA, Curve curveB, Curve lineA, Curve lineB)
        {
            Curve result;
            if (curveA == null || curveB == null || lineA == null || lineB == null)
            {
                result = null;
            }
            else
            {
                Curve trimmedA;
                if (!TryTrimCurveBetween(curveA, lineA.PointAtStart, lineB.PointAtStart, out trimmedA))
                {
                    result = null;
                }
                else
                {
                    Curve trimmedB;
                    if (!TryTrimCurveBetween(curveB, lineA.PointAtEnd, lineB.PointAtEnd, out trimmedB))
                    {
                        result = null;
                    }
                    else
                    {
                        if (trimmedA == null || trimmedB == null)
                        {
                            result = null;
                        }
                        else
                        {
                            Curve[] curves = new Curve[]
                            {
                                trimmedA,
                                trimmedB,
                                lineA.ToNurbsCurve(),
                                lineB.ToNurbsCurve()
                            };
                            // The join succeeds only when the trimmed ends meet the line ends
                            // within the join tolerance. Otherwise it gives several pieces, and
                            // the method returns null.
                            Curve[] joined = Curve.JoinCurves(curves);
                            if (joined != null && joined.Length == 1)
                            {
                                result = joined[0];
                            }
                            else
                            {
                                result = null;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces line with a segment between curveA and curveB. Each end is the crossing on that
        /// curve nearest the line's midpoint. If either curve does not cross the line, the method
        /// returns false and line is left as it was.
        /// </summary>
        private static bool TryFitLineBetweenCurves(Curve curveA, Curve curveB, ref LineCurve line)
        {
            // Intersections use the document's absolute tolerance. PointA is the point on curveA,
            // or on curveB in the second query, not on the line.
            CurveIntersections intersectionsA = Intersection.CurveCurve(curveA, line, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, 0.0);
            System.Collections.Generic.List<Point3d> pointsA = Enumerable.ToList<Point3d>(Enumerable.Select<IntersectionEvent, Point3d>(intersectionsA, e => e.PointA));
            CurveIntersections intersectionsB = Intersection.CurveCurve(curveB, line, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, 0.0);
            System.Collections.Generic.List<Point3d> pointsB = Enumerable.ToList<Point3d>(Enumerable.Select<IntersectionEvent, Point3d>(intersectionsB, e => e.PointA));
            bool result;
            if (!Enumerable.Any<Point3d>(pointsA) || !Enumerable.Any<Point3d>(pointsB))
            {
                result = false;
            }
            else
            {
                // When a curve is crossed several times, picking the crossing nearest the midpoint
                // keeps the segment short and local instead of reaching across to a far part of
                // the curve.
                Point3d midPoint = (line.Line.From + line.Line.To) / 2.0;
                Point3d start = FindClosestPoint(pointsA, midPoint);
                Point3d end = FindClosestPoint(pointsB, midPoint);
                line = new LineCurve(start, end);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns the point nearest the target. The distance test is strict, so the first of
        /// several equally near points wins. An empty sequence gives Point3d.Unset.
        /// </summary>
        internal static Point3d FindClosestPoint(System.Collections.Generic.IEnumerable<Point3d> points, Point3d target)
        {
            double closestDistance = double.MaxValue;
            Point3d result = Point3d.Unset;
            foreach (Point3d current in points)
            {
                double distance = current.DistanceTo(target);
                if (distance < closestDistance)
                {
                    result = current;
                    closestDistance = distance;
                }
            }
            return result;
        }

        /// <summary>
        /// Trims a curve to the longer of the two spans between the curve points nearest start and
        /// end. The reversed-interval trim gives the wrap-around span of a closed curve. With
        /// parameters 2 and 5 on a closed curve of domain [0, 10] and even speed, the wrap span has
        /// length 7 and the inner span length 3, so the wrap span is kept. If either trim returns
        /// null, the method returns false.
        /// </summary>
        internal static bool TryTrimCurveBetween(Curve curve, Point3d start, Point3d end, out Curve trimmed)
        {
            trimmed = curve.DuplicateCurve();
            double t;
            bool result;
            // A failed closest-point search at the midpoint between start and end is taken as
            // failure before any trimming happens.
            if (!trimmed.ClosestPoint((start + end) / 2.0, out t))
            {
                result = false;
            }
            else
            {
                double startParameter;
                trimmed.ClosestPoint(start, out startParameter);
                double endParameter;
                trimmed.ClosestPoint(end, out endParameter);
                trimmed = curve.Trim(Math.Max(startParameter, endParameter), Math.Min(startParameter, endParameter));
                Curve other = curve.Trim(Math.Min(startParameter, endParameter), Math.Max(startParameter, endParameter));
                if (trimmed == null || other == null)
                {
                    result = false;
                }
                else
                {
                    // When the inner span is longer, the inner trim is done again and returned
                    // instead.
                    if (trimmed.GetLength() < other.GetLength())
                    {
                        trimmed = curve.Trim(Math.Min(startParameter, endParameter), Math.Max(startParameter, endParameter));
                    }
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks a curve in this order: not null, valid, closed unless allowOpen is true, and
        /// lying in the WorldXY plane at Z = 0 within the document tolerance. The first check that
        /// fails sets validation and returns false. Success sets validation to Success.
        /// </summary>
        internal static bool TryValidateClosedCurve(Curve curve, out ValidationResult validation, bool allowOpen)
        {
            validation = ValidationResult.Success;
            bool result;
            if (curve == null)
            {
                validation = ValidationResult.NullCurve;
                result = false;
            }
            else
            {
                if (!curve.IsValid)
                {
                    validation = ValidationResult.InvalidCurve;
                    result = false;
                }
                else
                {
                    // allowOpen skips only the closed check. The in-plane test still applies to
                    // open curves.
                    if (!curve.IsClosed && !allowOpen)
                    {
                        validation = ValidationResult.OpenCurve;
                        result = false;
                    }
                    else
                    {
                        if (!curve.IsInPlane(Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                        {
                            validation = ValidationResult.NotInPlane;
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Offsets a planar curve by outerDistance to one side and by innerDistance to the other,
        /// and joins the results of each side. A side whose distance is not above the tolerance
        /// contributes nothing. The method succeeds when at least one side gives offsets. A
        /// non-planar curve, a failed plane, or any exception returns false, with both out arrays
        /// null.
        /// </summary>
        internal static bool TryOffsetCurveBothSides(Curve curve, double outerDistance, double innerDistance, double tolerance, CurveOffsetCornerStyle cornerStyle, out Curve[] outerCurves, out Curve[] innerCurves)
        {
            outerCurves = null;
            innerCurves = null;
            try
            {
                if (curve == null)
                {
                    return false;
                }
                if (!curve.IsPlanar())
                {
                    return false;
                }
                Plane plane;
                if (!curve.TryGetPlane(out plane))
                {
                    return false;
                }
                System.Collections.Generic.List<Curve> outerList = new System.Collections.Generic.List<Curve>();
                System.Collections.Generic.List<Curve> innerList = new System.Collections.Generic.List<Curve>();
                Curve[] outerOffsets = curve.Offset(plane, outerDistance, tolerance, cornerStyle);
                // The negated distance puts this offset on the opposite side from outerDistance.
                // Which side is inside depends on the curve's direction within its plane.
                Curve[] innerOffsets = curve.Offset(plane, -innerDistance, tolerance, cornerStyle);
                if (outerDistance > tolerance && outerOffsets != null)
                {
                    outerList.AddRange(outerOffsets);
                }
                if (innerDistance > tolerance && innerOffsets != null)
                {
                    innerList.AddRange(innerOffsets);
                }
                if (innerList.Count < 1)
                {
                    if (outerList.Count < 1)
                    {
                        return false;
                    }
                }
                // Joining is done for each side separately. An empty side is joined too, and its
                // result is returned as well.
                Curve[] joinedOuter = Curve.JoinCurves(outerList);
                Curve[] joinedInner = Curve.JoinCurves(innerList);
                outerCurves = joinedOuter;
                innerCurves = joinedInner;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a text entity centred on the origin of the given plane and aligned with its
        /// axes. The text is laid out on WorldXY first, so its bounds can be measured before
        /// placement. Null or empty text returns false. Any other text returns true, even when the
        /// explosion gives no curves.
        /// </summary>
        internal static bool TryCreateTextEntity(string text, Plane plane, double textHeight, out TextEntity textEntity)
        {
            textEntity = null;
            bool result;
            if (string.IsNullOrEmpty(text))
            {
                result = false;
            }
            else
            {
                TextEntity entity = new TextEntity();
                entity.Text = text;
                entity.TextHeight = textHeight;
                entity.Plane = Plane.WorldXY;
                textEntity = entity;
                // Exploding a copy of the glyph shapes is how the visual bounds are measured.
                // These curves are used only for the bounding box and are not returned.
                Curve[] curves = textEntity.Explode();
                BoundingBox bounds = BoundingBox.Empty;
                if (curves != null)
                {
                    if (Enumerable.Any<Curve>(curves))
                    {
                        for (int i = 0; i < curves.Length; i++)
                        {
                            Curve curve = curves[i];
                            if (curve != null)
                            {
                                bounds.Union(curve.GetBoundingBox(false));
                            }
                        }
                    }
                }
                // Moving the bounds centre to the origin makes the following plane-to-plane
                // mapping put the text's visual centre on the target plane's origin.
                textEntity.Translate(new Vector3d(-bounds.Center));
                textEntity.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Builds text outlines from system-font glyphs and moves them so that their bounding-box
        /// centre lands on the plane's origin. Only the origin is used. The curves stay parallel to
        /// XY and are not rotated to the plane. Letter spacing is a quarter of the text height, so
        /// a height of 8 gives a spacing of 2.
        /// </summary>
        internal static bool TryCreateCenteredText(string text, Plane plane, double textHeight, out System.Collections.Generic.List<Curve> curves, bool usePrimaryFont)
        {
            System.Drawing.Font font = usePrimaryFont ? primaryFont : fallbackFont;
            double spacing = textHeight / 4.0;
            TryBuildTextCurves(text, font, textHeight, spacing, false, false, out curves);
            BoundingBox boundingBox;
            TryGetUnionBoundingBox(curves.ToArray(), false, out boundingBox);
            // A single translation moves every curve by the same vector, so the layout built by
            // TryBuildTextCurves is kept.
            Transform transform = Transform.Translation(plane.Origin - boundingBox.Center);
            for (int i = 0; i < curves.Count; i++)
            {
                curves[i].Transform(transform);
            }
            return Enumerable.Any<Curve>(curves);
        }

        /// <summary>
        /// Grows one bounding box over every curve. The accurate flag is passed on to each curve's
        /// GetBoundingBox. Null or empty input, or an exception such as a null entry, returns
        /// false.
        /// </summary>
        internal static bool TryGetUnionBoundingBox(Curve[] curves, bool accurate, out BoundingBox boundingBox)
        {
            boundingBox = BoundingBox.Unset;
            try
            {
                if (curves == null || !Enumerable.Any<Curve>(curves))
                {
                    return false;
                }
                for (int i = 0; i < curves.Length; i++)
                {
                    Curve curve = curves[i];
                    boundingBox.Union(curve.GetBoundingBox(accurate));
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the union of the tight bounding boxes of the document objects with these ids. Ids
        /// with no object are skipped, so an empty or unmatched list gives BoundingBox.Empty.
        /// </summary>
        internal static BoundingBox GetObjectsBoundingBox(System.Collections.Generic.IEnumerable<Guid> objectIds)
        {
            BoundingBox bounds = BoundingBox.Empty;
            foreach (Guid objectId in objectIds)
            {
                RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.Find(objectId);
                if (rhinoObject != null)
                {
                    bounds.Union(rhinoObject.Geometry.GetBoundingBox(true));
                }
            }
            return bounds;
        }

        /// <summary>
        /// Lays glyph outlines out left to right, can mirror them about the text's centre, and
        /// moves the whole block so that its bounding-box minimum sits at the origin. Characters
        /// that give no curves, such as spaces, take up no width. It returns false for empty text
        /// or on any exception.
        /// </summary>
        private static bool TryBuildTextCurves(string text, System.Drawing.Font font, double textHeight, double spacing, bool mirrorX, bool mirrorY, out System.Collections.Generic.List<Curve> curves)
        {
            curves = new System.Collections.Generic.List<Curve>();
            bool result;
            try
            {
                char[] characters = text.ToCharArray();
                if (characters.Length < 1)
                {
                    return false;
                }
                curves = new System.Collections.Generic.List<Curve>();
                double offsetX = 0.0;
                for (int i = 0; i < characters.Length; i++)
                {
                    char character = characters[i];
                    System.Collections.Generic.List<Curve> characterCurves;
                    GetCharacterCurves(character, font, textHeight, out characterCurves);
                    if (characterCurves != null && Enumerable.Any<Curve>(characterCurves))
                    {
                        BoundingBox boundingBox;
                        TryGetUnionBoundingBox(characterCurves.ToArray(), true, out boundingBox);
                        // Each glyph's left edge is moved to the running X offset. Only X is
                        // moved, so the vertical placement from the font is kept.
                        Transform transform = Transform.Translation(new Vector3d(offsetX - boundingBox.Min.X, 0.0, 0.0));
                        foreach (Curve current in characterCurves)
                        {
                            current.Transform(transform);
                            curves.Add(current);
                        }
                        // The offset grows by the glyph's width plus the spacing. With a spacing
                        // of 2 and glyph widths 5 and 4, the glyphs span 0..5 and 7..11, and the
                        // next one starts at 13.
                        offsetX = offsetX + spacing + (boundingBox.Max.X - boundingBox.Min.X);
                    }
                }
                BoundingBox textBounds;
                // The text box is measured before mirroring. Mirroring about its centre leaves the
                // box where it is, so the final move to the origin is right in every mirror case.
                TryGetUnionBoundingBox(curves.ToArray(), true, out textBounds);
                if (mirrorX)
                {
                    for (int j = 0; j < curves.Count; j++)
                    {
                        Curve curve = curves[j].DuplicateCurve();
                        // mirrorX mirrors across the plane whose normal is X through the box
                        // centre, which swaps left and right. mirrorY does the same with up and
                        // down.
                        curve.Transform(Transform.Mirror(textBounds.Center, new Vector3d(1.0, 0.0, 0.0)));
                        curves[j] = curve;
                    }
                }
                if (mirrorY)
                {
                    for (int k = 0; k < curves.Count; k++)
                    {
                        Curve curve2 = curves[k].DuplicateCurve();
                        curve2.Transform(Transform.Mirror(textBounds.Center, new Vector3d(0.0, 1.0, 0.0)));
                        curves[k] = curve2;
                    }
                }
                Transform toOrigin = Transform.Translation(-new Vector3d(textBounds.Min));
                for (int l = 0; l < curves.Count; l++)
                {
                    Curve curve3 = curves[l].DuplicateCurve();
                    curve3.Transform(toOrigin);
                    curves[l] = curve3;
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Turns one character into curves through a GDI+ GraphicsPath. The path's point types are
        /// walked to build straight and cubic Bézier pieces, which are rebuilt, joined and mirrored
        /// from GDI's downward Y axis into Rhino's upward Y axis. A text height at or below the
        /// document tolerance gives an empty list, and an exception gives null.
        /// </summary>
        private static void GetCharacterCurves(char character, System.Drawing.Font font, double textHeight, out System.Collections.Generic.List<Curve> curves)
        {
            curves = new System.Collections.Generic.List<Curve>();
            try
            {
                if (textHeight <= RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                {
                    return;
                }
                GraphicsPath graphicsPath = new GraphicsPath();
                StringFormat stringFormat = new StringFormat();
                // The text height is passed as the em size, so glyph size follows textHeight. Only
                // the font's family and style are used.
                graphicsPath.AddString(character.ToString(CultureInfo.InvariantCulture), font.FontFamily, (int)font.Style, (float)textHeight, new PointF(0f, 0f), stringFormat);
                System.Collections.Generic.List<Point3d> points = new System.Collections.Generic.List<Point3d>();
                // The figure's start point is kept so that a closing flag can draw an edge back to
                // it.
                Point3d figureStart = Point3d.Unset;
                System.Collections.Generic.List<Curve> segments = new System.Collections.Generic.List<Curve>();
                for (int i = 0; i <= graphicsPath.PathPoints.Length - 1; i++)
                {
                    PointF pointF = graphicsPath.PathPoints[i];
                    Point3d point = new Point3d(pointF.X, pointF.Y, 0.0);
                    byte pathType = graphicsPath.PathTypes[i];
                    switch (pathType)
                    {
                        // Type 0 starts a new figure. Any points still pending are dropped, and
                        // this point becomes the first point of the next piece.
                        case 0:
                            {
                                points.Clear();
                                points.Add(point);
                                figureStart = point;
                                break;
                            }

                        case 1:
                            {
                                points.Add(point);
                                // Two pending points make a line piece. The end point is kept as
                                // the first point of the next piece, so that consecutive pieces
                                // share end points.
                                if (points.Count == 2)
                                {
                                    LineCurve line = new LineCurve(points[0], points[1]);
                                    segments.Add(line);
                                    points.Clear();
                                    points.Add(point);
                                }
                                break;
                            }

                        case 3:
                            {
                                points.Add(point);
                                // Four pending points, the previous end and three new ones, are
                                // the control points of a cubic Bézier piece. The last one is kept
                                // as the start of the next piece.
                                if (points.Count == 4)
                                {
                                    Curve bezier = Curve.CreateControlPointCurve(points, 3);
                                    segments.Add(bezier);
                                    points.Clear();
                                    points.Add(point);
                                }
                                break;
                            }

                        // Any path-type byte other than 0, 1 or 3 (for example a point type with
                        // close or marker flags set) is treated as either a line end or a Bezier
                        // control point, depending on how many points are pending. A close flag
                        // (0x80) then adds a straight edge back to the figure's start point.
                        default:
                            {
                                points.Add(point);
                                if (points.Count == 4)
                                {
                                    Curve bezier2 = Curve.CreateControlPointCurve(points, 3);
                                    segments.Add(bezier2);
                                    points.Clear();
                                    points.Add(point);
                                }
                                if (points.Count == 2)
                                {
                                    LineCurve line2 = new LineCurve(points[0], points[1]);
                                    segments.Add(line2);
                                    points.Clear();
                                    points.Add(point);
                                }
                                // The closing edge is skipped when the figure already ends on its
                                // start point, so that no zero-length line is made.
                                if ((pathType & 0x80) != 0 && point != figureStart)
                                {
                                    segments.Add(new LineCurve(point, figureStart));
                                }
                                break;
                            }
                    }
                }
                // Each piece is rebuilt as a degree-3 curve with 15 control points and its end
                // tangents kept. Failed rebuilds are dropped, and the rest are joined into the
                // glyph's loops.
                Curve[] joined = Curve.JoinCurves(Enumerable.ToList<Curve>(Enumerable.Select<NurbsCurve, Curve>(Enumerable.Where<NurbsCurve>(Enumerable.Select<Curve, NurbsCurve>(segments, s => s.Rebuild(15, 3, true)), n => n != null), n => n.DuplicateCurve())));
                segments.Clear();
                System.Collections.Generic.List<Curve> joinedList = new System.Collections.Generic.List<Curve>();
                if (joined != null)
                {
                    joinedList.AddRange(joined);
                }
                System.Collections.Generic.List<Curve> mirrored = new System.Collections.Generic.List<Curve>();
                foreach (Curve current in joinedList)
                {
                    // Mirroring across the plane whose normal is Y, through the origin, flips Y,
                    // because GDI measures Y downwards.
                    Transform xform = Transform.Mirror(new Point3d(0.0, 0.0, 0.0), new Vector3d(0.0, 1.0, 0.0));
                    Curve curve = current.DuplicateCurve();
                    curve.Transform(xform);
                    mirrored.Add(curve);
                }
                Curve[] rejoined = Curve.JoinCurves(new System.Collections.Generic.List<Curve>(mirrored));
                System.Collections.Generic.List<Curve> output = new System.Collections.Generic.List<Curve>();
                output.AddRange(rejoined);
                curves = output;
            }
            catch (Exception)
            {
                curves = null;
            }
        }

        /// <summary>
        /// Closes the gap between two open curves with two straight connectors and joins the four
        /// curves into one loop. First it tries start-to-start and end-to-end connectors. When
        /// those cross each other, or when a connector meets either curve more than once, it tries
        /// start-to-end and end-to-start instead. For two parallel lines running the same way, the
        /// first pair forms a rectangle. If one line is reversed, the first pair crosses, so the
        /// second pair is used.
        /// </summary>
        public static bool TryJoinLinesBetween(Curve first, Curve second, out Curve joined)
        {
            joined = null;
            LineCurve connectorA = null;
            LineCurve connectorB = null;
            // A closed curve has no free ends to connect.
            if (first.IsClosed || second.IsClosed)
            {
                return false;
            }
            LineCurve startToStart = new LineCurve(new Line(first.PointAtStart, second.PointAtStart));
            LineCurve endToEnd = new LineCurve(new Line(first.PointAtEnd, second.PointAtEnd));
            LineCurve startToEnd = new LineCurve(new Line(first.PointAtStart, second.PointAtEnd));
            LineCurve endToStart = new LineCurve(new Line(first.PointAtEnd, second.PointAtStart));
            // The limit of 1 allows each connector to touch each curve at its own end point, which
            // always counts as one intersection, but not to cross the curve elsewhere.
            if (!IntersectsMoreThan(startToStart, new System.Collections.Generic.List<Curve> { endToEnd }, 0)
                && !IntersectsMoreThan(startToStart, new System.Collections.Generic.List<Curve> { first, second }, 1)
                && !IntersectsMoreThan(endToEnd, new System.Collections.Generic.List<Curve> { first, second }, 1))
            {
                connectorA = startToStart;
                connectorB = endToEnd;
            }
            else if (!IntersectsMoreThan(startToEnd, new System.Collections.Generic.List<Curve> { endToStart }, 0)
                && !IntersectsMoreThan(startToEnd, new System.Collections.Generic.List<Curve> { first, second }, 1)
                && !IntersectsMoreThan(endToStart, new System.Collections.Generic.List<Curve> { first, second }, 1))
            {
                connectorA = startToEnd;
                connectorB = endToStart;
            }
            // Both connectors are set together, so this is false only when neither pairing passed
            // its checks.
            if (connectorA != null & connectorB != null)
            {
                Curve[] array = Curve.JoinCurves(new Curve[]
                {
                    first,
                    second,
                    connectorA,
                    connectorB
                });
                // Success needs the four pieces to join into exactly one curve.
                if (array != null && array.Length == 1)
                {
                    joined = array[0];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as any single curve in the list meets the line more than maxCount
        /// times, each curve being counted on its own. A null intersection result counts as no
        /// intersections.
        /// </summary>
        private static bool IntersectsMoreThan(LineCurve line, System.Collections.Generic.List<Curve> curves, int maxCount)
        {
            foreach (Curve current in curves)
            {
                // The document tolerance is used both for the intersection points and for
                // overlaps, so touching end points are counted as intersections.
                CurveIntersections curveIntersections = Intersection.CurveCurve(line, current, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                if (curveIntersections != null)
                {
                    if (curveIntersections.Count > maxCount)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Outcome codes of TryValidateClosedCurve. Each failing check sets its own value, and
        /// Success is set at the start.
        /// </summary>
        internal enum ValidationResult
        {
            Success,
            NullCurve,
            InvalidCurve,
            OpenCurve,
            NotInPlane,
            /// <summary>
            /// TryValidateClosedCurve never assigns this value.
            /// </summary>
            Unknown
        }
    }
}
