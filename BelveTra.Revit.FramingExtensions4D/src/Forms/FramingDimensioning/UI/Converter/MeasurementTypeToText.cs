/*
 * Turns a MeasurementType into a localized caption for display. Because it is also a markup
 * extension, it can be written inline in XAML without declaring a resource.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using Ac.Mui;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Converter
{
    public class MeasurementTypeToText : MarkupExtension, IValueConverter
    {
        public MeasurementTypeToText() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a MeasurementType, including null, is treated as Vertical and
            // gets the vertical caption.
            MeasurementType measurementType = value is MeasurementType ? (MeasurementType)value : MeasurementType.Vertical;

            switch (measurementType)
            {
                case MeasurementType.Horizontal:
                    // Each case passes a resource key together with the English caption for that
                    // measurement type.
                    return Localization.GetString("globalCaptionHorizontalDimensions", "Horizontal Dimensions");

                case MeasurementType.Diagonal:
                    return Localization.GetString("globalCaptionDiagonalDimensions", "Diagonal Dimensions");

                case MeasurementType.DiagonalAcross:
                    return Localization.GetString("globalCaptionDiagonalAcrossDimensions", "Diagonal Across Dimensions");

                case MeasurementType.TotalDiagonal:
                    return Localization.GetString("globalCaptionTotalDiagonalDimension", "Total Diagonal Dimension");

                // Vertical and any enum value without its own case end here.
                default:
                    return Localization.GetString("globalCaptionVerticalDimensions", "Vertical Dimensions");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // Returning the instance itself lets the XAML parser use this object directly as the
            // converter.
            return this;
        }
    }
}
