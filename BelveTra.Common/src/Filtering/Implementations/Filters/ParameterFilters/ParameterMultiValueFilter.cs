/*
 * Accepts an element when at least one of several criterion strings matches its parameter value.
 * Each string is first converted by CriteriaValueConverterToApi and then tested by
 * CriteriaComparer through ValueProvider.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters
{
  public class ParameterMultiValueFilter : IFilter<Element>
  {

    public string Name { get; set; }
    public string Guid { get; set; }

    public List<string> Criteria { get; set; }
    public IValueGeterAndSetter<Element, Parameter, object> ValueProvider { get; set; }
    public ICriteriaComparer<Element, Parameter, object> CriteriaComparer { get; set; }
    /// <summary>
    /// Defaults to EmptyValueConverter, so Belongs can call Convert without a null check when no
    /// converter is assigned.
    /// </summary>
    public IValueConverter<object, object> CriteriaValueConverterToApi { get; set; } = new EmptyValueConverter();
        
    public bool Belongs(Element item)
    {
      // The second argument passed to Convert is true. An empty Criteria list returns false. When
      // CriteriaComparer is null, each criterion evaluates to true through the ?? fallback, so a
      // list such as ["a", "b"] matches every element.
      return Criteria.Any(c => CriteriaComparer?.MeetsCriteria(item, ValueProvider, CriteriaValueConverterToApi.Convert(c, true)) ?? true);  
    }

    public void Reset()
    {
    }
  }
}
