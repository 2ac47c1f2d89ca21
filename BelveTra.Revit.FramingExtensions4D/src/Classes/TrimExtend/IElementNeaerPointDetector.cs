using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend
{
    /// <summary>
    /// Finds the elements near a curve end, leaving out one element.
    /// </summary>
    public interface IElementNeaerPointDetector
    {
        IEnumerable<Element> GetElementsNearEnd(XYZ location, Document doc, ElementId exclude);
    }
}
