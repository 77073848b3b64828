/*
 * Holds the data of one preview entry as plain fields: index, position, order, scale, four text
 * fields and a thumbnail image.
 */
namespace App.Rendering
{
	using Rhino;
	using Rhino.Commands;
	using Rhino.DocObjects;
	using Rhino.Geometry;
	using RhinoNestKernel.Kernel.Items;
	using System;
	using System.Drawing;

	internal struct PreviewInfo
	{
		internal int Index;
		internal int Position;
		internal int Order;
		internal double Scale;
		internal string Title;
		internal string Label;
		internal string Description;
		internal string Notes;
		internal Image Thumbnail;
	}
}
