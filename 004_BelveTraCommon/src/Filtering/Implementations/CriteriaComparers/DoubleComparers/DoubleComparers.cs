using System;
using System.Globalization;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.CriteriaComparers.DoubleComparers
{
    /// <summary>
    /// Met when the value read and the criteria are numbers that are equal within 1e-9.
    /// </summary>
    public class IsDoubleEqual<TElement, TParameter> : ICriteriaComparer<TElement, TParameter, object>
    {
        public string Name { get; set; } = "=";
        public string Guid { get; set; } = "C9E5A7B2-4F18-4D6C-A3B0-8E21D7F5C046";

        public bool MeetsCriteria(TElement item, IValueGeterAndSetter<TElement, TParameter, object> valueProvider, object criteria) =>
            TryGetDouble(valueProvider.Provide(item), out var value) && TryGetDouble(criteria, out var wanted) && Math.Abs(value - wanted) < 1e-9;

        private static bool TryGetDouble(object value, out double result)
        {
            result = 0;
            if (value == null)
                return false;
            if (value is IConvertible c && !(value is string))
            {
                result = c.ToDouble(CultureInfo.InvariantCulture);
                return true;
            }
            return double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out result)
                || double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
    }
}
