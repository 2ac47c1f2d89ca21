using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : MarkupExtension, IValueConverter
    {
        public InverseBooleanConverter() { }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // When the target is a string, the value is parsed as a bool. The result is still a
            // boxed bool.
            if (targetType == typeof (string))
            {
                value = bool.Parse((string) value);
            }
                
            // Throws when the value is not a bool, including null.
            return !((bool) value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        // MarkupExtension resolves to itself when used in as markup extension for XAML returning the class instance itself as the provided value.
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }
}
