/*
 * Makes a composite element filter match when at least one child in Filters accepts the item.
 * Reset is passed on to each child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;

namespace BelveTra.Common.Filtering.Implementations
{
  public class CompositeElementOrFilter<TElement> : ICompositionFilter<TElement>
  {
    public string Name { get; set; }
    public string Guid { get; set; }
    public List<IFilter<TElement>> Filters { get; set; } = new List<IFilter<TElement>>();

    public bool Belongs(TElement item)
    {
      // Any stops at the first accepting child. An empty Filters list rejects every item, unlike
      // the And variant.
      return Filters.Any(f => f.Belongs(item));
    }

    public void Reset()
    {
      Filters?.ForEach(f => f.Reset());
    }
  }
}
