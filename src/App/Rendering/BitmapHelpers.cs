/*
 * Static helpers for bitmaps used when rendering a Rhino document. They convert a bitmap's pixel
 * size and DPI into model-unit dimensions, turn centimetres into pixel counts, tint, apply
 * grayscale and negative filters, crop to a square, and format a colour as hex. CaptureViewport
 * drives the active view: it hides each visible object not in a given id list, zooms to the kept
 * objects, and captures an oversized image that it scales down. It then reshows the hidden objects
 * and restores the camera and gumball setting. DrawFrustum is its private test for an axis-aligned
 * camera. Each image method returns a new bitmap and leaves its input unchanged.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

using Color = System.Drawing.Color;
using Size = System.Drawing.Size;
using Image = System.Drawing.Image;

using ApplicationSettings = Rhino.ApplicationSettings;

namespace App.Rendering
{
    internal static class BitmapHelpers
	{
	    /// <summary>
	    /// Divides pixel counts by DPI to get inches and multiplies by 25.4 to get millimetres,
	    /// then scales by the active document's unit system. For example, 300 px at 96 dpi gives
	    /// 79.375 mm, which is returned as 7.9375 under Centimeters. Units grouped with Millimeters
	    /// below are returned unscaled, in millimetres, and any unit not listed throws.
	    /// </summary>
	    public static SizeF BitmapSizeInModelUnits(Bitmap value)
	    {
            var size = new Point2d((value.Width * 25.4) / value.HorizontalResolution, (value.Height * 25.4) / value.VerticalResolution);
	        switch (RhinoDoc.ActiveDoc.ModelUnitSystem)
	        {
	            case UnitSystem.None:
	            case UnitSystem.Millimeters:
	            case UnitSystem.Kilometers:
	            case UnitSystem.CustomUnits:
	            case UnitSystem.Angstroms:
	            case UnitSystem.Nanometers:
	            case UnitSystem.Dekameters:
	            case UnitSystem.Hectometers:
	            case UnitSystem.Megameters:
	            case UnitSystem.Gigameters:
	            case UnitSystem.PrinterPoints:
	            case UnitSystem.PrinterPicas:
	            case UnitSystem.NauticalMiles:
	            case UnitSystem.AstronomicalUnits:
	            case UnitSystem.LightYears:
	            case UnitSystem.Parsecs:
	                break;
	            case UnitSystem.Microns:
	                size *= 1000;
                    break;
	            case UnitSystem.Centimeters:
	                size *= 0.1;
	                break;
	            case UnitSystem.Decimeters:
	                size *= 0.01;
	                break;
	            case UnitSystem.Meters:
	                size *= 0.001;
	                break;
	            case UnitSystem.Microinches:
	                size *= 39370;
	                break;
	            case UnitSystem.Mils:
	                size *= 39.3700787;
	                break;
	            case UnitSystem.Inches:
	                size *= 0.03937;
	                break;
	            case UnitSystem.Feet:
	                size *= 0.00328084;
	                break;
	            case UnitSystem.Yards:
	                size *= 0.00109361;
	                break;
	            case UnitSystem.Miles:
	                size *= 0.000000621371;
                    break;
	            default:
	                throw new ArgumentOutOfRangeException();
	        }

            return new SizeF((float)size.X, (float) size.Y);
	    }
        /// <summary>
        /// Divides centimetres by 2.54 to get inches, multiplies by a per-inch count such as DPI,
        /// and truncates toward zero; for example, 5.08 cm at 300 gives 600.
        /// </summary>
        public static void ConvertCmToScaledPixels(double x, double y, int xMul, int yMul, out int nx, out int ny)
	    {
	        var a = x / 2.54;
	        var b = y / 2.54;

	        nx = (int)(a*xMul);
	        ny = (int)(b*yMul);
	    }

	    /// <summary>
	    /// Scales each pixel's blue, green and red bytes by the matching channel of color divided
	    /// by 255 and leaves alpha unchanged, so white keeps the image and black zeroes it; for
	    /// example, a byte of 200 with a channel of 128 becomes 100.
	    /// </summary>
	    public static Bitmap TintBitmap(this Bitmap img, Color color)
	    {
	        // Each fraction here is paired below with the pixel byte of the same channel, since
	        // Format32bppArgb stores each pixel as blue, green, red, alpha.
	        var red = (double)color.B / 255;
	        var green = (double)color.G / 255;
	        var blue = (double)color.R / 255;

	        // Pixels are copied into a managed array and the lock is released at once; the lock
	        // format forces 32bpp ARGB whatever the source format is.
	        var data = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
	        var byteArray = new byte[data.Stride * data.Height];
	        Marshal.Copy(data.Scan0, byteArray, 0, byteArray.Length);
	        img.UnlockBits(data);

	        // Steps one 4-byte pixel at a time; 32bpp rows have no stride padding, so every group
	        // is a whole pixel.
	        for (var i = 0; i + 3 < byteArray.Length; i += 4)
	        {
	            var Blue = byteArray[i] * red;
	            var Green = byteArray[i + 1] * green;
	            var Red = byteArray[i + 2] * blue;

	            if (Blue < 0)
	                Blue = 0;
	            if (Green < 0)
	                Green = 0;
	            if (Red < 0)
	                Red = 0;

	            // Each fraction is at most 1, so a product never exceeds the original byte and the
	            // cast only truncates.
	            byteArray[i] = (byte)Blue;
	            byteArray[i + 1] = (byte)Green;
	            byteArray[i + 2] = (byte)Red;
	        }

	        // The new bitmap has the default 32bpp ARGB format and the same stride, so the array
	        // copies straight in; the source DPI is not set on it.
	        var adjusted = new Bitmap(img.Width, img.Height);
	        var adjustedData = adjusted.LockBits(new Rectangle(0, 0, adjusted.Width, adjusted.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
	        Marshal.Copy(byteArray, 0, adjustedData.Scan0, byteArray.Length);
	        adjusted.UnlockBits(adjustedData);

	        return adjusted;
	    }

	    /// <summary>
	    /// Returns six uppercase hex digits in RRGGBB order, with no prefix and alpha ignored; for
	    /// example, (255, 128, 0) gives "FF8000".
	    /// </summary>
	    internal static string ColorToHex(Color color)
	    {
	        var values = new byte[]
	        {
	            color.R, color.G, color.B
	        };

	        var c = new char[values.Length * 2];

	        for (int i = 0; i < values.Length; i++)
	        {
	            int b = values[i];
	            // High nibble first, then low nibble: 128 gives indexes 8 and 0.
	            c[i * 2] = _hexSymbols[b >> 4];
	            c[i * 2 + 1] = _hexSymbols[b & 0xF];
	        }

	        return new string(c);
	    }
	    private static readonly char[] _hexSymbols = new char[]
	     {
	         '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F',
	     };

	    /// <summary>
	    /// Returns an nWidth by nHeight capture of the active view showing only the objects in
	    /// arrHideObjects, or every object when that list is null or empty; an empty list passed by
	    /// the caller is filled with all document ids. All work goes through RhinoDoc.ActiveDoc and
	    /// its active view rather than doc, and the method returns true whenever it does not throw.
	    /// </summary>
	    internal static bool CaptureViewport(RhinoDoc doc, List<Guid> arrHideObjects, int nWidth, int nHeight, out Bitmap pImage)
	    {
	        //****************************************************
	        // 화면에 도면 이미지와 함께 사용자가 지정한 Object를
	        // 이미지로 Capture하여 반환 합니다.
	        //****************************************************
	        pImage = new Bitmap(nWidth, nHeight);
	        // The gumball setting is saved here and restored at the end so that turning it off
	        // below does not persist.
	        var bAutoGumball = ApplicationSettings.ModelAidSettings.AutoGumballEnabled;

            // Saved before the zoom so the original extent can be used again afterwards.
            var bbox = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetFrustumBoundingBox();
	        ApplicationSettings.ModelAidSettings.AutoGumballEnabled = false;

	        var vCameraPosition = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation;
	        var vCameraTarget = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraTarget;
	        var vCameraUp = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraUp;

	        if (arrHideObjects == null)
	        {
                arrHideObjects = new List<Guid>();
	        }

            if (!arrHideObjects.Any())
	        {
	            var ids = RhinoDoc.ActiveDoc.Objects.GetObjectList(Rhino.DocObjects.ObjectType.AnyObject);
	            arrHideObjects.AddRange(ids.Select(n => n.Id));
	        }

            var ids2 = new List<Guid>();


	        var boxx = BoundingBox.Empty;
	        // Objects in the list extend the zoom box. Every other visible object is hidden and
	        // its id kept in ids2, so only those are reshown later and already hidden objects stay
	        // hidden.
	        foreach (var o in RhinoDoc.ActiveDoc.Objects)
	        {
	            if (arrHideObjects.Contains(o.Id))
	            {// active
	                boxx.Union(o.Geometry.GetBoundingBox(false));
	            }
	            else
	            {
	                if (o.Visible)
	                {
	                    ids2.Add(o.Id);
	                    var rt = RhinoDoc.ActiveDoc.Objects.Hide(o.Id, true);
	                }
	            }
	        }

	        try
	        {
	            double dar = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ScreenPortAspect;

	            // Captures at ten times the requested width, with the height taken from the
	            // viewport aspect ratio, then scales down; for example, nWidth 400 and aspect 1.6
	            // give 4000 by 2500. nHeight only sets the final size, so a different ratio
	            // stretches the image.
	            var nBitmapx = nWidth * 10;
	            var nBitmapy = Convert.ToInt32((nWidth / dar)) * 10;

	            var bZoom = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(boxx);
	            pImage.Dispose();
	            using (var captured = RhinoDoc.ActiveDoc.Views.ActiveView.CaptureToBitmap(new Size(nBitmapx, nBitmapy), false, false, false))
	            {
	                pImage = new Bitmap((Image) captured, nWidth, nHeight);
	            }
	        }
	        finally
	        {
	            // Runs even if the capture throws, so objects hidden above return to view.
	            foreach (var guid in ids2)
	            {
	                var rt = RhinoDoc.ActiveDoc.Objects.Show(guid, true);
	            }
	        }

	        //@@원래상태로

	        if (DrawFrustum(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport))
	        {
	            // Only for a view looking along +X, +Y or +Z: the saved frustum box is shrunk by
	            // 2.5 on each side, then zoomed to and used as the clipping range.
	            bbox.Inflate(-2.50F);
	            var bZoom = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(bbox);
	            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.SetClippingPlanes(bbox);
	        }

	        // The saved camera is reapplied last, so the view ends where it started whatever the
	        // zooms above did.
	        RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.SetCameraLocations(vCameraTarget, vCameraPosition);
	        RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.SetCameraDirection(vCameraTarget - vCameraPosition, false);
	        RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraUp = vCameraUp;
	        ApplicationSettings.ModelAidSettings.AutoGumballEnabled = bAutoGumball;

	        return true;
	    }

	    /// <summary>
	    /// Draws the original through a ColorMatrix into a new bitmap with the same DPI. By default
	    /// each output channel is 0.3 R + 0.59 G + 0.11 B, so (200, 100, 50) becomes gray 124.5.
	    /// When color is true, the second SetColorMatrix replaces the first, so the output is the
	    /// same negative InvertColors gives, not grayscale.
	    /// </summary>
	    internal static Bitmap ToGrayscale(Bitmap original, bool color = false)
	    {
	        //create a blank bitmap the same size as original
	        var newBitmap = new Bitmap(original.Width, original.Height);
	        newBitmap.SetResolution(original.HorizontalResolution, original.VerticalResolution);

	        //get a graphics object from the new image
	        var g = Graphics.FromImage(newBitmap);

	        //create the grayscale ColorMatrix
	        var colorMatrix0 = new ColorMatrix(
	            new[]
	            {
	                new[] {.3f, .3f, .3f, 0, 0},
	                new[] {.59f, .59f, .59f, 0, 0},
	                new[] {.11f, .11f, .11f, 0, 0},
	                new float[] {0, 0, 0, 1, 0},
	                new float[] {0, 0, 0, 0, 1}
	            });

	        var colorMatrix = new ColorMatrix(
	            new[]
	            {
	                new float[] {-1, 0, 0, 0, 0},
	                new float[] {0, -1, 0, 0, 0},
	                new float[] {0, 0, -1, 0, 0},
	                new float[] {0, 0, 0, 1, 0},
	                new float[] {1, 1, 1, 0, 1}
	            });

	        //create some image attributes
	        var attributes = new ImageAttributes();

	        //set the color matrix attribute
	        attributes.SetColorMatrix(colorMatrix0);
	        if (color)
	        {
	            attributes.SetColorMatrix(colorMatrix);
	        }

            //draw the original image on the new image
            //using the grayscale color matrix
            g.DrawImage(original, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height),
	            0, 0, newBitmap.Width, newBitmap.Height, GraphicsUnit.Pixel, attributes);

	        //dispose the Graphics object
	        g.Dispose();
	        return newBitmap;
	    }

	    /// <summary>
	    /// Makes the image negated
	    /// </summary>
	    /// <param name="original">Pass the image, which should be negated</param>
	    /// <returns>Negated image of the original</returns>
	    internal static Bitmap InvertColors(Bitmap original)
	    {
	        //create a blank bitmap the same size as original
	        var newBitmap = new Bitmap(original.Width, original.Height);
	        // The matrix below maps each colour channel to 1 minus itself through the -1 scale and
	        // the +1 translation row while alpha passes through; for example, a red of 200 becomes
	        // 55.
	        newBitmap.SetResolution(original.HorizontalResolution, original.VerticalResolution);

	        //get a graphics object from the new image
	        var g = Graphics.FromImage(newBitmap);

	        //create the negative ColorMatrix
	        var colorMatrix = new ColorMatrix(
	            new[]
	            {
	                new float[] {-1, 0, 0, 0, 0},
	                new float[] {0, -1, 0, 0, 0},
	                new float[] {0, 0, -1, 0, 0},
	                new float[] {0, 0, 0, 1, 0},
	                new float[] {1, 1, 1, 0, 1}
	            });

	        //create some image attributes
	        var attributes = new ImageAttributes();

	        //set the color matrix attribute
	        attributes.SetColorMatrix(colorMatrix);

	        //draw the original image on the new image
	        //using the negative color matrix
	        g.DrawImage(original, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height),
	            0, 0, newBitmap.Width, newBitmap.Height, GraphicsUnit.Pixel, attributes);

	        //dispose the Graphics object
	        g.Dispose();
	        return newBitmap;
	    }

	    /// <summary>
	    /// Clones the centred square whose side is the shorter dimension, keeping the pixel format.
	    /// The offset d - d/2 uses integer division, so an odd leftover pixel falls on the left or
	    /// top; for example, 1001 by 600 starts at x 201. A square input takes the else branch with
	    /// offset 0 and yields a full copy.
	    /// </summary>
	    internal static Image CropToSquare(Bitmap image1)
	    {
	        var direction = image1;
	        Image result = null;

	        if (image1.Width > image1.Height)
	        {
	            result = (Image)direction.Clone(new Rectangle(image1.Width - image1.Height - (image1.Width - image1.Height) / 2, 0, image1.Height, image1.Height), image1.PixelFormat);
	        }
	        else
	        {
	            result = direction.Clone(new Rectangle(0, image1.Height - image1.Width - (image1.Height - image1.Width) / 2, image1.Width, image1.Width), image1.PixelFormat);
	        }

	        return result;
	    }


        /// <summary>
        /// True only when a camera direction component equals 1 within double.Epsilon, which is in
        /// effect exact: (0, 1, 0) qualifies, but (0, -1, 0) or a slightly tilted view does not.
        /// </summary>
        private static bool DrawFrustum(RhinoViewport viewport)
        {
            if (Math.Abs(viewport.CameraDirection.X - 1) < double.Epsilon)
            {
                return true;
            }

            if (Math.Abs(viewport.CameraDirection.Y - 1) < double.Epsilon)
            {
                return true;
            }

            return Math.Abs(viewport.CameraDirection.Z - 1) < double.Epsilon;
        }
    }
}
