/*
 * Filters measured elements by their underlying Revit instance: each ElementWithFaceMeasure's
 * Element.Instance is passed to the TypesFilterInstance. The result is lazy, so the filter runs
 * only when the result is enumerated, and again on every enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;

namespace BelveTra.Revit.FramingDimensioning.Common.Searching
{
    /// <summary>
    /// Keeps the measured elements that the rule's type filter allows.
    /// </summary>
    public class SearcherByFilter : ISearcher<ElementWithFaceMeasure>
    {
        private readonly TypesFilterInstance _filter;

        public SearcherByFilter(TypesFilterInstance filter)
        {
            _filter = filter;
        }

        public IEnumerable<ElementWithFaceMeasure> Search(IEnumerable<ElementWithFaceMeasure> items)
        {
            return items.Where(m => _filter.AllowElement(m.Element.Instance));
        }
    }
}
