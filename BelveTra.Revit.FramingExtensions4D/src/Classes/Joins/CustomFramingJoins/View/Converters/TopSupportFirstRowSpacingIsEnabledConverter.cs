/*
 * Decides whether the first-row spacing input is enabled: it returns false only when values[0] is
 * the integer 0 and values[1] is a join identity that is a top support, and true otherwise.
 * values[2] must be non-null to reach the check but is not read further. A null entry, a boxed
 * non-int first value whose cast throws, or a too-short array all fall back to true.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.Converters
{
    public class TopSupportFirstRowSpacingIsEnabledConverter : System.Windows.Markup.MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] != null && values[1] != null && values[2] != null)
                {
                    var i = (int) values[0];

                    if (i == 0)
                    {
                        if (values[1] is CustomJoinTypeIdentity i1)
                        {
                            return !i1.IsTopSupport();
                        }
                    }
                }
            }
            catch
            {
                return true;
            }

            return true;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException("Not implemented");
        }
        
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
