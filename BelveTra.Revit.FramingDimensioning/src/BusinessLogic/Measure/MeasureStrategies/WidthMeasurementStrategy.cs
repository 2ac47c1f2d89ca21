/*
 * Width strategy: each element's size comes from its GetVerticalTotal(null) measurement, which is
 * then reduced to the chosen side.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class WidthMeasurementStrategy : SizeMeasurementStrategy
    {
        public WidthMeasurementStrategy(MeasureSide side) : base(side, e => e.GetVerticalTotal(null))
        {
        }
    }
}
