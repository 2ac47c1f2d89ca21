/*
 * Wraps an L connection checker and keeps only those positive answers that fall on one chosen end
 * of the main line. For the line-to-line overloads the wrapped result comes first. When it is
 * true, the end of the main line nearer to the other line's start point must coincide with the
 * allowed end. For the point overload, the point itself must coincide with that end.
 */
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    public class EndConnectionLConnectionChecker : IConnectionChecker
    {
        private readonly IConnectionChecker _lConnectionChecker;
        /// <summary>
        /// Index of the main-line end that may carry the connection; it is passed to
        /// Curve.GetEndPoint, which accepts only 0 or 1.
        /// </summary>
        private readonly int _allowOnlyOndPoint;

        public EndConnectionLConnectionChecker(IConnectionChecker lConnectionChecker, int allowOnlyOndPoint)
        {
            _allowOnlyOndPoint = allowOnlyOndPoint;
            _lConnectionChecker = lConnectionChecker;
        }

        public bool HasConnection(Line mainLine, Line otherLine)
        {
            var hasConnectionOnAnyEndPoint = _lConnectionChecker.HasConnection(mainLine, otherLine);
            return IsPointAllowed(mainLine, otherLine, hasConnectionOnAnyEndPoint);
        }

        public bool HasConnection(Line mainLine, XYZ point)
        {
            return _lConnectionChecker.HasConnection(mainLine, point) && IsAllowedEndPoint(mainLine, point);
        }

        public bool HasConnectionUnjoined(Line mainLine, Line otherLine, Element otherElement)
        {
            var hasConnectionOnAnyEndPoint = _lConnectionChecker.HasConnectionUnjoined(mainLine, otherLine, otherElement);
            return IsPointAllowed(mainLine, otherLine, hasConnectionOnAnyEndPoint);
        }

        public bool HasConnectionUnjoined(Line mainLine, Line otherLine, ElementHost otherElementHost)
        {
            var hasConnectionOnAnyEndPoint = _lConnectionChecker.HasConnectionUnjoined(mainLine, otherLine, otherElementHost);
            return IsPointAllowed(mainLine, otherLine, hasConnectionOnAnyEndPoint);
        }

        private bool IsPointAllowed(Line mainLine, Line otherLine, bool hasConnectionOnAnyEndPoint)
        {
            // The nearer end is judged from otherLine's start point alone. For example, with
            // allowed index 1, if otherLine starts next to main end 0, the result is false even
            // though the wrapped checker matched.
            if (hasConnectionOnAnyEndPoint)
            {
                var closerEnd = mainLine.CloserEndToPoint(otherLine.GetEndPoint(0));
                return IsAllowedEndPoint(mainLine, mainLine.GetEndPoint(closerEnd));
            }
            return hasConnectionOnAnyEndPoint;
        }

        private bool IsAllowedEndPoint(Line mainLine, XYZ endPoint)
        {
            return endPoint.IsTwoPointsEqual(mainLine.GetEndPoint(_allowOnlyOndPoint));
        }
    }
}
