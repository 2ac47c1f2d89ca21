using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Utilities.Comparers;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Compasrison
{
    /// <summary>
    /// Orders points by their position along a direction; points at the same position (within
    /// tolerance) are equal.
    /// </summary>
    public class PointOrderComparer : IComparer<XYZ>
    {
        private readonly XYZ _direction;
        private readonly IEqualityComparer<double> _doubleComparer = new DoubleEqualityComparerWithTolerance();

        public PointOrderComparer(XYZ direction)
        {
            _direction = direction.Normalize();
        }

        public int Compare(XYZ point1, XYZ point2)
        {
            double position1 = point1.DotProduct(_direction);
            double position2 = point2.DotProduct(_direction);
            if (_doubleComparer.Equals(position1, position2))
            {
                return 0;
            }
            return position1.CompareTo(position2);
        }
    }

    /// <summary>
    /// Orders points by their position along a line through an origin.
    /// </summary>
    public class PointOrderComparerOnLine : IComparer<XYZ>
    {
        private readonly XYZ _origin;
        private readonly PointOrderComparer _comparer;

        public PointOrderComparerOnLine(XYZ origin, XYZ direction)
        {
            _origin = origin;
            _comparer = new PointOrderComparer(direction);
        }

        public int Compare(XYZ point1, XYZ point2)
        {
            return _comparer.Compare(point1 - _origin, point2 - _origin);
        }
    }
}
