/*
 * Maps true to Visible and false to Collapsed, and back: only Visible converts back to true.
 */
using System;

using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.WPFStyles.Converters.tmp
{
    public class BoolToVisibleOrHidden : MarkupExtension, IValueConverter
    {
        public BoolToVisibleOrHidden()
        { }


        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool, so null or any other type makes this cast throw.
            bool b = (bool)value;
            if (b)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both Hidden and Collapsed convert back to false.
            Visibility visibility = (Visibility)value;
            if (visibility == Visibility.Visible)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        #endregion
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

    }
}
