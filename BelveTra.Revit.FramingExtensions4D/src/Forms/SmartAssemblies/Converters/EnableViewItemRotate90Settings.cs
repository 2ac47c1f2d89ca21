/*
 * Multi-binding converter that enables the rotate-by-90 settings. It returns true only when
 * values[0] is true and values[1] parses as ViewSectionRotation.None. Editing off or any other
 * rotation gives false. If the conversion throws, for example when values[0] is not a bool or
 * values[1] is null, it returns true.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Converters;

public class EnableViewItemRotate90Settings : MarkupExtension, IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            var allowEdit = (bool)values[0];

            if (allowEdit)
            {
                // Parsing the ToString text accepts either an enum value or its name as the second
                // binding.
                if (Enum.TryParse(values[1].ToString(),
                        out ViewSectionRotation rotation))
                {
                    return rotation == ViewSectionRotation.None;
                }
            }

            return false;
        }
        catch
        {
        }

        return true;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException("BooleanAndConverter is a OneWay converter.");
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
