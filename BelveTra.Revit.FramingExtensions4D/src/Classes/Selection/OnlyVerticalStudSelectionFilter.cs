/*
 * Selection filter bound to one frame that accepts only elements found among that frame's vertical
 * segments by unique id; every reference pick is refused.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class OnlyVerticalStudSelectionFilter : ISelectionFilter
    {
        private readonly Document _doc;
        private readonly TotalFrame _neededFrame;

        public OnlyVerticalStudSelectionFilter(Document doc, TotalFrame neededFrame)
        {
            _doc = doc;
            _neededFrame = neededFrame;
        }

        public bool AllowElement(Element elem)
        {
            try
            {
                // The opposite of `OnlyHorizontalStudSelectionFilter`'s test; a null frame or
                // element throws and yields false.
                return _neededFrame.FindVerticalSegmentByBeamUid(elem.UniqueId) != null;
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
