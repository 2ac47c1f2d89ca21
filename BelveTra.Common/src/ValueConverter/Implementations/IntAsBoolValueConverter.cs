/*
 * Reads a value's text as an integer and maps exactly 1 to true; any other number, non-numeric
 * text, blank text or null gives false.
 */
using BelveTra.Common.ValueConverter.Interfaces;
using System;

namespace BelveTra.Common.ValueConverter.Implementations
{
    public class IntAsBoolValueConverter : IValueConverter<object, object>
    {
        public object Convert(object val, bool appendUnitSymbol = true)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(val?.ToString()))
                {
                    int number = 0;
                    if ((int.TryParse(val.ToString(), out number)))
                    {
                        // Example: "1" gives true, while "2" or "0" give false. " 1" also gives
                        // true, because int.TryParse accepts surrounding whitespace.
                        return number == 1? true : false;
                    }
                }
            }
            catch
            { }
            return false;
        }
    }
}
