/*
 * Requires an element to pass every composition filter in Filters. Reset is forwarded to each of
 * them.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Repository.Configuration.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Common.Filtering.Implementations
{
  public class MultiCompositeElementFilter : IMultiCompositionFilter<Element>
  {
    public string Name { get; set; }
    public string Guid { get; set; }
    public List<ICompositionFilter<Element>> Filters { get; set; } = new List<ICompositionFilter<Element>>();

    public bool Belongs(Element item)
    {
      // An empty Filters list accepts every element, because All over no items is true.
      return Filters.All(f => f.Belongs(item));
    }

    public void Reset()
    {
      Filters?.ForEach(f => f.Reset());
    }
  }
}
