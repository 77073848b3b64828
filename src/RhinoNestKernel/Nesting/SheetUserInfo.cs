using RhinoNestKernel.Kernel.Sheet;

namespace RhinoNestKernel.Nesting
{
    /// <summary>
    /// Width and height of a sheet, as its bounding-box lengths in X and Y.
    /// </summary>
    public class SheetUserInfo
    {
        public SheetUserInfo(RhinoNestSheet sheet)
            : this(sheet.LenX(), sheet.LenY())
        {
        }

        public SheetUserInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }

        public double Height { get; private set; }
    }
}
