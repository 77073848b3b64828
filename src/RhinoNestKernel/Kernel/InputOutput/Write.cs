using RhinoNestKernel.Kernel.Nesting;
using System;
using System.IO;
using System.Windows.Forms;

namespace RhinoNestKernel.Kernel.InputOutput
{
    public static class Write
    {
        public static ValuesRhinoNest ValuesStructs;

		internal static string TrimAndCombinePath(string path, int maxLength = default )
		{
			// A zero or negative maxLength keeps the whole path; a longer limit than the path is
			// clamped by Math.Min.
			if ( maxLength > 0 )
			{
				path = path.Substring( 0, System.Math.Min( maxLength, path.Length ) );
			}

			// The field separator from string table entry 2439 is appended after trimming, so it
			// never counts against maxLength.
			return path + App.Rendering.StringTable.ReadString(2439 );
		}
	}
}
