/*
 * Builds the MeasureInfo entries for a rule's "measure near details" settings. For each of the
 * horizontal and vertical directions that is switched on, it pairs a direction-based measurement
 * strategy and a nearest-element strategy factory with a comparer that groups elements. Build
 * first creates the view's front-in-view feature. GetElementGroupingStrategy then resolves each
 * display model through the repository, and GetElementGroup hands each resolved model to that
 * feature. Because Build uses yield return, none of this runs until the result is enumerated.
 * GetMeasureInfo, when reached with models to resolve, depends on the feature field that Build
 * sets.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Common.Model;
using Autodesk.Revit.DB;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Builders
{
    public class NearestElementMeasureInfoBuilderByMeasureDetails
    {
        #region Fields
        /// <summary>
        /// Not readonly because Build replaces it on every enumeration. GetElementGroup reads it,
        /// so it must be set before any grouping comparer is resolved.
        /// </summary>
        private ElementIsFrontInViewSmartDimensionsFeature _elementIsFrontInViewSmartDimensionsFeature;
        private readonly IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> _elementGroupRepository;
        #endregion
        
        #region Constructors

        public NearestElementMeasureInfoBuilderByMeasureDetails(IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> elementGroupRepository)
        {
            _elementGroupRepository = elementGroupRepository;
        }
        #endregion

        #region Public Methods

        public IEnumerable<MeasureInfo> Build(MeasureNearDetailsDetails measureDetails, View view, MeasureRule rule,
            IEnumerable<DisplayModel> groupingModels, Plane levelPlane, XYZ rightDirection, XYZ upDirection, XYZ xDirectionByView, XYZ yDirectionByView, Line xByView, Line yByView)
        {
            // Runs on the first MoveNext of the returned sequence, before either GetMeasureInfo
            // call, so the feature exists when the grouping models are resolved.
            _elementIsFrontInViewSmartDimensionsFeature = new ElementIsFrontInViewSmartDimensionsFeature(view);
            
            
            var joinStrategyBuilder = new MeasurementJoinStrategyFactory();

            // This one flag is passed to all four factories below.
            bool isSectionMeasurement = measureDetails.ViewType == ElementViewType.Section;

            // The horizontal and vertical factories take the same arguments, except that the view
            // direction pair is swapped and the view line differs: this one gets yDirectionByView,
            // xDirectionByView and xByView, while the vertical one gets xDirectionByView,
            // yDirectionByView and yByView.
            IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide> horizontalFactory = new BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy.ByDirectionMeasurementStrategyFactory(view, rightDirection, upDirection, yDirectionByView, xDirectionByView, xByView, isSectionMeasurement);
            IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide> verticalFactory = new BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy.ByDirectionMeasurementStrategyFactory(view, rightDirection, upDirection, xDirectionByView, yDirectionByView, yByView, isSectionMeasurement);

            var nearestElementHorizontalFactory = new NearestElementMeasurementStrategyFactory(view, rightDirection, upDirection, yDirectionByView, xDirectionByView, xByView, isSectionMeasurement);
            var nearestElementVerticalFactory = new NearestElementMeasurementStrategyFactory(view, rightDirection, upDirection, xDirectionByView, yDirectionByView, yByView, isSectionMeasurement);
            




            // Yields zero, one or two infos, horizontal first. Each direction is built only when
            // its own Measure flag is set.
            if (measureDetails.HorizontalDetails.Measure)
            {
                yield return GetMeasureInfo(measureDetails.HorizontalDetails, groupingModels, joinStrategyBuilder, horizontalFactory, levelPlane, false, measureDetails.ViewType, view, nearestElementHorizontalFactory, MeasurementType.Horizontal);
            }
            if (measureDetails.VerticalDetails.Measure)
            {
                // Vertical pass: isVertical is true and the vertical factories are used.
                yield return GetMeasureInfo(measureDetails.VerticalDetails, groupingModels, joinStrategyBuilder, verticalFactory, levelPlane, true, measureDetails.ViewType, view, nearestElementVerticalFactory, MeasurementType.Vertical);
            }
        }

        public MeasureInfo GetMeasureInfo(NearestElementMeasurementDetails details, IEnumerable<DisplayModel> groupingModels, MeasurementJoinStrategyFactory joinStrategyBuilder, IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide> factory, Plane levelPlane, bool isVertical, ElementViewType elementPositionInView, View view, NearestElementMeasurementStrategyFactory nearestElementFactory, MeasurementType measurementType)
        {
            // Every info built here gets an EmptyMeasurementJoinStrategy, whatever the details
            // say.
            IMeasurementJoinStrategy joinStrategy = new EmptyMeasurementJoinStrategy();

            return new MeasureInfo(details,
                factory.Create(elementPositionInView, details, details.MeasurementsSide),
                joinStrategy,
                GetElementGroupingStrategy(groupingModels, _elementGroupRepository),
                elementPositionInView, view, isVertical, measurementType)
            {
                NearestElementMeasurementStrategyFactory = nearestElementFactory
            };
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Skips models whose Id is "0" and drops lookups that return null. Example: ids "0", "12"
        /// and "99", where "99" is found neither by id nor by name, give a composite holding only
        /// the comparer for "12". If nothing remains, an ElementEmptyEqualityComparer is added, so
        /// the composite is never built from an empty list.
        /// </summary>
        private IEqualityComparer<Element> GetElementGroupingStrategy(IEnumerable<DisplayModel> models, IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> repository)
        {


            var comparers = models
                       .Where(m => m.Id != "0")
                       .Select(m => GetElementGroup(repository, m.Id, m.Name))
                       .Where(v => v != null)
                       .ToList();
            if (comparers.Count == 0)
            {
                comparers.Add(new ElementEmptyEqualityComparer());
            }
            return new AndCompositeEqualityComparer<Element>(comparers);
        }
        private IEqualityComparer<Element> GetElementGroup(IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> repository,
            string id,string name)
        {
            // Looks up by id first and falls back to a case-insensitive, culture-invariant name
            // match only when the id lookup yields no model.
            DisplayModel<ElementComparerModel> displayModel = repository.Get(id).Value;
            if (displayModel is null)
            {
                displayModel = repository.Get()
                    .FirstOrDefault(v => (v.Name).Equals(name, StringComparison.InvariantCultureIgnoreCase));
            }
            // Every model reaching this point is passed to the feature before its comparer is
            // returned, including one left null by both lookups.
            _elementIsFrontInViewSmartDimensionsFeature.InitIfNeeded(displayModel);
            // Null when neither lookup found a model. The caller filters these out.
            return displayModel?.Value.ElementComparer;
        }
        #endregion
    }
}
