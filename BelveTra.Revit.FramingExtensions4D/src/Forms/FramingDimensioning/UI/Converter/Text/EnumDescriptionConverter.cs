/*
 * Displays an enum value as the text of the DescriptionAttribute on its field, and falls back to
 * the value's name when the field has none.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Converter.Text
{
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var info = value.GetType().GetField(value.ToString());

                var attributes = (DescriptionAttribute[])info.GetCustomAttributes(typeof(DescriptionAttribute), false);
                return (attributes != null && attributes.Length > 0) ? attributes[0].Description : value.ToString();
            }
            catch
            {
                // Reached for null, where GetType throws, or when no field matches the name, as
                // for a combined flags value like "A, B". The original object comes back
                // unchanged, not as a string.
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
