using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    /// <summary>
    /// Finds T connections: an end of the other line lies on the main line between its ends, and
    /// the two lines do not make an L.
    /// </summary>
    public class TConnectionChecker : IConnectionChecker
    {
        private readonly IEqualityComparer<XYZ> _pointEqualityComparer = new PointEqualityComparer();
        private readonly IConnectionChecker _lConnectionChecker;

        public TConnectionChecker(IConnectionChecker lConnectionChecker)
        {
            _lConnectionChecker = lConnectionChecker;
        }

        public bool HasConnection(Line mainLine, Line otherLine)
        {
            return (HasConnection(mainLine, otherLine.GetEndPoint(0)) || HasConnection(mainLine, otherLine.GetEndPoint(1)))
                   && !_lConnectionChecker.HasConnection(mainLine, otherLine);
        }

        public bool HasConnection(Line mainLine, XYZ point)
        {
            return LineUtils.IsPointInLine(mainLine, point)
                   && !_pointEqualityComparer.Equals(mainLine.GetEndPoint(0), point) && !_pointEqualityComparer.Equals(mainLine.GetEndPoint(1), point);
        }

        /// <summary>
        /// The other line comes lengthened to the main line, so the joined test applies.
        /// </summary>
        public bool HasConnectionUnjoined(Line mainLine, Line otherLine, Element otherElement)
        {
            return HasConnection(mainLine, otherLine);
        }

        public bool HasConnectionUnjoined(Line mainLine, Line otherLine, ElementHost otherElementHost)
        {
            return HasConnection(mainLine, otherLine);
        }
    }
}
