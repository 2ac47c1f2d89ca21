namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    /// <summary>
    /// Restricts the T-butt check to one end of the main line (0 start, 1 end).
    /// </summary>
    public class TButtStartEndChecker : LButtStartEndChecker
    {
        public TButtStartEndChecker(IButtConnectionChecker buttConnectionChecker, int allowOnlyOndPoint) : base(buttConnectionChecker, allowOnlyOndPoint) { }
    }
}
