/*
 * Nests the object manager's remaining copies onto one sheet and records where they land. DoNest
 * can first pack parts into the holes of other parts. It then packs the rest onto the sheet and
 * splices the hole results back in behind their host parts. The outcome is copied into a
 * SheetResults whose position comes from the shared ValuesRhinoNest.Generation counter.
 * Preparation and hole filling run only while that counter is zero, and each successful DoNest
 * advances it.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using RhinoNestKernel.Kernel;
using RhinoNestKernel.Kernel.Items;
using RhinoNestKernel.Kernel.Sheet;
using RhinoNestKernel.Kernel.Nesting;

namespace RhinoNestKernel.Nesting
{
	/// <summary>
	/// Ties one sheet to the parts placed on it, the transform that moves the sheet into its grid
	/// slot, and its area report.
	/// </summary>
	public class SheetResult
	{
		public Transform SheetTransform;
		public RhinoNestSheet Sheet;
		public List<ResultKernel> ObjectResults;
		public SheetResultReport ReportData;
	}

	public class SheetResultReport
	{
		public int ObjectCount;
		public double Optimization;
		public double TotalAreaObjects;
		public double PanelArea;
		public SheetUserInfo SheetInfo;

		/// <summary>
		/// Sums the area of every placed result, one entry per placed copy, so an item placed three
		/// times counts three times.
		/// </summary>
		public static SheetResultReport GetReport(ObjectManager objects, List<ResultKernel> results, RhinoNestSheet sheet)
		{
			SheetResultReport rep = new SheetResultReport {
			                                                  SheetInfo = new SheetUserInfo(sheet),
			                                                  PanelArea = sheet.AreaFromCurve(),
			                                                  ObjectCount = results.Count,
			                                                  TotalAreaObjects = 0,
			                                                  Optimization = 0
			                                              };

		    results.ForEach(
		        result =>
		            {
		                // A negative area means it has not been computed yet, so it is computed
		                // once here and reused by later results of the same item.
		                if (objects.Objects[result.ItemIdent].Area < 0)
		                    objects.Objects[result.ItemIdent].ComputeArea();

		                rep.TotalAreaObjects += objects.Objects[result.ItemIdent].Area;
		            });

            // Percentage of the sheet covered: placed area 50 on a sheet area of 200 gives 25.
            rep.Optimization = rep.TotalAreaObjects/rep.PanelArea*100;

			return rep;
		}
	}

	public class RhinoNestNesting
	{
		#region Fields

		private SheetResults _nestingSheetResult;
		private RhinoNestNestingParameters _parameters;
		private RhinoNestSheet _sheet;
		private ObjectManager _objectManager;

		#endregion

		#region Constructors

		public RhinoNestNesting(ObjectManager objects, RhinoNestSheet sheet, RhinoNestNestingParameters parameters)
		{
			ObjectManager = objects;
			Sheet = sheet;
			Parameters = parameters;
			// The sheet's slot comes from the generation at construction time, so an instance
			// built after n successful DoNest calls is laid out at index n.
			_nestingSheetResult = new SheetResults(ValuesRhinoNest.Generation, sheet);
			_nestingSheetResult.ComputeOffsets(parameters.DistanceSheetToSheetX, parameters.DistanceSheetToSheetY, parameters.SheetPerRow);
		}

		#endregion

		#region Properties

		public SheetResults NestingSheetResult
		{
			get { return _nestingSheetResult; }
		}

		public RhinoNestNestingParameters Parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}

		public RhinoNestSheet Sheet
		{
			get { return _sheet; }
			set { _sheet = value; }
		}

		internal ObjectManager ObjectManager
		{
			get { return _objectManager; }
			set { _objectManager = value; }
		}

		#endregion

		#region Functions

		public bool DoNest(out ResultKernel[] results, IProgress<double> progress = null)
		{
			results = null;

			// With nothing left to place, the method returns false and results stays null.
			int totalCopies = ObjectManager.TotalRemainingCopies();
			if (totalCopies == 0)
				return false;

			int holeCopies = 0;
			List<ResultKernel> nested;

			// Only the first nesting run measures the parts, fills holes and prepares the objects;
			// later runs pack from the state left in ValuesRhinoNest.
			if (ValuesRhinoNest.Generation == 0)
			{
				double minLength = RhinoNestObject.GetMinimumObjectLength(ObjectManager.Objects);

				if (Parameters.FillHoles)
				{
					if (!NestInHoles(totalCopies, minLength, out holeCopies))
						return false;
				}

				List<RhinoNestObject> objectsToNest = new List<RhinoNestObject>();
				foreach (RhinoNestObject obj in ObjectManager.Objects.Values)
				{
					if (obj.Parameters.RemainingCopies > 0)
						objectsToNest.Add(obj);
				}

				if (!Allocate.PrepareNestingObjects(Sheet, Parameters, ref objectsToNest, minLength, false))
					return false;
			}

			nested = null;

			if (totalCopies > holeCopies)
			{
				if (ValuesRhinoNest.RemainingObjects == null || ValuesRhinoNest.RemainingObjects.Count == 0)
					return false;

				if (!Packing.TryNestSheets(totalCopies, (int)Parameters.Criterion, ObjectManager, out nested))
					return false;
			}

			if (Parameters.FillHoles && nested != null)
			{
				// Count is re-read on each pass, so entries added to the list through OffsetHoles
				// are visited as well.
				for (int i = 0; i < nested.Count; i++)
				{
					ResultKernel result = nested[i];
					if (result.ItemIdent != 0)
					{
						RhinoNestObject obj = ObjectManager.Objects[result.ItemIdent];
						if (obj.ResultOfHoles != null && obj.ResultOfHoles.Count > 0)
						{
							ResultKernel.OffsetHoles(result, obj.ResultOfHoles, ObjectManager.Objects, ref nested);
							// Clearing the hole results means only the first placed copy of each
							// host receives the parts packed in its holes.
							obj.ResultOfHoles = null;
						}
					}
				}
			}

			results = nested.ToArray();
			_nestingSheetResult.SetObjectResults(results.Length, results);
			// The counter advances only after success, so a failed first run leaves the generation
			// at zero and the next run repeats preparation.
			ValuesRhinoNest.Generation++;

			return true;
		}

		/// <summary>
		/// Nests the remaining objects into the holes of the objects.
		/// </summary>
		/// <param name="totalCopies">Total number of copies to nest.</param>
		/// <param name="minLength">Minimum object length.</param>
		/// <param name="holeCopies">Number of copies nested into holes.</param>
		/// <returns>False if the nesting into holes failed.</returns>
		private bool NestInHoles(int totalCopies, double minLength, out int holeCopies)
		{
			holeCopies = 0;

			double smallestArea = RhinoNestObject.GetSmallestArea(ObjectManager.Objects);

			foreach (RhinoNestObject obj in ObjectManager.Objects.Values)
			{
				// Stops once hole placements leave at most one copy: with 5 copies, reaching 4 in
				// holes ends the search.
				if (totalCopies <= holeCopies + 1)
					break;

				// A part with no copies is placed on no sheet, so its holes take no parts.
				if (obj.Parameters.Copies == 0)
					continue;

				List<Curve> holes;
				if (!obj.DetectHoles(Parameters.DistancePrecision, minLength, smallestArea, out holes))
					continue;

				List<RhinoNestObject> candidates = new List<RhinoNestObject>();
				foreach (RhinoNestObject other in ObjectManager.Objects.Values)
				{
					// A part never fills its own holes; only other parts with copies still to
					// place are tried.
					if (other.Id != obj.Id && other.Parameters.RemainingCopies > 0)
						candidates.Add(other);
				}
				if (candidates.Count == 0)
					continue;

				obj.ResultOfHoles = new List<ResultKernel>();

				foreach (Curve hole in holes)
				{
					// Each hole becomes a temporary sheet. Any failed preparation or packing
					// aborts hole filling, and with it the whole DoNest.
					if (!Allocate.PrepareNestingObjects(new RhinoNestSheet(hole.DuplicateCurve(), false), Parameters, ref candidates, minLength, true))
						return false;

					List<ResultKernel> holeResults = new List<ResultKernel>();
					if (!Packing.TryNestSheets(totalCopies, (int)Parameters.Criterion, ObjectManager, out holeResults))
						return false;

					obj.ResultOfHoles.AddRange(holeResults);
				}

				holeCopies += obj.ResultOfHoles.Count;
			}

			return true;
		}

		#endregion
	}
}
