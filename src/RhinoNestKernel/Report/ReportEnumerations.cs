/*
 * Flag enums for report export formats and results.
 */
using System;
using Rhino.DocObjects;
using Rhino.PlugIns;

namespace RhinoNestKernel.Report
{

	[Flags]
	public enum ReportResult
	{
		/// <summary>
		/// Success takes bit 0x0001, so each format's bit here differs from its bit in
		/// ReportTarget.
		/// </summary>
		Success = 0x0001,
		Rhino = 0x0002,
		DXF = 0x0004,
		SVG = 0x0008,
		HPGL = 0x0010,
		JPG = 0x0020
	}

	[Flags]
	public enum ReportTarget
	{
		Rhino = 0x0001,
		DXF = 0x0002,
		HPGL = 0x0004,
		SVG = 0x0008,
		JPG = 0x0010
	}
}
