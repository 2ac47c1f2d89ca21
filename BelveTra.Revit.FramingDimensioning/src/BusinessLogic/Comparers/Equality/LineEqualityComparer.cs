/*
 * Compares lines endpoint by endpoint with a point comparer, which by default is a
 * PointEqualityComparer with precision 4.
 */
using System;
using BelveTra.Geometry.Comparers;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class LineEqualityComparer : IEqualityComparer<Line>
    {
        private readonly int _precision;
        private readonly double _tolerance;
        private IEqualityComparer<XYZ> _pointEqualityComparer;
        public LineEqualityComparer() : this(4)
        {
        }

        public LineEqualityComparer(int precision) : this(precision, new PointEqualityComparer(precision)) { }
        public LineEqualityComparer(int precision, IEqualityComparer<XYZ> pointEqualityComparer)
        {
            _precision = precision;
            // Precision 4 gives 10^-4 = 0.0001.
            _tolerance = Math.Pow(10, -_precision);
            _pointEqualityComparer = pointEqualityComparer;
        }

        public bool Equals(Line line1, Line line2)
        {
            XYZ p1 = line1.GetEndPoint(0);
            XYZ p2 = line1.GetEndPoint(1);
            XYZ d1 = line2.GetEndPoint(0);
            XYZ d2 = line2.GetEndPoint(1);
            // Start is matched to start and end to end, so a line and its reverse are not equal.
            return _pointEqualityComparer.Equals(p1, d1) && _pointEqualityComparer.Equals(p2, d2);
        }

        public int GetHashCode(Line line)
        {
            // XOR of the two endpoint hashes does not depend on endpoint order, so a reversed line
            // hashes the same; this still agrees with Equals, which only needs equal lines to
            // share a hash.
            return _pointEqualityComparer.GetHashCode(line.GetEndPoint(0)) ^ _pointEqualityComparer.GetHashCode(line.GetEndPoint(1));
        }
    }
}
