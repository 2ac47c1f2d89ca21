/*
 * Decides whether a ConnectionDirection may be chosen for a smart-detail rule, given the rule's
 * ConnTypeSettings and the category name of the hosting element. A private table lists the host
 * categories that support LT joins and the category each may join to. IsConnectionRuleAllowed
 * walks a fixed order of checks using the ConnectionDirection and ConnectionType predicates. The
 * same table also backs the LT-join type lookup in ConnectionTypeExtensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    public static class ConnectionEnumUtils
    {
        /// <summary>
        /// The key is the host category and the value is the category it may join to; columns are
        /// the only entry whose value differs from its key, joining to structural framing.
        /// </summary>
        private static Dictionary<BuiltInCategory, BuiltInCategory>
            LTJoinsEnabledHostCatToConnectedCat = new Dictionary<BuiltInCategory, BuiltInCategory>() {
                {BuiltInCategory.OST_Walls, BuiltInCategory.OST_Walls},
                {BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_StructuralFraming},
                {BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_StructuralFraming},
                {BuiltInCategory.OST_Parts, BuiltInCategory.OST_Parts}
            };

        public static bool IsConfigurationOfCategoryIsAllowedToHaveEndConnections(BuiltInCategory bic)
        {
            return LTJoinsEnabledHostCatToConnectedCat.ContainsKey(bic);
        }

        /// <summary>
        /// Checks run in order and the first that decides returns. category is tested for null only
        /// at the floors shortcut; other uses hand it to GetBuiltInCategoryFromName.
        /// </summary>
        public static bool IsConnectionRuleAllowed(ConnectionDirection connDirectionEnum, SDRule rule, string category = null)
        {
            if (rule.ConnTypeSettings.ConnectionType == ConnectionType.VerticalParallelElementBelowAbove)
            {
                return connDirectionEnum.IsTopBottomFull();
            }
            else
            {
                if (connDirectionEnum.IsEndConnection() || connDirectionEnum.IsConnection())
                {
                    // LConnectionStart, FreeEnd and the other listed start/end variants are never
                    // offered, whatever the rule type.
                    if (connDirectionEnum.IsStartOrEndConnectionVariation())
                    {
                        return false;
                    }
                    if (rule.ConnTypeSettings.ConnectionType.IsHorizontal() && rule.ConnTypeSettings.ConnectionType.IsLtJoins())
                    {
                        var bicHosted = SmartDetailSupportedCategories.GetBuiltInCategoryFromName(category);
                        // Example: a host resolved to OST_Walls with rule CategoryId walls and
                        // direction TConnection gives true; a rule whose CategoryId is floors
                        // gives false, because walls only join to walls.
                        var retVal = LTJoinsEnabledHostCatToConnectedCat.ContainsKey(bicHosted)
                            && LTJoinsEnabledHostCatToConnectedCat[bicHosted] == rule.ConnTypeSettings.CategoryId.GetBuiltInCategory();

                        // Columns lose the free and End180 directions: with framing as CategoryId,
                        // TConnection stays allowed but FreeEndPoint and EndConnection do not.
                        if (retVal && bicHosted == BuiltInCategory.OST_StructuralColumns)
                        {
                            retVal = retVal && !connDirectionEnum.IsFreeOrEnd180Connection();
                        }
                        return retVal;
                    }

                    return false;
                }

                // Past this point the direction is neither an end connection nor a connection, and
                // LT-join rules accept nothing else.
                if (rule.ConnTypeSettings.ConnectionType.IsLtJoins())
                {
                    return false;
                }

                // These types include StartEndConnections. The rule category must be one of the
                // global intersection categories, and own-nested types also need a family-based
                // host category; passing both falls through to the checks below.
                if (rule.ConnTypeSettings.ConnectionType.IsConnectedByIntersectionPointBased())
                {
                    if (!SmartDetailsGlobalSettings.GetSmartDetailsIntersectionCategories().Contains(rule.ConnTypeSettings.Category))
                    {
                        return false;
                    }

                    if (rule.ConnTypeSettings.ConnectionType.IsOwnNestedConnection())
                    {
                        var bic = SmartDetailSupportedCategories.GetBuiltInCategoryFromName(category);
                        if (!SmartDetailSupportedCategories.IsFamilyBasedCategory(bic)) // embeded element cannot host self nested elements
                        {
                            return false;
                        }
                    }
                }


                if (rule.ConnTypeSettings.Category == BuiltInCategory.OST_Roofs || rule.ConnTypeSettings.Category == BuiltInCategory.OST_Floors)
                {
                    if (connDirectionEnum == ConnectionDirection.TopAndBottom || connDirectionEnum == ConnectionDirection.LeftAndRight)
                    {
                        return false;
                    }
                }

                if (rule.ConnTypeSettings.ConnectionType != ConnectionType.TopAndBottomFaces)
                {
                    if (rule.ConnTypeSettings.ConnectionType.IsHorizontal())
                    {
                        // A floors host with FloorPerimeter accepts every direction that reached
                        // this point; the name is lowercased first, so "Floors" matches too.
                        if (category != null && category.ToLower() == "floors" && rule.ConnTypeSettings.ConnectionType == ConnectionType.FloorPerimeter)
                        {
                            return true;
                        }

                        return connDirectionEnum.IsLeftRightFull();
                    }

                    if (rule.ConnTypeSettings.ConnectionType.IsVertical())
                    {                        
                        return connDirectionEnum.IsTopBottomFull();
                    }

                    if (rule.ConnTypeSettings.ConnectionType.IsStartEnd())
                    {
                        return connDirectionEnum.IsStartEndFull();
                    }
                }
                else
                {
                    return connDirectionEnum.IsFacesConnection();
                }

                return false;
            }
        }

        /// <summary>
        /// Compares exact lowercase names without lowercasing the input, so "Floors" returns false
        /// here.
        /// </summary>
        public static bool IsNotConnectableCategory(string category)
        {
            return category == "cable trays" ||
                   category == "ducts" ||
                   category == "pipes" ||
                   category == "curtain panels" ||
                   category == "floors" ||
                   category == "structural foundations";
        }
    }
}
