using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    /// <summary>
    /// Points are equal when they lie at the same distances from every plane, that is when their
    /// projections onto the planes' normals are equal.
    /// </summary>
    public class PointOnPlanesEqualityComparer : IEqualityComparer<XYZ>
    {
        private readonly IEqualityComparer<XYZ> _pointEqualityComparer = new PointEqualityComparer();

        public PointOnPlanesEqualityComparer(IEnumerable<Plane> planes)
        {
            Planes = planes.ToList();
        }

        public IEnumerable<Plane> Planes { get; private set; }

        /// <summary>
        /// The point reduced to its signed distances along the planes' normals.
        /// </summary>
        public XYZ GetProjected(XYZ point)
        {
            XYZ projected = XYZ.Zero;
            foreach (Plane plane in Planes)
            {
                projected += plane.Normal * (point - plane.Origin).DotProduct(plane.Normal);
            }
            return projected;
        }

        public bool Equals(XYZ point1, XYZ point2)
        {
            if (point1 == null || point2 == null)
            {
                return point1 == point2;
            }
            return _pointEqualityComparer.Equals(GetProjected(point1), GetProjected(point2));
        }

        public int GetHashCode(XYZ point)
        {
            return _pointEqualityComparer.GetHashCode(GetProjected(point));
        }
    }
}
