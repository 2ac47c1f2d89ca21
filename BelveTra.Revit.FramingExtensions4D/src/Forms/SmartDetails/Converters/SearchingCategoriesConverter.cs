/*
 * Filters a bound list of category entries for a WPF multi-binding. values[0] holds the list,
 * values[1] holds the connection type, and values[2] optionally holds a host category name.
 * Intersection point-based connections keep only the global intersection categories. Other
 * connection types drop the categories built by GetCategoriesToRemove and sort the rest by name.
 * HackRefactor applies the same rules to the global connection category list instead of to bound
 * entries.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters
{
    public class SearchingCategoriesConverter : IMultiValueConverter
    {
        public object Convert(
            object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // This cast runs before any length check. If values[1] is missing or not a
                // ConnectionType, the catch swallows the exception and values[0] is returned
                // unfiltered.
                var connectionType = (ConnectionType)values[1];

                if (values.Length >= 2 && connectionType.IsConnectedByIntersectionPointBased())
                {
                    var source = values[0] as List<ElementIdAndName>;
                    var pointBasedConnectionCategories = SmartDetailsGlobalSettings.GetSmartDetailsIntersectionCategories();
                    // Entries are matched by comparing the integer value of each entry's element
                    // id with the integer value of the enum member.
                    return source.Where(c => pointBasedConnectionCategories.Any(val => (int)val == c.ElementID.IntegerValue)).OrderBy(v => v.Name);
                }

                var bic = BuiltInCategory.INVALID;
                if (values.Length > 2 && values[2] != null)
                {
                    // If the name is absent, bic stays INVALID, and none of the host-specific
                    // branches in GetCategoriesToRemove match.
                    bic = SmartDetailSupportedCategories.GetBuiltInCategoryFromName(values[2].ToString());
                }

                // While any binding is still unresolved, the converter returns an unsorted copy of
                // the list. If values[0] itself is unset, `as` yields null, ToList throws, and the
                // catch returns values[0].
                if (values.Any(v => v == DependencyProperty.UnsetValue))
                {
                    var source = values[0] as List<ElementIdAndName>;
                    return source.ToList();
                }

                var allCategories = (List<ElementIdAndName>)values[0];
                // The direction is fixed to Bottom here, so the LT-connection branch of
                // GetCategoriesToRemove applies only if Bottom counts as one.
                var categoriesToRemove = GetCategoriesToRemove(connectionType, ConnectionDirection.Bottom, bic);
                return allCategories.Where(c => categoriesToRemove.All(val => (int)val != c.ElementID.IntegerValue)).OrderBy(v => v.Name);
            }
            catch { }
            return values[0];
        }

        /// <summary>
        /// Builds the removal list from fixed rules; the list may contain a category more than
        /// once. Windows are removed for every connection type.
        /// </summary>
        private static List<BuiltInCategory> GetCategoriesToRemove(
                ConnectionType connectionType, ConnectionDirection connectionDirection, BuiltInCategory bic = BuiltInCategory.INVALID)
        {
            var list = new List<BuiltInCategory>() { BuiltInCategory.OST_Windows };

            if (connectionType.IsHorizontal())
            {
                list.Add(BuiltInCategory.OST_Roofs);
                list.Add(BuiltInCategory.OST_Floors);

                // For example, a horizontal type with an LT direction removes Windows, Roofs,
                // Floors, pipes, cable trays, ducts and conduits.
                if (connectionDirection.IsAnyLTConnection())
                {
                    list.Add(BuiltInCategory.OST_PipeCurves);
                    list.Add(BuiltInCategory.OST_CableTray);
                    list.Add(BuiltInCategory.OST_DuctCurves);
                    list.Add(BuiltInCategory.OST_Conduit);
                }
            }
            else if (connectionType.IsVertical())
            {
                list.Add(BuiltInCategory.OST_StructuralColumns);
                list.Add(BuiltInCategory.OST_GenericModel);
                list.Add(BuiltInCategory.OST_Walls);
            }

            if (connectionType.IsHorizontalOrVerticalIntersectionVirtualConnectionType())
            {
                // Host-specific removals apply only to virtual intersection types. For example,
                // bic = OST_StructuralColumns adds both StructConnections and StructuralColumns.
                if (bic == BuiltInCategory.OST_Walls || bic == BuiltInCategory.OST_Parts)
                {
                    list.Add(BuiltInCategory.OST_Walls);
                    list.Add(BuiltInCategory.OST_Parts);
                    list.Add(BuiltInCategory.OST_StructConnections);
                }

                if (bic == BuiltInCategory.OST_StructuralColumns || bic == BuiltInCategory.OST_StructuralFraming)
                {
                    list.Add(BuiltInCategory.OST_StructConnections);
                }

                if (bic == BuiltInCategory.OST_StructuralColumns)
                {
                    list.Add(BuiltInCategory.OST_StructuralColumns);
                }

                if (bic == BuiltInCategory.OST_StructuralFoundation)
                {
                    list.Add(BuiltInCategory.OST_Roofs);
                }
            }


            if (connectionType == ConnectionType.FloorPerimeter)
            {
                // A floor perimeter removes every global connection category except structural
                // framing, so only framing and categories outside that list remain.
                list.AddRange(SmartDetailsGlobalSettings.GetSmartDetailsConnectionCategories().Where(x => x != BuiltInCategory.OST_StructuralFraming));
            }


            if (!connectionType.IsConnection())
            {
                // Non-connection types remove the additional point-based categories but keep
                // structural connections.
                list.AddRange(SmartDetailsGlobalSettings.AdditionalPointBasedConnetionCategories.Where(x => x != BuiltInCategory.OST_StructConnections));
            }

            return list;
        }

        public static List<BuiltInCategory> HackRefactor(ConnectionType connectionType, ConnectionDirection connectionDirection, BuiltInCategory bic = BuiltInCategory.INVALID)
        {
            var allCategories = SmartDetailsGlobalSettings.GetSmartDetailsConnectionCategories();

            // Returns the intersection categories directly, with no removals and no sorting.
            if (connectionType.IsConnectedByIntersectionPointBased())
            {
                return SmartDetailsGlobalSettings.GetSmartDetailsIntersectionCategories();
            }

            var categoriesToRemove = GetCategoriesToRemove(connectionType, connectionDirection, bic);
            // Removes categories in place from the list returned by
            // GetSmartDetailsConnectionCategories.
            allCategories.RemoveAll(x => categoriesToRemove.Contains(x));
            return allCategories;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter is one-way; any attempt to convert back throws.
            throw new NotSupportedException();
        }
    }
}
