/*
 * Applies the same first checks as MeasurementEqualityComparer: equal segment totals, parallel
 * order directions, and equal first-to-last spans within tolerance. It then treats segments
 * differently. When all of y's segment keys are contained in x, y's element ids must also appear
 * in x. When they are not, the pair is still equal unless AreEqual rejects the order directions.
 */
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities.Comparers;
using Autodesk.Revit.DB;
using System;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class MeasurementOnlyArcsEqualityComparer : IEqualityComparer<Measurement>
    {

        private readonly IEqualityComparer<XYZ> _pointEqualityComparer;
        private readonly IEqualityComparer<double> _doubleEqualityComparer;

        public MeasurementOnlyArcsEqualityComparer()
        {
            _pointEqualityComparer = new PointEqualityComparer();
            _doubleEqualityComparer = new DoubleEqualityComparerWithTolerance();
        }

        public bool Equals(Measurement x, Measurement y)
        {
            if (x.TotalSegements != y.TotalSegements)
            {
                return false;
            }

            if (!x.OrderDirection.IsParallel(y.OrderDirection))
            {
                return false;
            }

            if (!_doubleEqualityComparer.Equals((x.FirstMeasure - x.LastMeasure).GetLength(), (y.FirstMeasure - y.LastMeasure).GetLength()))
            {
                return false;
            }

            var containsSegments = y.MeasureSegments.Keys.All(s => x.ContainsSegment(s));
            if (containsSegments)
            {
                try
                {
                    // If this check throws, the exception is caught and the pair stays equal.
                    if (!y.MeasureSegments.Values.All(s => x.MeasureSegments.Values.Any(z => z.ElementId == s.ElementId)))
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                }

            }
            else if (!x.OrderDirection.AreEqual(y.OrderDirection))
            {
                // Reached only when some of y's segment keys are missing from x; this is the only
                // way that branch returns false.
                return false;
            }
            return true;
        }

        public int GetHashCode(Measurement measurement)
        {
            // Same hash as MeasurementEqualityComparer, so pairs accepted through the direction
            // rule also share a hash.
            return _pointEqualityComparer.GetHashCode(measurement.OrderDirection) ^
                _pointEqualityComparer.GetHashCode(-measurement.OrderDirection) ^
                _doubleEqualityComparer.GetHashCode((measurement.FirstMeasure - measurement.LastMeasure).GetLength()) ^
                measurement.TotalSegements;
        }
    }
}
