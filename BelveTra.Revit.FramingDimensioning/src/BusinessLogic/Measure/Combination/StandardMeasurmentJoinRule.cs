/*
 * Groups measurements whose measure lines the injected comparer treats as equal and yields one new
 * measurement per group that contains every member.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class StandardMeasurmentJoinRule : IMeasurementJoinStrategy
    {
        private IEqualityComparer<Line> _uniqunessComparer;

        public StandardMeasurmentJoinRule(IEqualityComparer<Line> uniqunessComparer)
        {
            _uniqunessComparer = uniqunessComparer;
        }

        public IEnumerable<Measurement> JoinMeasurements(IEnumerable<Measurement> measurements, ElementMeasureBase wholeSystem)
        {
            foreach(var grouped in measurements.GroupBy(m => m.MeasureLine, _uniqunessComparer))
            {
                // The new measurement orders along the group's key line and takes its direction
                // from the first member; yield makes the grouping run only when the result is
                // enumerated.
                var measurement = new Measurement(grouped.Key.Direction, grouped.First().Direction);
                measurement.Add(grouped.First());

                foreach(var tempMeasurement in grouped.Skip(1))
                {
                    measurement.Add(tempMeasurement);
                }

                yield return measurement;
            }
        }
    }
}
