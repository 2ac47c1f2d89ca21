/*
 * Equality filter for numbers. Both the element's value and the criteria are turned into doubles.
 * The comparison is met only when both conversions succeed and DoubleUtilities.IsDoublesEqual
 * accepts the pair.
 */
using System;
using System.Globalization;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Utilities;

namespace BelveTra.Common.Filtering.Implementations.CriteriaComparers.DoubleComparers
{
    /// <summary>
    /// Met when the value read and the criteria are numbers equal within the suite's tolerance.
    /// </summary>
    public class IsDoubleEqual<TElement, TParameter> : ICriteriaComparer<TElement, TParameter, object>
    {
        public string Name { get; set; } = "=";
        public string Guid { get; set; } = "C9E5A7B2-4F18-4D6C-A3B0-8E21D7F5C046";

        public bool MeetsCriteria(TElement item, IValueGeterAndSetter<TElement, TParameter, object> valueProvider, object criteria) =>
            TryGetDouble(valueProvider.Provide(item), out var value) && TryGetDouble(criteria, out var wanted) && DoubleUtilities.IsDoublesEqual(value, wanted);

        private static bool TryGetDouble(object value, out double result)
        {
            result = 0;
            // Convertible values other than strings convert directly with the invariant culture,
            // so a bool becomes 1 or 0. Strings and non-convertible objects go through their text
            // and DoubleUtilities.TryParse.
            if (value is IConvertible c && !(value is string))
            {
                result = c.ToDouble(CultureInfo.InvariantCulture);
                return true;
            }
            return DoubleUtilities.TryParse(value?.ToString(), out result);
        }
    }
}
