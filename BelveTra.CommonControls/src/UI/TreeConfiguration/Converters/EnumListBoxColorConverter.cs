/*
 * Maps a CustomTabControlHeaderColor state to a list box item brush, matching the enum by name the
 * way the other converters here do. The starting brush is the same green used for Ready. Because
 * of this, non-enum values, parse failures and unhandled states such as NewItem all look Ready. It
 * doubles as its own markup extension for inline XAML use.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;

namespace BelveTra.CommonControls.UI.TreeConfiguration.Converters
{
    public class EnumListBoxColorConverter : MarkupExtension, IValueConverter
    {
        public EnumListBoxColorConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush result = new SolidColorBrush(
                Color.FromArgb(255, 62, 222, 33));

            // GetType is inside the try, so a null value is caught and returns the default green
            // instead of failing the binding.
            try
            {
                if (value.GetType().IsEnum)
                {
                    CustomTabControlHeaderColor state = (CustomTabControlHeaderColor)Enum.Parse(
                        typeof(CustomTabControlHeaderColor), value.ToString());

                    switch (state)
                    {
                        case CustomTabControlHeaderColor.Ready:

                            result = new SolidColorBrush(
                                Color.FromArgb(255, 62, 222, 33));

                            break;

                        case CustomTabControlHeaderColor.Empty:

                            result = new SolidColorBrush(
                                Color.FromArgb(255, 255, 91, 91));

                            break;

                        // Set uses the same ARGB (255,200,0) as the header converter, so list
                        // entries and tab headers stay in step for this state.
                        case CustomTabControlHeaderColor.Set:

                            result = new SolidColorBrush(
                                Color.FromArgb(255, 255, 200, 0));

                            break;
                    }
                }
            }
            catch
            {
                return result;
            }

            return result;
        }

        /// <summary>
        /// This converter is for one-way bindings only.
        /// </summary>
        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {

            throw new NotImplementedException();
        }

        public override object ProvideValue(
            IServiceProvider serviceProvider)
        {

            return this;
        }
    }
}
