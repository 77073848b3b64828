/*
 * Turns document groups whose members are all input ids into nesting parts. For each input object
 * in a group, SortGroups picks that object's group with the most objects. SortGroup then collects
 * closed outlines, taken from the group's curves or from the largest face boundary of geometry
 * with a Brep form. The outlines are ordered by the squared length of their bounding-box diagonal,
 * largest first. The largest becomes the part's outer curve, and every member id of an accepted
 * group goes into UsedGuids.
 */
namespace RhinoNestKernel.Curves
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using App.Rendering;
	using Rhino;
	using RhinoNestKernel.Kernel;
	using Rhino.DocObjects;
	using RhinoNestKernel.Kernel.Items;
	using Rhino.Geometry;
	using Rhino.ApplicationSettings;
	using Rhino.Geometry.Collections;
	/// <summary>
	/// Class that is responsible for detecting grouped objects and detecting the outer boundary
	/// of them.
	/// </summary>
	public sealed class GroupSorter
	{
		/// <summary>
		/// Holds one part per accepted group. Each is created with this list's count at that moment
		/// as its first argument, so the values run 0, 1, 2 in order.
		/// </summary>
		public List<RhinoNestObject> GroupObjects;

		/// <summary>
		/// Reset by each SortGroups call, then filled with the ids of every member of each accepted
		/// group, including members that gave no outline.
		/// </summary>
		public HashSet<Guid> UsedGuids;

		public GroupSorter( IEnumerable<Guid> inputIds )
		{
			_inputIds = new HashSet<Guid>( inputIds );
			GroupObjects = new List<RhinoNestObject>( );
		}

		/// <summary>
		/// Returns true when at least one group became a part.
		/// </summary>
		public bool SortGroups( )
		{
			UsedGuids = new HashSet<Guid>( );

			// Objects of the same group add the same index only once, so each group is sorted
			// once.
			var groupIndexes = new HashSet<int>( );

			foreach( Guid id in _inputIds )
			{
				if( UsedGuids.Contains( id ) )
				{
					continue;
				}

				var rhinoObject = RhinoDoc.ActiveDoc.Objects.Find( id );
				// An id that is not in the document belongs to no group.
				if( rhinoObject != null && rhinoObject.GroupCount > 0 )
				{
					// An object in several groups goes to the group with the most objects. For
					// groups 3 (4 objects) and 7 (9 objects), group 7 wins. On a tie the earlier
					// group in the list is kept, since only a strictly larger count replaces it.
					int largestCount = 0;
					int largestGroup = -1;
					int[] groups = rhinoObject.Attributes.GetGroupList( );
					foreach( int group in groups )
					{
						int objectCount = RhinoDoc.ActiveDoc.Groups.GroupObjectCount( group );
						if( objectCount > largestCount )
						{
							largestCount = objectCount;
							largestGroup = group;
						}
					}
					if( largestGroup != -1 )
					{
						groupIndexes.Add( largestGroup );
					}
				}
			}
			foreach( int groupIndex in groupIndexes )
			{
				SortGroup( groupIndex );
			}
			return GroupObjects.Count > 0;
		}

		private void SortGroup( int groupIndex )
		{
			var groupObjects = RhinoDoc.ActiveDoc.Objects.FindByGroup( groupIndex );
			var inputCount = groupObjects.Count( groupObject => _inputIds.Contains( groupObject.Id ) );
			// If any member of the group is not an input id, the whole group is left out, so
			// partly selected groups never become parts.
			if( groupObjects.Length != inputCount )
			{
				return;
			}
			var skippedIds = new List<Guid>( );
			var boundaries = new List<Tuple<Guid, Curve, double>>( );
			foreach( RhinoObject groupObject in groupObjects )
			{
				Curve curve;
				if( groupObject.ObjectType == ObjectType.Curve )
				{
					curve = groupObject.Geometry as Curve;
					// An open curve can't be an outline. It is skipped, but it still counts as a
					// group member.
					if( !curve.IsClosed )
					{
						skippedIds.Add( groupObject.Id );
						continue;
					}
				}
				else if( groupObject.Geometry.HasBrepForm )
				{
					// An extrusion or surface is not a Brep; it is converted to one. With no
					// planar face there is no boundary, and the object is skipped.
					curve = CurveConversion.GetLargestFaceBoundary( Brep.TryConvertBrep( groupObject.Geometry ) );
					if( curve == null )
					{
						skippedIds.Add( groupObject.Id );
						continue;
					}
				}
				else
				{
					skippedIds.Add( groupObject.Id );
					continue;
				}
				// The third item is a size key: the squared diagonal of the tight bounding box. A
				// 3 by 4 box gives 25.
				boundaries.Add( new Tuple<Guid, Curve, double>( groupObject.Id, curve, curve.GetBoundingBox( true ).Diagonal.SquareLength ) );
			}
			// Sorts largest key first, so boundaries[0] is the biggest outline.
			boundaries.Sort( new AreaComparer( ) );
			// A group with no usable outline is dropped, and its ids are not added to UsedGuids.
			if( boundaries.Count == 0 && skippedIds.Count == groupObjects.Length )
			{
				return; 
			}
			var orderedIds = new List<Guid>( );
			orderedIds.Add( boundaries[0].Item1 );
			foreach( var groupObject in groupObjects )
			{
				UsedGuids.Add( groupObject.Id );
				if( groupObject.Id != boundaries[0].Item1 )
				{
					orderedIds.Add( groupObject.Id );
				}
			}
			var curves = new List<Curve>( );
			foreach( Tuple<Guid, Curve, double> tuple in boundaries )
			{
				curves.Add( tuple.Item2 );
			}
			// The largest outline is passed as the outer curve. The full list, which contains that
			// outline again, is passed as the third argument.
			GroupObjects.Add( new RhinoNestObject( GroupObjects.Count, curves[0], curves ) );
		}
		private HashSet<Guid> _inputIds;



		/// <summary>
		/// Orders tuples by their third item from largest to smallest, and equal keys compare as 0.
		/// List.Sort is not stable, so outlines of equal size may come out in any order.
		/// </summary>
		class AreaComparer : IComparer<Tuple<Guid, Curve, double>>
		{
			public int Compare( Tuple<Guid, Curve, double> x, Tuple<Guid, Curve, double> y )
			{
				if( x.Item3 < y.Item3 )
				{
					return 1;
				}
				if( x.Item3 > y.Item3 )
				{
					return -1;
				}
				return 0;
			}
		}
	}
}
