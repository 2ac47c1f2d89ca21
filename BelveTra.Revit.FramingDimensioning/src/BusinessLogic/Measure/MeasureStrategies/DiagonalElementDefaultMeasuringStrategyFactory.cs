/*
 * Builds measurement strategies for diagonal elements, all bound to one view: Create ignores the
 * view type and measure side it is given and returns a new DiagonalElementMeasurementStrategy
 * built from the measurements side in the details and the stored view.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class DiagonalElementDefaultMeasuringStrategyFactory : IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide>
    {
        /// <summary>
        /// Fixed at construction, shared by every strategy this factory creates, and not checked
        /// for null.
        /// </summary>
        private readonly View _view;

        public DiagonalElementDefaultMeasuringStrategyFactory(View view)
        {
            _view = view;
        }

        public IMeasurementStrategy Create(ElementViewType elementPositionInView,
            MeasurementDetailsBase measurementDetails, MeasureSide measureFromSide)
        {
            return new DiagonalElementMeasurementStrategy(measurementDetails.MeasurementsSide, _view);
        }
    }
}
