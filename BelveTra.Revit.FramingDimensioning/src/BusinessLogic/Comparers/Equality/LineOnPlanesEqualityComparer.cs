/*
 * Compares Revit lines by their endpoints, handing point equality to a comparer built from the
 * given planes. Equals accepts a match in either endpoint order.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    /// <summary>
    /// Lines are equal when their ends, in either order, are equal on the planes.
    /// </summary>
    public class LineOnPlanesEqualityComparer : IEqualityComparer<Line>
    {
        private readonly PointOnPlanesEqualityComparer _pointComparer;

        public LineOnPlanesEqualityComparer(IEnumerable<Plane> planes)
        {
            _pointComparer = new PointOnPlanesEqualityComparer(planes);
        }

        public bool Equals(Line line1, Line line2)
        {
            if (line1 == null || line2 == null)
            {
                // Two nulls count as equal; a null against a line does not.
                return line1 == line2;
            }
            XYZ a0 = line1.GetEndPoint(0), a1 = line1.GetEndPoint(1), b0 = line2.GetEndPoint(0), b1 = line2.GetEndPoint(1);
            return (_pointComparer.Equals(a0, b0) && _pointComparer.Equals(a1, b1))
                || (_pointComparer.Equals(a0, b1) && _pointComparer.Equals(a1, b0));
        }

        public int GetHashCode(Line line)
        {
            // XOR ignores order, so a reversed line hashes the same as the original, in step with
            // Equals' either-order test.
            return line == null ? 0 : _pointComparer.GetHashCode(line.GetEndPoint(0)) ^ _pointComparer.GetHashCode(line.GetEndPoint(1));
        }
    }
}
