/*
 * Limits a wrapped butt connection checker to one end of the main line. Both overloads return true
 * only when the wrapped check passes and endPoint equals, by IsTwoPointsEqual, the main line's end
 * at the configured index. The wrapped check runs first, so the end test is skipped whenever it
 * fails.
 */
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    public class EndConnectionStartEndChecker : IButtConnectionChecker
    {
        private readonly IButtConnectionChecker _buttConnectionChecker;
        /// <summary>
        /// Allowed end index, 0 or 1, the only values Curve.GetEndPoint accepts.
        /// </summary>
        private readonly int _allowOnlyOndPoint;

        public EndConnectionStartEndChecker(IButtConnectionChecker buttConnectionChecker, int allowOnlyOndPoint)
        {
            _allowOnlyOndPoint = allowOnlyOndPoint;
            _buttConnectionChecker = buttConnectionChecker;
        }

        public bool HasConnection(Line mainLine, Line otherLine, XYZ endPoint)
        {
            return _buttConnectionChecker.HasConnection(mainLine, otherLine, endPoint) && IsAllowedEndPoint(mainLine, endPoint);
        }

        public bool HasConnectionForUnjoined(Line mainLine, Line otherLine, XYZ endPoint, ElementHost elementHost)
        {
            return _buttConnectionChecker.HasConnectionForUnjoined(mainLine, otherLine, endPoint, elementHost) && IsAllowedEndPoint(mainLine, endPoint);
        }

        private bool IsAllowedEndPoint(Line mainLine, XYZ endPoint)
        {
            return endPoint.IsTwoPointsEqual(mainLine.GetEndPoint(_allowOnlyOndPoint));
        }
    }
}
