/*
 * Compares lines by path after projecting both onto a fixed plane, using a
 * LinePathEqualityComparer for both Equals and GetHashCode. Lines whose projections fall on one
 * path compare equal, even if they differ out of the plane.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class LineOnPlanePathEqualityComparer : IEqualityComparer<Line>
    {
        private IEqualityComparer<Line> _linePathEqualityComparer;
        public LineOnPlanePathEqualityComparer(Plane plane)
        {
            Plane = plane;
            _linePathEqualityComparer = new LinePathEqualityComparer();
        }
        public Plane Plane { get; private set; }
        public bool Equals(Line x, Line y)
        {
            return _linePathEqualityComparer.Equals(Plane.Project(x), Plane.Project(y));
        }

        public int GetHashCode(Line obj)
        {
            return _linePathEqualityComparer.GetHashCode(Plane.Project(obj));
        }
    }
}
