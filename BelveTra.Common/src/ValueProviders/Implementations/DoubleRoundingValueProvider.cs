/*
 * Converts any object to a double rounded to a set number of decimal places, by way of its text
 * form; null is read as "0".
 */
namespace BelveTra.Common.ValueProviders.Implementations;

using System;

using BelveTra.Common.ValueProviders.Interfaces;

/// <summary>
/// Rounding providing for double values
/// </summary>
public class DoubleRoundingValueProvider
    : IValueProvider<object, object>
{
    private Int32 _roundOff = 4;


    public DoubleRoundingValueProvider(
        Int32 roundOff)
    {
        _roundOff = roundOff;
    }

    public object Provide(
        object item)
    {
        var textValue = item?.ToString() ?? "0";

        Double result = 0;

        // If parsing fails, TryParse leaves result at 0, so such input returns 0 instead of
        // throwing.
        if (Double.TryParse(textValue, out result))
        {
            result = Math.Round(result, _roundOff);
        }

        return result;
    }
}
