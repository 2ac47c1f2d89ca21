/*
 * The inverse mapping: true gives Collapsed and false gives Visible, and converting back yields
 * false only for Visible.
 */
using System;

using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.WPFStyles.Converters.tmp
{
    public class BoolToVisibleOrHiddenInverse : MarkupExtension, IValueConverter
    {
        public BoolToVisibleOrHiddenInverse()
        { }


        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The input must be a boxed bool, since null or another type makes this cast throw.
            bool b = (bool)value;
            if (b)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden converts back to true, the same as Collapsed.
            Visibility visibility = (Visibility)value;
            if (visibility == Visibility.Visible)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        #endregion
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

    }
}
