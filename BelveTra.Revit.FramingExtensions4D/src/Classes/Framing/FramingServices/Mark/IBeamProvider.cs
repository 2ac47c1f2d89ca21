using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    /// <summary>
    /// Anything that can hand over a set of framing elements to be marked. FrameMarker calls
    /// GetAllBeams and gives every returned element the mark of one stud type.
    /// </summary>
    /// <typeparam name="T">The Revit element type that is returned.</typeparam>
    public interface IBeamProvider<T> where T : Element
    {
        /// <summary>
        /// Returns the elements in <paramref name="doc"/>, including pieces split from them.
        /// </summary>
        List<T> GetAllBeams(Document doc);
    }
}
