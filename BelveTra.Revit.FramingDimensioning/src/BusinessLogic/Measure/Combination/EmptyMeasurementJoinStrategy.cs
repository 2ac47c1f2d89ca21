/*
 * A join strategy that changes nothing: it hands the given measurements straight back, for places
 * that need a strategy but want no joining.
 */
using System.Collections.Generic;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class EmptyMeasurementJoinStrategy : IMeasurementJoinStrategy
    {
        public IEnumerable<Measurement> JoinMeasurements(IEnumerable<Measurement> measurements, ElementMeasureBase wholeSystem)
        {
            return measurements;
        }
    }
}
