/*
 * Defines the resource dictionary behind the tab templates, with a nested multi-value converter
 * that filters a list of elements by category for bindings. The converter expects values[0] to be
 * a List<ElementAndIdAndName>. It takes the category filter from values[1], or from values[2] when
 * values[1] is not an ElementId. Convert itself catches every exception and returns values[0]
 * unchanged, so a bad binding shows the unfiltered list.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View
{
    /// <summary>
    /// Interaction logic for TabTemplates.xaml
    /// </summary>
    public class TabTemplates : ResourceDictionary
    {
        public TabTemplates()
        {
        }


        /// <summary>
        /// ProvideValue returns the instance itself, so the converter can be declared inline in a
        /// XAML MultiBinding without a separate resource.
        /// </summary>
        public class MultiBindingCategories2 : System.Windows.Markup.MarkupExtension, IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                object result;

                try
                {
                    // Example: values = [a list of 5 items, category id C], where 3 items are in
                    // C, 1 has a null Elem and 1 is in another category. The result is an array of
                    // 4, because items with no element are kept. Filtering works on a copy, so the
                    // bound list is not modified.
                    if (values.Length > 1)
                    {
                        if (values[1] is ElementId)
                        {
                            List<ElementAndIdAndName> items = ((List<ElementAndIdAndName>)values[0]).ToList();
                            ElementId FilterCatId = (ElementId)values[1];

                            // InvalidElementId means no filter, so the original list object is
                            // returned rather than an array copy; consumers may receive either
                            // type.
                            if (FilterCatId != ElementId.InvalidElementId)
                            {
                                items.RemoveAll(x => x.Elem != null && x.Elem.Category.Id != FilterCatId);
                                result = items.ToArray();
                            }
                            else
                            {
                                result = values[0];
                            }

                        }
                        else if (values[2] is ElementId)
                        {
                            List<ElementAndIdAndName> items = ((List<ElementAndIdAndName>)values[0]).ToList();

                            ElementId FilterCatId = (ElementId)values[2];
                            if (FilterCatId != ElementId.InvalidElementId)
                            {
                                items.RemoveAll(x => x.Elem != null && x.Elem.Category.Id != FilterCatId);
                                result = items.ToArray();
                            }
                            else
                            {
                                result = values[0];
                            }
                        }
                        else
                        {
                            result = values[0];
                        }
                    }
                    else
                    {
                        result = values[0];
                    }
                }
                catch
                {
                    // Catches invalid casts and index errors alike, for example values[2] being
                    // read when only two values are bound and values[1] is not an ElementId; the
                    // unfiltered list is returned.
                    result = values[0];
                }

                return result;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                // One-way converter: writing back to the binding sources is not supported.
                throw new NotSupportedException("Not implemented");
            }

            public override object ProvideValue(IServiceProvider serviceProvider)
            {
                return this;
            }
        }
    }
}
