/*
 * Decides whether two measurements describe the same dimension through checks that can each reject
 * the pair: equal segment totals, parallel order directions, and equal first-to-last spans within
 * a tolerance. Segments are compared only after that, and only from y's side. Every segment key of
 * y must be contained in x, and every segment element id of y must appear among x's.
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
    public class MeasurementEqualityComparer : IEqualityComparer<Measurement>
    {

        private readonly IEqualityComparer<XYZ> _pointEqualityComparer;
        private readonly IEqualityComparer<double> _doubleEqualityComparer;

        public MeasurementEqualityComparer()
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
                    // If this element-id check throws, the exception is caught and the result
                    // falls back to whether the keys were contained.
                    if (!y.MeasureSegments.Values.All(s => x.MeasureSegments.Values.Any(z => z.ElementId == s.ElementId)))
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                }

            }
            return containsSegments;
        }

        public int GetHashCode(Measurement measurement)
        {
            // Hashing both the direction and its negation makes opposite directions hash alike,
            // which matches the parallel test in Equals; for example, (1,0,0) and (-1,0,0) give
            // the same value.
            return _pointEqualityComparer.GetHashCode(measurement.OrderDirection) ^
                _pointEqualityComparer.GetHashCode(-measurement.OrderDirection) ^
                _doubleEqualityComparer.GetHashCode((measurement.FirstMeasure - measurement.LastMeasure).GetLength()) ^
                measurement.TotalSegements;
        }
    }
}
