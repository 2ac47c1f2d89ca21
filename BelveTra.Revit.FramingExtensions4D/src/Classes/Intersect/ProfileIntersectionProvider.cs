using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Intersect
{
    /// <summary>
    /// The intersections with a host profile (IntersectManager), named by its profile plane.
    /// </summary>
    public class ProfileIntersectionProvider : IntersectManager
    {
        public FrameDatumPlane ProfilePlane => DatumPlane;

        public ProfileIntersectionProvider(CurveArray profile, FrameDatumPlane profilePlane) : base(profile, profilePlane)
        {
        }
    }
}
