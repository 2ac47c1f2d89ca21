/*
 * Detects L connections between a main line and another line. For joined elements, an L exists
 * when either end of the other line coincides with an end of the main line and lies inside the
 * host, unless the end connection checker claims either end of the other line. For unjoined
 * elements, the L butt checker is asked with the roles swapped, once for each end of the other
 * line that is nearest to a main-line end.
 */
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    public class LConnectionChecker : IConnectionChecker
    {
        private readonly IEqualityComparer<XYZ> _pointEqualityComparer = new PointEqualityComparer(); 
        
        private readonly IButtConnectionChecker _lButtConnectionChecker;
        private readonly IButtConnectionChecker _endConnectionChecker;
        private readonly ElementHost _elementHost;

        public LConnectionChecker(IButtConnectionChecker lButtConnectionChecker, IButtConnectionChecker endConnectionChecker, ElementHost elementHost)
        {
            _endConnectionChecker = endConnectionChecker;
            _lButtConnectionChecker = lButtConnectionChecker;
            _elementHost = elementHost;
        }
        

        public bool HasConnection(Line mainLine, Line otherLine)
        {
            // The end connection veto covers both ends of otherLine, so an end connection at one
            // end blocks an L found at the other.
            return (HasConnection(mainLine, otherLine.GetEndPoint(0)) || HasConnection(mainLine, otherLine.GetEndPoint(1))) && !HasEndConnection(mainLine, otherLine);
        }

        public bool HasConnection(Line mainLine, XYZ point)
        {
            return IsPointInEnd(mainLine, point) && _elementHost.IsPointInsideHost(point);
        }

        public bool HasConnectionUnjoined(Line mainLine, Line otherLine, Element otherElement)
        {
            var otherElementHost = ElementHost.GetObjectHost(otherElement, false);
            // A null host yields false without consulting the butt checker.
            return otherElementHost != null && HasConnectionUnjoined(mainLine, otherLine, otherElementHost);
        }

        public bool HasConnectionUnjoined(Line mainLine, Line otherLine, ElementHost otherElementHost)
        {
            // otherLine is passed as the main line here. If both main-line ends are nearest to the
            // same end of otherLine, the same check simply runs twice.
            var closerEndPoint1 = otherLine.CloserEndToPoint(mainLine.GetEndPoint(0));
            var closerEndPoint2 = otherLine.CloserEndToPoint(mainLine.GetEndPoint(1));
            return _lButtConnectionChecker.HasConnectionForUnjoined(otherLine, mainLine, otherLine.GetEndPoint(closerEndPoint1), otherElementHost) ||
                   _lButtConnectionChecker.HasConnectionForUnjoined(otherLine, mainLine, otherLine.GetEndPoint(closerEndPoint2), otherElementHost);
        }

        private bool IsPointInEnd(Line mainLine, XYZ point)
        {
            return _pointEqualityComparer.Equals(mainLine.GetEndPoint(0), point) || _pointEqualityComparer.Equals(mainLine.GetEndPoint(1), point);
        }

        private bool HasEndConnection(Line mainLine, Line otherLine)
        {
            return _endConnectionChecker.HasConnection(mainLine, otherLine, otherLine.GetEndPoint(0)) || _endConnectionChecker.HasConnection(mainLine, otherLine, otherLine.GetEndPoint(1));
        }
    }
}
