/*
 * Makes a composite element filter match only when every child in Filters accepts the item. Reset
 * is passed on to each child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;

namespace BelveTra.Common.Filtering.Implementations
{
  public class CompositeElementAndFilter<TElement> : ICompositionFilter<TElement>
  {
    public string Name { get; set; }
    public string Guid { get; set; }
    public List<IFilter<TElement>> Filters { get; set; } = new List<IFilter<TElement>>();

    public bool Belongs(TElement item)
    {
      // All short-circuits on the first child that returns false. An empty Filters list accepts
      // every item, so a freshly constructed instance lets everything through.
      return Filters.All(f => f.Belongs(item)); 
    }

    public void Reset()
    {
      Filters?.ForEach(f => f.Reset());
    }
  }
}
