using System;
using BelveTra.Common.ValueConverter.Interfaces;

namespace BelveTra.Common.ValueConverter.Implementations
{
    /// <summary>
    /// Shows an integer stored for an enumeration as the name of its member; other values are
    /// returned as they are.
    /// </summary>
    public class IntAsEnumStringValueConverter : IValueConverter<object, object>
    {
        private readonly Type _enumType;

        public IntAsEnumStringValueConverter(Type enumType)
        {
            _enumType = enumType;
        }

        public object Convert(object val, bool appendUnitSymbol = true)
        {
            if (int.TryParse(val?.ToString(), out int number))
                return Enum.GetName(_enumType, number) ?? val;
            return val;
        }
    }
}
