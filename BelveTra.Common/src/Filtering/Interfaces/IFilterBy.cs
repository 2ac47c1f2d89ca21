using System.Collections.Generic;
using BelveTra.Common.ValueChecking.Interfaces;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Interfaces
{
    /// <summary>
    /// What a filter row can filter by: the value read, the criteria that apply to it, how a typed
    /// criteria is checked and converted to and from the API value.
    /// </summary>
    public interface IFilterBy<TElement, TParameter, TValue>
    {
        string Name { get; set; }
        string Guid { get; set; }
        IValueGeterAndSetter<TElement, TParameter, TValue> ValueProvider { get; set; }
        List<ICriteriaComparer<TElement, TParameter, TValue>> Criterias { get; set; }
        IValueCheckForObject CriteriaValueChecker { get; set; }
        IValueConverter<object, object> CriteriaValueConverterToApi { get; set; }
        IValueConverter<object, object> CriteriaValueConverterFromApi { get; set; }
    }
}
