namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    /// <summary>
    /// L connections of a point-based host: the L-butt is checked against the host itself.
    /// </summary>
    public class EndLConnectionChecker : LConnectionChecker
    {
        public EndLConnectionChecker(IButtConnectionChecker endConnectionChecker, ElementHost elementHost)
            : base(new LButtConnectionChecker(endConnectionChecker, elementHost), endConnectionChecker, elementHost) { }
    }
}
