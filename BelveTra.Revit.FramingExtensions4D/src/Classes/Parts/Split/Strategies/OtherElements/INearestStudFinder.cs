using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.OtherElements
{
    /// <summary>
    /// Finds the frame member nearest to a point on the given side.
    /// </summary>
    public interface INearestStudFinder
    {
        Line FindNearest(XYZ point, XYZ side);
    }
}
