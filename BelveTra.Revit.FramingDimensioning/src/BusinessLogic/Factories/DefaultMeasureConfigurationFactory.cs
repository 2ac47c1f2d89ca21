/*
 * Builds the default measure configuration: a named MeasureConfiguration holding a fixed, ordered
 * list of MeasureRule objects. Each rule is tied to a Revit category or group id, a point-based
 * flag and the view types it may be used in. The constructor fills four view-type arrays once, and
 * Create reads them for every rule it builds. Two rules, for grids and levels, have their
 * measurement side moved to the location line before they are added. Static helpers expose the
 * view sets, rebar rule construction and a fallback category lookup for parameters.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.Common.Factories;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories
{
	public class DefaultMeasureConfigurationFactory : IFactory<MeasureConfiguration, string>
	{
		/// <summary>
		/// These four arrays are set only by Initialize, which the constructor calls, and Create
		/// passes them to every rule it builds; they are null until the constructor has run.
		/// </summary>
		private ElementViewType[] _pointBasedDetailsAvailableViews;
		private ElementViewType[] _standardAvailableViews;
		private ElementViewType[] _pointBasedElementsAvailableViews;
		private ElementViewType[] _partAvailableViews;

		/// <summary>
		/// Public, static and mutable, so a change made through this list by any caller is seen by
		/// every other user of it.
		/// </summary>
		public static List<BuiltInCategory> SmartDimensionsFamilyInstaceCategories =
			new List<BuiltInCategory>()
			{
				BuiltInCategory.OST_StructuralFraming,
				BuiltInCategory.OST_Windows,
				BuiltInCategory.OST_Doors,
				BuiltInCategory.OST_StructuralFoundation,
				BuiltInCategory.OST_StructuralColumns,
				BuiltInCategory.OST_StructConnections,
				BuiltInCategory.OST_DuctFitting,
				BuiltInCategory.OST_PipeFitting,
				BuiltInCategory.OST_ConduitFitting,
				BuiltInCategory.OST_CableTrayFitting
			};

		public DefaultMeasureConfigurationFactory()
		{
			Initialize();
		}

		/// <summary>
		/// Each call builds new rule objects, so two configurations never share a rule instance,
		/// though rules can receive the same view array. The name is stored as given, including
		/// null.
		/// </summary>
		public virtual MeasureConfiguration Create(string name)
		{
			var allPointBasedDetails = new MeasureRule(_pointBasedElementsAvailableViews)
			{
				Category = (int)BuiltInCategory.OST_Grids,
				GroupId = 5
			};
			var allPartDetails = new MeasureRule(_pointBasedElementsAvailableViews)
			{
				Category = (int)BuiltInCategory.OST_Levels,
				GroupId = 5
			};

			// Must run after the object initializers above, because it edits the detail objects
			// each rule already holds.
			InitializeLineMeasureRule(allPointBasedDetails);
			InitializeLineMeasureRule(allPartDetails);

			// Some categories appear more than once: three structural framing rules, two parts
			// rules (one with GroupId -99) and two rebar rules. They are told apart only by
			// position or by the other properties set here.
			var configuration = new MeasureConfiguration()
			{
				Name = name,
				Rules = new List<MeasureRule>()
				{
					new MeasureRule(_standardAvailableViews) { Category = (int)BuiltInCategory.OST_StructuralFraming },
					new MeasureRule(_standardAvailableViews) { Category = (int)BuiltInCategory.OST_StructuralFraming },
					new MeasureRule(_standardAvailableViews) { Category = (int)BuiltInCategory.OST_StructuralFraming },

					GetPointAndFaceBasedDetailDim1(),
					GetPointAndFaceBasedDetailDim2(),
					GetPointAndFaceBasedDetailDim3(),

					new MeasureRule(_pointBasedDetailsAvailableViews) { GroupId = 3, IsPointBased = true },
					new MeasureRule(_pointBasedElementsAvailableViews) { GroupId = 2, IsPointBased = true },
					new MeasureRule(_standardAvailableViews) { Category = (int)BuiltInCategory.OST_Walls},
					new MeasureRule(_partAvailableViews) { Category = (int)BuiltInCategory.OST_Parts, IsPointBased = true },
					new MeasureRule(_partAvailableViews) { Category = (int)BuiltInCategory.OST_Parts, IsPointBased = true, GroupId = -99 },

					new MeasureRule(_pointBasedElementsAvailableViews) { Category = (int)BuiltInCategory.OST_Windows, IsPointBased = true },
					new MeasureRule(_pointBasedElementsAvailableViews) { Category = (int)BuiltInCategory.OST_Doors, IsPointBased = true },

					new MeasureRule(_pointBasedElementsAvailableViews) { GroupId = 4, IsPointBased = true },

					new MeasureRule(_standardAvailableViews) { Category = (int)BuiltInCategory.OST_DuctCurves},

					new MeasureRule(_standardAvailableViews) { Category = (int)BuiltInCategory.OST_PipeCurves},
					new MeasureRule(_standardAvailableViews) { Category = (int)BuiltInCategory.OST_CableTray},
					new MeasureRule(_standardAvailableViews) { Category = (int)BuiltInCategory.OST_Conduit},

					new MeasureRule(_pointBasedElementsAvailableViews) { Category = (int)BuiltInCategory.OST_DuctFitting, IsPointBased = true},

					new MeasureRule(_pointBasedElementsAvailableViews) { Category = (int)BuiltInCategory.OST_PipeFitting, IsPointBased = true},

					new MeasureRule(_pointBasedElementsAvailableViews) { Category = (int)BuiltInCategory.OST_ConduitFitting, IsPointBased = true},
					new MeasureRule(_pointBasedElementsAvailableViews) { Category = (int)BuiltInCategory.OST_CableTrayFitting, IsPointBased = true},

					new MeasureRule(_pointBasedElementsAvailableViews) { Category = (int)BuiltInCategory.OST_StructuralFoundation, IsPointBased = true},

					new MeasureRule(_standardAvailableViews) { Category = (int)BuiltInCategory.OST_Floors},

					allPointBasedDetails,
					allPartDetails,

					new MeasureRule(_standardAvailableViews) { GroupId = 6 },

					GetRebarRule(true),
					GetRebarRule(false)
				}
			};

			return configuration;
		}

		/// <summary>
		/// Returns a new group 1, point-based rule over the four detail views on each call. Dim1,
		/// Dim2 and Dim3 build identical rules, and Create adds them in the order 1, 2, 3.
		/// </summary>
		protected MeasureRule GetPointAndFaceBasedDetailDim2()
		{
			return new MeasureRule(_pointBasedDetailsAvailableViews) { GroupId = 1, IsPointBased = true };
		}

		protected MeasureRule GetPointAndFaceBasedDetailDim3()
		{
			return new MeasureRule(_pointBasedDetailsAvailableViews) { GroupId = 1, IsPointBased = true };
		}

		protected MeasureRule GetPointAndFaceBasedDetailDim1()
		{
			return new MeasureRule(_pointBasedDetailsAvailableViews) { GroupId = 1, IsPointBased = true };
		}

		/// <summary>
		/// Builds a fresh rebar rule with its own view array, then sets Filters.All. Create calls
		/// this with true and then false, so the two rebar rules differ only in that flag.
		/// </summary>
		protected MeasureRule GetRebarRule(bool filterAll)
		{
			var rule = GetRebarRule(GetRebarAvailableViews());
			rule.Filters.All = filterAll;
			return rule;
		}

		/// <summary>
		/// Overload for callers that supply their own view set; the only property it sets is the
		/// rebar category.
		/// </summary>
		public static RebarMeasureRule GetRebarRule(IEnumerable<ElementViewType> availableViews)
		{
			return new RebarMeasureRule(availableViews) { Category = (int)BuiltInCategory.OST_Rebar };
		}

		/// <summary>
		/// Checks are taken in order. Group 6 always yields OST_StructuralFraming, for example
		/// Create's group 6 rule, which sets no Category. Otherwise a point-face-based or
		/// hosted-point-base-details rule yields OST_StructConnections, and any other rule returns
		/// its own Category. A null rule throws NullReferenceException.
		/// </summary>
		public static int GetCategoryForParametersWhenCategoryInvalid(MeasureRule rule)
		{
			if (rule.GroupId == 6)
			{
				return (int)BuiltInCategory.OST_StructuralFraming;
			} else {
				if (rule.IsPointFaceBasedRule() || rule.IsHostedPointBaseDetails())
				{
					return (int)BuiltInCategory.OST_StructConnections;
				}
			}

			return rule.Category;
		}

		/// <summary>
		/// Sets LocationLine on all five directions of each MeasureDetails entry, but only on
		/// horizontal and vertical of MeasureNearDetails. With an empty MeasureDetails, only the
		/// near details change. Null detail objects throw NullReferenceException.
		/// </summary>
		private void InitializeLineMeasureRule(MeasureRule rule)
		{
			foreach (var details in rule.MeasureDetails)
			{
				details.HorizontalDetails.MeasurementsSide = Model.Enumerations.MeasureSide.LocationLine;
				details.VerticalDetails.MeasurementsSide = Model.Enumerations.MeasureSide.LocationLine;
				details.LengthDetails.MeasurementsSide = Model.Enumerations.MeasureSide.LocationLine;
				details.DiagonalAcrossDetails.MeasurementsSide = Model.Enumerations.MeasureSide.LocationLine;
				details.TotalDiagonalDetails.MeasurementsSide = Model.Enumerations.MeasureSide.LocationLine;
			}

			rule.MeasureNearDetails.HorizontalDetails.MeasurementsSide = Model.Enumerations.MeasureSide.LocationLine;
			rule.MeasureNearDetails.VerticalDetails.MeasurementsSide = Model.Enumerations.MeasureSide.LocationLine;
		}

		/// <summary>
		/// Point-based elements are limited to Section views, and parts to Horizontal and Section.
		/// </summary>
		private void Initialize()
		{
			_pointBasedDetailsAvailableViews = GetPointBasedDetailsAvailableViews();
			_standardAvailableViews = GetStandardAvailableViews();
			_pointBasedElementsAvailableViews = new ElementViewType[]
			{
				ElementViewType.Section
			};
			_partAvailableViews = new ElementViewType[]
			{
				ElementViewType.Horizontal,
				ElementViewType.Section
			};
		}

		/// <summary>
		/// Returns a new array on each call, so changing it never affects another caller. It holds
		/// the same four types as the standard set, listed with Section first.
		/// </summary>
		public static ElementViewType[] GetPointBasedDetailsAvailableViews()
		{
			return new ElementViewType[]
			{
				ElementViewType.Section,
				ElementViewType.Horizontal,
				ElementViewType.Vertical,
				ElementViewType.Diagonal,
			};
		}

		public static ElementViewType[] GetStandardAvailableViews()
		{
			return new ElementViewType[]
			{
				ElementViewType.Horizontal,
				ElementViewType.Vertical,
				ElementViewType.Section,
				ElementViewType.Diagonal,
			};
		}

		/// <summary>
		/// Unlike the standard set, this has ParallelSection in place of Diagonal.
		/// </summary>
		public static ElementViewType[] GetRebarAvailableViews()
		{
			return new ElementViewType[]
			{
				ElementViewType.Horizontal,
				ElementViewType.Vertical,
				ElementViewType.Section,
				ElementViewType.ParallelSection
			};
		}
	}
}
