/*
 * Narrows a wrapped butt connection checker to a single end of the main line. Each overload needs
 * the wrapped check to pass and then requires endPoint to equal, via IsTwoPointsEqual, the main
 * line's end at the stored index. Because && short-circuits, the equality test runs only after a
 * match.
 */
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    public class LButtStartEndChecker : IButtConnectionChecker
    {
        private readonly IButtConnectionChecker _buttConnectionChecker;
        /// <summary>
        /// Index of the permitted main-line end; Curve.GetEndPoint accepts only 0 or 1, so any
        /// other value fails when the end test runs.
        /// </summary>
        private readonly int _allowOnlyOndPoint;

        public LButtStartEndChecker(IButtConnectionChecker buttConnectionChecker, int allowOnlyOndPoint)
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
