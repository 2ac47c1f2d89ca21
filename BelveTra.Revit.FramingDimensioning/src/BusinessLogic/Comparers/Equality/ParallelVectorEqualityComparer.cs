using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    /// <summary>
    /// Vectors are equal when they are parallel, in the same or the opposite sense.
    /// </summary>
    public class ParallelVectorEqualityComparer : IEqualityComparer<XYZ>
    {
        private readonly IEqualityComparer<XYZ> _pointEqualityComparer;

        public ParallelVectorEqualityComparer() : this(new PointEqualityComparer())
        {
        }

        public ParallelVectorEqualityComparer(int precision) : this(new PointEqualityComparer(precision))
        {
        }

        public ParallelVectorEqualityComparer(IEqualityComparer<XYZ> pointEqualityComparer)
        {
            _pointEqualityComparer = pointEqualityComparer;
        }

        public bool Equals(XYZ vector1, XYZ vector2)
        {
            XYZ n1 = vector1.Normalize(), n2 = vector2.Normalize();
            return _pointEqualityComparer.Equals(n1, n2) || _pointEqualityComparer.Equals(n1, -n2);
        }

        /// <summary>
        /// Both senses of a vector give the same hash.
        /// </summary>
        public int GetHashCode(XYZ vector)
        {
            XYZ n = vector.Normalize();
            return _pointEqualityComparer.GetHashCode(n) ^ _pointEqualityComparer.GetHashCode(-n);
        }
    }
}
