/*
 * Selection filter that accepts an element when it is a plate stud of any frame in a given set;
 * every reference pick is refused.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class OnlyTopBottomPlateSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Either constructor fills this: one frame is wrapped in a one-item list, and a supplied
        /// list is kept as is.
        /// </summary>
        private List<TotalFrame> _neededFrames;

        public OnlyTopBottomPlateSelectionFilter(TotalFrame neededFrame)
        {
            _neededFrames = new List<TotalFrame> {neededFrame};
        }

        public OnlyTopBottomPlateSelectionFilter(List<TotalFrame> neededFrames)
        {
            _neededFrames = neededFrames;
        }

        public bool AllowElement(Element elem)
        {
            try
            {
                // A null list gives false through the `== true` comparison. Any exception, such as
                // from a null frame in the list, also ends in false.
                return _neededFrames?.Any(frame => frame.IsAnyPlateStud(elem.UniqueId)) == true;
            }
            catch
            {
            }

            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
