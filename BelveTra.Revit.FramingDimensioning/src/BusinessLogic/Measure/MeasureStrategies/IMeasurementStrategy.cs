/*
 * Declares how a set of element measures is turned into a list of measurements.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public interface IMeasurementStrategy
    {
        IList<Measurement> Measure(IEnumerable<ElementMeasureBase> measurables);
    }
}
