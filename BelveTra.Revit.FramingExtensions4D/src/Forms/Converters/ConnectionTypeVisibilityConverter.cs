/*
 * Produces a boolean for connection-related bindings. The multi-value path combines the connection
 * type and direction, while the single-value path checks the type alone. Both reverse conversions
 * throw, so bindings that use this converter must be one-way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class ConnectionTypeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns false while any binding source is still unresolved, before the casts below
            // can fail on UnsetValue.
            if (values.Any(v => v == DependencyProperty.UnsetValue))
                return false;

            var connectionType = (ConnectionType) values[0];
            var connectionDirection = (ConnectionDirection) values[1];

            // Every non-horizontal type gives true. The two horizontal types defer to the
            // direction, so Horizontal with a direction for which IsAnyLTConnection holds gives
            // true.
            if (connectionType != ConnectionType.Horizontal &&
                connectionType != ConnectionType.HorizontalRealIntersection)
                return true;

            return connectionDirection.IsAnyLTConnection();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The cast throws for anything that is not a ConnectionType.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var connectionType = (ConnectionType)value;
            return !connectionType.IsHorizontal();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
