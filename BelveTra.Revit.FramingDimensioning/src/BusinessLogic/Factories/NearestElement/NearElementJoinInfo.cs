/*
 * Finds elements near a measured element in the active view and attaches each one, with its own
 * measurement strategy, to the measurement. JoinWithNearest is the entry point. GetNearestMeasures
 * builds search directions from the view and the nearest-element settings, asks the shared cache
 * manager for candidates, keeps those whose view type matches the settings, and filters them. The
 * document is read once from the factory's provider in the constructor, while the view is fetched
 * again on each search.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Utilities;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    /// <summary>
    /// Pairs a candidate measurable with the side it should be measured from; the strategy picker
    /// reads both.
    /// </summary>
    public class MeasureAndSide
    {
        public ElementWithFaceMeasure Measure { get; set; }
        public MeasureSide SimpleSide { get; set; }
        public MeasureAndSide (ElementWithFaceMeasure measure, MeasureSide simpleSide)
        {
            Measure = measure;
            SimpleSide = simpleSide;
        }

    }
    public class MeasureNearestElement
    {
        private readonly SystemMeasurementInfoFactoryByConfiguration _hellper;
        private readonly Document _doc;
        private readonly NearElementsCacheManager _nearElementsCacheMngr;

        public MeasureNearestElement(SystemMeasurementInfoFactoryByConfiguration hellper, NearElementsCacheManager nearElementsCacheMngr)
        {
            _hellper = hellper;
            _doc = _hellper._docProvider.Provide();
            _nearElementsCacheMngr = nearElementsCacheMngr;

        }

        /// <summary>
        /// Runs lazily as an iterator, so info.Nearest is replaced only when enumeration starts. It
        /// yields info once if at least one nearby measure was found and nothing otherwise, so a
        /// measurement without neighbours drops out of the results.
        /// </summary>
        public IEnumerable<MeasurementInfo> JoinWithNearest(MeasurementInfo info, MeasureInfo measureInfo, MeasureRule rule)
        {
            info.Nearest = new NearElementMeasureInfo();
            NearestElementMeasurementDetails settings = measureInfo.MeasurementDetails as NearestElementMeasurementDetails;
            bool found = false;
            foreach (MeasureAndSide nearToMainElement in GetNearestMeasures(info, measureInfo, rule, settings))

            {
                info.Nearest.Near.Add(new NearElementMeasureInfo.MeasurableAndMeasurementStrategy()
                {
                    Measurable = nearToMainElement.Measure,
                    MeasurementStrategy = new NearestSideStrategyPicker().PickStrategy(nearToMainElement, settings, measureInfo.NearestElementMeasurementStrategyFactory)
                });
                found = true;

            }
            if (found)
            {
                yield return info;
            }
        }
        /// <summary>
        /// Only the first measurable of info serves as the search origin.
        /// </summary>
        List<MeasureAndSide> GetNearestMeasures(MeasurementInfo info, MeasureInfo measureInfo, MeasureRule rule, NearestElementMeasurementDetails settings)
        {
            ElementWithFaceMeasure elementWithFaceMeasure = info.Measurables.FirstOrDefault();
            View view = _hellper._viewProvider.Provide();
            OutlineBoxSearchDirectionsTransforms sDT = new OutlineBoxSearchDirectionsTransforms(view.RightDirection, view.UpDirection,
              GetSearchDistanceDirection(view, measureInfo.IsVertical, settings),
              GetDirectionToMeasureIn(view, measureInfo.IsVertical, settings));
            var measures = _nearElementsCacheMngr.GetByCategories(elementWithFaceMeasure, settings, sDT);
            Dictionary<ElementViewType, IEnumerable<IGrouping<XYZ, ElementWithFaceMeasure>>> elementsByPosition = _hellper.GroupElementsByLocDir(measures);
            // Elements grouped under other view types are discarded. When no group exists for the
            // requested type, the candidate list is emptied so that no candidate reaches the
            // filter.
            if (elementsByPosition.ContainsKey(settings.SearchForNearestViewType))
            {
                measures = elementsByPosition[settings.SearchForNearestViewType].SelectMany(x => x).ToList();
            }
            else
            {
                measures.Clear();
            }
            NearElementFiltering creation = new NearElementFiltering(view, settings, measureInfo.IsVertical);

            return creation.FilterBySettings(measures, elementWithFaceMeasure);
        }
        /// <summary>
        /// Returns the directions along the measure axis to search: view up for vertical measures
        /// and view right for horizontal ones. OnNearestSide and OnBothSides give both ways,
        /// OnLeftSide gives the negated direction and OnRightSide the direction itself. Any other
        /// value gives an empty list.
        /// </summary>
        List<XYZ> GetDirectionToMeasureIn(View _view, bool _isVertical, NearestElementMeasurementDetails _settings)
        {
            List<XYZ> result = new List<XYZ>();
            XYZ dir = _view.RightDirection;
            if (_isVertical)
            {
                dir = _view.UpDirection;
            }
            switch (_settings.SearchForForNearestSide)
            {
                case SearchForNearestDirection.OnNearestSide:
                case SearchForNearestDirection.OnBothSides:
                    result.Add(dir.Negate());
                    result.Add(dir);
                    break;
                case SearchForNearestDirection.OnLeftSide:
                    result.Add(dir.Negate());
                    break;
                case SearchForNearestDirection.OnRightSide:
                    result.Add(dir);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the axis across the measure direction: up for horizontal measures and right for
        /// vertical ones. For example, a vertical measure searches its distance along view right.
        /// </summary>
        Autodesk.Revit.DB.XYZ GetSearchDistanceDirection(View _view, bool _isVertical, NearestElementMeasurementDetails _settings)
        {
            Autodesk.Revit.DB.XYZ result = _view.UpDirection;
            if (_isVertical)
            {
                result = _view.RightDirection;
            }
            return result;
        }



    }
}
