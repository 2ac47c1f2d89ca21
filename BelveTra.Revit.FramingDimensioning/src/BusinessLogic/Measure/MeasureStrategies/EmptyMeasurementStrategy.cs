/*
 * Yields no measurements: whatever elements it is given, the result is a new, empty list.
 */
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class EmptyMeasurementStrategy : IMeasurementStrategy
    {
        /// <summary>
        /// The input is never read, so even a null sequence gives an empty list.
        /// </summary>
        public IList<Measurement> Measure(IEnumerable<ElementMeasureBase> measurables)
        {
            return new List<Measurement>();
        }
    }
}
