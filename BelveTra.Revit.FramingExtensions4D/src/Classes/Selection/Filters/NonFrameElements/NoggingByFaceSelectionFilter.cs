/*
 * A face picker that combines the nogging element filter from MultiHostAllignService with a
 * reference filter supplied by the caller.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.NonFrameElements
{
    public class NoggingByFaceSelectionFilter : ElementAndReferenceSelectionFilter
    {
        public NoggingByFaceSelectionFilter(ISelectionFilter referenceFilter) : base(MultiHostAllignService.GetNoggingToAlignSelectionFilter(), referenceFilter)
        {
        }
    }
}
