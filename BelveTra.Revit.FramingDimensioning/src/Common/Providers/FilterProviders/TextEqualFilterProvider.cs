/*
 * Turns a criteria object into a filter: empty text yields an EmptyFilter, anything else a
 * TextEqualFilter on that text.
 */
using BelveTra.Revit.FramingDimensioning.Common.Searching.Filters;

namespace BelveTra.Revit.FramingDimensioning.Common.Providers.FilterProviders
{
    internal class TextEqualFilterProvider : IFilterProvider
    {
        public IFilter Provide(object criteria)
        {
            // A null criteria throws here, before the empty check.
            string textCriteria = criteria.ToString();
            if (string.IsNullOrEmpty(textCriteria))
            {
                return new EmptyFilter();
            }
            return new TextEqualFilter(textCriteria) ;
        }
    }
}
