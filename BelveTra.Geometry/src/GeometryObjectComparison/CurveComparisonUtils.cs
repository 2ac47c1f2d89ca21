using Autodesk.Revit.DB;

namespace BelveTra.Geometry.GeometryObjectComparison
{
    /// <summary>
    /// How two curves meet, as the host compares them.
    /// </summary>
    public static class CurveComparisonUtils
    {
        public static SetComparisonResult GetCurvesIntersectionSetComparisonResult(this Curve curve1, Curve curve2) =>
            curve1.Intersect(curve2);

        /// <summary>True for a crossing point or a shared stretch (overlap, subset, superset or equal).</summary>
        public static bool IsIntersectingAnyWay(this SetComparisonResult result) =>
            result == SetComparisonResult.Overlap || result == SetComparisonResult.Subset
            || result == SetComparisonResult.Superset || result == SetComparisonResult.Equal;
    }
}
