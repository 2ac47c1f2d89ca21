/*
 * Keeps, from the List of ElementAndIdAndName in values[0], only single-category schedules (those
 * whose schedule definition is bound to a category) plus entries with no element. With one value
 * or fewer, or on any failure, values[0] is returned as given, still a List rather than an array.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class MultiScheduleSinglTemplates : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values.Length > 1)
                {
                    var el = ((List<ElementAndIdAndName>)values[0]).ToList();
                    var el2 = values[1].ToString();
                    // Removal happens when CategoryId is InvalidElementId, which marks a
                    // multi-category schedule. Entries whose Elem is null always survive.
                    el.RemoveAll(x => (x.Elem != null) && (x.Elem as Autodesk.Revit.DB.ViewSchedule).Definition.CategoryId == Autodesk.Revit.DB.ElementId.InvalidElementId);
                    
                    return el.ToArray();
                }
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
