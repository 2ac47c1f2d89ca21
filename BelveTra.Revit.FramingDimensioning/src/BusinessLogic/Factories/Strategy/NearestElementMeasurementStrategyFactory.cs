/*
 * Specialises the direction-based strategy factory for nearest-element measures and passes every
 * construction value through unchanged. Its Create overload reads the side from NearestMeasureSide
 * on the details and delegates to the base Create, so nearest elements follow the same side order
 * and fallbacks.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy
{
    /// Factory to create the strategy to measure 

    public class NearestElementMeasurementStrategyFactory : ByDirectionMeasurementStrategyFactory
    {
        public NearestElementMeasurementStrategyFactory(View view, XYZ elementsRightDirection, XYZ elementsUpDirection, XYZ xDirectionByView, XYZ yDirectionByView, Line lineByView, bool isSectionMeasurement)
          : base(view, elementsRightDirection, elementsUpDirection, xDirectionByView, yDirectionByView, lineByView, isSectionMeasurement)
        {
        }
        /// <summary>
        /// This is an overload, not an override, so the base Create stays reachable.
        /// </summary>
        public IMeasurementStrategy Create (NearestElementMeasurementDetails measurementDetails, ElementViewType elementPositionInView)
        {
            return Create(elementPositionInView, measurementDetails, measurementDetails.NearestMeasureSide);
        }
    }
}
