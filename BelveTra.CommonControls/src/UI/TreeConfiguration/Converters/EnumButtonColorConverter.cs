/*
 * Turns a CustomTabControlHeaderColor state into a one-way brush for a button or tab background.
 * The value is matched by name; Ready and Empty get their own brushes, and other states, non-enum
 * values or failed parses keep the starting pale yellow brush. Because ProvideValue returns the
 * instance, it can be written inline in XAML without a resource entry.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;

namespace BelveTra.CommonControls.UI.TreeConfiguration.Converters
{
    public class EnumButtonColorConverter : MarkupExtension, IValueConverter
    {
        public EnumButtonColorConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Изначальный цвет (для кнопок)
            SolidColorBrush buttonTabColorBrush = new SolidColorBrush(
                Color.FromArgb(255, 255, 255, 128));

            // Any enum type passes this check. Enum.Parse matches on the member's name, so another
            // enum's member named Empty also gets the Empty brush. A name with no match throws,
            // which the catch below handles.
            if (value.GetType().IsEnum)
            {
                try
                {
                    CustomTabControlHeaderColor state = (CustomTabControlHeaderColor)Enum.Parse(
                        typeof(CustomTabControlHeaderColor), value.ToString());

                    switch (state)
                    {
                        case CustomTabControlHeaderColor.Ready:

                            // FromRgb copies only the RGB channels of System.Drawing's LightGreen
                            // and sets alpha to 255, giving an opaque WPF color.
                            System.Windows.Media.Color lightGreen = Color.FromRgb(
                                System.Drawing.Color.LightGreen.R,
                                System.Drawing.Color.LightGreen.G,
                                System.Drawing.Color.LightGreen.B);

                            buttonTabColorBrush = new SolidColorBrush(lightGreen);
                            break;

                        case CustomTabControlHeaderColor.Empty:
                            buttonTabColorBrush = new SolidColorBrush(
                                Color.FromArgb(255, 255, 115, 115));
                            break;

                        // States without a case of their own, such as Set and NewItem, keep the
                        // starting brush.
                        default:
                            return buttonTabColorBrush;
                    }
                }
                catch
                {
                    return buttonTabColorBrush;
                }
            }

            return buttonTabColorBrush;
        }

        /// <summary>
        /// The conversion is one way only, so a binding that writes back through this converter
        /// hits this exception.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
