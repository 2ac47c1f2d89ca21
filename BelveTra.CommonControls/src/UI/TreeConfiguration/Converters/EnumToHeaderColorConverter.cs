/*
 * Picks the text brush for a tab header from a CustomTabControlHeaderColor state. The value's name
 * is parsed into that enum, and each of Ready, Empty, Set and NewItem gets its own color. Anything
 * else keeps black, whether it is a null or non-enum value or a name that fails to parse. It is
 * usable inline in XAML because ProvideValue hands back the instance itself.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;

namespace BelveTra.CommonControls.UI.TreeConfiguration.Converters
{
    public class EnumToHeaderColorConverter : MarkupExtension, IValueConverter
    {
        public EnumToHeaderColorConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush headerTextColor = new SolidColorBrush(
                Color.FromArgb(255, 0, 0, 0));

            try
            {
                // Parsing goes through ToString, so an enum of another type whose member is named
                // Set still gets the Set color. A null value throws at GetType inside the try and
                // ends with black.
                if (value.GetType().IsEnum)
                {
                    CustomTabControlHeaderColor state = (CustomTabControlHeaderColor)Enum.Parse(
                        typeof(CustomTabControlHeaderColor), value.ToString());

                    switch (state)
                    {
                        case CustomTabControlHeaderColor.Ready:
                            headerTextColor = new SolidColorBrush(Colors.ForestGreen);
                            break;

                        case CustomTabControlHeaderColor.Empty:
                            // Empty uses ARGB (255,255,91,91), the same red the list box converter
                            // uses.
                            headerTextColor = new SolidColorBrush(
                                Color.FromArgb(255, 255, 91, 91));
                            break;

                        case CustomTabControlHeaderColor.Set:
                            headerTextColor = new SolidColorBrush(
                                Color.FromArgb(255, 255, 200, 0));
                            break;

                        // NewItem is handled only in this converter; the button and list box
                        // converters fall back to their defaults for it.
                        case CustomTabControlHeaderColor.NewItem:
                            headerTextColor = new SolidColorBrush(
                                Color.FromRgb(0, 0, 255));
                            break;
                    }
                }
            }
            catch
            {
                return headerTextColor;
            }

            return headerTextColor;
        }

        /// <summary>
        /// A binding that tries to write back through this converter will throw.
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
