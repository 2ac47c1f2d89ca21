/*
 * Filters the category choices offered for a detail rule against the selected host category and
 * returns them sorted. It receives the full member array, the selected category's name and,
 * optionally, the rule object. Category names from ConfigurationsGroupingByCategory and
 * SmartDetailSupportedCategories decide which members are hidden. Two removal lists are built, one
 * matched against each member's Description and one against its Value, and both are applied before
 * sorting. Any failure falls back to the unchanged array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using Autodesk.Revit.DB;
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters
{
    public class DetailCategoriesConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Needs at least the member array and the selected category; with fewer values the
                // input array is returned unchanged.
                if (values.Length > 1)
                {
                    var enumValues = values[0] as MultilangEnumerationExtension.EnumerationMember[];
                    var selectedCat = values[1].ToString();
                    if (!string.IsNullOrWhiteSpace(selectedCat))
                    {
                        List<string> categoryValuesToRemove = new List<string>();
                        // By default the MEP system fitting category names from the grouping
                        // configuration are hidden; this list is matched against member
                        // descriptions, not values.
                        List<string> mepSystemsFittingsCategoriesToRemove = ConfigurationsGroupingByCategory.GetMepSystemsFittingsCategories(true);
                        var fittingCategory = SmartDetailSupportedCategories.GetFittingCategoryFromMepCategory(selectedCat);
                        if (fittingCategory != BuiltInCategory.INVALID)
                        {
                            // The third binding value is optional, and split-rule filtering
                            // applies only when it is a PointBased rule with IsSplitRule set.
                            var isSplitrule = values.Length > 2 && values[2] is PointBased pointBased && pointBased.IsSplitRule;
                            if (isSplitrule)
                            {
                                // For a split rule, every supported host category name is hidden
                                // except the one mapped to the fitting category found for the
                                // selection, so that fitting is the only mapped name left.
                                mepSystemsFittingsCategoriesToRemove = SmartDetailSupportedCategories.HostCategoryToNameMapFull.Values.ToList();
                                mepSystemsFittingsCategoriesToRemove.RemoveAll(x => x == SmartDetailSupportedCategories.HostCategoryToNameMapFull[fittingCategory]);
                                // This replaces the value list rather than extending it, and the
                                // non-MEP and fabrication steps below append to it.
                                categoryValuesToRemove = new List<string>
                                {
                                    SelectCategory.genericmodel.ToString(),
                                    SelectCategory.structuralconnections.ToString(),
                                    SelectCategory.MechanicalEquipment.ToString(),
                                    SelectCategory.ElectricalEquipment.ToString(),
                                    SelectCategory.DuctAccesories.ToString(),
                                    SelectCategory.PipeAccesories.ToString()
                                };
                            }
                        }
                        // Categories that are not MEP drop the equipment, accessory and
                        // fabrication ductwork choices; Contains is used later, so names that
                        // repeat from the split-rule list cause no harm.
                        if (!SmartDetailSupportedCategories.GetBuiltInCategoryFromName(selectedCat).IsMep())
                        {
                            categoryValuesToRemove.Add(SelectCategory.MechanicalEquipment.ToString());
                            categoryValuesToRemove.Add(SelectCategory.ElectricalEquipment.ToString());
                            categoryValuesToRemove.Add(SelectCategory.DuctAccesories.ToString());
                            categoryValuesToRemove.Add(SelectCategory.PipeAccesories.ToString());
                            categoryValuesToRemove.Add(SelectCategory.FabricationDuctwork.ToString());
                        }

                        if (SmartDetailSupportedCategories.GetBuiltInCategoryFromName(selectedCat).IfFabricationParts())
                        {
                            // For fabrication parts, every enum member except Invalid and
                            // FabricationDuctwork is marked, so among the enum values at most
                            // FabricationDuctwork survives, and not even that if the non-MEP step
                            // above added it.
                            foreach (var item in (SelectCategory[])Enum.GetValues(typeof(SelectCategory)))
                            {
                                if (item != SelectCategory.Invalid && item != SelectCategory.FabricationDuctwork)
                                {
                                    categoryValuesToRemove.Add(item.ToString());
                                }
                            }
                        }

                        var filteredValues = enumValues.ToList();
                        // Descriptions are compared as display text against category names, while
                        // the next step compares each member's enum value name.
                        filteredValues.RemoveAll(category => mepSystemsFittingsCategoriesToRemove.Contains(category.Description.ToString()));
                        filteredValues.RemoveAll(x => categoryValuesToRemove.Contains(x.Value.ToString()));
                        filteredValues = filteredValues.OrderBy(x => x.Description).ToList();
                        return filteredValues.ToArray();
                    }
                }
            }
            catch { }
            // Reached when there are fewer than two values, when the selected category text is
            // blank, or when any step above throws.
            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not implemented");
        }

        /// <summary>
        /// Returning the instance lets XAML use the converter directly as a markup extension.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
