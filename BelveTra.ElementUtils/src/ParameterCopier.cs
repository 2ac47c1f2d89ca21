using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Provides methods to copy parameters between Revit elements.
    /// </summary>
    public static class ParameterCopier
    {
        /// <summary>
        /// Copies parameters from the connected element to the inserted element within a specified parameter group.
        /// </summary>
        /// <param name="connectTo">The element to copy parameters from.</param>
        /// <param name="detail">The element to copy parameters to.</param>
        /// <param name="pg">The parameter group ForgeTypeId.</param>
        /// <param name="copyTypeParametersAlso">Indicates whether to also copy type parameters.</param>
        /// <param name="regenerate">Indicates whether to regenerate the document after copying parameters.</param>
        public static void CopyParametersFromConnectsToInsertedElement(Element connectTo, Element detail, ForgeTypeId pg, bool copyTypeParametersAlso = true, bool regenerate = true)
        {
            try
            {
                // The target list comes from the detail's parameters in the group. Each detail
                // parameter name decides what is read from the connected element.
                List<Autodesk.Revit.DB.Parameter> paramsInGroupToCopyFrom = GetParametersInGroup(detail, pg);

                // isType is shared across the loop and rewritten by each lookup. Each copy
                // therefore uses the flag from the lookup just before it.
                bool isType = false;

                foreach (Autodesk.Revit.DB.Parameter paramInDetail in paramsInGroupToCopyFrom)
                {
                    // The first attempt matches by the exact name, including any leading '#'.
                    var paramInConnectedEl = connectTo.GetParameter_InstanceOrType(paramInDetail.Definition.Name, ref isType);

                    CopyIfValid(copyTypeParametersAlso, paramInConnectedEl, paramInDetail, isType);

                    // A name starting with '#' is tried again with every '#' removed. So '#Width'
                    // on the detail can take its value from 'Width' on the connected element.
                    if (paramInDetail.Definition.Name.StartsWith("#"))
                    {
                        var name = paramInDetail.Definition.Name.Replace("#", "");
                        paramInConnectedEl = connectTo.GetParameter_InstanceOrType(name, ref isType);
                        CopyIfValid(copyTypeParametersAlso, paramInConnectedEl, paramInDetail, isType);
                    }

                    // Built-in MEP sizes are copied last. For these categories they override any
                    // value copied by name above, when the mapping applies.
                    CopyMepHostBuiltinParametersToEnglishDetail(connectTo, paramInDetail, copyTypeParametersAlso);
                }

                if (regenerate)
                {
                    // Regeneration runs once after all copies, not once per parameter. Passing
                    // false lets callers batch several copies before one regeneration.
                    DocumentRefreshUtils.RegenerateDocument(detail.Document);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets the built-in parameter translation from the connected element to the inserted element.
        /// </summary>
        /// <param name="connectTo">The element to copy parameters from.</param>
        /// <param name="parameterInDetail">The parameter in the detail element.</param>
        /// <returns>The translated built-in parameter.</returns>
        public static string GetMepHostBuiltinParameterTranslationFromEnglishDetail(Element connectTo, string parameterInDetail)
        {
            // Only ducts, cable trays, conduits and pipes are in the map. Other categories give an
            // empty string.
            bool isMepHostCategory = CategoryToEnParameterNameToBuiltInParameter.ContainsKey(connectTo.Category.GetBuiltInCategory());

            if (isMepHostCategory)
            {
                var bc = connectTo.Category.GetBuiltInCategory();

                if (CategoryToEnParameterNameToBuiltInParameter.ContainsKey(bc))
                {
                    if (CategoryToEnParameterNameToBuiltInParameter[bc].ContainsKey(parameterInDetail))
                    {
                        var builtIn = CategoryToEnParameterNameToBuiltInParameter[bc][parameterInDetail];

                        // The label is the Revit display name for the mapped built-in parameter.
                        // It follows the running language, while the map key is the English name.
                        return LabelUtils.GetLabelFor(builtIn);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies built-in parameters from the connected element to the inserted element.
        /// </summary>
        /// <param name="connectTo">The element to copy parameters from.</param>
        /// <param name="parameterInDetail">The parameter in the detail element.</param>
        /// <param name="copyTypeParametersAlso">Indicates whether to also copy type parameters.</param>
        public static void CopyMepHostBuiltinParametersToEnglishDetail(Element connectTo, Autodesk.Revit.DB.Parameter parameterInDetail, bool copyTypeParametersAlso)
        {
            bool isMepHostCategory = CategoryToEnParameterNameToBuiltInParameter.ContainsKey(connectTo.Category.GetBuiltInCategory());

            if (isMepHostCategory)
            {
                var bc = connectTo.Category.GetBuiltInCategory();

                if (CategoryToEnParameterNameToBuiltInParameter.ContainsKey(bc))
                {
                    // Lookup uses the English key exactly as named on the detail. Names not in the
                    // map for this category are skipped.
                    CopyBuiltinParameterFromHostByEnglishNameInDetail(connectTo, copyTypeParametersAlso, bc, parameterInDetail, parameterInDetail.Definition.Name);

                    if (parameterInDetail.Definition.Name.StartsWith("#"))
                    {
                        var name = parameterInDetail.Definition.Name.Replace("#", "");
                        // The '#' variant also tries a string copy first, so a mapped value can
                        // land in a parameter of another kind.
                        CopyBuiltinParameterFromHostByEnglishNameInDetail(connectTo, copyTypeParametersAlso, bc, parameterInDetail, name, true);
                    }
                }
            }
        }

        /// <summary>
        /// Copies built-in parameters from the connected element to the inserted element by English name.
        /// </summary>
        /// <param name="connectTo">The element to copy parameters from.</param>
        /// <param name="copyTypeParametersAlso">Indicates whether to also copy type parameters.</param>
        /// <param name="builtInCategory">The built-in category of the host element.</param>
        /// <param name="parameterInDetail">The built-in parameter of the detail element to set data to.</param>
        /// <param name="copyParameterName">The English name of the parameter to copy.</param>
        /// <param name="trySetAsString">Indicates whether to try setting the parameter value as a string.</param>
        private static void CopyBuiltinParameterFromHostByEnglishNameInDetail(Element connectTo, bool copyTypeParametersAlso, BuiltInCategory builtInCategory, Autodesk.Revit.DB.Parameter parameterInDetail, string copyParameterName, bool trySetAsString = false)
        {
            bool isType = false;

            if (CategoryToEnParameterNameToBuiltInParameter[builtInCategory].ContainsKey(copyParameterName))
            {
                // The lookup also reports whether the built-in parameter was found on the type.
                // That result controls whether the copy is allowed.
                var bip = connectTo.GetParameter_InstanceOrType(CategoryToEnParameterNameToBuiltInParameter[builtInCategory][copyParameterName], ref isType);

                CopyIfValid(copyTypeParametersAlso, bip, parameterInDetail, isType, trySetAsString);
            }

        }

        /// <summary>
        /// Gets the parameters in the specified parameter group from the inserted element.
        /// </summary>
        /// <param name="insertedElement">The element to retrieve parameters from.</param>
        /// <param name="pg">The parameter group ForgeTypeId.</param>
        /// <returns>A list of parameters in the specified group.</returns>
        private static List<Autodesk.Revit.DB.Parameter> GetParametersInGroup(Element insertedElement, ForgeTypeId pg)
        {
            List<Autodesk.Revit.DB.Parameter> paramsInGroupToCopyFrom = new List<Autodesk.Revit.DB.Parameter>();

            foreach (Autodesk.Revit.DB.Parameter param2 in insertedElement.ParametersSet())
            {
                if (param2?.Definition != null && param2.Definition.GetParameterGroupForgeId() == pg)
                {
                    paramsInGroupToCopyFrom.Add(param2);
                }
            }

            return paramsInGroupToCopyFrom;
        }

        /// <summary>
        /// Copies the parameter from one element to another if valid.
        /// </summary>
        /// <param name="copyTypeParametersAlso">Indicates whether to also copy type parameters.</param>
        /// <param name="parameterFrom">The parameter to copy from.</param>
        /// <param name="parameterTo">The parameter to copy to.</param>
        /// <param name="isType">Indicates if the parameter is a type parameter.</param>
        /// <param name="trySetAsString">Indicates whether to try setting the parameter value as a string.</param>
        private static void CopyIfValid(bool copyTypeParametersAlso, Autodesk.Revit.DB.Parameter parameterFrom, Autodesk.Revit.DB.Parameter parameterTo, bool isType, bool trySetAsString = false)
        {
            if (IsValidToCopy(parameterFrom, parameterTo))
            {
                // Type-level values are copied only when copyTypeParametersAlso is true. Instance
                // values are always eligible.
                if (!isType || copyTypeParametersAlso)
                {
                    // If a string copy is requested and succeeds, the typed set is skipped. If it
                    // fails, the code falls back to a typed set.
                    if (trySetAsString && ParameterUtilsAc.TryToCopyAsString(parameterTo, parameterFrom, ParameterUtilsAc.GetParameterValue(parameterFrom)))
                    {
                        return;
                    }
                    ParameterUtilsAc.SetParameterValue(parameterFrom, parameterTo);
                }
            }
        }

        /// <summary>
        /// Checks if the parameter can be copied from one element to another.
        /// </summary>
        /// <param name="parameterFrom">The parameter to copy from.</param>
        /// <param name="parameterTo">The parameter to copy to.</param>
        /// <returns>True if the parameter can be copied; otherwise, false.</returns>
        private static bool IsValidToCopy(Autodesk.Revit.DB.Parameter parameterFrom, Autodesk.Revit.DB.Parameter parameterTo)
        {
            bool shouldMatchDataTypes = true;
            if (shouldMatchDataTypes)
            {
                // A copy needs a source that exists, the same data type (spec) and the same
                // storage type. For example, a length never goes into a text parameter.
                return parameterFrom?.Definition != null && parameterFrom.Definition.GetDataType() == parameterTo.Definition.GetDataType() && parameterTo.StorageType == parameterFrom.StorageType;
            }
            return parameterFrom?.Definition != null && parameterTo.StorageType == parameterFrom.StorageType;
        }

        // for ducts, cable trays, conduits and pipes
        public static Dictionary<BuiltInCategory, Dictionary<string, BuiltInParameter>> CategoryToEnParameterNameToBuiltInParameter = new Dictionary<BuiltInCategory, Dictionary<string, BuiltInParameter>>()
        {
            {
                BuiltInCategory.OST_DuctCurves,
                new Dictionary<string, BuiltInParameter>()
                {
                    {"Insulation Thickness", BuiltInParameter.RBS_REFERENCE_INSULATION_THICKNESS },
                    {"Diameter", BuiltInParameter.RBS_CURVE_DIAMETER_PARAM },
                    {"Width", BuiltInParameter.RBS_CURVE_WIDTH_PARAM },
                    {"Height", BuiltInParameter.RBS_CURVE_HEIGHT_PARAM },
                    {"Slope", BuiltInParameter.RBS_DUCT_SLOPE }
                }
            },
            {
                BuiltInCategory.OST_CableTray,
                new Dictionary<string, BuiltInParameter>()
                {
                    {"Width", BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM },
                    {"Height", BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM }
                }
            },
            {
                BuiltInCategory.OST_Conduit,
                new Dictionary<string, BuiltInParameter>()
                {
                    {"Outside Diameter", BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM }
                }
            },
            {
                BuiltInCategory.OST_PipeCurves,
                new Dictionary<string, BuiltInParameter>()
                {
                    {"Diameter", BuiltInParameter.RBS_PIPE_DIAMETER_PARAM },
                    {"Outside Diameter", BuiltInParameter.RBS_PIPE_OUTER_DIAMETER },
                    {"Slope", BuiltInParameter.RBS_PIPE_SLOPE },
                    {"Insulation Thickness", BuiltInParameter.RBS_REFERENCE_INSULATION_THICKNESS }
                }
            }
        };
    }
}
