/*
 * Decides whether a connection-direction control is enabled from the bound location and connection
 * type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters
{
    public class IsEnabledConnectionDirectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset binding disables the control before the casts below can fail.
            if (values.Any(v => v == DependencyProperty.UnsetValue))
            {
                return false;
            }
            // Values must arrive in the order direction, location, connection type; a value of
            // another type throws InvalidCastException.
            var connectionDirection = (ConnectionDirection)values[0];
            var location = (Location)values[1];
            var connectionType = (ConnectionType)values[2];

            if (location == Location.End || location == Location.Start || location == Location.StartAndEnd)
            {
                return true;
            }

            // Only locations other than Start, End and StartAndEnd reach this point, and among
            // them a horizontal connection is disabled.
            if (connectionType == ConnectionType.Horizontal)
            {
                return false;
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
