using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.CriteriaComparers.StringComparers
{
    /// <summary>
    /// Met when the value read, as text, equals the criteria text.
    /// </summary>
    public class IsStringEqual<TElement, TParameter> : ICriteriaComparer<TElement, TParameter, object>
    {
        public string Name { get; set; } = "=";
        public string Guid { get; set; } = "0F3B8E21-7C4D-4A19-9B6E-52D1A8C7E309";

        public bool MeetsCriteria(TElement item, IValueGeterAndSetter<TElement, TParameter, object> valueProvider, object criteria) =>
            (valueProvider.Provide(item)?.ToString() ?? "") == (criteria?.ToString() ?? "");
    }

    /// <summary>
    /// Met when the value read is not empty text; the criteria value is not used.
    /// </summary>
    public class IsStringNotEmpty<TElement, TParameter> : ICriteriaComparer<TElement, TParameter, object>
    {
        public string Name { get; set; } = "is not empty";
        public string Guid { get; set; } = "A6D27F48-1E5B-4C03-8D9A-3F0E6B2C71D5";

        public bool MeetsCriteria(TElement item, IValueGeterAndSetter<TElement, TParameter, object> valueProvider, object criteria) =>
            !string.IsNullOrWhiteSpace(valueProvider.Provide(item)?.ToString());
    }
}
