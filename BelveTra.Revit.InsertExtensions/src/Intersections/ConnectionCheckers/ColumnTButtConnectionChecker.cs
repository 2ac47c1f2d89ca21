/*
 * Wraps another butt connection checker so that it reports a connection only when the other line
 * runs parallel to a fixed direction. The parallel test runs first and short-circuits, so the
 * wrapped checker is never asked about lines at any other angle.
 */
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    public class ColumnTButtConnectionChecker : IButtConnectionChecker
    {
        private readonly IButtConnectionChecker _tButtConnectionChecker;
        /// <summary>
        /// Reference direction that otherLine must be parallel to, within the 0.0001 tolerance
        /// passed to IsParallel.
        /// </summary>
        private readonly XYZ _direction;

        public ColumnTButtConnectionChecker(XYZ direction, IButtConnectionChecker tButtConnectionChecker)
        {
            _direction = direction;
            _tButtConnectionChecker = tButtConnectionChecker;
        }

        public bool HasConnection(Line mainLine, Line otherLine, XYZ endPoint)
        {
            return _direction.IsParallel(otherLine.Direction, 0.0001) && _tButtConnectionChecker.HasConnection(mainLine, otherLine, endPoint);
        }

        public bool HasConnectionForUnjoined(Line mainLine, Line otherLine, XYZ endPoint, ElementHost elementHost)
        {
            return _direction.IsParallel(otherLine.Direction, 0.0001) && _tButtConnectionChecker.HasConnectionForUnjoined(mainLine, otherLine, endPoint, elementHost);
        }
    }
}
