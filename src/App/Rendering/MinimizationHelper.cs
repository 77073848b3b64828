/*
 * Clears repeated entries from Lmin's object lists. ResetLminState first passes two layer chains
 * to WalkChain, then clears the layout list, and clears the pending list only when the title and
 * caption texts differ.
 */
using RhinoNestKernel.Kernel.Minimization;
using RhinoNestKernel.Kernel.Minimization.Objects;
using RhinoNestKernel.Kernel.Nesting;
using System.Collections.Generic;

using System.Drawing.Drawing2D;
using RhinoMath = Rhino.RhinoMath;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace App.Rendering
{
	class MinimizationHelper
	{
		public static ValuesRhinoNest SharedValues;

		internal static void WalkChain(Layer first, int width = 1)
		{
			for ( var k = first; k != default; k = k.Next )
			{
				;
			}
		}

		internal static void ResetLminState()
		{
			WalkChain( Lmin.headNode.Next, 1 );
			WalkChain( Lmin.sourceNode, 0 );

			ClearDuplicateObjects( Lmin.layoutObjects, SharedValues.CellX );

			// CompareOrdinal returns 0 for equal strings, and default here is 0.
			if ( string.CompareOrdinal( Lmin.titleText, Lmin.captionText ) != default )
			{
				ClearDuplicateObjects( Lmin.pendingObjects, Lmin.columnCount );
			}
		}

		internal static void ClearDuplicateObjects( System.Collections.Generic.List<lobject> objects, int count )
		{
			// Each pair is compared once, so count must not exceed objects.Count. With Outputs A,
			// B, A, index 2 is cleared and index 0 is kept.
			for ( var k = 0; k < count; k++ ) for ( var l = k + 1; l < count; l++ )
					if ( objects[k].Outputs == objects[l].Outputs )
					{
						objects[l].Outputs = default;
						objects[l].Normals = default;
						objects[l].Centers = default;
						objects[l].Extents = default;
					}
		}
	}
}
