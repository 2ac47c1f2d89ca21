/*
 * Maps a bound bool to WPF Visibility for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Converter.Visible
{
    /// <summary>
    /// true shows the element, anything else collapses it.
    /// </summary>
    public class BoolToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed rather than Hidden, so a hidden element also gives up its layout space.
            return value is bool visible && visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so the converter fits OneWay bindings only.
            throw new NotSupportedException();
        }
    }
}
