/*
 * Converter, also usable as a markup extension, that shows an element only for Studs config items
 * and collapses it for every other dimensioning type. Values that are not a
 * FrameDimensionConfigItem, including null, leave it visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters;

internal class DimensioningTypeToVisibleOrHidden : MarkupExtension, IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            if (value is FrameDimensionConfigItem frameDimensionConfigItem)
            {
                if (frameDimensionConfigItem.FrameDimensioningType == FrameDimensionType.Studs)
                {
                    return Visibility.Visible;
                }

                // Uses Collapsed rather than Hidden, so the element also gives up its layout
                // space.
                return Visibility.Collapsed;
            }
        }
        catch
        {
        }

        return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
