/*
 * Selection filter bound to one frame that accepts any element not found among that frame's
 * vertical segments; every reference pick is refused.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class OnlyHorizontalStudSelectionFilter : ISelectionFilter
    {
        private readonly TotalFrame _neededFrame;

        public OnlyHorizontalStudSelectionFilter(TotalFrame neededFrame)
        {
            _neededFrame = neededFrame;
        }

        public bool AllowElement(Element elem)
        {
            try
            {
                // Acceptance only means the element is not a vertical segment, so elements outside
                // the frame also pass. A null frame throws and ends in false.
                return _neededFrame.FindVerticalSegmentByBeamUid(elem.UniqueId) == null;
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
