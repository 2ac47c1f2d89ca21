using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Intersect
{
    /// <summary>
    /// Finds where a line through a point, in a direction, enters and leaves a host profile.
    /// </summary>
    public interface IProfileIntersectionProvider
    {
        void ProvideIntersection(Document doc, XYZ point, XYZ direction, out XYZ startPoint, out XYZ endPoint);
    }
}
