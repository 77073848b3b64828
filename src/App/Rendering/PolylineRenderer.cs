/*
 * Keeps a list of polylines with a colour and a stroke thickness, and separately turns one nested
 * sheet's curves into a preview image. The three constructors chain down to the full one, so an
 * instance with no arguments gets an empty list, black and thickness 1. RenderToImage is static
 * and reads none of that instance state. It sizes a bitmap to the sheet's aspect ratio, rasterizes
 * the curves into it, and hands the bitmap to a PageRenderer built from the preview info.
 */
using System.Drawing;
using System.Collections.Generic;
using System;
using System.Drawing.Imaging;
using Rhino.Geometry;

namespace App.Rendering
{
    class PolylineRenderer
    {
        Color color;
        List<Polyline> polylines;
        float thickness;
        /// <summary>
        /// Pixel length, 3840, given to the longer side of the sheet in RenderToImage.
        /// </summary>
        const int TargetResolution = 256 * 15;
        internal PolylineRenderer() :
            this(new List<Polyline>(), Color.Black)
        {
        }
        internal PolylineRenderer(List<Polyline> polylines, Color color) :
            this(polylines, color, 1f)
        {
        }
        internal PolylineRenderer(List<Polyline> polylines, Color color, float thickness)
        {
            Polylines = polylines;
            Color = color;
            Thickness = thickness;
        }
        internal Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
        internal List<Polyline> Polylines
        {
            get
            {
                return polylines;
            }
            set
            {
                polylines = value;
            }
        }
        internal float Thickness
        {
            get
            {
                return thickness;
            }
            set
            {
                thickness = value;
            }
        }
        internal static System.Drawing.Image RenderToImage(RhinoNestKernel.Nesting.SheetResult sheetResult, List<NurbsCurve> curves, string name, PreviewInfo previewInfo)
        {
            int width = 256;
            int height = 256;
            double lenX = sheetResult.Sheet.LenX();
            double lenY = sheetResult.Sheet.LenY();
            Image image;
            // A wider-than-tall sheet is scaled so its width becomes 3840; for example, a 2000 x
            // 1000 sheet gives scale 1.92, so 3840 x 1920. This branch truncates with a cast,
            // while the other branch rounds to even.
            if (lenX / lenY > 1.0)
            {
                double scale = TargetResolution / lenX;
                width = (int)(lenX * scale);
                height = (int)(lenY * scale);
            }
            else
            {
                // Square and taller sheets are scaled by height; for example, a 1000 x 3000 sheet
                // gives scale 1.28, so 1280 x 3840.
                double scale = TargetResolution / lenY;
                width = (int)Math.Round(lenX * scale, MidpointRounding.ToEven);
                height = (int)Math.Round(lenY * scale, MidpointRounding.ToEven);
            }
            PageRenderer pageRenderer = new PageRenderer(previewInfo);
            // The line width passed here is a fixed 1, since a static method has no Thickness to
            // read.
            image = CurveRasterizer.Rasterize(curves, width, height, 1f);
            return pageRenderer.RenderPage(image);
        }
    }
}
