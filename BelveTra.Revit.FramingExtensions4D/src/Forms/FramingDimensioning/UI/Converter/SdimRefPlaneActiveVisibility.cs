/*
 * Shows an element only while the bound measure side is the SDim reference planes option. Any
 * other side, a null value or a value of another type collapses it, so it takes no layout space.
 * The parameter and culture are ignored.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Converter
{
    public class SdimRefPlaneActiveVisibility : IValueConverter
    {
        public SdimRefPlaneActiveVisibility() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is MeasureSide side 
                    && side == MeasureSide.SDimReferencePlanes) return Visibility.Visible;
            }
            catch { }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
