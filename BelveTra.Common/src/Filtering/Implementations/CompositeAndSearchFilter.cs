/*
 * Combines several search filters so that an item matches only when every one of them accepts it
 * for the same criteria object. The sequence passed to the constructor is stored as given and
 * enumerated again on each Belongs call.
 */
using System;
using System.Collections.Generic;
using BelveTra.Common.Filtering.Interfaces;

namespace BelveTra.Common.Filtering.Implementations
{
  public class CompositeAndSearchFilter : ISearchFilter<object>
  {
    private IEnumerable<ISearchFilter<object>> _searchFilters;

    public string Guid { get; set; }
    public string Name { get; set; }

    public CompositeAndSearchFilter(IEnumerable<ISearchFilter<object>> searchFilters)
    { 
      _searchFilters = searchFilters;
    }

    public bool Belongs(object item, object criteria)
    {
      // The loop stops at the first filter that rejects the item, so later filters are not
      // evaluated. An empty sequence returns true.
      foreach (var filter in _searchFilters)
        if (!filter.Belongs(item, criteria))
          return false;
      return true;
    }
  }
}
