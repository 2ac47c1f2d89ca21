/*
 * Turns a bound flag into a bool that is false only for a boolean false; null and true both yield
 * true, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.Converters
{
    public class CustomJoinCountToPositionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null value that is not a bool throws InvalidCastException here, since there
            // is no try block.
            if (value != null && !(bool) value)
                return false;

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
