/*
 * Limits interactive Revit picking to elements that the wrapped filter accepts and whose UniqueId
 * appears in at least one of the given frames; picking by reference is always refused.
 */
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class StudInNeededFramesSelectionFilter : ISelectionFilter
    {
        private readonly ISelectionFilter _studFilter;
        private readonly List<TotalFrame> _neededFrames;

        public StudInNeededFramesSelectionFilter(List<TotalFrame> neededFrames, ISelectionFilter studFilter)
        {
            _studFilter = studFilter;
            _neededFrames = neededFrames;
        }
        public bool AllowElement(Element elem)
        {
            try
            {
                // Frames are searched only after the wrapped filter accepts. Any exception from
                // that filter or a frame lookup falls through to the final false, so the element
                // is rejected and selection goes on.
                if (_studFilter.AllowElement(elem))
                    return _neededFrames.Any(frame => frame.ContainsElement(elem.UniqueId));
            }
            catch { }

            return false;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
