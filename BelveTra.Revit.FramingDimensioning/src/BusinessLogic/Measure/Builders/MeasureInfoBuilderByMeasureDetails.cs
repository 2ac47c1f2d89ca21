/*
 * Turns one element's MeasureDetails into MeasureInfo objects, one for each of the five
 * measurement kinds (horizontal, vertical, length, diagonal across, total diagonal) whose details
 * have Measure set, yielded in that order. Build picks a measurement strategy factory for each
 * kind from the view type. GetMeasureInfo pairs the strategy that factory creates with a join
 * strategy and an element grouping comparer. Build is an iterator, so nothing runs until it is
 * enumerated. Its first step stores a per-view feature in a field that GetElementGroup later
 * reads, so GetMeasureInfo relies on Build having started.
 */
using Autodesk.Revit.DB;

using BelveTra.Common.Model;
using BelveTra.Geometry.Extensions;
using BelveTra.Repository.Repositories.Interfaces;

using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Builders
{
    public class MeasureInfoBuilderByMeasureDetails
    {
        /// <summary>
        /// Holds the feature for the view of the Build being enumerated; each enumeration replaces
        /// it, and GetElementGroup reads whatever it holds at that moment.
        /// </summary>
        private ElementIsFrontInViewSmartDimensionsFeature _elementIsFrontInViewSmartDimensionsFeature;
        private readonly IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> _elementGroupRepository;

        public MeasureInfoBuilderByMeasureDetails(IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> elementGroupRepository)
        {
            _elementGroupRepository = elementGroupRepository;
        }

        public IEnumerable<MeasureInfo> Build(MeasureDetails measureDetails, View view, MeasureRule rule, IEnumerable<DisplayModel> groupingModels, Plane levelPlane, XYZ rightDirection, XYZ upDirection, XYZ xDirectionByView, XYZ yDirectionByView, Line xByView, Line yByView)
        {
            _elementIsFrontInViewSmartDimensionsFeature = new ElementIsFrontInViewSmartDimensionsFeature(view);

            var joinStrategyBuilder = new MeasurementJoinStrategyFactory();

            // Section views pass true to every by-direction and diagonal factory below, and also
            // switch the length factory further down.
            bool isSectionMeasurement = measureDetails.ViewType == ElementViewType.Section;

            // The horizontal and vertical factories share one type and differ only in the order of
            // the two view directions and in which view line they get: xByView here, yByView for
            // vertical.
            IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide> horizontalFactory = new BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy.ByDirectionMeasurementStrategyFactory(view, rightDirection, upDirection, yDirectionByView, xDirectionByView, xByView, isSectionMeasurement);
            IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide> verticalFactory = new BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy.ByDirectionMeasurementStrategyFactory(view, rightDirection, upDirection, xDirectionByView, yDirectionByView, yByView, isSectionMeasurement);
            IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide> lengthFactory = new SizeMeasurementStrategyFactory(rule, rightDirection, upDirection);
            IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide> diagonalAcrossFactory = new DiagonalElementAcrossMeasurementStrategy(view, rightDirection, upDirection, isSectionMeasurement);
            IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide> diagonaTotalFactory = new DiagonalTotalElementsMeasurementStrategyFactoryFactory(view, rightDirection, upDirection, isSectionMeasurement);

            // In a diagonal view one default factory instance serves horizontal, vertical and
            // length measurements, while diagonal-across and total-diagonal keep their own
            // factories.
            if (measureDetails.ViewType == ElementViewType.Diagonal)
            {
                lengthFactory = verticalFactory = horizontalFactory = new DiagonalElementDefaultMeasuringStrategyFactory(view);
            }

            // ViewType holds a single value, so at most one of these two branches applies; for
            // sections only the length factory changes.
            if (measureDetails.ViewType == ElementViewType.Section)
            {
                lengthFactory = new DiagonalElementAlongMeasurementStrategy(view, rightDirection, upDirection, isSectionMeasurement);
            }
            // Each kind is yielded only when its Measure flag is set, so with no flags set the
            // sequence is empty.
            if (measureDetails.HorizontalDetails.Measure)
            {
                yield return GetMeasureInfo(measureDetails.HorizontalDetails, groupingModels, joinStrategyBuilder, horizontalFactory, levelPlane, false, measureDetails.ViewType, view, MeasurementType.Horizontal);
            }
            if (measureDetails.VerticalDetails.Measure)
            {
                yield return GetMeasureInfo(measureDetails.VerticalDetails, groupingModels, joinStrategyBuilder, verticalFactory, levelPlane, true, measureDetails.ViewType, view, MeasurementType.Vertical);
            }
            if (measureDetails.LengthDetails.Measure)
            {
                // Length and diagonal-across measurements count as vertical when the view's right
                // direction is parallel to the level plane's Y vector; horizontal and
                // total-diagonal always pass false, vertical always passes true.
                yield return GetMeasureInfo(measureDetails.LengthDetails, groupingModels, joinStrategyBuilder, lengthFactory, levelPlane, rightDirection.IsParallel(levelPlane.YVec), measureDetails.ViewType, view, MeasurementType.Diagonal);
            }
            if (measureDetails.DiagonalAcrossDetails.Measure)
            {
                yield return GetMeasureInfo(measureDetails.DiagonalAcrossDetails, groupingModels, joinStrategyBuilder, diagonalAcrossFactory, levelPlane, rightDirection.IsParallel(levelPlane.YVec), measureDetails.ViewType, view, MeasurementType.DiagonalAcross);
            }
            if (measureDetails.TotalDiagonalDetails.Measure)
            {
                yield return GetMeasureInfo(measureDetails.TotalDiagonalDetails, groupingModels, joinStrategyBuilder, diagonaTotalFactory, levelPlane, false, measureDetails.ViewType, view, MeasurementType.TotalDiagonal);
            }
        }

        private MeasureInfo GetMeasureInfo(MeasurementDetails details, IEnumerable<DisplayModel> groupingModels, MeasurementJoinStrategyFactory joinStrategyBuilder, IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide> factory, Plane levelPlane, bool isVertical, ElementViewType elementPositionInView, View view, MeasurementType measurementType)
        {
            // The standard join is built for every kind, then replaced with an empty join for
            // total-diagonal measurements.
            IMeasurementJoinStrategy joinStrategy = joinStrategyBuilder.StandardJoinByDetails(details, levelPlane, isVertical);
            if (measurementType == MeasurementType.TotalDiagonal)
            {
                joinStrategy = new EmptyMeasurementJoinStrategy();
            }
            // A new grouping comparer is built for each MeasureInfo, so the repository lookups
            // repeat for every enabled kind.
            return new MeasureInfo(details,
                factory.Create(elementPositionInView, details, details.MeasurementsSide),
                joinStrategy,
                GetElementGroupingStrategy(groupingModels, _elementGroupRepository),
                elementPositionInView,
                view, isVertical, measurementType);
        }

        private IEqualityComparer<Element> GetElementGroupingStrategy(IEnumerable<DisplayModel> models, IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> repository)
        {
            // Models with Id "0" are skipped, and models whose lookup yields no comparer are
            // dropped.
            var strategies = models
                    .Where(m => m.Id != "0")
                    .Select(m => GetElementGroup(repository, m.Id, m.Name))
                    .Where(v => v != null)
                    .ToList();

            // Guarantees the composite gets at least one comparer; for example, if every model has
            // Id "0", only the empty comparer is used.
            if (strategies.Count == 0)
            {
                strategies.Add(new ElementEmptyEqualityComparer());
            }
            return new AndCompositeEqualityComparer<Element>(strategies);
        }

        private IEqualityComparer<Element> GetElementGroup(IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> repository, string id, string name)
        {
            // Looks up by id first; only when that result's Value is null does it fall back to the
            // first entry whose Name matches name ignoring case under the invariant culture, and
            // it gives null when neither matches.
            var elementComparerModel = repository.Get(id).Value
                ?? repository.Get().FirstOrDefault(v => v.Name.Equals(name, System.StringComparison.InvariantCultureIgnoreCase));

            // Runs before the null check, so it receives the lookup result even when nothing
            // matched.
            _elementIsFrontInViewSmartDimensionsFeature.InitIfNeeded(elementComparerModel);

            // A null result here is filtered out by GetElementGroupingStrategy.
            return elementComparerModel?.Value.ElementComparer;
        }
    }
}
