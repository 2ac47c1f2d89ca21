/*
 * Creates the strategy for measuring a diagonal element along its length by handing the view,
 * element directions and section flag to the direction factory in Factories.Strategy and returning
 * its strategy untouched.
 */
using Autodesk.Revit.DB;
using StrategyFactories = BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.Common.Factories;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class DiagonalElementAlongMeasurementStrategy : 
        IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide>
    {
        private readonly View _view;
        private readonly XYZ _rightDirectionElement;
        private readonly XYZ _upDirectionElement;
        private readonly bool _isSectionMeasurement;

        public DiagonalElementAlongMeasurementStrategy(View view, XYZ rightDirectionElement, 
            XYZ upDirectionElement, bool isSectionMeasurement)
        {
            _view = view;
            _rightDirectionElement = rightDirectionElement;
            _upDirectionElement = upDirectionElement;
            _isSectionMeasurement = isSectionMeasurement;
        }

        public IMeasurementStrategy Create(ElementViewType elementPositionInView,
            MeasurementDetailsBase measurementDetails, MeasureSide side)
        {
            // Compared with the across case, the second direction pair is given as up then right,
            // and the reference line runs from the origin along the right direction; no tag is
            // added to the results.
            return new StrategyFactories.ByDirectionMeasurementStrategyFactory(_view, _rightDirectionElement,
                _upDirectionElement, _upDirectionElement, _rightDirectionElement, 
                Line.CreateBound(XYZ.Zero, _rightDirectionElement), _isSectionMeasurement)
                .Create(elementPositionInView, measurementDetails, side);
        }
    }
}
