/*
 * Reads an integer minimum from a semicolon-separated settings string, for example 5 from
 * "minimum5;maximum20", defaulting to 0 when there is no value or no matching segment.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    [ValueConversion(typeof(string), typeof(int))]
    public class IntegerUpDownMinConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var minimum = 0;

            try
            {
                if (value != null)
                {
                    // Takes the first segment whose lowercased text starts with "minimum". Any
                    // later matching segments are ignored.
                    var maxString = value.ToString().Split(';')
                        .FirstOrDefault(x => x.ToLower().StartsWith("minimum"));

                    if (!string.IsNullOrWhiteSpace(maxString))
                    {
                        // Removing the prefix turns "minimum5" into "5". A failed parse makes
                        // TryParse set minimum to 0, which equals the default.
                        int.TryParse(maxString.Replace("minimum", ""), out minimum);
                    }
                }
            }
            catch
            {
                // Ignored
            }

            return minimum;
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
