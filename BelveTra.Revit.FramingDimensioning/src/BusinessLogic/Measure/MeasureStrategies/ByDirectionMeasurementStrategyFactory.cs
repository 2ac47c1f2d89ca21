/*
 * Builds a DiagonalTotalElementsMeasurementStrategy from the measurement details and the two
 * element directions given at construction. The directions are fixed for each factory instance, so
 * every strategy it creates measures in the same view-relative frame.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class ByDirectionMeasurementStrategyFactory : IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide>
    {
        private readonly XYZ _xDirectionByView;
        private readonly XYZ _yDirectionByView;

        private readonly View _view;

        public ByDirectionMeasurementStrategyFactory(View view, XYZ elementsRightDirection,
            XYZ elementsUpDirection)
        {
            _view = view;

            _xDirectionByView = elementsRightDirection;
            _yDirectionByView = elementsUpDirection;
        }

        /// <summary>
        /// Only measurementDetails reaches the new strategy. The element's position in the view and
        /// the requested side do not change the result, so callers get the same kind of total
        /// diagonal strategy for any of them.
        /// </summary>
        public IMeasurementStrategy Create(ElementViewType elementPositionInView, MeasurementDetailsBase measurementDetails, MeasureSide measureFromSide)
        {
            return new DiagonalTotalElementsMeasurementStrategy(measurementDetails, _xDirectionByView,
                _yDirectionByView);
        }
    }
}
