using System.Globalization;
using BelveTra.Common.ValueChecking.Interfaces;

namespace BelveTra.Common.ValueChecking.Implementations
{
    /// <summary>
    /// Accepts every value.
    /// </summary>
    public class EmptyValueChecker : IValueCheckForObject
    {
        public string CheckMessage => "";
        public bool CheckValue(object value) => true;
    }

    /// <summary>
    /// Accepts whole numbers.
    /// </summary>
    public class IntegerValueChecker : IValueCheckForObject
    {
        public string CheckMessage => "Enter a whole number.";
        public bool CheckValue(object value) => int.TryParse(value?.ToString(), out _);
    }

    /// <summary>
    /// Accepts numbers, in the current or the invariant culture.
    /// </summary>
    public class DoubleValueChecker : IValueCheckForObject
    {
        public string CheckMessage => "Enter a number.";
        public bool CheckValue(object value) =>
            double.TryParse(value?.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out _)
            || double.TryParse(value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out _);
    }
}
