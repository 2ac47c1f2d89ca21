/*
 * Doubles every underscore in a bound string so that WPF access-key handling, which treats a
 * single underscore as a mnemonic marker, shows it literally, and ConvertBack collapses doubled
 * underscores again. For example, "A_B" becomes "A__B" and back. Non-string values give null in
 * both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ShowUnderscoreConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
                return str.Replace("_", "__");
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
                return str.Replace("__", "_");
            return null;
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
