/*
 * Unions overlapping curves into combined outlines, then tries to close what results. The
 * constructor copies the input list. Merge builds the result, and MergedCurves stays null until
 * Merge has run. Merge simplifies each curve, keeps unioning pairs that cross, joins what is left
 * and passes it through CleanUpCurves.
 */
namespace App.Rendering
{
	using Rhino.Geometry;
	using Rhino.Geometry.Intersect;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal class CurveMerger
	{
		internal CurveMerger( IEnumerable<Curve> curves )
		{
			_sourceCurves = new List<Curve>( curves );
		}

		internal List<Curve> MergedCurves
		{
			get
			{
				return _mergedCurves;
			}
		}

		internal void Merge( )
		{
			_mergedCurves = new List<Curve>( );
			/* Transform source curves into simple form */
			var pending = new Stack<Curve>( _sourceCurves.Count );
			foreach( var curve in _sourceCurves )
			{
				// Simplify returns null on failure, and the curve is then duplicated, so every
				// later step works on new curve objects.
				var simplified = curve.Simplify( CurveSimplifyOptions.All, .001, .001 );
				if( simplified != null )
				{
					pending.Push( simplified );
				}
				else
				{
					pending.Push( curve.DuplicateCurve( ) );
				}
			}
			// Each pass pops one curve and compares it with every other pending curve. Curves that
			// don't merge go to remaining, which becomes the next pending stack. A curve that
			// merged is pushed back so it is compared again, and it only reaches the result once
			// no other curve unions with it.
			while( pending.Count > 0 )
			{
				var current = pending.Pop( );
				var remaining = new Stack<Curve>( pending.Count );
				bool merged = false;
				while( pending.Count > 0 )
				{
					var other = pending.Pop( );
					// More than one intersection event is required, so curves that touch at a
					// single point are never unioned. Two overlapping rectangles crossing at two
					// points do get a union attempt.
					if( Rhino.Geometry.Intersect.Intersection.CurveCurve( current, other, .001, .001 ).Count > 1 )
					{
						var union = Curve.CreateBooleanUnion( new Curve[] { current, other } );
						// An empty union result leaves both curves separate, and the other curve
						// goes on to the next pass.
						if( union.Length != 0 )
						{
							/* May be multiple results */
							current = union[0];
							for( int i = 1; i < union.Length; i++ )
							{
								remaining.Push( union[i] );
							}
							merged = true;
						}
						else
						{
							remaining.Push( other );
						}
					}
					else
					{
						remaining.Push( other );
					}
				}
				if( !merged )
				{
					_mergedCurves.Add( current );
				}
				else
				{
					remaining.Push( current );
				}
				pending = remaining;
			}
			// Curve ends within 0.01 are joined. If joining yields nothing, the unjoined list is
			// kept.
			var joined = Curve.JoinCurves( _mergedCurves, .01 );
			if( joined.Length != 0 )
			{
				_mergedCurves = new List<Curve>( joined );
			}
			_mergedCurves = CleanUpCurves( _mergedCurves );
		}
		
		private List<Curve> CleanUpCurves( List<Curve> curves )
		{
			var cleaned = new List<Curve>( );
			foreach( Curve curve in curves )
			{
				// An open curve that can be closed within 0.01 is closed in place. Either way it
				// is not copied into cleaned.
				if( !curve.IsClosed )
				{
					if( curve.IsClosable( .01 ) )
					{
						bool closed = curve.MakeClosed( .01 );
					}
					continue;
				}
				// A closed curve with self-intersections at 0.001 is handled only when it is a
				// polyline. For each point event, the first vertex equal to PointA is removed and
				// the trimmed polyline is added as a new NURBS curve.
				CurveIntersections intersections = Rhino.Geometry.Intersect.Intersection.CurveSelf( curve, .001 );
				if( intersections.Count > 0 )
				{
					/* Collapse duplicate tangent points */
					foreach( IntersectionEvent intersection in intersections )
					{
						if( intersection.IsPoint )
						{
							if( curve.IsPolyline( ) )
							{
								curve.TryGetPolyline( out var polyline );
								polyline.Remove( intersection.PointA );
								cleaned.Add( polyline.ToNurbsCurve( ) );
							}
						}

					}
					continue;
				}
				cleaned.Add( curve );
			}
			// Returns the input list: MakeClosed closes a curve in place, so the closing reaches the
			// result, while the trimmed polylines in cleaned do not.
			return curves;
		}
		
		private List<Curve> _sourceCurves;
		private List<Curve> _mergedCurves;
	}

}
