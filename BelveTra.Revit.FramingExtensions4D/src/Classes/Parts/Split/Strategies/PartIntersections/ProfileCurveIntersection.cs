namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections
{
    /// <summary>
    /// Where a line meets a profile curve, and the curve it meets.
    /// </summary>
    public class ProfileCurveIntersection<TIntersection, TCurve>
    {
        public TIntersection Intersection { get; }
        public TCurve IntersectedProfileCurve { get; }

        public ProfileCurveIntersection(TIntersection intersection, TCurve intersectedProfileCurve)
        {
            Intersection = intersection;
            IntersectedProfileCurve = intersectedProfileCurve;
        }
    }
}
