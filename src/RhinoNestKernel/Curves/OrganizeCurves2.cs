/*
 * Sorts input curves into nesting parts. Closed curves become outer boundaries or curves inside
 * them, and each open curve goes to the part whose outline holds all its sample points. Sort runs
 * the steps in order: ClassifyInputCurves, SortClosedCurves, AssignOpenCurves, then StoreResult,
 * which writes the new ids and parts to the ObjectManager. Each input index gets a numeric id
 * above the last id in use. The manager keeps the map from input Guid to root id, except when only
 * bare curves were given. Result and NonNestedCurvesGuid are meant to be read after Sort.
 */
namespace RhinoNestKernel.Curves
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using App.Rendering;
	using Rhino;
	using Rhino.Collections;
	using Rhino.Geometry;
	using RhinoNestKernel.Kernel;
	using RhinoNestKernel.Kernel.Items;

	public class OrganizeCurves2
	{
		/// <summary>
		/// The last numeric id handed out. It starts at the manager's last used id when a manager
		/// is given, and StoreResult writes it back.
		/// </summary>
		protected int _lastId;

		/// <summary>
		/// Indexes into _inputCurves. Since they are pushed in ascending order, they pop from the
		/// highest index down.
		/// </summary>
		protected Stack<int> _openCurves;

		protected Stack<int> _closedCurves;
		
		protected Guid[] _inputIds;

		protected Guid[] _input2DIds;

		protected AnnotationBase[] _inputAnnotations;
		
		protected Curve[] _inputCurves;
		
		protected RhinoNestObject[] _result;

		/// <summary>
		/// DivideByCount with both ends included yields 21 sample points on an open curve.
		/// </summary>
		protected const int CONTAINED_TEST_STEPS = 20;

		private ObjectManager _manager;

		/// <summary>
		/// Maps an input index to its numeric id. With a last id of 10 and three curves, the ids
		/// are 11, 12 and 13. Curves reused from the manager get no entry.
		/// </summary>
		private Dictionary<int, int> _indexIdMap;

		/// <summary>
		/// True only through the List&lt;Curve&gt; constructor. In that case no Guid-to-root-id
		/// entries are written to the manager.
		/// </summary>
		private bool _curvesOnly;

		/// <summary>
		/// Indexes of open curves that fit inside no part.
		/// </summary>
		private List<int> _invalidCurves;

		/// <summary>
		/// The parts built so far, including parts reused from the manager.
		/// </summary>
		private List<RhinoNestObject> _objects = new List<RhinoNestObject>( );

		public OrganizeCurves2( List<Curve> curves, ObjectManager manager )
		{
			_manager = manager;
			_lastId = manager.GetLastUsedId;
			_indexIdMap = new Dictionary<int, int>( );
			_inputIds = new Guid[ curves.Count ];
			_inputCurves = new Curve[ curves.Count ];
			_objects = new List<RhinoNestObject>( );
			for( int i = 0; i < curves.Count; i++ )
			{
				_inputCurves[ i ] = curves[ i ];
				_indexIdMap.Add( i, ++_lastId );
			}
			_curvesOnly = true;
		}

		/// <summary>
		/// Throws on a null or empty list. A curve whose Guid already maps to a part in the manager
		/// reuses that part and gets no numeric id. Without a manager, a new one is created and ids
		/// start from 0.
		/// </summary>
		public OrganizeCurves2( List<Tuple<Curve, Guid>> curves, ObjectManager manager = null )
		{
			if( curves == null || curves.Count == 0 )
			{
				throw new ArgumentException( );
			}
			if( manager != null )
			{
				_manager = manager;
				_lastId = manager.GetLastUsedId;
			}
			else
			{
				_manager = new ObjectManager( );
			}
			_indexIdMap = new Dictionary<int, int>( );
			_inputIds = new Guid[ curves.Count ];
			_inputCurves = new Curve[ curves.Count ];
			_objects = new List<RhinoNestObject>( );
			for( int i = 0; i < curves.Count; i++ )
			{
				if( CheckCurveItemInManager( curves[ i ] ) )
				{
					continue;
				}
				_inputIds[ i ] = curves[ i ].Item2;
				_inputCurves[ i ] = curves[ i ].Item1;
				_indexIdMap.Add( i, ++_lastId );
			}
		}

		/// <summary>
		/// Runs the curve constructor first, then copies the annotations and their Guids into
		/// parallel arrays.
		/// </summary>
		public OrganizeCurves2( List<Tuple<Curve, Guid>> curves, List<Tuple<AnnotationBase, Guid>> obj2d, ObjectManager manager = null ) : this( curves, manager )
		{
			_input2DIds = new Guid[ obj2d.Count ];
			_inputAnnotations = new AnnotationBase[ obj2d.Count ];
			for( int i = 0; i < obj2d.Count; i++ )
			{
				_input2DIds[ i ] = obj2d[ i ].Item2;
				_inputAnnotations[ i ] = obj2d[ i ].Item1;
			}
		}
		
		public List<Guid> NonNestedCurvesGuid
		{
			get
			{
				return _invalidCurves.Select( GetInputId ).ToList( );
			}
		}

		public RhinoNestObject[] Result
		{
			get
			{
				return _result;
			}
		}

		/// <summary>
		/// Returns InvalidCurves when an open curve fits inside no part. The parts are still stored
		/// in that case.
		/// </summary>
		public CheckCurvesResult Sort( )
		{
			ClassifyInputCurves( );
			// A part needs at least one closed outline, so without one (and no part reused from the
			// manager) no sorting is done.
			if( _closedCurves.Count == 0 && _objects.Count == 0 )
			{
				return CheckCurvesResult.NoClosedCures;
			}
			SortClosedCurves( );
			AssignOpenCurves( );
			StoreResult( );
			if( _invalidCurves.Count > 0 )
			{
				return CheckCurvesResult.InvalidCurves;
			}
			return CheckCurvesResult.OK;
		}

		/// <summary>
		/// Looks up the Guid's root id, then the part under that root. Only when both exist is the
		/// part added to _objects and true returned.
		/// </summary>
		protected bool CheckCurveItemInManager( Tuple<Curve, Guid> item )
		{
			if( !_manager.GuidInternalRootIdMap.Keys.Contains( item.Item2 ) )
			{
				return false;
			}
			var rootId = _manager.GuidInternalRootIdMap[ item.Item2 ];
			if( !_manager.Objects.ContainsKey( rootId ) )
			{
				return false;
			}
			_objects.Add( _manager.Objects[ rootId ] );
			return true;
		}

		protected virtual void ClassifyInputCurves( )
		{
			int count = _inputCurves.Length;
			_closedCurves = new Stack<int>( count );
			_openCurves = new Stack<int>( count );
			for( int i = 0; i < count; i++ )
			{
				ref Curve curve = ref _inputCurves[ i ];
				// The array slot is passed by ref, so TryMakeClosed can put a closed curve in
				// place of the input for the later steps.
				if( CurveClosing.TryMakeClosed( ref curve, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance ) )
				{
					_closedCurves.Push( i );
				}
				else
				{
					_openCurves.Push( i );
				}
			}
		}

		/// <summary>
		/// Points on the boundary count as inside. A null array gives false and an empty array
		/// gives true.
		/// </summary>
		private static bool AllPointsInside( Point3d[] points, Curve boundary )
		{
			return points?.All( point => boundary.Contains( point, Plane.WorldXY ) != PointContainment.Outside ) == true;
		}

		/// <summary>
		/// Storing _lastId lets the next run start numbering after the ids used here.
		/// </summary>
		private void StoreResult( )
		{
			_manager.UpdateUsedIds( _lastId );
			// Parts are added to the manager unless it holds them already (parts reused from it).
			foreach( var item in _objects )
			{
				if( !_manager.Objects.ContainsKey( item.Id ) )
				{
					_manager.Objects.Add( item.Id, item );
				}
			}
			_result = _objects.ToArray( );
		}

		private void SortClosedCurves( )
		{
			if( _closedCurves == null || _closedCurves.Count == 0 )
			{
				return;
			}
			int curveIndex;
			// With parts reused from the manager, the first curve is checked against them like the rest.
			if( _objects.Count == 0 )
			{
				// With no parts yet, the first popped closed curve, which is the one with the
				// highest index, becomes the first part.
				curveIndex = _closedCurves.Pop( );
				var firstObject = new RhinoNestObject( _indexIdMap[ curveIndex ], _inputCurves[ curveIndex ] );
				if( !_curvesOnly )
				{
					_manager.GuidInternalRootIdMap.Add( _inputIds[ curveIndex ], _indexIdMap[ curveIndex ] );
				}
				_objects.Add( firstObject );
			}
			// A curve that lies inside a part is added to the first such part. Otherwise it
			// becomes a new part, and that part absorbs every existing part lying inside it. For
			// two concentric circles where the small one became a part first, the big one becomes
			// a part holding the small outline and the small part's contents.
			while( _closedCurves.Count > 0 )
			{
				curveIndex = _closedCurves.Pop( );
				/* Loop through every curve until target one's found */
				bool found = false;
				var containedIndexes = new List<int>( );
				var curve = _inputCurves[ curveIndex ];
				for( int i = 0; i < _objects.Count; i++ )
				{
					// A curve's own part is skipped by comparing numeric ids.
					if( _indexIdMap[ curveIndex ] == _objects[ i ].Id )
					{
						/* Skip adding self */
						continue;
					}
					var outerCurve = _objects[ i ].ExternalCurve;
					// Tested in the world XY plane at a quarter of the model tolerance. AInsideB
					// means the curve lies inside the part, and BInsideA means the part lies
					// inside the curve.
					RegionContainment relation = Curve.PlanarClosedCurveRelationship( curve, outerCurve, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance / 4 );
					if( relation == RegionContainment.AInsideB )
					{
						_objects[ i ].ContainedGeometry.Add( _inputCurves[ curveIndex ] );
						if( !_curvesOnly )
						{
							_manager.GuidInternalRootIdMap.Add( _inputIds[ curveIndex ], _objects[ i ].Id );
						}
						found = true;
					}
					else if( relation == RegionContainment.BInsideA )
					{
						containedIndexes.Add( i );
					}
					if( found )
					{
						break;
					}
				}
				if( !found )
				{
					var newObject = new RhinoNestObject( _indexIdMap[ curveIndex ], _inputCurves[ curveIndex ] );
					if( !_curvesOnly )
					{
						_manager.GuidInternalRootIdMap.Add( _inputIds[ curveIndex ], _indexIdMap[ curveIndex ] );
					}
					if( containedIndexes.Count > 0 )
					{
						// containedIndexes is ascending, so removing from the highest index first
						// keeps the lower indexes valid. For [1, 3], RemoveAt(3) runs before
						// RemoveAt(1).
						containedIndexes.Reverse( );
						foreach( int index in containedIndexes )
						{
							newObject.ContainedGeometry.Add( _objects[ index ].ExternalCurve );
							newObject.ContainedGeometry.AddRange( _objects[ index ].ContainedCurves );
							if( !_curvesOnly )
							{
								_manager.AssignRootId( newObject.Id, _objects[ index ].Id );
							}
							// A part reused from the manager is now a hole and no part of its own.
							_manager.Objects.Remove( _objects[ index ].Id );
							_objects.RemoveAt( index );
						}
					}
					_objects.Add( newObject );
				}
			}
		}

		private void AssignOpenCurves( )
		{
			_invalidCurves = new List<int>( );
			while( _openCurves.Count > 0 )
			{
				int curveIndex = _openCurves.Pop( );
				bool found = false;
				Point3d[] points = null;
				var curve = _inputCurves[ curveIndex ];
				// A null curve leaves points null, so it is neither assigned nor listed as
				// invalid.
				double[] parameters = curve?.DivideByCount( CONTAINED_TEST_STEPS, true, out points );
				if( points != null )
				{
					for( int j = 0; j < _objects.Count; j++ )
					{
						// The curve goes to the first part in list order whose outer curve holds
						// all its sample points.
						if( AllPointsInside( points, _objects[ j ].ExternalCurve ) )
						{
							_objects[ j ].ContainedGeometry.Add( _inputCurves[ curveIndex ] );
							found = true;
							break;
						}
					}
					if( !found )
					{
						_invalidCurves.Add( curveIndex );
					}
				}
			}
			if( _input2DIds != null && _input2DIds.Length > 0 )
			{
				for( int i = 0; i < _input2DIds.Length; i++ )
				{
					var origin = _inputAnnotations[ i ].Plane.Origin;
					foreach( var item in _objects )
					{
						PointContainment containment = item.ExternalCurve.Contains( origin );
					}
				}
			}
		}

		Guid GetInputId( int index )
		{
			return _inputIds[ index ];
		}
	}
}
