/*
 * Adds a check that a profile segment's curve direction matches a given direction in either sense.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public static class ProfileSegmentExtensions
    {
        public static bool IsParallel(this ProfileSegment segment, XYZ verticalDirection)
        {
            return VectorUtils.IsVectorsEqualAnySide(segment?.ProfileCurve?.GetVector(), verticalDirection);
        }
    }
}
