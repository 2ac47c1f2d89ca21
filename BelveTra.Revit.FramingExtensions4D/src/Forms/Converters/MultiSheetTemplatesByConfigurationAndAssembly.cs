/*
 * Builds the sheet choices for an assembly view setup from a List of ElementAndIdAndName in
 * values[0], and acts only when values[1] is RevitAssemblyViewType.Sheet. Filtering runs in stages
 * on a copied list: keep sheets, then match each entry's AditionalData against the string in
 * values[2], then use the config items in values[3] to narrow to the assembly that owns the main
 * sheet's template. For any other view type, for one value or fewer, or on a failure outside the
 * inner catches, values[0] is returned unchanged.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class MultiSheetTemplatesByConfigurationAndAssembly : MarkupExtension, IMultiValueConverter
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
                        var item = (RevitAssemblyViewType)values[1];
                        if (item == RevitAssemblyViewType.Sheet)
                        {
                            // Entries whose Elem is null are kept at this stage and at every later
                            // one.
                            el.RemoveAll(x => (x.Elem != null) && !(x.Elem is Autodesk.Revit.DB.ViewSheet));
                            if (values[2] is string)
                            {
                                // Entries with an invalid ElementID or no AditionalData pass
                                // through, and the rest must equal values[2]. With fewer than
                                // three values, indexing values[2] throws and the outer catch
                                // returns values[0].
                                el.RemoveAll(x => x.ElementID != Autodesk.Revit.DB.ElementId.InvalidElementId && x.AditionalData != null && x.AditionalData != values[2].ToString());
                            }

                            if (values[3] != null)
                            {
                                try
                                {
                                    var configitems = values[3] as ObservableCollection<AssemblyViewConfigItem>;
                                    if (configitems != null)
                                    {
                                        var availItems = configitems.Where(x => x is AssemblyViewSheetConfigItem && x.IsCreateViewOrCreateFreeView(WorkshopViewType.AssemblyView));
                                        // No assembly narrowing happens when exactly one sheet
                                        // config item creates a view, or when no sheet config item
                                        // carries a valid view template. In those cases the list
                                        // filtered so far is returned.
                                        if (availItems.Count() == 1 || configitems.Where(x => x is AssemblyViewSheetConfigItem && x.ViewTemplate != null && x.ViewTemplate.ViewTemplateId != Autodesk.Revit.DB.ElementId.InvalidElementId).Count() == 0)
                                        {
                                            return el.ToArray();
                                        }
                                        try
                                        {
                                            AssemblyViewConfigItem mainSheetItem = configitems.First(x => x.AssemblieViewType == RevitAssemblyViewType.Sheet && x.IsCreateViewOrCreateFreeView(WorkshopViewType.AssemblyView) && x.ViewTemplate != null && x.ViewTemplate.ViewTemplateId != Autodesk.Revit.DB.ElementId.InvalidElementId);
                                            if (mainSheetItem != null)
                                            {
                                                // The main sheet's template is resolved in its
                                                // document and matched by Id against the list to
                                                // read that entry's AssemblyName. If no config item
                                                // or list entry matches, First throws and the inner
                                                // catch keeps the list as filtered so far.
                                                string assemblyName = el.First(x => x.Elem != null && x.Elem.Id == mainSheetItem.ViewTemplate.GetViewTemplate(mainSheetItem.ViewTemplate._doc).Id).AssemblyName;
                                                // For example, if the matched entry's AssemblyName
                                                // is "A", entries named "B" are dropped, while
                                                // entries with no AssemblyName or an invalid
                                                // ElementID stay.
                                                el.RemoveAll(x => x.ElementID != Autodesk.Revit.DB.ElementId.InvalidElementId && x.AssemblyName != null && x.AssemblyName != assemblyName);

                                            }

                                        }
                                        catch
                                        {
                                        }
                                    }

                                }
                                catch
                                {

                                }
                            }



                            return el.ToArray();
                        }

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
