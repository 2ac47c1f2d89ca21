/*
 * Selection filter that accepts an element or reference only when every inner filter accepts it.
 * Both checks stop at the first rejection, and an empty filter list accepts everything.
 */
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.Common.Pickers.Filters
{
    public class ComposedByAndSelectionFilter : ISelectionFilter
    {
        private IEnumerable<ISelectionFilter> _selectionFilters;
        public ComposedByAndSelectionFilter(IEnumerable<ISelectionFilter> selectionFilters)
        {
            // The sequence is kept as given and enumerated again on every check.
            _selectionFilters = selectionFilters;
        }

        public bool AllowElement(Element elem)
        {
            bool isAllowed = true;
            foreach (var item in _selectionFilters)
            {
                // Checked before calling the next filter, so filters after a rejecting one are
                // never asked.
                if (!isAllowed)
                {
                    return isAllowed;
                }

                isAllowed &= item.AllowElement(elem);
            }
            return isAllowed;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            bool isAllowed = true;
            foreach (var item in _selectionFilters)
            {
                if (!isAllowed)
                {
                    return isAllowed;
                }

                isAllowed &= item.AllowReference(reference, position);
            }
            return isAllowed;

        }
    }
}
