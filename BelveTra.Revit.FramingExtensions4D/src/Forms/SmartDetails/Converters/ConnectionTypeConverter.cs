/*
 * Filters the connection types offered in a WPF multi-binding down to those valid for one host
 * category. values[0] holds the candidate enumeration members, values[1] is a localized category
 * caption that SmartDetailSupportedCategories.GetBuiltInCategoryFromName turns into a
 * BuiltInCategory, and an optional values[2] carries the rule being edited. A series of RemoveAll
 * passes, each tied to a category, strips entries from a copy of the candidates. If the first
 * value is not a member array, or any step throws, the candidates pass through unfiltered.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters
{
    public class ConnectionTypeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] is MultilangEnumerationExtension.EnumerationMember[] allowedTypes)
                {
                    // By default every LT join is removed; the predicate is replaced below only
                    // when the category may have end connections and maps to one specific LT join.
                    Predicate<ConnectionType> isDisallowed = ConnectionTypeExtensions.IsLtJoins;
                    BuiltInCategory bic =
                        SmartDetailSupportedCategories.GetBuiltInCategoryFromName(values[1].ToString());

                    if (ConnectionEnumUtils.IsConfigurationOfCategoryIsAllowedToHaveEndConnections(bic))
                    {
                        ConnectionType? allowedLtConnectionType = bic.GetLtJoinFromCategory();

                        if (allowedLtConnectionType.HasValue)
                        {
                            // Only the category's own LT join survives and all other LT joins are
                            // still removed, so at most one LT join remains in the list.
                            isDisallowed =
                                x => x.IsLtJoins() && x != allowedLtConnectionType.Value;
                        }
                    }

                    List<MultilangEnumerationExtension.EnumerationMember> realAllowedMembers = allowedTypes.ToList();

                    realAllowedMembers.RemoveAll(x => isDisallowed((ConnectionType)x.Value));

                    // Walls and parts are the only categories that keep TopAndBottomFaces; for
                    // example, a Floors caption loses it here but keeps FloorPerimeter at the next
                    // step.
                    if (!(bic == BuiltInCategory.OST_Walls || bic == BuiltInCategory.OST_Parts))
                    {
                        realAllowedMembers.RemoveAll(x =>
                            (ConnectionType)x.Value == ConnectionType.TopAndBottomFaces);
                    }

                    if (bic != BuiltInCategory.OST_Floors)
                    {
                        realAllowedMembers.RemoveAll(x => (ConnectionType)x.Value == ConnectionType.FloorPerimeter);
                    }

                    if (!SmartDetailSupportedCategories.IsFamilyBasedCategory(bic))
                    {
                        // Nested connection types stay only for family-based hosts, which
                        // IsFamilyBasedCategory limits to framing, generic models and columns
                        // supported by the current tool.
                        realAllowedMembers.RemoveAll(x => ((ConnectionType)x.Value).IsOwnNestedConnection());
                    }

                    if (bic == BuiltInCategory.OST_Floors || bic == BuiltInCategory.OST_Roofs ||
                        bic == BuiltInCategory.OST_Parts || bic == BuiltInCategory.OST_StructuralFraming ||
                        bic == BuiltInCategory.OST_Walls || bic == BuiltInCategory.OST_StructuralColumns)
                    {
                        realAllowedMembers.RemoveAll(x => ((ConnectionType)x.Value).IsNonIntersectionConnectionType());
                    }

                    if (bic == BuiltInCategory.OST_StructuralColumns)
                    {
                        // Columns use an allow-list: each member not named here is removed, and
                        // members whose underlying value is 0 are kept as well.
                        realAllowedMembers.RemoveAll(x =>
                            (ConnectionType)x.Value != ConnectionType.StrColumnToStrFramingJoins &&
                            (ConnectionType)x.Value != ConnectionType.HorizontalConnections &&
                            (ConnectionType)x.Value != ConnectionType.StartEndConnections &&
                            (ConnectionType)x.Value != ConnectionType.Horizontal &&
                            (ConnectionType)x.Value != ConnectionType.HorizontalRealIntersection && (int)(ConnectionType)x.Value != 0 &&
                            (ConnectionType)x.Value != ConnectionType.VerticalConnections);
                    }

                    if (bic == BuiltInCategory.OST_StructuralFoundation)
                    {
                        // Foundations use a similar allow-list, which adds Vertical and leaves out
                        // StrColumnToStrFramingJoins.
                        realAllowedMembers.RemoveAll(x =>
                            (ConnectionType)x.Value != ConnectionType.VerticalConnections &&
                            (ConnectionType)x.Value != ConnectionType.Vertical &&
                            (ConnectionType)x.Value != ConnectionType.HorizontalConnections &&
                            (ConnectionType)x.Value != ConnectionType.StartEndConnections &&
                            (ConnectionType)x.Value != ConnectionType.Horizontal &&
                            (ConnectionType)x.Value != ConnectionType.HorizontalRealIntersection && (int)(ConnectionType)x.Value != 0);
                    }

                    // The rule is optional; StartEndConnections is dropped only when a rule is
                    // supplied and it is not an end-point rule, so a missing or differently typed
                    // third value removes nothing here.
                    if (values.Length > 2)
                    {
                        if (values[2] is SDRule rule)
                        {
                            if (!rule.IsEndPointRule())
                            {
                                realAllowedMembers.RemoveAll(x =>
                                    (ConnectionType)x.Value == ConnectionType.StartEndConnections);
                            }
                        }
                    }


                    // A new array is returned and the bound source array is left as it was.
                    return realAllowedMembers.ToArray();
                }
            }
            catch
            {
            }

            // This fallback is also reached when values[1] is null, because ToString throws inside
            // the try.
            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way; the filtered list is never mapped back.
            throw new NotSupportedException();
        }
    }
}
