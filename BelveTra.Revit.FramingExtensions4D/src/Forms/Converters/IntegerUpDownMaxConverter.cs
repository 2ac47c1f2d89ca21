/*
 * Reads an integer maximum from a semicolon-separated settings string such as
 * "minimum0;maximum50", defaulting to 999 when there is no value or no matching segment.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    [ValueConversion(typeof(string), typeof(int))]
    public class IntegerUpDownMaxConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var maximum = 999;

            try
            {
                if (value != null)
                {
                    // Takes the first segment whose lowercased text starts with "maximum", for
                    // example "maximum50" from "minimum0;maximum50". Any later matching segments
                    // are ignored.
                    var maxString = value.ToString().Split(';')
                        .FirstOrDefault(x => x.ToLower().StartsWith("maximum"));

                    if (!string.IsNullOrWhiteSpace(maxString))
                    {
                        // Removing the prefix leaves the number, so "maximum50" becomes "50".
                        // TryParse sets maximum to 0 when parsing fails, so "maximumx" gives 0,
                        // not 999.
                        int.TryParse(maxString.Replace("maximum", ""), out maximum);
                    }
                }
            }
            catch
            {
                // Ignored
            }

            return maximum;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
