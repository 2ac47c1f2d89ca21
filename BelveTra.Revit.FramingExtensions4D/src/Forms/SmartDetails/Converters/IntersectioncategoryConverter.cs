/*
 * Passes values through unchanged in both directions, so a binding that uses it behaves as if no
 * converter were set.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters
{
    public class IntersectioncategoryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
