/*
 * Holds a curve together with its id, a list of id-tagged curve pieces and a list of child ids.
 */
namespace App.Rendering
{
	using Rhino.Geometry;
	using System;
	using System.Collections.Generic;

	internal class CurveItemRecord
	{
		public Guid Id;

		public Curve Curve;

		public List<Tuple<Guid, Curve>> Pieces;

		public List<Guid> ChildIds;
	}
}
