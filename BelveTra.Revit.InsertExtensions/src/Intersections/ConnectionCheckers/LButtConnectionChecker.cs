/*
 * Decides whether two lines meet as an L-shaped butt joint at a given point. Any point that the
 * injected end connection checker accepts is excluded here. Joined elements are tested against the
 * ends of the other line and against the host. Unjoined ones are tested against the other
 * element's width curve moved to the point.
 */
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    public class LButtConnectionChecker : IButtConnectionChecker
    {
        private readonly IEqualityComparer<XYZ> _pointEqualityComparer = new PointEqualityComparer(); 
        private readonly IButtConnectionChecker _endConnectionChecker;
        private readonly ElementHost _elementHost;

        public LButtConnectionChecker(IButtConnectionChecker endConnectionChecker, ElementHost elementHost)
        {
            _endConnectionChecker = endConnectionChecker;
            _elementHost = elementHost;
        }

        public bool HasConnection(Line mainLine, Line otherLine, XYZ endPoint)
        {
            // All three tests run before the result is combined. The joint counts only when the
            // point is on an end of otherLine, lies outside the host and is not already an end
            // connection.
            var pointIsOnAnyEnd = otherLine.IsPointOnAnyEnd(endPoint);
            var pointIsInsideHost = _elementHost.IsPointInsideHost(endPoint);
            var hasEndPointConnection = _endConnectionChecker.HasConnection(mainLine, otherLine, endPoint);
            return pointIsOnAnyEnd && !pointIsInsideHost && !hasEndPointConnection;
        }

        public bool HasConnectionForUnjoined(Line mainLine, Line otherLine, XYZ endPoint, ElementHost otherElementHost)
        {
            // Translates the width curve by the vector from the length curve's centre to endPoint.
            // The joint exists when either end of otherLine lies within 0.00001 of that moved
            // curve.
            var offset = endPoint - LineUtils.GetCenter(otherElementHost.LengthCurve);
            var movedWidthCurve = LineUtils.MoveLine(otherElementHost.WidthCurve, offset);
            return !_endConnectionChecker.HasConnectionForUnjoined(mainLine, otherLine, endPoint, otherElementHost) && 
                   (movedWidthCurve.Distance(otherLine.GetEndPoint(0)) < 0.00001 ||
                    movedWidthCurve.Distance(otherLine.GetEndPoint(1)) < 0.00001);
        }
    }
}
