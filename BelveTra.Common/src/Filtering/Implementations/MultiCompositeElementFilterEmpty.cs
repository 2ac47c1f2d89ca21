/*
 * Composition-filter holder that accepts every element and ignores its Filters list entirely,
 * including during Reset.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Repository.Configuration.Interfaces;
using System;
using System.Collections.Generic;

namespace BelveTra.Common.Filtering.Implementations
{
  public class MultiCompositeElementFilterEmpty : IMultiCompositionFilter<Element>
  {    
    public string Name { get; set; }
    public string Guid { get; set; }
    /// <summary>
    /// This list is never read here; Belongs and Reset both ignore it.
    /// </summary>
    public List<ICompositionFilter<Element>> Filters { get; set; }

    public bool Belongs(Element item)
    {
      return true;
    }

    public void Reset()
    {
    }
  }
}
