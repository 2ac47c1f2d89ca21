/*
 * Picks the composite element filter type that matches a boolean join operation. The caller gets
 * an empty filter and fills its Filters list afterwards.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Common.Filtering.Model;

namespace BelveTra.Common.Filtering.Implementations
{
  public class CompositionElementFilterFactory<TElement> : IFactory<ICompositionFilter<TElement>, FilterBooleanOperation>
  {
    public ICompositionFilter<TElement> Construct(FilterBooleanOperation joinOperation)
    {
      // And maps to the all-children filter and Or to the any-child filter. Any other value falls
      // through to the filter that accepts every item.
      switch (joinOperation)
      {
        case FilterBooleanOperation.And: return new CompositeElementAndFilter<TElement>();
        case FilterBooleanOperation.Or: return new CompositeElementOrFilter<TElement>();
      }
      // The fallback's Filters is null until the caller assigns it, whereas the And and Or filters
      // start with an empty list.
      return new CompositeElementEmptyFilter<TElement>();
    }
  }
}
