/*
 * Converter and markup extension that yields the member names of an enum as a string array.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    using FramingJoins;

    [MarkupExtensionReturnType(typeof(object[]))]
    public class EnumToListConverter : MarkupExtension, IValueConverter
    {
        public EnumToListConverter() { }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var param = value as Type;
            // The bound value is overwritten here, so whatever is bound, the result is the names
            // of the FrameEndType members.
            param = typeof(FrameEndType);
            if (param != null && param.IsEnum)
            {
                return Enum.GetNames(param);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }
}
