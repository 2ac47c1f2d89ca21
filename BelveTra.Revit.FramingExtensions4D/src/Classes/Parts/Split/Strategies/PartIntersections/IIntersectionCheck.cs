using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections
{
    /// <summary>
    /// Tells whether a split line crosses a part.
    /// </summary>
    public interface IIntersectionCheck
    {
        bool Intersects(Line line);
    }
}
