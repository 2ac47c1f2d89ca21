/*
 * Bundles the choices for one measurement pass: the detail settings, the strategy that picks
 * measurements, the strategy that joins them, the element comparer, where the element sits in the
 * view, whether the pass is vertical, and its MeasurementType. The constructor fixes the details,
 * both strategies and the comparer for the object's lifetime. Position, type and orientation can
 * still be changed afterwards.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs
{
    public class MeasureInfo
    {
        public MeasureInfo(
            MeasurementDetailsBase measurementDetails,
            IMeasurementStrategy measruementStrategy,
            IMeasurementJoinStrategy measurementJoinStrategy,
            IEqualityComparer<Element> elementEqualityComparer,
            ElementViewType elementPositionInView,
            View view,
            bool isVertical,
            MeasurementType measurementType
        )
        {
            MeasurementDetails = measurementDetails;
            MeasurementStrategy = measruementStrategy;
            MeasurementJoinStrategy = measurementJoinStrategy;
            ElementEqualityComparer = elementEqualityComparer;
            ElementPositionInView = elementPositionInView;
            MeasurementType = measurementType;
            IsVertical = isVertical;
        }

        public ElementViewType ElementPositionInView { get; set; }
        public MeasurementType MeasurementType { get; set; }
        public MeasurementDetailsBase MeasurementDetails { get; private set; }
        public IMeasurementStrategy MeasurementStrategy { get; private set; }
        public IMeasurementJoinStrategy MeasurementJoinStrategy { get; private set; }
        public IEqualityComparer<Element> ElementEqualityComparer { get; private set; }
        /// <summary>
        /// The constructor does not set this, so it is null until a caller assigns it.
        /// </summary>
        public NearestElementMeasurementStrategyFactory NearestElementMeasurementStrategyFactory { get; set; }
        public bool IsVertical { get; set; }
    }
}
