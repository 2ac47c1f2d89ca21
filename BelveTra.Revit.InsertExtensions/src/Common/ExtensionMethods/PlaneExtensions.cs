/*
 * Measures the unsigned distance from a point to a plane as the point's distance to the projection
 * that ProjectionUtils returns for it.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Common.ExtensionMethods
{
    public static class PlaneExtensions
    {
        public static double DistanceTo(this Plane plane, XYZ point)
        {
            return point.DistanceTo(BelveTra.Geometry.ProjectionUtils.PointProjectionOnPlane(plane, point));
        }
    }
}
