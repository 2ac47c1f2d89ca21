/*
 * Drops measurements that are contained in another one and keeps the rest in input order. The
 * constructors reject a null equality comparer and default to MeasurementEqualityComparer.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class UniqueFilterRule : IMeasurementJoinStrategy
    {
        private IEqualityComparer<Measurement> _measurmentEqualityComparer;

        public UniqueFilterRule()
            : this(new MeasurementEqualityComparer())
        {
        }

        public UniqueFilterRule(IEqualityComparer<Measurement> measurmentEqualityComparer)
        {
            if (measurmentEqualityComparer == null)
            {
                throw new ArgumentNullException(nameof(measurmentEqualityComparer));
            }

            _measurmentEqualityComparer = measurmentEqualityComparer;
        }

        public IEnumerable<Measurement> JoinMeasurements(IEnumerable<Measurement> measurements, ElementMeasureBase wholeSystem)
        {
            var uniqueMeasurements = new List<Measurement>();
            
            // A measurement is skipped when some other measurement it is not bound to strictly
            // contains it, or contains it equally and has already been kept. The input is scanned
            // again for every item.
            foreach (var measurement in measurements)
            {
                // Compared against the whole input; of two mutual subsets only the first one
                // is kept. The injected equality comparer is not used here.
                if(measurements.Where(m => measurement != m && !measurement.IsBound(m)).Any(m => measurement.IsSubSetOf(m) && (!m.IsSubSetOf(measurement) || uniqueMeasurements.Contains(m))))
                {
                    continue;
                }

                uniqueMeasurements.Add(measurement);
            }

            // The result is a finished list, so all filtering is done before the method returns.
            return uniqueMeasurements;
        }
    }
}
