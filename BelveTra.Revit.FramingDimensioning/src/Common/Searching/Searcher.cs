/*
 * Filters a sequence lazily with Where, asking the injected IFilter whether each item belongs.
 * Nothing is evaluated until the caller enumerates the result, and each new enumeration queries
 * the filter again.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Filtering.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.Common.Searching
{
    /// <summary>
    /// Keeps the items that the filter lets through.
    /// </summary>
    public class Searcher<T> : ISearcher<T>
    {
        private readonly IFilter<T> _filter;

        public Searcher(IFilter<T> filter)
        {
            _filter = filter;
        }

        public IEnumerable<T> Search(IEnumerable<T> items)
        {
            return items.Where(i => _filter.Belongs(i));
        }
    }
}
