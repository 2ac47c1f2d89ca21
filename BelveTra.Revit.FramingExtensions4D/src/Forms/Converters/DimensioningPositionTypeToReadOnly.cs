/*
 * Multi-value converter, also usable as a markup extension, that returns true (read-only) unless
 * the second bound value is a FrameDimensionConfigItem of type Vertical. Only values[1] is read,
 * so the first bound value never affects the result.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class DimensioningPositionTypeToReadOnly : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Starts as read-only, so a null second value or one of another type keeps the
                // field locked.
                var readOnly = true;

                if (readOnly)
                {
                    if (values[1] is FrameDimensionConfigItem frameDimensionConfigItem)
                    {
                        readOnly = frameDimensionConfigItem.FrameDimensioningType != FrameDimensionType.Vertical;
                    }
                }

                return readOnly;
            }
            catch
            {
                // Ignored
            }

            // Reached when indexing throws, for example with fewer than two values, and the field
            // then stays read-only.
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
