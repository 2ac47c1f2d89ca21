/*
 * Treats two Revit lines as equal when their endpoints match in either order, so a line and its
 * reverse compare equal. Matching of single points is delegated to a pluggable XYZ comparer, which
 * defaults to PointEqualityComparer at precision 4.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.InsertExtensions.Common.EqualityComparers
{
    public class IgnoreDirectionLineEqualityComparer : IEqualityComparer<Line>
    {
        #region fields
        private readonly int _precision;
        private readonly double _tolerance;

        private IEqualityComparer<XYZ> _pointEqualityComparer;
        #endregion

        #region constructors
        public IgnoreDirectionLineEqualityComparer() : this(4) { }

        public IgnoreDirectionLineEqualityComparer(int precision) : this(precision, new PointEqualityComparer(precision)) { }

        public IgnoreDirectionLineEqualityComparer(int precision, IEqualityComparer<XYZ> pointEqualityComparer)
        {
            this._precision = precision;
            // Precision 4 gives a tolerance of 0.0001.
            this._tolerance = Math.Pow(10, -this._precision);
            this._pointEqualityComparer = pointEqualityComparer;
        }
        #endregion

        public bool Equals(Line line1, Line line2)
        {
            XYZ line1_StartPoint = line1.GetEndPoint(0);
            XYZ line1_EndPoint = line1.GetEndPoint(1);

            XYZ line2_StartPoint = line2.GetEndPoint(0);
            XYZ line2_EndPoint = line2.GetEndPoint(1);


            // Endpoints must match as a pair, either start-to-start and end-to-end or crossed; a
            // single matching point is not enough.
            return (_pointEqualityComparer.Equals(line1_StartPoint, line2_StartPoint)
            && _pointEqualityComparer.Equals(line1_EndPoint, line2_EndPoint))
            || (_pointEqualityComparer.Equals(line1_StartPoint, line2_EndPoint)
            && _pointEqualityComparer.Equals(line1_EndPoint, line2_StartPoint));
        }

        public int GetHashCode(Line line)
        {
            // Bitwise OR does not depend on order, so a reversed line hashes the same as the
            // original, as Equals requires.
            return _pointEqualityComparer.GetHashCode(line.GetEndPoint(0))
                | _pointEqualityComparer.GetHashCode(line.GetEndPoint(1));
        }
    }
}
