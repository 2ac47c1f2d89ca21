/*
 * Tests whether two vectors are parallel in either sense by comparing their unit vectors, once
 * directly and once with one of them negated, within a tolerance.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Common.ExtensionMethods
{
    public static class XYZExtensions
    {
        public static bool IsParallel(this XYZ source, XYZ other, double tolerance = 0.0001)
        {
            XYZ sourceNormalized = source.Normalize();
            XYZ otherNormalized = other.Normalize();

            // Example: (0,0,2) and (0,0,-5) normalize to (0,0,1) and (0,0,-1), which match after
            // negation, so the result is true.
            return sourceNormalized.IsAlmostEqualTo(otherNormalized, tolerance)
                || sourceNormalized.IsAlmostEqualTo(-otherNormalized, tolerance);
        }
    }
}
