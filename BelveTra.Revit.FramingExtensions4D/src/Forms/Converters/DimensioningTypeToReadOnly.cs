/*
 * Multi-value converter, also usable as a markup extension, that decides from the
 * FrameDimensionConfigItem in the second bound value whether a field is read-only. Only the Studs
 * and AdditionalStuds types lock the field.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class DimensioningTypeToReadOnly : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var readOnly = true;

                if (readOnly)
                {
                    // A null or differently typed values[1] keeps the default true. A config item
                    // of any other type, such as Vertical, gives false.
                    if (values[1] is FrameDimensionConfigItem frameDimensionConfigItem)
                    {
                        readOnly = frameDimensionConfigItem.FrameDimensioningType == FrameDimensionType.Studs ||
                                   frameDimensionConfigItem.FrameDimensioningType == FrameDimensionType.AdditionalStuds;
                    }
                }

                return readOnly;
            }
            catch
            {
                // Ignored
            }

            // Fallback when the values array is null or too short, which keeps the field
            // read-only.
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not implemented");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
