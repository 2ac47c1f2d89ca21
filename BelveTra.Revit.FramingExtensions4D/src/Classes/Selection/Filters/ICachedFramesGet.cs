using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    /// <summary>
    /// A selection filter that keeps the frames it read, so the frame of an accepted element can be had without reading it again.
    /// </summary>
    public interface ICachedFramesGet
    {
        TotalFrame GetFrame(Element element);
    }
}
