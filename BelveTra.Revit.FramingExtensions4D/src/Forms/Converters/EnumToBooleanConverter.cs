/*
 * Returns true when the bound enum value equals the converter parameter, and writes the parameter
 * back when set to true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters;

public class EnumToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object param, CultureInfo culture)
    {
        return value.Equals(param);
    }

    public object ConvertBack(object value, Type targetType, object param, CultureInfo culture)
    {
        // False returns Binding.DoNothing, so only a true value updates the source.
        return (bool)value
            ? param
            : Binding.DoNothing;
    }
}
