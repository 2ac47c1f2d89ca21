/*
 * Element filter that accepts every item and holds no state to reset.
 */
using BelveTra.Common.Filtering.Interfaces;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Common.Filtering.Implementations.Filters
{
  public class EmptyFilter<T> : IFilter<T>
  {
    public string Name { get; set; }
    public string Guid { get; set; }

    public bool Belongs(T item) { return true; }

    public void Reset()
    {
    }
  }
}
