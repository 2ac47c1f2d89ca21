/*
 * Sizes an element by length: by default each element's size is its horizontal total, and the
 * second constructor lets the caller supply any other size function.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;
using System;



namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class LengthMeasurementStrategy : SizeMeasurementStrategy
    {
        public LengthMeasurementStrategy(Model.Enumerations.MeasureSide side) :
            base(side, (e) => e.GetHorizontalTotal())
        { }

        public LengthMeasurementStrategy(Model.Enumerations.MeasureSide side, Func<Model.Base.ElementMeasureBase, Measurement> sizeProvider) :
            base(side, sizeProvider)
        { }
    }
}
