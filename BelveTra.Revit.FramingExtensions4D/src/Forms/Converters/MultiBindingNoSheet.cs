/*
 * Filters the enumeration members offered for an assembly view type. values[0] must be an array of
 * EnumerationMember, and values[1], when present and a RevitAssemblyViewType, drives the
 * filtering; the result is a new array. If anything fails, such as values[0] being of another type
 * or a member Value that cannot be cast to RevitAssemblyViewType, the exception is swallowed and
 * values[0] is returned unchanged.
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
    public class MultiBindingNoSheet : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var array = values[0] as MultilangEnumerationExtension.EnumerationMember[];
                var el = array.ToList();
                if (values.Length > 1)
                {
                    if (values[1] is RevitAssemblyViewType)
                    {
                        var item = (RevitAssemblyViewType)values[1];
                        // The Sheet entry stays only while the current value is Sheet. For
                        // example, a current value of Legend removes Sheet, while a current value
                        // of Sheet keeps it; schedule types go in both cases.
                        if (item != RevitAssemblyViewType.Sheet)
                        {
                            el.RemoveAll(x => (RevitAssemblyViewType)x.Value == RevitAssemblyViewType.Sheet);
                        }
                        el.RemoveAll(x => AssemblyViewTypeUtiltes.IsSchedule((RevitAssemblyViewType)x.Value));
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
