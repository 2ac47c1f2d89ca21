/*
 * Adds helpers to Revit lines: getting a line's midpoint through the shared line utilities, and
 * testing whether a point sits on either endpoint.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using BelveTra.Utilities.Comparers;
using System.Collections.Generic;
using BelveTra.Geometry;

namespace BelveTra.Revit.InsertExtensions.Common.ExtensionMethods
{
    public static class LineExtensions
    {
        private static IEqualityComparer<double> _doubleEqualityComparer;

        static LineExtensions()
        {
            // The default comparer rounds to 4 decimal places, and every call shares it.
            _doubleEqualityComparer = new DoubleEqualityComparer();
        }

        public static XYZ GetCenter(this Line line)
        {
            return LineUtils.GetCenter(line);
        }

        /// <summary>
        /// True when the point lies within rounding of 4 decimals of either end.
        /// </summary>
        public static bool IsPointOnAnyEnd(this Line line, XYZ point)
        {
            // Each endpoint distance is rounded before it is compared with zero, so a distance of
            // 0.00004 counts as on the end but 0.0001 does not.
            return _doubleEqualityComparer.Equals(line.GetEndPoint(0).DistanceTo(point), 0)
                || _doubleEqualityComparer.Equals(line.GetEndPoint(1).DistanceTo(point), 0);
        }
    }
}
