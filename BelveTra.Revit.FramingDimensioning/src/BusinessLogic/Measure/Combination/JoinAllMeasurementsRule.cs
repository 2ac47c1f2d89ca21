/*
 * Merges every measurement into the first one and yields that single measurement, so the first
 * item is changed in place.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class JoinAllMeasurementsRule : IMeasurementJoinStrategy
    {
        public IEnumerable<Measurement> JoinMeasurements(IEnumerable<Measurement> measurements, ElementMeasureBase wholeSystem)
        {
            // First throws on an empty sequence, so callers must pass at least one measurement.
            var joinedMeasurement = measurements.First();

            foreach(var measurement in measurements.Skip(1))
            {
                joinedMeasurement.Add(measurement);
            }

            yield return joinedMeasurement;
        }
    }
}
