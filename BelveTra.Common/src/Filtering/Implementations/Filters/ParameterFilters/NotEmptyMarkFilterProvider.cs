/*
 * Assembles a parameter value filter from parts: a lookup of a built-in parameter feeds a string
 * value reader, whose result goes to a not-empty string comparer, and the criteria has a converter
 * set on it.
 */
using BelveTra.Repository.Data.Factory.Interfaces;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.StringComparers;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.BooleanComparers;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;

namespace BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters
{
  /// <summary>
  /// Builds a filter that keeps elements whose built-in Mark parameter holds a non-empty string.
  /// </summary>
  public class NotEmptyMarkFilterProvider : IFactory<IFilter<Element>>
  {
    /// <summary>
    /// Each call returns a new filter instance carrying the same fixed Guid, so filters built by
    /// separate calls share one identity.
    /// </summary>
    public IFilter<Element> Construct()
    {
      // ALL_MODEL_MARK picks the Mark parameter by its built-in id, so the lookup does not depend
      // on the parameter's displayed name.
      return new ParameterValueFilter<Element, Parameter>()
      {
        Guid = "B2CBD078-B5F7-4CE0-8BF1-7239A497F5E9",
        Name = "Not empty Mark",
        Criteria = "",
        ValueProvider = new StringByParamValueProvider(new ParameterByBuiltInProvider(BuiltInParameter.ALL_MODEL_MARK)),
        CriteriaValueConverterToApi = new EmptyValueConverter(),
        CriteriaComparer = new IsStringNotEmpty<Element, Parameter>(),
      };
    }
  }
}
