using System;
using System.Globalization;
using System.Windows.Data;

namespace BelveTra.Revit.WPFStyles.Converters
{
    /// <summary>
    /// Binds an enum to radio buttons: true where the value's name matches the parameter; a
    /// checked button writes the parameter's member back, an unchecked one leaves the source.
    /// </summary>
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            return value.ToString().Equals(parameter.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isChecked && isChecked && parameter != null)
            {
                return Enum.Parse(targetType, parameter.ToString(), true);
            }

            return Binding.DoNothing;
        }
    }
}
