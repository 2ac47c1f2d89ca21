/*
 * Filters the List of ElementAndIdAndName in values[0] down to the templates or views that fit the
 * assembly view type in values[1], and returns a new array. Schedule types keep schedules, split
 * by template versus instance and by single versus multi category. Legend keeps legends, Sheet
 * keeps sheets (optionally matched on AditionalData against values[2]), and any other type drops
 * schedules, sheets and legends. Entries with a null Elem are kept in every branch. When values[1]
 * is not a view type, when there is one value or fewer, or on a failure, values[0] is returned as
 * given.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Schedule;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class MultiViewTemplates : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values.Length > 1)
                {
                    var el = ((List<ElementAndIdAndName>)values[0]).ToList();
                    if (values[1] is RevitAssemblyViewType)
                    {
                        var viewType = (RevitAssemblyViewType)values[1];
                        if (AssemblyViewTypeUtiltes.IsSchedule(viewType))
                        {
                            el.RemoveAll(x => x.Elem != null && !(x.Elem is Autodesk.Revit.DB.ViewSchedule));

                            // Instance mode is the default. values[3] can switch to a template
                            // mode only while the static
                            // ScheduleTemplateSetterFactory.UseScheduleViewTemplatesForOtherTools
                            // flag is set and at least four values are bound.
                            ScheduleViewTemplateType instanceOrSingleOrMulti = ScheduleViewTemplateType.ScheduleInstance;
                            if (ScheduleTemplateSetterFactory.UseScheduleViewTemplatesForOtherTools)
                            {
                                if (values.Length > 3 && values[3] is ScheduleViewTemplateType)
                                {
                                    instanceOrSingleOrMulti = (ScheduleViewTemplateType)values[3];
                                }
                            }
                            
                            // Instance mode drops view templates so only actual schedules remain;
                            // any other mode drops the non-templates instead.
                            if (instanceOrSingleOrMulti == ScheduleViewTemplateType.ScheduleInstance)
                            {
                                el.RemoveAll(x => (x.Elem != null) && (x.Elem as Autodesk.Revit.DB.View)?.IsTemplate == true);
                            }
                            else
                            {
                                el.RemoveAll(x => (x.Elem != null) && (x.Elem as Autodesk.Revit.DB.View)?.IsTemplate == false);
                            }

                            // A single-category schedule type keeps schedules whose definition has
                            // a category. Every other schedule type keeps those whose CategoryId
                            // is InvalidElementId.
                            if (viewType == RevitAssemblyViewType.SingleCategorySchedule)
                            {
                                el.RemoveAll(x => (x.Elem != null) && (x.Elem as Autodesk.Revit.DB.ViewSchedule).Definition.CategoryId == Autodesk.Revit.DB.ElementId.InvalidElementId);
                            }
                            else
                            {
                                el.RemoveAll(x => (x.Elem != null) && (x.Elem as Autodesk.Revit.DB.ViewSchedule).Definition.CategoryId != Autodesk.Revit.DB.ElementId.InvalidElementId);
                            }

                            return el.ToArray();
                        }
                        else if (viewType == RevitAssemblyViewType.Legend)
                        {
                            el.RemoveAll(x => (x.Elem != null) && (x.Elem as Autodesk.Revit.DB.View).ViewType != Autodesk.Revit.DB.ViewType.Legend);
                            return el.ToArray();
                        }
                        else if (viewType == RevitAssemblyViewType.Sheet)
                        {
                            el.RemoveAll(x => (x.Elem != null) && !(x.Elem is Autodesk.Revit.DB.ViewSheet));
                            // Entries with an invalid ElementID or null AditionalData always pass,
                            // and if values[2] is not a string no matching is done. With only two
                            // values, reading values[2] throws and the catch returns values[0].
                            if (values[2] is string)
                            {
                                el.RemoveAll(x => x.ElementID != Autodesk.Revit.DB.ElementId.InvalidElementId && x.AditionalData != null && x.AditionalData != values[2].ToString());
                                return el.ToArray();
                            }
                            return el.ToArray();
                        }
                        // Reached for view types that are neither schedules, Legend nor Sheet.
                        // Such a type gets every view that is not a schedule, sheet or legend.
                        el.RemoveAll(x => (x.Elem != null) && ((x.Elem is Autodesk.Revit.DB.ViewSchedule) || (x.Elem is Autodesk.Revit.DB.ViewSheet) || (x.Elem as Autodesk.Revit.DB.View).ViewType == Autodesk.Revit.DB.ViewType.Legend));
                        return el.ToArray();
                    }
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
