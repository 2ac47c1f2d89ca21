/*
 * Two-way converter, also usable as a markup extension, that turns a double flag into a boolean
 * (true when IsDoublesEqual finds it equal to 1) and turns booleans back into 1 or 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters;

public class ToBooleanFromDoubleConverter : MarkupExtension, IValueConverter
{
    public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // Null, UnsetValue and non-double values give false, the last because unboxing throws.
            // For example, 1.0 gives true and 0.0 gives false.
            if (value is not null && !(value == DependencyProperty.UnsetValue))
            {
                var newValue = (double) value;
                return newValue.IsDoublesEqual(1);
            }
        }
        catch
        {
            //null
        }

        return false;
    }

    // ReSharper disable once RedundantAssignment
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        double valueReturn = 0;

        try
        {
            // Parsing the value's text accepts both boxed booleans and "True"/"False" strings.
            // Unparsable text gives 0, and a null value throws and also gives 0.
            var stringValue = value.ToString();

            if (bool.TryParse(stringValue, out var convertResult))
            {
              valueReturn = convertResult
                    ? 1
                    : 0;
            }

            return valueReturn;
        }
        catch
        {
            //null
        }

        return 0;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
