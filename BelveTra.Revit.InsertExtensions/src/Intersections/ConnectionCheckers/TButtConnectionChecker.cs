using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    /// <summary>
    /// A T-butt: the main line's end point meets the other line between its ends, so the other
    /// element has a T connection with this one; end and L-butt connections are not T-butts.
    /// </summary>
    public class TButtConnectionChecker : IButtConnectionChecker
    {
        private readonly IConnectionChecker _tConnectionChecker;
        private readonly IButtConnectionChecker _lButtConnectionChecker;
        private readonly IButtConnectionChecker _endConnectionChecker;

        public TButtConnectionChecker(IConnectionChecker tConnectionChecker, IButtConnectionChecker lButtConnectionChecker, IButtConnectionChecker endConnectionChecker)
        {
            _tConnectionChecker = tConnectionChecker;
            _lButtConnectionChecker = lButtConnectionChecker;
            _endConnectionChecker = endConnectionChecker;
        }

        public bool HasConnection(Line mainLine, Line otherLine, XYZ endPoint)
        {
            return _tConnectionChecker.HasConnection(otherLine, endPoint)
                   && !_endConnectionChecker.HasConnection(mainLine, otherLine, endPoint)
                   && !_lButtConnectionChecker.HasConnection(mainLine, otherLine, endPoint);
        }

        /// <summary>
        /// The main line comes lengthened to the other line, so the joined test applies.
        /// </summary>
        public bool HasConnectionForUnjoined(Line mainLine, Line otherLine, XYZ endPoint, ElementHost elementHost)
        {
            return HasConnection(mainLine, otherLine, endPoint);
        }
    }
}
