using BelveTra.Utilities;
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
    /// Accepts numbers, with '.' or ',' as the decimal separator.
    /// </summary>
    public class DoubleValueChecker : IValueCheckForObject
    {
        public string CheckMessage => "Enter a number.";
        public bool CheckValue(object value) => DoubleUtilities.TryParse(value?.ToString(), out _);
    }
}
