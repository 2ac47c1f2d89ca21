/*
 * Combines two selection filters into one: element checks go to one filter and reference checks go
 * to the other. Each answer comes unchanged from the filter it is passed to.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.NonFrameElements
{
    public class ElementAndReferenceSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Both filters are dereferenced without a null check.
        /// </summary>
        readonly ISelectionFilter _elementFilter;
        readonly ISelectionFilter _referenceFilter;

        public ElementAndReferenceSelectionFilter(ISelectionFilter elementFilter, ISelectionFilter referenceFilter)
        {
            _elementFilter = elementFilter;
            _referenceFilter = referenceFilter;
        }

        public bool AllowElement(Element elem)
        {
            return _elementFilter.AllowElement(elem);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return _referenceFilter.AllowReference(reference, position);
        }
    }
}
