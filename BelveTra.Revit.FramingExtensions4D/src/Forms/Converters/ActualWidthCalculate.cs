/*
 * WPF converter that shrinks a bound width by a fixed 10 units. It can be used directly as a
 * markup extension because ProvideValue returns the same instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class ActualWidthCalculate : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Unboxing works only for a boxed double, so 250.0 becomes 240.0. Null or any
                // other type throws, and the input is then returned unchanged.
                var actualWidthValue = (double) value;
                return actualWidthValue - 10d;
            }
            catch
            {
                // Ignored
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
