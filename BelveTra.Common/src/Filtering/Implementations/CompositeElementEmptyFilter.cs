/*
 * Makes a composite element filter that accepts every item regardless of Filters. The children are
 * still kept so that Reset can reach them.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;

namespace BelveTra.Common.Filtering.Implementations
{
  public class CompositeElementEmptyFilter<TElement> : ICompositionFilter<TElement>
  {
    public string Name { get; set; }
    public string Guid { get; set; }
    /// <summary>
    /// This list has no initializer, so it is null until assigned; Reset's null-conditional call
    /// skips it in that case.
    /// </summary>
    public List<IFilter<TElement>> Filters { get; set; }
    
    public bool Belongs(TElement item)
    {
      return true;
    }

    public void Reset()
    {
      Filters?.ForEach(f => f.Reset());
    }
  }
}
