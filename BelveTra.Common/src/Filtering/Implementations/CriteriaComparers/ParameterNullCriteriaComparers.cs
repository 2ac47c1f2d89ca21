using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.CriteriaComparers
{
    /// <summary>
    /// Met when the element has no such parameter; the criteria value is not used.
    /// </summary>
    public class ParameterNullCriteriaComparer<TElement, TParameter> : ICriteriaComparer<TElement, TParameter, object>
    {
        public static string ValueNullCriteriaComparerGUID = "1B7F4E52-6A0D-4C3E-8F21-D5A9C0B3E717";

        public string Name { get; set; } = "has no parameter";
        public string Guid { get; set; } = ValueNullCriteriaComparerGUID;

        public bool MeetsCriteria(TElement item, IValueGeterAndSetter<TElement, TParameter, object> valueProvider, object criteria) =>
            valueProvider?.ParameterProvider == null || valueProvider.ParameterProvider.Provide(item) == null;
    }

    /// <summary>
    /// Met when the element has the parameter; the criteria value is not used.
    /// </summary>
    public class ParameterNotNullCriteriaComparer<TElement, TParameter> : ICriteriaComparer<TElement, TParameter, object>
    {
        public static string ValueNotNullCriteriaComparerGUID = "8D2C61F0-3B9E-4A57-B0C4-71E6F2A9D358";

        public string Name { get; set; } = "has parameter";
        public string Guid { get; set; } = ValueNotNullCriteriaComparerGUID;

        public bool MeetsCriteria(TElement item, IValueGeterAndSetter<TElement, TParameter, object> valueProvider, object criteria) =>
            valueProvider?.ParameterProvider != null && valueProvider.ParameterProvider.Provide(item) != null;
    }
}
