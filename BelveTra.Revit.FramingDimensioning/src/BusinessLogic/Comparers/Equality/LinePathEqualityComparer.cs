/*
 * Treats two lines as equal when they lie on the same infinite line, whatever their extents.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class LinePathEqualityComparer : IEqualityComparer<Line>
    {
        private IEqualityComparer<XYZ> _pointEqualityComparer;
        private IEqualityComparer<XYZ> _parallelVectorEqualityComparer;
        public LinePathEqualityComparer()
        {
            _pointEqualityComparer = new PointEqualityComparer();
            _parallelVectorEqualityComparer = new ParallelVectorEqualityComparer();
        }
        public bool Equals(Line line1, Line line2)
        {
            if (!_parallelVectorEqualityComparer.Equals(line1.Direction, line2.Direction))
            {
                return false;
            }
            var pathPlane = PlaneUtils.NewPlane(line1.Direction, line1.Origin);
            // line2's origin is projected onto the plane built from line1's direction at line1's
            // origin, and must land on line1's origin. Example: with line1 from (0,0,0) along X, a
            // line2 from (5,0,0) along X lands at (0,0,0) and matches; one from (5,1,0) lands at
            // (0,1,0) and does not.
            return _pointEqualityComparer.Equals(pathPlane.Project(line2.Origin), line1.Origin);
        }

        public int GetHashCode(Line line)
        {
            // Hashing by direction alone puts all lines on one path in one bucket, along with
            // parallel lines on other paths.
            return _parallelVectorEqualityComparer.GetHashCode(line.Direction);
        }
    }
}
