/*
 * Combines several search filters so that an item matches when any one of them accepts it for the
 * shared criteria object. The sequence is stored as given and enumerated on each call.
 */
using System;
using System.Collections.Generic;
using BelveTra.Common.Filtering.Interfaces;

namespace BelveTra.Common.Filtering.Implementations
{
  public class CompositeOrSearchFilter : ISearchFilter<object>
  {
    private IEnumerable<ISearchFilter<object>> _searchFilters;

    public string Guid { get; set; }
    public string Name { get; set; }

    public CompositeOrSearchFilter(IEnumerable<ISearchFilter<object>> searchFilters)
    {
      _searchFilters = searchFilters;
    }

    public bool Belongs(object item, object criteria)
    {
      // result can only become true inside the loop, and the method returns as soon as it does.
      // For filters returning false, true, and then anything, the third filter is never called.
      var result = false;
      foreach (var filter in _searchFilters)
      {
        result = filter.Belongs(item, criteria) || result;
        if (result)
          return true;
      }
      // This is reached only when no filter matched, including when the sequence is empty, so the
      // value here is always false.
      return result;
    }
  }
}
