/*
 * Accepts an element when the value provider yields a non-null parameter for it.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters
{
  public class NotNullParameterFilter : IFilter<Element>
  {
    public string Name { get; set; }
    public string Guid { get; set; }
    public IValueProvider<Element, Parameter> ValueProvider { get; set; }

    public NotNullParameterFilter(IValueProvider<Element, Parameter> valueProvider) { ValueProvider = valueProvider; }

    public bool Belongs(Element item)
    {
      // Any exception thrown by the provider for this element is swallowed, and the element is
      // treated as not matching.
      try {
        return ValueProvider.Provide(item) != null;
      } catch { }
      return false;
    }

    public void Reset()
    {
    }
  }
}
