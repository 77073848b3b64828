/*
 * Options for slicing: layer spacing, solid extrusion, and extra section planes to combine.
 */
namespace RhinoNestKernel.Slice3D
{
    public class Slice3DParameters
    {
        public bool CreateSolid { get; set; }
        public bool TopAndBottom { get; set; }
        public bool IntermediateSections { get; set; }
        public double Distance { get; set; }
    }
}
