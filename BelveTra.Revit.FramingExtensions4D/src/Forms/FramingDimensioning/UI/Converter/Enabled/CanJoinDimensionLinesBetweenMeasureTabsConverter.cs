/*
 * Markup-extension converter that enables joining dimension lines unless the MeasureDetails view
 * type is Vertical, and enables it when the value is null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Converter.Enabled;

public class CanJoinDimensionLinesBetweenMeasureTabsConverter : MarkupExtension, IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The cast throws for a value that is not MeasureDetails, while null passes and gives
        // true.
        var measureDetails = (MeasureDetails) value;

        if (measureDetails is not null)
        {
            return measureDetails.ViewType != ElementViewType.Vertical;
        }
        else
        {
            return true;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
