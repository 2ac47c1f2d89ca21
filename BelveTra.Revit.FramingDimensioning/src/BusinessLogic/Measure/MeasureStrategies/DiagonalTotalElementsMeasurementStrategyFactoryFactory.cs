/*
 * Adapts the total-diagonal strategy to the same factory interface as the other diagonal
 * factories. It keeps the view and the element's right and up directions. Each Create builds the
 * ByDirectionMeasurementStrategyFactory from this namespace, which name lookup finds ahead of the
 * imported Factories.Strategy type, and returns the DiagonalTotalElementsMeasurementStrategy it
 * makes.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.Common.Factories;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class DiagonalTotalElementsMeasurementStrategyFactoryFactory :
        IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide>
    {
        private readonly View _view;
        private readonly XYZ _rightDirectionElement;
        private readonly XYZ _upDirectionElement;

        public DiagonalTotalElementsMeasurementStrategyFactoryFactory(View view, XYZ rightDirectionElement, 
            XYZ upDirectionElement, bool isSectionMeasurement)
        {
            _view = view;
            _rightDirectionElement = rightDirectionElement;
            _upDirectionElement = upDirectionElement;
        }

        public IMeasurementStrategy Create(ElementViewType elementPositionInView, 
            MeasurementDetailsBase measurementDetails, MeasureSide side)
        {
            // Side and view position are passed on but do not affect the created strategy.
            return new ByDirectionMeasurementStrategyFactory(_view, _rightDirectionElement,
                _upDirectionElement).Create(elementPositionInView, measurementDetails, side);
        }
    }
}
