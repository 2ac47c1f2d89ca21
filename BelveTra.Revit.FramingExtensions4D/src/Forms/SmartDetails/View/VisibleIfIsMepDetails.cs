/*
 * XAML converter that ignores the bound value and shows an element only while
 * SmartDetailsGlobalSettings.SmartDetailsToolType.IsMepHanges() is true. ProvideValue returns the
 * same instance, so it can be written inline as a markup extension.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View {
    public class VisibleIfIsMepDetails : MarkupExtension, IValueConverter {
        public VisibleIfIsMepDetails() { }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if(SmartDetailsGlobalSettings.SmartDetailsToolType.IsMepHanges()) {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Unboxes directly, so a value that is not a Visibility throws InvalidCastException;
            // Visible maps to true, while Hidden and Collapsed map to false.
            Visibility visibility = (Visibility)value;
            if(visibility == Visibility.Visible) {
                return true;
            }
            else {
                return false;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;
        }
    }
}
