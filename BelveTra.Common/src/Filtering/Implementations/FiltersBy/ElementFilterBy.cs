/*
 * Describes one value a filter row can filter by: its name and Guid, the provider that reads the
 * value from an element, the comparisons offered for it, and the checker and converters applied to
 * the criteria value. The defaults are an empty comparison list, an EmptyValueChecker and
 * EmptyValueConverter instances. So a filter given only a name and a provider still has non-null
 * helpers.
 */
using System.Collections.Generic;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueChecking.Implementations;
using BelveTra.Common.ValueChecking.Interfaces;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.FiltersBy
{
    /// <summary>
    /// A value of an element a filter row can filter by.
    /// </summary>
    public class ElementFilterBy<TElement, TParameter> : IFilterBy<TElement, TParameter, object>
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public IValueGeterAndSetter<TElement, TParameter, object> ValueProvider { get; set; }
        public List<ICriteriaComparer<TElement, TParameter, object>> Criterias { get; set; } = new List<ICriteriaComparer<TElement, TParameter, object>>();
        public IValueCheckForObject CriteriaValueChecker { get; set; } = new EmptyValueChecker();
        public IValueConverter<object, object> CriteriaValueConverterToApi { get; set; } = new EmptyValueConverter();
        public IValueConverter<object, object> CriteriaValueConverterFromApi { get; set; } = new EmptyValueConverter();
    }

    /// <summary>
    /// No filter chosen: offers only the empty comparison, which every element meets.
    /// </summary>
    public class EmptyFilterBy<TElement, TParameter> : ElementFilterBy<TElement, TParameter>
    {
        /// <summary>
        /// Uses FilterByConstants.EmptyFilterByGuid as its Guid and an EmptyValueProvider for
        /// reading. It replaces the inherited empty comparison list with a one-item list.
        /// </summary>
        public EmptyFilterBy()
        {
            Name = "";
            Guid = FilterByConstants.EmptyFilterByGuid;
            ValueProvider = new EmptyValueProvider<TElement, TParameter, object>();
            Criterias = new List<ICriteriaComparer<TElement, TParameter, object>> { new EmptyCriteriaComparer<TElement, TParameter>() };
        }
    }
}
