/*
 * Narrows an array of EnumerationMember in values[0] to the schedule view types, as judged by
 * AssemblyViewTypeUtiltes.IsSchedule, and returns a new array. If anything fails along the way,
 * values[0] is returned as it came.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class MultiBindingSchedulesOnly : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var array = values[0] as MultilangEnumerationExtension.EnumerationMember[];
                var el = array.ToList();
                if (values.Length > 1)
                {
                    // Only the presence of a RevitAssemblyViewType in values[1] matters, not its
                    // value. Without it, the full member list is returned, copied to a new array.
                    if (values[1] is RevitAssemblyViewType)
                    {
                        el.RemoveAll(x => !AssemblyViewTypeUtiltes.IsSchedule((RevitAssemblyViewType)x.Value));
                    }
                }

                return el.ToArray();
            }
            catch
            {
            }
            return values?.FirstOrDefault();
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
