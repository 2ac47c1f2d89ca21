/*
 * A face picker that combines a FrameHostStudSelectionFilter, built with null, with a reference
 * filter supplied by the caller.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;

using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.NonFrameElements
{
    public class StudByFaceSelectionFilter : ElementAndReferenceSelectionFilter
    {
        public StudByFaceSelectionFilter(ISelectionFilter referenceFilter) : base(new FrameHostStudSelectionFilter(null), referenceFilter)
        {
        }
    }
}
