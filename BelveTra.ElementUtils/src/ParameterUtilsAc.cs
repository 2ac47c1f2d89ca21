/*
 * Reads, writes, copies and inspects Revit element and family parameters through static helpers,
 * mostly extension methods on Element or Parameter. Lookups go through GetParameter overloads by
 * name, BuiltInParameter or Definition, and the InstanceOrType variants try the element first and
 * then the element from GetObjectTypeAsElement. Reads funnel into GetParameterValue(Parameter),
 * which boxes a double, string, ElementId, int, or bool for Yes/No parameters; writes funnel into
 * SetParameterValue(Parameter, object), which dispatches on the value's runtime type. Most methods
 * swallow exceptions and return a fallback such as null, false, 0, an empty string or
 * InvalidElementId. Writes need an open Revit transaction supplied by the caller.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.Properties;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using BelveTra.Utilities.Comparers;
using BelveTra.Utilities.EnumUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Holds no fields; every member is static, and results depend only on the arguments and the
    /// Revit document they point into.
    /// </summary>
    public static class ParameterUtilsAc
    {
        /// <summary>
        /// Returns the spec ForgeTypeId of the definition. Any exception, including the
        /// NullReferenceException from a null definition, yields an empty ForgeTypeId instead of
        /// null, so callers can compare the result with == without a null check.
        /// </summary>
        public static ForgeTypeId GetParameterTypeForgeId(Definition definition)
        {
            try
            {
                return definition.GetDataType();
            }
            catch (Exception)
            {
            }
            return new ForgeTypeId();
        }

        /// <summary>
        /// Same pattern as the spec reader, for the unit ForgeTypeId used to display the
        /// parameter's value; any exception from GetUnitTypeId, or a null parameter, gives an empty
        /// ForgeTypeId.
        /// </summary>
        public static ForgeTypeId GetParameterDisplayUnitsForgeId(Parameter p)
        {
            try
            {
                return p.GetUnitTypeId();
            }
            catch (Exception)
            {
            }
            return new ForgeTypeId();
        }

        /// <summary>
        /// Extension form used by IsVisible, GetParameterNamesInGroup and
        /// GetParametersInGroupWhichStartWith to compare parameter groups; a failure returns an
        /// empty ForgeTypeId, so a parameter whose group cannot be read does not abort the calling
        /// loop.
        /// </summary>
        public static ForgeTypeId GetParameterGroupForgeId(this Definition definition)
        {
            try
            {
                return definition.GetGroupTypeId();
            }
            catch (Exception)
            {
            }
            return new ForgeTypeId();
        }

        /// <summary>
        /// Reports the built-in enum behind an internal definition. Project, shared and external
        /// definitions all end as INVALID: either their BuiltInParameter already is INVALID, or the
        /// cast yields nothing and the following access throws, and any exception resets the result
        /// to INVALID. Callers can therefore test for INVALID instead of handling exceptions.
        /// </summary>
        public static BuiltInParameter GetBuiltInParameterEnum(this Parameter p)
        {
            var builtIn = BuiltInParameter.INVALID;
            try
            {
                // The null-conditional passes null when the definition is not an
                // InternalDefinition; the cast on the next line runs only when the enum check
                // accepts the value.
                if (EnumerationExtensions.IsEnumDefined(typeof(BuiltInParameter), (p.Definition as InternalDefinition)?.BuiltInParameter))
                {
                    builtIn = (p.Definition as InternalDefinition).BuiltInParameter;
                }
            }
            catch
            {
                builtIn = BuiltInParameter.INVALID;
            }
            return builtIn;
        }

        /// <summary>
        /// Treats a parameter as visible when an equivalent parameter appears in ParametersSet of
        /// its owning element, which wraps Element.GetOrderedParameters. Name alone is not enough
        /// because several parameters can share a name, so data type, group and storage type must
        /// match too. Only when that set is empty does it fall back to the definition's own Visible
        /// flag. A null parameter, a definition of another kind, or any exception gives false.
        /// </summary>
        public static bool IsVisible(this Parameter p)
        {
            try
            {
                if (p != null)
                {
                    ParameterSet param = ParametersSet(p.Element);

                    if (param != null && param.Size > 0)
                    {
                        foreach (Parameter orderedParameter in param)
                        {
                            // A property comparison is used instead of reference equality, so p
                            // need not be the same object as the one in the set. Example: two
                            // parameters both named "Width", one Length and one Text, are told
                            // apart by GetDataType.
                            if (p.Definition.Name == orderedParameter.Definition.Name
                                && p.Definition.GetDataType() == orderedParameter.Definition.GetDataType()
                                && GetParameterGroupForgeId(p.Definition) == GetParameterGroupForgeId(orderedParameter.Definition)
                                && p.StorageType == orderedParameter.StorageType)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Reached only when the element's ordered parameter set is empty; the
                        // definition's Visible flag then decides.
                        if (p.Definition is ExternalDefinition)
                        {
                            return (p.Definition as ExternalDefinition).Visible;
                        }
                        else if (p.Definition is InternalDefinition)
                        {
                            return (p.Definition as InternalDefinition).Visible;
                        }
                    } 
                }
            }
            catch
            { }
            // Null input, an exception, or no match in a non-empty set all end here as false.
            return false;
        }

        /// <summary>
        /// Copies Revit's ParameterUtils.GetAllBuiltInGroups into a new list the caller may modify.
        /// There is no try here, so an exception from Revit reaches the caller; GetStandartGroupes
        /// catches it.
        /// </summary>
        public static List<ForgeTypeId> GetListOfStandardGroupes()
        {
            List<ForgeTypeId> groups = new List<ForgeTypeId>();
            foreach (ForgeTypeId item in ParameterUtils.GetAllBuiltInGroups())
            {
                groups.Add(item);
            }
            return groups;
        }

        /// <summary>
        /// Builds a dictionary from each built-in group's label in the current Revit language
        /// (LabelUtils.GetLabelForGroup) to its ForgeTypeId, sorted by label with an alphanumeric
        /// comparer. Labels are not unique, so a repeated label is stored with the group's ToString
        /// text appended in parentheses. If a key still collides, Add throws, the catch ends the
        /// loop, and the groups processed so far are still sorted and returned.
        /// </summary>
        public static Dictionary<string, ForgeTypeId> GetStandartGroupes()
        {
            Dictionary<string, ForgeTypeId> parameterGroupsDictionary = new Dictionary<string, ForgeTypeId>();

            List<ForgeTypeId> parameterGroups;
            try
            {
                parameterGroups = GetListOfStandardGroupes();

                foreach (var groupBuiltInTypeEnum in parameterGroups)
                {
                    //corecteaza bug-ul din API cand exista 2 groupBuiltInParameterEnum cu acelasi nume (inclusiv ambele into Revit ex. IDENTITY_DATA)
                    if (!parameterGroupsDictionary.ContainsKey(LabelUtils.GetLabelForGroup(groupBuiltInTypeEnum)))
                    {
                        parameterGroupsDictionary.Add(LabelUtils.GetLabelForGroup(groupBuiltInTypeEnum), groupBuiltInTypeEnum);
                    }
                    else
                    {
                        // Example: if groups g1 and g2 both have label "L", g1 is stored under "L"
                        // and g2 under "L (" plus g2's text plus ")". The suffixed key no longer
                        // equals the plain label, and FindParameterBuiltInGroup compares against
                        // plain labels only.
                        parameterGroupsDictionary.Add(LabelUtils.GetLabelForGroup(groupBuiltInTypeEnum) + " (" + groupBuiltInTypeEnum + ")", groupBuiltInTypeEnum);
                    }
                }
            }
            catch { }

            if (parameterGroupsDictionary != null && parameterGroupsDictionary.Count > 0)
            {
                try
                {
                    // Keys are ordered with AlphanumComparatorIvariantCultureInfo and ToDictionary
                    // inserts them in that order; if sorting or rebuilding throws, the unsorted
                    // dictionary built above is returned unchanged.
                    parameterGroupsDictionary = parameterGroupsDictionary.OrderBy(x => x.Key, new AlphanumComparatorIvariantCultureInfo<string>()).ToDictionary(k => k.Key, kv => kv.Value);
                }
                catch { }
            }
            return parameterGroupsDictionary;
        }

        /// <summary>
        /// Maps a group label back to a group id by comparing the string with
        /// LabelUtils.GetLabelForGroup of each candidate in list order; the comparison is exact and
        /// case-sensitive, and the first match wins. A null, empty or whitespace label, no match,
        /// or an exception returns defaultGroup. Example: "Dimensions" finds the group labelled
        /// "Dimensions", while "dimensions" does not.
        /// </summary>
        public static ForgeTypeId FindParameterBuiltInGroup(List<ForgeTypeId> availableGroups, string parameterGroupString, ForgeTypeId defaultGroup)
        {
            var parameterGroup = defaultGroup;
            try
            {
                // The if has no braces, so it governs only the foreach; a blank string skips the
                // search and keeps defaultGroup.
                if (!string.IsNullOrWhiteSpace(parameterGroupString))
                    foreach (ForgeTypeId xGroup in availableGroups)
                    {
                        if (parameterGroupString == LabelUtils.GetLabelForGroup(xGroup))
                        {
                            parameterGroup = xGroup;
                            break;
                        }
                    }
            }
            catch
            {
                parameterGroup = defaultGroup;
            }
            return parameterGroup;
        }

        /// <summary>
        /// Returns true when the definition reports Visible == false, or when reading Visible
        /// throws; returns false when Visible is true, and also for a null definition or any
        /// definition that is neither InternalDefinition nor ExternalDefinition. Unlike IsVisible,
        /// it reads only the definition's flag and not the element's ordered parameter list.
        /// </summary>
        public static bool IsParameterHidden(Definition parameterDefinition)
        {
            try
            {
                if (parameterDefinition is InternalDefinition)
                {
                    if ((parameterDefinition as InternalDefinition).Visible)
                    {
                        return false;
                    }
                }
                else if (parameterDefinition is ExternalDefinition)
                {
                    if ((parameterDefinition as ExternalDefinition).Visible)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch { }
            // Reached when Visible is false or when reading it threw.
            return true;
        }

        /// <summary>
        /// Handled parameter which are not empty or read only
        /// </summary>
        /// <param name="oParameter"></param>
        /// <returns></returns>
        public static bool IsParameterValid(this Parameter oParameter)
        {
            if (oParameter != null)
            {
                if (!oParameter.IsReadOnly)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Returns null for a null element or when Element.get_Parameter throws; otherwise whatever
        /// get_Parameter returns, which is null when the element lacks that built-in parameter.
        /// </summary>
        public static Parameter GetParameter(this Element element, BuiltInParameter oBuiltInParameter)
        {
            Parameter oParameter = null;
            try
            {
                if (element != null)
                {
					oParameter = element.get_Parameter(oBuiltInParameter);
				}
			}
            catch
            { }
            return oParameter;
        }

        /// <summary>
        /// Tries the primary name and then the alternative name, both through LookupParameter on
        /// the instance, and returns the first parameter found or null; neither name is checked on
        /// the type element.
        /// </summary>
        public static Parameter GetParameter(this Element elem, string name, string alternativeName)
        {
            Parameter p = null;
            p = GetParameter(elem, name);
            if (p == null)
            {
                p = GetParameter(elem, alternativeName);
            }
            return p;
        }

        /// <summary>
        /// Searches the given Parameter in the type of the element.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameterName"></param>
        /// <returns>Returns NULL if no parameter is found.</returns>
        public static Parameter GetTypeParameter(this Element element, string parameterName)
        {
            try
            {
                Element element_Type = element.GetObjectTypeAsElement();
                if (element_Type != null)
                {
                    Parameter p = GetParameter(element_Type, parameterName);
                    if (p != null)
                        return p;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Name lookup used by the InstanceOrType, value and setter helpers: a null element gives
        /// null, and otherwise Element.LookupParameter decides, so which parameter wins when names
        /// repeat is up to Revit.
        /// </summary>
        public static Parameter GetParameter(this Element element, string parameterName)
        {
            return element?.LookupParameter(parameterName);
        }

        /// <summary>
        /// Distinguishes a shared parameter from a non-shared one that carries the same name:
        /// Element.GetParameters returns every parameter with that name, and the first whose
        /// IsShared equals isShared is returned. Null element, no match or an exception give null.
        /// </summary>
        public static Parameter GetParameterProjectOrShared(Element element, string parameterName, bool isShared)
		{
            try
            {
				return element?.GetParameters(parameterName)?.FirstOrDefault(x => x.IsShared == isShared);
			}
            catch
            { }
            return null;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE
        /// </summary>
        /// <param name="element"></param>
        /// <param name="builtInParameter"></param>
        /// <returns></returns>
        public static Parameter GetParameter_InstanceOrType(this Element element, BuiltInParameter builtInParameter)
        {
            try
            {
                Parameter p = GetParameter(element, builtInParameter);
                if (p == null)
                {
                    Element element_Type = element.GetObjectTypeAsElement();
                    if (element_Type != null)
                    {
                        p = GetParameter(element_Type, builtInParameter);
                    }
                }
                return p;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE
        /// Don't test if the enum exists or it is -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static Parameter GetParameter_InstanceOrType(this Element element, string parameterName)
        {
            bool isType = false;
            return GetParameter_InstanceOrType(element, parameterName, ref isType);
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE
        /// Don't test if the enum exists or it is -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameterNames"></param>
        /// <returns></returns>
        public static Parameter GetParameter_InstanceOrType(this Element element, List<string> parameterNames)
        {
            try
            {
                if (element != null && !CollectionUtils.IsNullOrEmptyIList(parameterNames))
                {
                    foreach (string xParameterName in parameterNames)
                    {
                        bool isType = false;
                        Parameter p = GetParameter_InstanceOrType(element, xParameterName, ref isType);
                        if (p != null)
                        {
                            return p;
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE
        /// Don't test if the enum exists or it is -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static Parameter GetParameter_InstanceOrType(this Element element, string parameterName, ref bool isType)
        {
            try
            {
                Parameter p = GetParameter(element, parameterName);
                if (p != null)
                {
                    isType = false;

                    return p;
                }

                if (element.GetObjectTypeAsElement() is Element element_Type)
                {
                    p = GetParameter(element_Type, parameterName);
                    if (p != null)
                    {
                        isType = true;
                        return p;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE
        /// </summary>
        /// <param name="element"></param>
        /// <param name="bic"></param>
        /// <returns></returns>
        public static Parameter GetParameter_InstanceOrType(this Element element, BuiltInParameter bic, ref bool isType)
        {
            try
            {
                Parameter p = GetParameter(element, bic);
                if (p != null)
                {
                    isType = false;
                    return p;
                }

                if (element.GetObjectTypeAsElement() is Element element_Type)
                {
                    p = GetParameter(element_Type, bic);
                    if (p != null)
                    {
                        isType = true;
                        return p;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns the boxed value of a built-in parameter via GetParameterValue(Parameter).
        /// INVALID short-circuits to null without asking Revit. A null return cannot tell a missing
        /// parameter from one whose value reads as null; the overload with parameterExists
        /// separates the two. Exceptions from get_Parameter are not caught here.
        /// </summary>
        public static object GetParameterValue(this Element element, BuiltInParameter builtInParameter)
        {
            if (element != null && builtInParameter != BuiltInParameter.INVALID)
            {
                Parameter p = element.get_Parameter(builtInParameter);
                if (p == null)
                {
                    return null;
                }
                return GetParameterValue(p);
            }
            return null;
        }

        public static object GetParameterValue(Element element, BuiltInParameter builtInParameter, out bool parameterExists)
        {
            // Reset first so it is false on every early return.
            parameterExists = false;
            if (element != null && builtInParameter != BuiltInParameter.INVALID)
            {
                Parameter p = element.get_Parameter(builtInParameter);
                if (p == null)
                {
                    return null;
                }
                // Set as soon as the parameter exists, even if the value read next comes back
                // null, for example for StorageType.None.
                parameterExists = true;
                return GetParameterValue(p);
            }
            return null;
        }

        /// <summary>
        /// Gets parameter value.
        /// ATENTION: FOR YES NO BOOL PARAMETERS IT RETURNS BOOL TRUE FALSE!!!!!
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static object GetParameterValue(this Parameter p)
        {
            try
            {
                if (p != null)
                {
                    switch (p.StorageType)
                    {
                        default:
                            break;

                        case StorageType.Double:
                            // Internal units: for a length this is the number Revit stores, not
                            // the number shown in the properties, which depends on project units.
                            return p.AsDouble();

                        case StorageType.String:
                            return p.AsString();

                        case StorageType.ElementId:
                            // Returned as read; resolving it to an element is left to
                            // GetParameterValueAsElement or GetParameterValueString.
                            return p.AsElementId();

                        case StorageType.Integer:
                            // Only Yes/No integers become bool: 1 maps to true and any other
                            // integer, including 0, to false.
                            if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                            {
                                if (p.AsInteger() == 1)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // Other integers, such as enum-like built-ins, stay boxed as int.
                                return p.AsInteger();
                            }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        
        /// <summary>
        /// Resolves the element referenced by a built-in ElementId parameter. There is no try or
        /// null check here, so a null element throws to the caller; a missing parameter is passed
        /// on as null and yields null.
        /// </summary>
        public static Element GetParameterValueAsElement(this Element element, BuiltInParameter oBuiltInParameter)
        {
            Parameter p = element.get_Parameter(oBuiltInParameter);

            return GetParameterValueAsElement(element.Document, p);
        }

        /// <summary>
        /// Yields the referenced element only when the value is an ElementId other than
        /// InvalidElementId; any other storage type, a null parameter or an invalid id gives null
        /// without a lookup. The lookup is CollectorUtils.GetElement on doc, and ElementIds belong
        /// to one document, so doc must be the document that owns the id.
        /// </summary>
        public static Element GetParameterValueAsElement(Document doc, Parameter p)
        {
            if (p == null)
            {
                return null;
            }

            object oValue = GetParameterValue(p);

            if (oValue is ElementId)
            {
                ElementId oElementId = oValue as ElementId;
                if ((oElementId != null) && (oElementId != ElementId.InvalidElementId))
                {
                    return CollectorUtils.GetElement(doc, oElementId);
                }
            }

            return null;
        }

        /// <summary>
        /// Name-based twin of the built-in version; GetParameter tolerates a null element, but
        /// element.Document here does not, so a null element still throws to the caller.
        /// </summary>
        public static Element GetParameterValueAsElement(this Element element, string parameterName)
        {
            Parameter p = GetParameter(element, parameterName);

            return GetParameterValueAsElement(element.Document, p);
        }

        /// <summary>
        /// Returns the raw ElementId of a built-in parameter. A null element or a value that is not
        /// an ElementId gives InvalidElementId, but a missing parameter returns null, so callers
        /// check for both null and InvalidElementId.
        /// </summary>
        public static ElementId GetParameterValueAsElementId(this Element element, BuiltInParameter oBuiltInParameter)
        {
            try
            {
                if (element == null)
                {
                    return ElementId.InvalidElementId;
                }

                Parameter p = element.get_Parameter(oBuiltInParameter);
                if (p == null)
                {
                    return null;
                }

                object oValue = GetParameterValue(p);

                if (oValue is ElementId)
                {
                    ElementId oElementId = oValue as ElementId;
                    if (oElementId != null)
                    {
                        return oElementId;
                    }
                }
            }
            catch (Exception)
            {
            }
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Reads an ElementId from the type element only. A missing type parameter, a non-ElementId
        /// value or any exception gives InvalidElementId.
        /// </summary>
        public static ElementId GetTypeParameterValueAsElementId(this Element element, string parameterName)
        {
            try
            {
                Parameter p = GetParameter(element.GetObjectTypeAsElement(), parameterName);

                if (p == null)
                {
                    return ElementId.InvalidElementId;
                }

                object oValue = GetParameterValue(p);

                if (oValue is ElementId)
                {
                    ElementId oElementId = oValue as ElementId;
                    if (oElementId != null)
                    {
                        return oElementId;
                    }
                }
            }
            catch
            { }
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Unboxes with (int), which succeeds only for a boxed int. Example: an Integer parameter
        /// holding 3 returns 3; a Yes/No parameter boxes bool and the cast throws; a Length
        /// parameter boxes double and throws; a missing parameter gives null and the cast throws.
        /// Each failure returns defaultValue.
        /// </summary>
        public static int GetParameterValueAsInteger(Element element, string parameterName, int defaultValue)
        {
            try
            {
                Parameter p = GetParameter(element, parameterName);
                return (int)(GetParameterValue(p));
            }
            catch
            { }
            return defaultValue;
        }

        /// <summary>
        /// Extension counterpart that handles Yes/No by turning the boxed bool into 1 or 0. A null
        /// parameter or a value that is not int, such as a double, returns defaultValue.
        /// </summary>
        public static int GetParameterValueAsInteger(this Parameter p, int defaultValue = 0)
        {
            try
            {
                if (p != null)
                {
                    if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                    {
                        // The boxed bool is cast back with (bool): true gives 1, false gives 0.
                        return (bool)(GetParameterValue(p)) ? 1 : 0;
                    }
                    else
                    {
                        return (int)(GetParameterValue(p));
                    }
                }
            }
            catch
            { }
            return defaultValue;
        }

        /// <summary>
        /// Returns AsString text, with defaultValue when that text is null or reading throws. A
        /// null parameter returns string.Empty, not defaultValue.
        /// </summary>
        public static string GetParameterValueAsStringNotNullable(this Parameter p, string defaultValue = "")
        {
            try
            {
                if(p == null)
                {
                    return string.Empty;
                }

                string xAsString = p.AsString();
                return xAsString ?? defaultValue;
            }
            catch 
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// Same rules as the AsString variant, but uses AsValueString, Revit's display-formatted
        /// text. A null parameter again returns string.Empty regardless of defaultValue.
        /// </summary>
        public static string GetParameterValueAsValueStringNotNullable(this Parameter p, string defaultValue)
        {
            try
            {
                if(p == null)
                {
                    return string.Empty;
                }

                string xValueString = p.AsValueString();
                return xValueString ?? defaultValue;
            }
            catch 
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the stored double in Revit internal units by unboxing with (double). Only Double
        /// storage succeeds; an Integer or Yes/No parameter makes the cast throw and returns
        /// defaultValue, as does a missing parameter.
        /// </summary>
        public static double GetParameterValueAsDouble(Element element, string parameterName, double defaultValue)
        {
            try
            {
                Parameter p = GetParameter(element, parameterName);
                if (p != null)
                {
                    return (double)(GetParameterValue(p));
                }
            }
            catch
            { }
            return defaultValue;
        }

        /// <summary>
        /// Built-in counterpart without the null check; a missing parameter still ends as
        /// defaultValue because unboxing the null result throws and is caught.
        /// </summary>
        public static double GetParameterValueAsDouble(Element element, BuiltInParameter parameterName, double defaultValue)
        {
            try
            {
                Parameter p = GetParameter(element, parameterName);
                return (double)(GetParameterValue(p));
            }
            catch
            { }
            return defaultValue;
        }

        public static double GetParameterValueAsDoubleNotNullable(this Element oElement, BuiltInParameter paramName)
        {
            try
            {
                object oValue = GetParameterValue(oElement, paramName);
                if (oValue == null)
                {
                    return 0;
                }
                return Convert.ToDouble(oValue);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Built-in version of the (int) unboxing read: Yes/No, double, a missing parameter or a
        /// null element all end as defaultValue.
        /// </summary>
        public static int GetParameterValueAsInteger(this Element element, BuiltInParameter builtInParameter, int defaultValue = 0)
        {
            try
            {
                Parameter p = element.get_Parameter(builtInParameter);
                return (int)(GetParameterValue(p));
            }
            catch
            { }
            return defaultValue;
        }

        /// <summary>
        /// Collapses the nullable read into a plain bool: a missing parameter (null) and a false
        /// value both give false. This overload reads only the instance.
        /// </summary>
        public static bool GetParameterValueAsBooleanNotNullable(this Element oElement, string name)
        {
            try
            {
                bool? oValue = GetParameterValueAsBooleanNullable(oElement, name);
                if (oValue == null)
                {
                    return false;
                }

                return oValue.Value;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Same collapse for the instance-then-type read; false when the parameter is on neither.
        /// </summary>
        public static bool GetParameterValueAsBooleanNotNullableInstanceOrType(this Element oElement, string name)
        {
            try
            {
                bool? oValue = GetParameterValueAsBooleanNullableInstanceOrType(oElement, name);
                if (oValue == null)
                {
                    return false;
                }

                return oValue.Value;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Built-in variant of the same collapse.
        /// </summary>
        public static bool GetParameterValueAsBooleanNotNullable(this Element oElement, BuiltInParameter builtInParameter)
        {
            try
            {
                bool? oValue = GetParameterValueAsBooleanNullable(oElement, builtInParameter);
                if (oValue == null)
                {
                    return false;
                }

                return oValue.Value;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Writes setValue only when the stored value differs. Returns true only when a write
        /// happened and Revit accepted it; false means a missing parameter, a null value, an
        /// unchanged value or a failed write, so false is not an error signal on its own. The write
        /// binds to the object overload of SetParameterValue, since C# has no implicit bool-to-int
        /// conversion, and stores true as 1 and false as 0.
        /// </summary>
        public static bool SetBooleanValueIfExistingValueIsDifferent(Element element, string parameterName, bool setValue)
        {
            try
            {
                Parameter p = GetParameter(element, parameterName);
                if (p == null)
                {
                    return false;
                }
                object oValue = GetParameterValue(p);
                if (oValue == null)
                {
                    return false;
                }

                // Convert.ToBoolean treats any nonzero number as true, so an Integer parameter
                // holding 2 counts as true; a string other than a case-insensitive "true" or
                // "false" throws and the method returns false.
                bool existedValue = Convert.ToBoolean(oValue);
                if (existedValue != setValue)
                {
                    return SetParameterValue(p, setValue);
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Nullable read from the instance only: null when the parameter is missing or its value
        /// reads as null, otherwise Convert.ToBoolean of the value. A value that cannot convert,
        /// such as an ElementId, throws and returns false, not null.
        /// </summary>
        public static bool? GetParameterValueAsBooleanNullable(this Element oElement, string name)
        {
            try
            {
                object oValue = GetParameterValue(oElement, name);
                if (oValue == null)
                {
                    return null;
                }
                return Convert.ToBoolean(oValue);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the instance first and falls back to the type only when the instance value is
        /// null, which covers a missing instance parameter. Yes/No and numeric values come back
        /// null only when reading throws, so an existing instance parameter of those kinds wins
        /// over the type even when the type holds a different value.
        /// </summary>
        public static bool? GetParameterValueAsBooleanNullableInstanceOrType(Element oElement, string name)
        {
            try
            {
                object oValue = GetParameterValue(oElement, name);
                if (oValue == null)
                {
                    Element t = oElement.GetObjectTypeAsElement();
                    if (t != null)
                    {
                        oValue = GetParameterValue(t, name);
                        if (oValue != null)
                        {
                            return Convert.ToBoolean(oValue);
                        }
                    }
                    // Reached when the instance value is null and the type gives no value either;
                    // the caller sees null.
                    return null;
                }
                return Convert.ToBoolean(oValue);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Built-in variant with the same three outcomes: null when missing, the converted value,
        /// or false when conversion throws.
        /// </summary>
        public static bool? GetParameterValueAsBooleanNullable(Element oElement, BuiltInParameter builtInParameter)
        {
            try
            {
                object oValue = GetParameterValue(oElement, builtInParameter);
                if (oValue == null)
                {
                    return null;
                }
                return Convert.ToBoolean(oValue);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Return the parameter value, 
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static object GetParameterValue(this Element element, string parameterName)
        {
            try
            {
                Parameter p = GetParameter(element, parameterName);

                if (p == null)
                {
                    return null;
                }

                return GetParameterValue(p);
            }
            catch
            { }

            return null;
        }

        /// <summary>
        /// Like the plain name read, but parameterExists reports whether the parameter was found,
        /// so a null value can be told apart from a missing parameter.
        /// </summary>
        public static object GetParameterValue(Element element, string parameterName, out bool parameterExists)
        {
            parameterExists = false;
            try
            {
                Parameter p = GetParameter(element, parameterName);

                if (p == null)
                {
                    return null;
                }
                parameterExists = true;
                return GetParameterValue(p);
            }
            catch
            { }

            return null;
        }

        public static double? GetParameterValueAsDoubleNullable(Element oElement, BuiltInParameter param)
        {
            try
            {
                object oValue = GetParameterValue(oElement, param);
                if (oValue == null)
                {
                    return null;
                }
                return Convert.ToDouble(oValue);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Same rules for a name-based lookup on the instance.
        /// </summary>
        public static double? GetParameterValueAsDoubleNullable(Element oElement, string paramName)
        {
            try
            {
                object oValue = GetParameterValue(oElement, paramName);
                if(oValue == null)
                {
                    return null;
                }
                return Convert.ToDouble(oValue);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Same rules for a parameter already in hand; a null parameter gives null.
        /// </summary>
        public static double? GetParameterValueAsDoubleNullable(Parameter parameter)
        {
            try
            {
                object oValue = GetParameterValue(parameter);
                if (oValue == null)
                {
                    return null;
                }
                return Convert.ToDouble(oValue);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets all parameters of by parameter type. Use: paramType = SpecTypeId.Length
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameterType"></param>
        /// <returns></returns>
        public static List<Parameter> GetElementParameters(Element element, ForgeTypeId parameterType)
        {
            try
            {
                List<Parameter> param = new List<Parameter>();
                foreach (Parameter p in ParametersSet(element))
                {
                    // An exception from any one parameter here abandons the whole scan and the
                    // method returns null.
                    if (p.Definition.GetDataType() == parameterType)
                    {
                        param.Add(p);
                    }
                }
                return param;
            }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// parameterTranslations is a semicolon-separated list of candidate names; each is trimmed
        /// and looked up on the instance in order, and the first hit wins. Example: "Alpha; Beta"
        /// tries "Alpha" then "Beta". No hit returns null, and a null string throws on Split and
        /// returns null.
        /// </summary>
        public static Parameter GetMultiLanguageParameter(Element element, string parameterTranslations)
        {
            try
            {
                string[] parameterNames = parameterTranslations.Split(';');
                Parameter p = null;
                foreach (string yParameterName in parameterNames)
                {
                    p = GetParameter(element, yParameterName.Trim());
                    if (p != null)
                    {
                        return p;
                    }
                }
                return p;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Shared-parameter variant: searches only shared parameters among the element's ordered
        /// parameters and compares names exactly, without trimming, so "Alpha; Beta" looks for "
        /// Beta" with its leading space. No hit or any exception gives null.
        /// </summary>
        public static Parameter GetMultiLanguageSharedParameter(Element element, string parameterTranslations)
        {
            try
            {
                string[] possibleParamNames = parameterTranslations.Split(';');
                Parameter p = null;

                // Read once into a list so that every candidate name searches the same snapshot
                // instead of asking Revit again.
                List<Parameter> listParamsCache = element.GetOrderedParameters().ToList();

                foreach (string sParameterName in possibleParamNames)
                {
                    // Null entries are skipped before IsShared is read.
                    p = listParamsCache.Find(x => x != null && x.IsShared && x.Definition.Name == sParameterName);
                    if (p != null)
                    {
                        break;
                    }
                }

                return p;
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Resolves the first matching name and reads it through
        /// GetParameterValueAsDoubleNotNullable(Parameter), which parses the value's ToString text;
        /// 0 covers a missing parameter, a non-numeric value and a Yes/No value, whose "True" text
        /// does not parse.
        /// </summary>
        public static double GetMultiLanguageParameterValueAsDoubleNotNullable(Element oElement, string parameterTranslations)
        {
            try
            {
                Parameter p = GetMultiLanguageParameter(oElement, parameterTranslations);
                return GetParameterValueAsDoubleNotNullable(p);
            }
            catch (Exception)
            {
            }

            return 0;
        }

        #region FAMILY PARAMETERS

        /// <summary>
        /// Family-document counterpart: same semicolon-separated, trimmed, first-hit rule, resolved
        /// through FamilyManager.get_Parameter.
        /// </summary>
        public static FamilyParameter GetMultiLanguageParameter(FamilyManager familyManager, string parameterTranslations)
        {
            try
            {
                string[] parameterNames = parameterTranslations.Split(';');
                FamilyParameter p = null;
                foreach (string yParameterName in parameterNames)
                {
                    p = GetParameter(familyManager, yParameterName.Trim());
                    if (p != null)
                    {
                        return p;
                    }
                }
                return p;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Checks every name on the instance before trying any name on the type, so an instance hit
        /// for a later name beats a type hit for an earlier one; contrast
        /// GetParameter_InstanceOrType(Element, List&lt;string&gt;). The type comes from
        /// CollectorUtils.GetObjectType here rather than GetObjectTypeAsElement. A null element
        /// gives null; a null list throws and returns null.
        /// </summary>
        public static Parameter GetParameter(this Element oBeam, List<string> parameterNames)
        {
            try
            {
                if (oBeam != null)
                {
                    foreach (string xParameterNameInstance in parameterNames)
                    {
                        Parameter xInstanceList = GetParameter(oBeam, xParameterNameInstance);
                        if (xInstanceList != null)
                        {
                            return xInstanceList;
                        }
                    }

                    var elementType = CollectorUtils.GetObjectType(oBeam);

                    if (elementType != null)
                    {
                        foreach (string xParameterNameType in parameterNames)
                        {
                            Parameter xInstanceList = GetParameter(elementType, xParameterNameType);
                            if (xInstanceList != null)
                            {
                                return xInstanceList;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;         
        }

        /// <summary>
        /// Writes text through Parameter.Set(string) and returns Revit's bool. A read-only
        /// parameter gives false without calling Set; a null parameter throws on IsReadOnly and
        /// also returns false.
        /// </summary>
        public static bool SetParameterValue(this Parameter p, string value)
        {
            try
            {
                if (p.IsReadOnly)
                {
                }
                else
                {
                    return p.Set(value);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Integer write with the same read-only and null rules as the string overload.
        /// </summary>
        public static bool SetParameterValue(this Parameter p, int value)
        {
            try
            {
                if (p.IsReadOnly)
                {
                }
                else
                {
                    return p.Set(value);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// ElementId write with the same read-only and null rules.
        /// </summary>
        public static bool SetParameterValue(this Parameter p, ElementId value)
        {
            try
            {
                if (p.IsReadOnly)
                {
                }
                else
                {
                    return p.Set(value);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Double write with an explicit null check; the value goes to Set unchanged, so it must
        /// already be in Revit internal units.
        /// </summary>
        public static bool SetParameterValue(this Parameter p, double value)
        {
            try
            {
                if (p != null && p.IsReadOnly == false)
                {
                    return p.Set(value);
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// General write that picks a typed Set from the value's runtime type: string, double,
        /// decimal (converted to double), Element (its Id), ElementId, int, or bool (stored as 1 or
        /// 0). Doubles are written as given, with no unit conversion. A value of another type, such
        /// as float or long, matches no branch and returns false. A null or DBNull value clears the
        /// parameter to the zero value of its storage type instead of being ignored.
        /// </summary>
        public static bool SetParameterValue(this Parameter p, object value)
        {
            try
            {
                if (p == null)
                {
                    return false;
                }

                // The writable check applies only to non-null values; a null value skips this
                // block and reaches the clearing block below.
                if ((!(value is DBNull)) && (value != null) && p.IsReadOnly == false)
                {
                    if (value is string)
                    {
                        string xValue = value.ToString();
                        return p.Set(xValue);
                    }
                    else if (value is double)
                    {
                        double xValue = (double)value;
                        return p.Set(xValue);
                    }
                    else if (value is decimal)
                    {
                        double xValue = Convert.ToDouble(value);
                        return p.Set(xValue);
                    }
                    else if (value is Element)
                    {
                        // An Element is written as its Id, so the target needs ElementId storage
                        // for Set to accept it.
                        ElementId xValue = (value as Element).Id;
                        return p.Set(xValue);
                    }
                    else if (value is ElementId)
                    {
                        ElementId xValue = value as ElementId;
                        return p.Set(xValue);
                    }
                    else if (value is int)
                    {
                        int xValue = (int)value;
                        return p.Set(xValue);
                    }
                    else if (value is bool)
                    {
                        // Mirrors GetParameterValue, which turns Yes/No integers back into bool:
                        // true is written as 1, false as 0.
                        bool xValue = (bool)value;
                        int intValue = 0;
                        if (xValue)
                        {
                            intValue = 1;
                        }
                        return p.Set(intValue);
                    }
                }

                // Clearing values per storage type are 0.0, InvalidElementId, empty string and 0.
                // The read-only check is not repeated here; on a read-only parameter Set fails and
                // the method returns false. Example: copying a null from a missing source onto a
                // Length parameter sets it to 0.0.
                if ((value is DBNull) || (value == null))
                {
                    switch (p.StorageType)
                    {
                        case StorageType.Double: return p.Set(0.0);
                        case StorageType.ElementId: return p.Set(ElementId.InvalidElementId);
                        case StorageType.String: return p.Set(string.Empty);
                        case StorageType.Integer: return p.Set(0);
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// For Double-storage parameters every number passes through MyUnit conversion, unlike
        /// SetParameterValue(object), which writes doubles unchanged. A string is first parsed as a
        /// plain number by DoubleUtilities.TryParse and run through
        /// MyUnit.ConvertToInternalUnitsParameter; failing that,
        /// MyUnit.ConvertToApiFromVisibleStringValue parses it with the document's units. A
        /// non-string value is unboxed with (double), so a boxed int throws and returns false.
        /// </summary>
        public static bool SetParameterValueNonApi(Document doc, Parameter p, object value)
        {
            try
            {
                if ((!(value is DBNull)) && (value != null) && p.StorageType == StorageType.Double)
                {
                    if (value is string)
                    {
                        double xOut = 0;
                        if (DoubleUtilities.TryParse((string)value, out xOut))
                        {
                            xOut = MyUnit.ConvertToInternalUnitsParameter(xOut, p);
                            return p.Set(xOut);
                        }
                        else if (MyUnit.ConvertToApiFromVisibleStringValue((string)value, doc.GetUnits(), p.Definition.GetDataType(), out xOut))
                        {
                            // A string that neither parser accepts falls through to return false
                            // without writing.
                            return p.Set(xOut);
                        }
                    }
                    else
                    {
                        double xOut = MyUnit.ConvertToInternalUnitsParameter((double)value, p);
                        return p.Set(xOut);
                    }
                }
                else
                {
                    // Non-double storage and null or DBNull values take the general path,
                    // including its clearing of null.
                    return SetParameterValue(p, value);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Built-in wrappers get the parameter with Element.get_Parameter and forward to the typed
        /// SetParameterValue overload; a missing parameter returns false. A null element is not
        /// caught, so get_Parameter throws to the caller.
        /// </summary>
        public static bool SetParameterValue(Element element, BuiltInParameter builtInParameter, string value)
        {
            Parameter p = element.get_Parameter(builtInParameter);

            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }

        public static bool SetParameterValue(this Element element, BuiltInParameter builtInParameter, double value)
        {
            Parameter p = element.get_Parameter(builtInParameter);
            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }

        /// <summary>
        /// C# has no implicit bool-to-int conversion, so this call binds to the object overload,
        /// which stores true as 1 and false as 0.
        /// </summary>
        public static bool SetParameterValue(this Element element, BuiltInParameter builtInParameter, bool value)
        {
            Parameter p = element.get_Parameter(builtInParameter);
            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }

        public static bool SetParameterValue(Element element, BuiltInParameter builtInParameter, int value)
        {
            Parameter p = element.get_Parameter(builtInParameter);
            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }

        public static bool SetParameterValue(Element element, BuiltInParameter builtInParameter, ElementId value)
        {
            Parameter p = element.get_Parameter(builtInParameter);
            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }

        /// <summary>
        /// Name-based wrappers look up through GetParameter, which already maps a null element to a
        /// null parameter; missing parameters return false.
        /// </summary>
        public static bool SetParameterValue(Element element, string parameterName, string value)
        {
            if (element == null)
            {
                return false;
            }
            Parameter p = GetParameter(element, parameterName);
            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }

        /// <summary>
        /// The double is written without unit conversion, as internal units.
        /// </summary>
        public static bool SetParameterValue(this Element element, string parameterName, double value)
        {
            Parameter p = GetParameter(element, parameterName);

            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }

        public static bool SetParameterValue(Element element, string parameterName, int value)
        {
            Parameter p = GetParameter(element, parameterName);
            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }

        /// <summary>
        /// Goes through the object overload, so a null value clears the parameter.
        /// </summary>
        public static bool SetParameterValue(this Element element, string parameterName, object value)
        {
            Parameter p = GetParameter(element, parameterName);
            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }

        /// <summary>
        /// Family-document writes: FamilyManager.get_Parameter finds the parameter and Set writes
        /// it for the family manager's current type; a missing parameter or a thrown exception
        /// returns false.
        /// </summary>
        public static bool SetParameterValue(FamilyManager familyManager, string parameterName, double value)
        {
            FamilyParameter fp = GetParameter(familyManager, parameterName);
            if (fp != null)
                return Set(familyManager, fp, value);
            else
                return false;
        }

        public static bool SetParameterValue(FamilyManager familyManager, string parameterName, string value)
        {
            FamilyParameter fp = GetParameter(familyManager, parameterName);
            if (fp != null)
                return Set(familyManager, fp, value);
            else
                return false;
        }

        /// <summary>
        /// Only boxed double and string values are forwarded; any other runtime type, including int
        /// and bool, returns false without touching the family.
        /// </summary>
        public static bool SetParameterValue(FamilyManager familyManager, string parameterName, object value)
        {
            if (value is double)
                return SetParameterValue(familyManager, parameterName, (double)value);
            else if (value is string)
                return SetParameterValue(familyManager, parameterName, (string)value);
            else
                return false;
        }

        /// <summary>
        /// Built-in object write; a null value clears as in the object overload.
        /// </summary>
        public static bool SetParameterValue(this Element element, BuiltInParameter bic, object value)
        {
            Parameter p = element.get_Parameter(bic);
            if (p != null)
                return SetParameterValue(p, value);
            else
                return false;
        }
        
        /// <summary>
        /// Copies one built-in parameter between elements by reading it from from and writing it to
        /// to through the object overload. A source that lacks the parameter yields null, and the
        /// destination is then cleared to 0, empty text or InvalidElementId. Returns false for null
        /// elements, a missing destination parameter or a failed write.
        /// </summary>
        public static bool CopyParameterValue(Element from, Element to, BuiltInParameter bic)
        {
            try
            {
                if (from != null && to != null)
                    return SetParameterValue(to, bic, GetParameterValue(from, bic));
            }
            catch
            { }
            return false; 
        }

        /// <summary>
        /// Name-based copy with the same clearing behaviour when the source parameter is missing.
        /// </summary>
        public static bool CopyParameterValue(Element from, Element to, string parameterName)
        {
            try
            {
                if (from != null && to != null)
                    return SetParameterValue(to, parameterName, GetParameterValue(from, parameterName));
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Converts value with Convert.ChangeType before writing, so type decides which Set is
        /// used. Example: "3" with typeof(int) becomes int 3 and goes through Set(int); "abc" with
        /// typeof(int) throws and returns false. A null value with a reference type stays null and
        /// clears the parameter; with a value type it throws and returns false.
        /// </summary>
        public static bool SetParameterValue(Element element, string parameterName, object value, Type type)
        {
            Parameter p = GetParameter(element, parameterName);
            if (p != null)
                try
                {
                    object val = Convert.ChangeType(value, type);
                    return SetParameterValue(p, val);
                }
                catch
                {
                }

            return false;
        }

        /// <summary>
        /// Writes to the instance parameter when it exists, otherwise to the same-named parameter
        /// on the type element. A type write changes the value seen by every instance of that type.
        /// Returns false when neither has the parameter.
        /// </summary>
        public static bool SetParameterValueInstanceOrType(this Element element, string parameterName, object value)
        {
            Parameter p = GetParameter(element, parameterName);
            if (p != null)
            {
                return SetParameterValue(p, value);
            }
            else
            {
                Element element_Type = element.GetObjectTypeAsElement();
                if (element_Type != null)
                {
                    p = GetParameter(element_Type, parameterName);
                    if (p != null)
                    {
                        return SetParameterValue(p, value);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes only when the element has exactly one writable parameter among its ordered
        /// parameters; zero or several writable parameters return false without writing. The value
        /// goes through Set(string).
        /// </summary>
        public static bool SetParameterSingleValue1(Element element, string value)
        {
            ParameterSet ps = ParametersSet(element);

            List<Parameter> availableParams = new List<Parameter>();
            foreach (Parameter p in ps)
            {
                // Only writability counts here; the parameter's name and type are not considered.
                if (!p.IsReadOnly)
                {
                    availableParams.Add(p);
                }
            }

            if (availableParams.Count == 1)
            {
                return SetParameterValue(availableParams[0], value);
            }

            return false;
        }

        /// <summary>
        /// Copies a value between two parameters when their storage types match, without returning
        /// a result. It stops when either parameter is null or when neither has a value; if only
        /// the source lacks a value, whatever its As method returns is still written. Read-only
        /// targets and failed writes are skipped silently.
        /// </summary>
        public static void SetParameterValue(Parameter parameterFrom, Parameter parameterTo)
        {
            if (parameterTo == null || parameterFrom == null)
            {
                return;
            }
            else if (!parameterFrom.HasValue && !parameterTo.HasValue)
            {
                return;
            }
            else
            {
                if (parameterTo.StorageType == StorageType.Double)
                {
                    double oValue = parameterFrom.AsDouble();
                    // The Double target is written only when the source also has Double storage;
                    // the Integer and String branches below apply the same same-storage rule.
                    if (parameterFrom.StorageType == StorageType.Double)
                    {
                        try
                        {
                            if (!parameterTo.IsReadOnly)
                            {
                                parameterTo.Set(oValue);
                            }
                        }
                        catch
                        { }
                    }
                }
                else if (parameterTo.StorageType == StorageType.ElementId)
                {
                    ElementId elementId = parameterFrom.AsElementId();

                    try
                    {
                        if (!parameterTo.IsReadOnly)
                        {
                            parameterTo.Set(elementId);
                        }
                    }
                    catch
                    { }
                }
                else if (parameterTo.StorageType == StorageType.Integer)
                {
                    int oValue = parameterFrom.AsInteger();
                    if (parameterFrom.StorageType == StorageType.Integer)
                    {
                        try
                        {
                            if (!parameterTo.IsReadOnly)
                            {
                                parameterTo.Set(oValue);
                            }
                        }
                        catch
                        { }
                    }
                }
                else if (parameterTo.StorageType == StorageType.String)
                {
                    string oValue = parameterFrom.AsString();
                    if (parameterFrom.StorageType == StorageType.String)
                    {
                        try
                        {
                            if (!parameterTo.IsReadOnly)
                            {
                                parameterTo.Set(oValue);
                            }
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Reading twin of SetParameterSingleValue1: when exactly one writable ordered parameter
        /// exists, its display string from GetParameterValueString is returned; otherwise, or on
        /// failure, an empty string.
        /// </summary>
        public static string GetParameterSingleValueAsString1(Element element)
        {
            try
            {
                ParameterSet ps = ParametersSet(element);
                List<Parameter> availableParams = new List<Parameter>();
                foreach (Parameter p in ps)
                {
                    if (!p.IsReadOnly)
                    {
                        availableParams.Add(p);
                    }
                }

                if (availableParams.Count == 1)
                {
                    return GetParameterValueString(availableParams[0]);
                }
            }
            catch
            { }
            return "";
        }

        /// <summary>
        /// Copies every ordered parameter of source onto destination. Built-in parameters are
        /// matched by enum, so the match does not depend on the displayed name; project and shared
        /// parameters, whose BuiltInParameter is INVALID, are matched by name. Read-only targets
        /// are skipped. A null source value clears the target unless doNotAssignNull is set. Each
        /// parameter has its own try, so one failure does not stop the rest, and
        /// SetParameterValue's result is not checked.
        /// </summary>
        public static void CopyAllInstanceParameters(Element source, Element destination, bool exludePhase = false, bool excludeMark = false, bool doNotAssignNull = false)
        {
            foreach (Parameter p in ParametersSet(source))
            {
                try
                {
                    Parameter pRoof = null;
                    if (p.Definition is InternalDefinition && (p.Definition as InternalDefinition).BuiltInParameter != BuiltInParameter.INVALID)
                    {
                        // When exludePhase is true, three built-in ids written here as raw
                        // integers are skipped; the cast to int compares the enum's numeric value.
                        if (exludePhase && ((int)(p.Definition as InternalDefinition).BuiltInParameter == -1012100 || (int)(p.Definition as InternalDefinition).BuiltInParameter == -1012101 || (int)(p.Definition as InternalDefinition).BuiltInParameter == -1012110))
                        {
                            continue;
                        }
                        // When excludeMark is true, ALL_MODEL_MARK is left untouched on the
                        // destination.
                        if (excludeMark && (p.Definition as InternalDefinition).BuiltInParameter == BuiltInParameter.ALL_MODEL_MARK)
                        {
                            continue;
                        }

                        // Looked up on the destination by the same enum, independent of the
                        // displayed name.
                        pRoof = GetParameter(destination, (p.Definition as InternalDefinition).BuiltInParameter);
                    }
                    else
                    {
                        // Name match for project and shared parameters, through LookupParameter on
                        // the destination instance.
                        pRoof = GetParameter(destination, p.Definition.Name);
                    }

                    if (pRoof != null)
                    {
                        if (pRoof.IsReadOnly == false)
                        {
                            object xFromSource = GetParameterValue(p);
                            // A null value would reach the object overload and clear the target,
                            // so this skip keeps the target's existing value.
                            if(doNotAssignNull && xFromSource == null)
                            {
                                continue;
                            }
                            bool setSuccess = SetParameterValue(pRoof, xFromSource);
                        }
                    }
                }

                catch
                { }
            }
        }

        /// <summary>
        /// Driven by the destination's ordered parameters rather than the source's: for each
        /// writable destination parameter, the same-named value is read from the source instance,
        /// or from its type when the instance value is null, and written. Null source values are
        /// skipped, so unmatched destination parameters keep their values. Matching is by name
        /// only, and each parameter has its own try.
        /// </summary>
        public static void CopyAllInstanceOrTypeParameters(Element source, Element destination)
        {
            ParameterSet parameters = ParametersSet(destination);
            foreach (Parameter destinationParameter in parameters)
            {
                try
                {
                    if(destinationParameter != null)
                    {
                        if (destinationParameter.IsReadOnly == false)
                        {
                            object xValue = GetParameterValueInstaceOrType(source, destinationParameter.Definition.Name);
                            if (xValue != null)
                            {
                                var xTest = SetParameterValue(destinationParameter, xValue);
                            }
                        }
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE PROPERTIES
        /// Don't test if the enum exists or it return -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="_element"></param>
        /// <param name="ParameterName"></param>
        /// <returns></returns>
        public static object GetParameterValueInstaceOrType(Element _element, string ParameterName)
        {
            Parameter p = null;
            return GetParameterValueInstaceOrType(_element, ParameterName, ref p);
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE PROPERTIES
        /// Don't test if the enum exists or it return -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="_element"></param>
        /// <param name="ParameterName"></param>
        /// <returns></returns>
        public static string GetParameterValueInstaceOrTypeAsStringNotNullable(this Element _element, string ParameterName)
        {
            try
            {
                object xValue = GetParameterValueInstaceOrType(_element, ParameterName);
                if (xValue != null && xValue is string)
                {
                    return xValue.ToString();
                }
            }
            catch
            { }
            return string.Empty;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE PROPERTIES
        /// Don't test if the enum exists or it return -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="_element"></param>
        /// <param name="ParameterName"></param>
        /// <returns></returns>
        public static double GetParameterValueInstaceOrTypeDoubleNotNulable(this Element _element, string ParameterName)
        {
            double output = 0;
            try
            {
                Parameter p = null;
                object xValue = GetParameterValueInstaceOrType(_element, ParameterName, ref p);
                if (xValue != null)
                {
                    output = (double)xValue;
                }
            }
            catch
            { }
            return output;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE PROPERTIES
        /// Don't test if the enum exists or it return -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="_element"></param>
        /// <param name="ParameterName"></param>
        /// <returns></returns>
        public static double GetParameterValueInstaceOrTypeDoubleNotNulable(this Element _element, string ParameterName, out Parameter p)
        {
            p = null;
            double output = 0;
            try
            {
                object xValue = GetParameterValueInstaceOrType(_element, ParameterName, ref p);
                if (xValue != null)
                {
                    output = (double)xValue;
                }
            }
            catch
            { }
            return output;
        }

        /// <summary>
        /// Built-in twin with the same p reporting and the same (double) unboxing.
        /// </summary>
        public static double GetParameterValueInstaceOrTypeDoubleNotNulable(this Element _element, BuiltInParameter bic, out Parameter p)
        {
            p = null;
            double output = 0;
            try
            {
                object xValue = GetParameterValueInstaceOrType(_element, bic, ref p);
                if (xValue != null)
                {
                    output = (double)xValue;
                }
            }
            catch
            { }
            return output;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE PROPERTIES
        /// Don't test if the enum exists or it return -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="_element"></param>
        /// <param name="ParameterName"></param>
        /// <returns></returns>
        public static int GetParameterValueInstaceOrTypeIntegerNotNulable(this Element _element, string ParameterName)
        {
            int output = 0;
            try
            {
                Parameter p = null;
                object xValue = GetParameterValueInstaceOrType(_element, ParameterName, ref p);
                if (xValue != null)
                {
                    output = (int)xValue;
                }
            }
            catch
            { }
            return output;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE PROPERTIES
        /// Don't test if the enum exists or it return -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="_element"></param>
        /// <param name="ParameterName"></param>
        /// <returns></returns>
        public static bool GetParameterValueInstaceOrTypeBooleanNotNulable(this Element _element, string ParameterName)
        {
            try
            {
                if (_element != null)
                {
                    Parameter p = null;
                    object xValue = GetParameterValueInstaceOrType(_element, ParameterName, ref p);
                    bool output = false;
                    if (xValue != null)
                    {
                        if (bool.TryParse(xValue.ToString(), out output))
                        {
                            return output;
                        }
                    }
                }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE PROPERTIES
        /// Don't test if the enum exists or it return -1 because it could be an shared parameter with this name
        /// </summary>
        /// <param name="_element"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static object GetParameterValueInstaceOrType(Element _element, string parameterName, ref Parameter p)
        {
            try
            {
                object output = null;
                p = GetParameter(_element, parameterName);
                if (p != null)
                {
                    output = GetParameterValue(p);
                }
                if (output == null)
                {
                    Element element_Type = _element.GetObjectTypeAsElement();
                    if (element_Type != null)
                    {
                        p = GetParameter(element_Type, parameterName);
                        // p is left null when the type has no such parameter, so it then reports
                        // nothing found even if the instance had a parameter whose value was null.
                        if (p == null)
                        {
                            return null;
                        }
                        output = GetParameterValue(p);
                    }
                }
                return output;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// If the parameter is not found in instance element, the function will search it in ELEMENT TYPE PROPERTIES
        /// </summary>
        /// <param name="_element"></param>
        /// <param name="bic"></param>
        /// <returns></returns>
        public static object GetParameterValueInstaceOrType(Element _element, BuiltInParameter bic, ref Parameter p)
        {
            try
            {
                object output = null;
                p = GetParameter(_element, bic);
                if (p != null)
                {
                    output = GetParameterValue(p);
                }
                if (output == null)
                {
                    Element element_Type = _element.GetObjectTypeAsElement();
                    if (element_Type != null)
                    {
                        p = GetParameter(element_Type, bic);
                        if (p == null)
                        {
                            return null;
                        }
                        output = GetParameterValue(p);
                    }
                }
                return output;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Gets the parameter value as a string: the display value string, or the API value when returnApiValueAsString is true.
        /// IT RETURN STRING "" IF THERE IS NO VALUE STRING FOR THE PARAMETER
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string GetParameterValueString(this Parameter p, bool returnApiValueAsString = false)
        {
            try
            {
                switch (p?.StorageType)
                {
                    case StorageType.Double:
                        if (returnApiValueAsString == false)
                        {
                            string xV = p.AsValueString();
                            return xV ?? "";
                        }
                        else
                        {
                            // An empty double parameter gives an empty string rather than a
                            // number.
                            return p.HasValue ? Convert.ToString(p.AsDouble()) : "";
                        }

                    case StorageType.String:
                        var xAsString = p.AsString();
                        return xAsString ?? "";

                    case StorageType.ElementId:

                        if (returnApiValueAsString == false)
                        {
                            //Do not remove the new creation.
                            //p.AsElementId() - it only returns the object changed state after it was extracted into a variable.
                            ElementId oElementId = new ElementId(p.AsElementId().IntegerValue);
                            // An id that resolves to no element, or an element with a null Name,
                            // gives an empty string.
                            var element = CollectorUtils.GetElement(p.Element.Document, oElementId);
                            if (element == null)
                                return "";
                            if (element.Name == null)
                                return "";
                            else
                                return element.Name;
                        }
                        else
                        {
                            // The id's number as text; InvalidElementId gives "-1".
                            return p.AsElementId().IntegerValue.ToString();
                        }

                    case StorageType.Integer:
                        // VIEW_DISCIPLINE shows the ViewDiscipline enum member name when the
                        // integer is a defined member, otherwise the plain number.
                        if ((p.Definition as InternalDefinition).BuiltInParameter == BuiltInParameter.VIEW_DISCIPLINE)
                        {
                            var value2 = p.AsInteger();
                            if (Enum.IsDefined(typeof(ViewDiscipline), value2))
                            {
                                ViewDiscipline viewDisc = (ViewDiscipline)value2;
                                return viewDisc.ToString();
                            }
                            return value2.ToString();
                        }

                        else if (((p.Definition as InternalDefinition).BuiltInParameter) == ((BuiltInParameter)(-1152375)))
                        {
                            // One further built-in id, given as a raw integer, is shown as its
                            // plain integer text without consulting AsValueString.
                            return Convert.ToString(p.AsInteger());
                        }
                        else if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                        {
                            // Yes/No text comes from Convert.ToString(bool), "True" or "False",
                            // and is produced even when returnApiValueAsString is true.
                            if (p.AsInteger() == 1)
                            {
                                return Convert.ToString(true);
                            }
                            else
                            {
                                return Convert.ToString(false);
                            }
                        }
                        else
                        {
                            // If AsValueString throws or returns blank text, the plain integer
                            // text is used instead.
                            string valueString = "";
                            try
                            {
                                valueString = p.AsValueString();
                            }
                            catch
                            { }
                            if (!string.IsNullOrWhiteSpace(valueString))
                            {
                                return valueString;
                            }
                            return Convert.ToString(p.AsInteger());
                        }
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Name lookup on the instance only; a null element, a missing parameter or a failure
        /// returns an empty string.
        /// </summary>
        public static string GetParameterValueString(this Element element, string parameterName)
        {
            try
            {
                if (element != null)
                {
                    Parameter p = GetParameter(element, parameterName);
                    if (p == null)
                    {
                        return "";
                    }

                    return GetParameterValueString(p);
                }
            }
            catch
            { }

            return "";
        }

        /// <summary>
        /// Type-only lookup; a missing type element passes null to GetParameter, which returns
        /// null, so the result is an empty string.
        /// </summary>
        public static string GetTypeParameterValueString(this Element element, string parameterName)
        {
            try
            {
                if (element != null)
                {
                    Element element_Type = element.GetObjectTypeAsElement();
                    Parameter p = GetParameter(element_Type, parameterName);
                    if (p == null)
                    {
                        return "";
                    }

                    return GetParameterValueString(p);
                }
            }
            catch
            { }

            return "";
        }

        /// <summary>
        /// Built-in lookup; a null element is handled by the null-conditional and gives an empty
        /// string.
        /// </summary>
        public static string GetParameterValueString(this Element element, BuiltInParameter builtInParameter)
        {
            try
            {
                var p = element?.get_Parameter(builtInParameter);
                if (p == null)
                    return "";
                return GetParameterValueString(p);
            }
            catch
            {
            }
            return "";
        }

        #region ELEMENT PARAMETERS SET
        /// <summary>
        /// Could exclude parameters by the thier numbe identifier
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="exeptions"></param>
        public static void CopyAllInstanceParameters(Element source, Element destination, int[] exeptions)
        {
            foreach (Parameter p in ParametersSet(source))
            {
                try
                {
                    Parameter pRoof = GetParameter(destination, p.Definition.Name);
                    // Ids in exeptions are compared with the destination parameter's
                    // Id.IntegerValue, not the source's.
                    if (exeptions.Contains(pRoof.Id.IntegerValue))
                    {
                        continue;
                    }
                    if (pRoof != null)
                    {
                        if (!pRoof.IsReadOnly)
                        {
                            object xFromSource = GetParameterValue(p);
                            bool test = SetParameterValue(pRoof, xFromSource);
                        }
                    }
                }

                catch
                { }
            }
        }

        /// <summary>
        /// Reads name or, failing that, alternativeName from the instance; null when neither exists
        /// or when the value itself is null.
        /// </summary>
        public static object GetValue(this Element elem, string name, string alternativeName)
        {
            Parameter p = GetParameter(elem, name, alternativeName);

            if (p != null)
            {
                return GetParameterValue(p);
            }
            else
            {
                return null;
            }
        }

        public static double GetParameterValueAsDoubleNotNullable(this Element oElement, string paramName)
        {
            try
            {
                if(oElement == null)
                {
                    return 0;
                }
                object oValue = GetParameterValue(oElement, paramName);
                if (oValue == null)
                {
                    return 0;
                }
                return Convert.ToDouble(oValue);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public static double GetParameterValueAsDoubleNotNullable(this Parameter param)
        {
            try
            {
                object oValue = GetParameterValue(param);
                if (oValue == null)
                {
                    return 0;
                }
                double xOut = 0;
                if (!double.TryParse(oValue.ToString(), out xOut))
                {
                    xOut = 0;
                }
                return xOut;
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Writes parameters and values from a dictionary. Key is as string paramter name value is what will be written in the parameter.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameters"></param>
        public static void SetParameterValues(this Element element, Dictionary<string, object> parameters)
        {
            foreach (KeyValuePair<string, object> parametername in parameters)
            {
                Parameter p = GetParameter(element, parametername.Key);
                if (p != null)
                {
                    // The write's result is ignored, so a failed write leaves the parameter as it
                    // was without notice.
                    SetParameterValue(p, parametername.Value);
                }
            }
        }

        /// <summary>
        /// Passes text to Parameter.SetValueString, which parses it as a value with units; any
        /// exception gives false.
        /// </summary>
        public static bool SetParameterValueString(Parameter p, string value)
        {
            try
            {
                return p.SetValueString(value);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// String parameters receive the text unchanged through Set; every other storage type goes
        /// through SetValueString parsing. A missing parameter or a failure gives false.
        /// </summary>
        public static bool SetParameterValueString(Element element, string parameterName, string value)
        {
            try
            {
                Parameter p = GetParameter(element, parameterName);
                if (p != null)
                {
                    if (p.StorageType == StorageType.String)
                    {
                        return p.Set(value);
                    }
                    else
                        return SetParameterValueString(p, value);
                }
            }
            catch
            { }
            return false;
        }
        #endregion

        /// <summary>
        /// Checks whether text is acceptable for a parameter, without writing anything. With
        /// isDouble, it first tries MyUnit.ConvertToApiFromVisibleStringValue when
        /// MyUnit.IsValidUnitType accepts the spec, which reports through the ref flag, and
        /// otherwise requires double.TryParse in the current culture; storageType is not consulted
        /// then. Without isDouble, only Integer storage is checked; String, ElementId and other
        /// storage types accept any text.
        /// </summary>
        public static bool ValidateValue(Document doc, bool isDouble, StorageType storageType, ForgeTypeId parameterType, string value)
        {
            if (isDouble)
            {
                bool canBeAConvertedVisibleValue = false;
                if (MyUnit.IsValidUnitType(parameterType))
                {
                    MyUnit.ConvertToApiFromVisibleStringValue(value, doc, parameterType, ref canBeAConvertedVisibleValue);
                }

                if (!canBeAConvertedVisibleValue)
                {
                    //Validates a value to double. Can return a double which is not converted to the Revit Unit!!!!!!!!
                    double parsedValue = 0;
                    if (!double.TryParse(value, out parsedValue))
                    {
                        return false;
                    }
                }
            }
            else
            {
                switch (storageType)
                {
                    default:
                        break;

                    case StorageType.Integer:
                        {
                            // Yes/No accepts "true" or "false" in any letter case, so "TRUE"
                            // passes while "1" and "0" fail. Other integers need int.TryParse:
                            // "12" passes, "1.5" fails.
                            if (parameterType == SpecTypeId.Boolean.YesNo)
                            {
                                if (!value.ToLower().Equals("true") && !value.ToLower().Equals("false"))
                                {
                                    return false;//none 0/1, true/false
                                }
                            }
                            else
                            {
                                int parsedValue = 0;
                                if (int.TryParse(value, out parsedValue) == false)
                                {
                                    return false;
                                }
                            }
                        }

                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the length from GetLengthByNameNullable, or 0 when none was found or reading
        /// failed.
        /// </summary>
        public static double GetLengthByName(Element element)
        {
            try
            {
                double? lengthValue = GetLengthByNameNullable(element);
                if (lengthValue == null)
                {
                    return 0;
                }
                return (double)lengthValue;
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Candidate names come from the resource string mlLength split on ';' without trimming.
        /// The first candidate that exists on the instance and has Double storage wins; a
        /// same-named parameter of another storage type is passed over and the next name tried.
        /// Returns the raw AsDouble in internal units, or null.
        /// </summary>
        public static double? GetLengthByNameNullable(Element element)
        {
            try
            {
                string[] parameterNames = Properties.Resources.mlLength.Split(';');
                Parameter p = null;
                foreach (string parameterName in parameterNames)
                {
                    p = GetParameter(element, parameterName);
                    if (p != null)
                    {
                        if (p.StorageType == StorageType.Double)
                        {
                            return p.AsDouble();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        #region PARAMETERS
        /// <summary>
        /// Looks up by Definition through Element.get_Parameter; a null element or any exception
        /// gives null.
        /// </summary>
        public static Parameter GetParameter(this Element element, Definition definition)
        {
            Parameter p = null;
            try
            {
                p = element.get_Parameter(definition);
            }
            catch
            {
            }
            return p;
        }

        /// <summary>
        /// Behaves like the Element overload; C# binds here when the argument's static type is
        /// FamilySymbol.
        /// </summary>
        public static Parameter GetParameter(FamilySymbol element, Definition definition)
        {
            Parameter p = null;
            try
            {
                p = element.get_Parameter(definition);
            }
            catch
            {
            }
            return p;
        }

        /// <summary>
        /// Same for arguments whose static type is FamilyInstance.
        /// </summary>
        public static Parameter GetParameter(FamilyInstance element, Definition definition)
        {
            Parameter p = null;
            try
            {
                p = element.get_Parameter(definition);
            }
            catch
            {
            }
            return p;
        }

        #endregion

        #region FAMILY PARAMETERS

        /// <summary>
        /// FamilyManager lookup by name; any exception, including one from a null manager, gives
        /// null.
        /// </summary>
        public static FamilyParameter GetParameter(FamilyManager familyManager, string name)
        {
            FamilyParameter p = null;
            try
            {
                p = familyManager.get_Parameter(name);
            }
            catch
            {
            }
            return p;
        }

        /// <summary>
        /// Same lookup by built-in parameter.
        /// </summary>
        public static FamilyParameter GetParameter(FamilyManager familyManager, BuiltInParameter builtInParameter)
        {
            FamilyParameter p = null;
            try
            {
                p = familyManager.get_Parameter(builtInParameter);
            }
            catch
            {
            }
            return p;
        }

        /// <summary>
        /// Adds a family parameter in the given group and spec as an instance or type parameter;
        /// any exception from FamilyManager.AddParameter gives null, so callers test for null
        /// rather than catching.
        /// </summary>
        public static FamilyParameter AddParameter(FamilyManager familyManager, string name, ForgeTypeId builtInParameterGroup, ForgeTypeId parameterType, bool instance)
        {
            FamilyParameter p = null;
            try
            {
                p = familyManager.AddParameter(name, builtInParameterGroup, parameterType, instance);
            }
            catch
            {
                p = null;
            }
            return p;
        }

        public static bool SetNonApi(Document familyDoc, FamilyParameter parameter, object value)
        {
            // Starts as true and only a thrown exception turns it false, so a call that writes
            // nothing still reports true.
            bool output = true;
            try
            {
                // This mirrors SetParameterValueNonApi for family parameters. Integer and
                // element-id values use their typed Set overloads, and other values are
                // stringified and sent to the string Set overload.
                if ((!(value is DBNull)) && (value != null) && parameter.StorageType == StorageType.Double)
                {
                    if (value is string)
                    {
                        double xOut = 0;
                        // A double string that neither parser accepts writes nothing, and the
                        // method still returns true.
                        if (DoubleUtilities.TryParse((string)value, out xOut))
                        {
                            xOut = MyUnit.ConvertToInternalUnitsParameter(xOut, parameter);
                            familyDoc.FamilyManager.Set(parameter, xOut);
                        }
                        else if (MyUnit.ConvertToApiFromVisibleStringValue((string)value, familyDoc.GetUnits(), parameter.Definition.GetDataType(), out xOut))
                        {
                            familyDoc.FamilyManager.Set(parameter, xOut);
                        }
                    }
                    else
                    {
                        double xOut = MyUnit.ConvertToInternalUnitsParameter((double)value, parameter);
                        familyDoc.FamilyManager.Set(parameter, xOut);
                    }
                }
                else if (parameter.StorageType == StorageType.Integer && (value is int || value is bool || value is string))
                {
                    // Integer storage: a bool maps to 1 or 0, an int passes through, and a string
                    // is tried as a bool first and then with int.Parse. Example: "True" gives 1,
                    // "7" gives 7, "x" throws and the method returns false.
                    int intValue;
                    if (value is bool)
                        intValue = (bool)value ? 1 : 0;
                    else if (value is int)
                        intValue = (int)value;
                    else if (bool.TryParse((string)value, out bool xBool))
                        intValue = xBool ? 1 : 0;
                    else
                        intValue = int.Parse((string)value);
                    familyDoc.FamilyManager.Set(parameter, intValue);
                }
                else if (parameter.StorageType == StorageType.ElementId && value is ElementId)
                {
                    familyDoc.FamilyManager.Set(parameter, (ElementId)value);
                }
                else
                {
                    // Fallback for every other case, including ElementId storage with a
                    // non-ElementId value and any null value: the value's text, or an empty string
                    // when value is null, goes to the string Set overload; if Revit rejects it for
                    // this storage type the outer catch returns false.
                    string xValue = "";
                    try
                    {
                        xValue = value.ToString();
                    }
                    catch  {  }
                    familyDoc.FamilyManager.Set(parameter, xValue);
                }
            }
            catch
            {
                output = false;
            }
            return output;
        }

        /// <summary>
        /// True unless FamilyManager.Set throws; the value lands on the family manager's current
        /// type.
        /// </summary>
        public static bool Set(FamilyManager familyManager, FamilyParameter parameter, string value)
        {
            bool output = true;
            try
            {
                familyManager.Set(parameter, value);
            }
            catch
            {
                output = false;
            }
            return output;
        }

        /// <summary>
        /// Double counterpart; the value is written as given, without unit conversion.
        /// </summary>
        public static bool Set(FamilyManager familyManager, FamilyParameter parameter, double value)
        {
            bool output = true;
            try
            {
                familyManager.Set(parameter, value);
            }
            catch
            {
                output = false;
            }
            return output;
        }

        /// <summary>
        /// Passes formatted text to FamilyManager.SetValueString; true unless it throws.
        /// </summary>
        public static bool SetValueString(FamilyManager familyManager, FamilyParameter parameter, string value)
        {
            bool output = true;
            try
            {
                familyManager.SetValueString(parameter, value);
            }
            catch
            {
                output = false;
            }
            return output;
        }

        /// <summary>
        /// Reads a family parameter's value for one family type as text. Doubles use
        /// FamilyType.AsValueString; ElementIds show the referenced element's name or an empty
        /// string; Yes/No shows "True" or "False", and other integers their number. A call with
        /// exactly three arguments binds here rather than to the five-parameter overload, because
        /// C# prefers the candidate that needs no default values.
        /// </summary>
        public static string GetParameterValueAsString(Document familyDocument, FamilyType familyType, FamilyParameter familyParameter)
        {
            try
            {
                switch (familyParameter.StorageType)
                {
                    default:
                        break;

                    case StorageType.Double:
                        return familyType.AsValueString(familyParameter);

                    case StorageType.String:
                        return familyType.AsString(familyParameter);

                    case StorageType.ElementId:
                        {
                            ElementId elementId = familyType.AsElementId(familyParameter);
                            Element element = CollectorUtils.GetElement(familyDocument, elementId);

                            if (element != null)
                                return element.Name;

                            return string.Empty;
                        }
                    case StorageType.Integer:
                        {
                            if (familyParameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                            {
                                // AsInteger returns int?, so a Yes/No parameter with no value
                                // compares unequal to 1 and shows "False".
                                return familyType.AsInteger(familyParameter) == 1 ? Convert.ToString(true) : Convert.ToString(false);
                            }

                            int? value = familyType.AsInteger(familyParameter);
                            // A nullable int with no value prints as an empty string.
                            return value.ToString();
                        }
                }
            }
            catch
            {
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Forwards to the InternalDefinition overload; a non-internal definition becomes null
        /// there, and the resulting exception yields an empty list.
        /// </summary>
        public static List<ElementId> SetAllowVaryBetweenGroups(Document doc, Parameter p, bool varies)
        {
            return SetAllowVaryBetweenGroups(doc, p.Definition as InternalDefinition, varies);
        }

        /// <summary>
        /// Returns the ElementIds reported by InternalDefinition.SetAllowVaryBetweenGroups, or an
        /// empty list when it throws, including for a null definition.
        /// </summary>
        public static List<ElementId> SetAllowVaryBetweenGroups(Document doc, InternalDefinition parameterInternalDef, bool varies)
        {
            List<ElementId> output = new List<ElementId>();
            try
            {
                output = parameterInternalDef.SetAllowVaryBetweenGroups(doc, varies).ToList();
            }
            catch
            { }
            return output;
        }

        /// <summary>
        /// Turns on variation only when the definition is internal and does not already vary; null
        /// comes back when it already varies, is not internal, or anything throws, so null does not
        /// distinguish these cases.
        /// </summary>
        public static List<ElementId> SetAllowVaryBetweenGroupsIfNot(Document doc, Parameter p)
        {
            try
            {
                InternalDefinition xDef = p.Definition as InternalDefinition;
                if (xDef != null && xDef.VariesAcrossGroups == false)
                {
                    return SetAllowVaryBetweenGroups(doc, xDef, true);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Allows the parameter to vary between groups, once per parameter id.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parameterIdsSetForGroupsAsVariance"></param>
        /// <param name="p"></param>
        public static void SetVariesAcrossGroups(Document doc, ref List<int> parameterIdsSetForGroupsAsVariance, ref Parameter p)
        {
            if (!parameterIdsSetForGroupsAsVariance.Contains(p.Id.IntegerValue))
            {
                try
                {
                    if (p != null && (p.Definition as InternalDefinition).VariesAcrossGroups == false)
                    {
                        (p.Definition as InternalDefinition).SetAllowVaryBetweenGroups(doc, true);
                        // Recorded only after Revit accepted the change; an exception leaves the
                        // id out so the next call tries again.
                        parameterIdsSetForGroupsAsVariance.Add(p.Id.IntegerValue);
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region LAZY PARAMETER FUNCTIONS METHODS
        /// <summary>
        /// Copies a built-in value into a named parameter on the same element; a missing source
        /// clears the target through the object overload.
        /// </summary>
        public static bool CopyParameter(Element oElement, BuiltInParameter bic, string parameterName)
        {
            bool output = false;
            try
            {
                output = SetParameterValue(oElement, parameterName, GetParameterValue(oElement, bic));
            }
            catch
            {
            }
            return output;
        }

        /// <summary>
        /// Same-element copy between two names with no result; a missing source clears the target.
        /// </summary>
        public static void CopyParameter(Element oElement, string copyFrom, string copyTo)
        {
            try
            {
                SetParameterValue(oElement, copyTo, GetParameterValue(oElement, copyFrom));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Instance-or-type copy within one element: reads copyFrom with type fallback and writes
        /// copyTo on the instance or, if absent there, on the type. A null read clears whichever
        /// target parameter is found.
        /// </summary>
        public static bool CopyParameterInstanceOrType(Element oElement, string copyFrom, string copyTo)
        {
            bool output = false;
            try
            {
                output = SetParameterValueInstanceOrType(oElement, copyTo, GetParameterValueInstaceOrType(oElement, copyFrom));
            }
            catch
            {
            }
            return output;
        }

        /// <summary>
        /// The argument order puts elementTo before elementFrom here and in the next overload, the
        /// reverse of CopyParameterValue(from, to, ...).
        /// </summary>
        public static bool CopyParameterInstanceOrType(Element elementTo, Element elementFrom, string parameterName)
        {
            bool output = false;
            try
            {
                output = SetParameterValueInstanceOrType(elementTo, parameterName, GetParameterValueInstaceOrType(elementFrom, parameterName));
            }
            catch
            {
            }
            return output;
        }

        /// <summary>
        /// Instance-or-type copy between two elements and two names, with the same null-clears
        /// rule.
        /// </summary>
        public static bool CopyParameterInstanceOrType(Element elementTo, string parameterNameTo, Element elementFrom, string parameterNameFrom)
        {
            bool output = false;
            try
            {
                output = SetParameterValueInstanceOrType(elementTo, parameterNameTo, GetParameterValueInstaceOrType(elementFrom, parameterNameFrom));
            }
            catch
            {
            }
            return output;
        }

        /// <summary>
        /// True as soon as any element has any of the named parameters on its type element but not
        /// on itself; instance hits do not count. An exception skips the rest of that element's
        /// names and moves on to the next element. Null or empty inputs give false.
        /// </summary>
        public static bool ContainsTypeParameter(List<string> parameterNames, List<Element> elements)
        {
            if (parameterNames != null && parameterNames.Count > 0 && elements != null && elements.Count > 0)
            {
                foreach (Element element in elements)
                {
                    try
                    {
                        foreach (string parameterName in parameterNames)
                        {
                            bool isType = false;
                            // isType is reset for each name because GetParameter_InstanceOrType
                            // leaves it unchanged on a miss.
                            Parameter p = GetParameter_InstanceOrType(element, parameterName, ref isType);
                            if (p != null && isType == true)
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the instance has a parameter with that name; the type is not consulted.
        /// </summary>
        public static bool HasParameter(this Element elem, string parameterName)
        {
            try
            {
                if (elem != null)
                {
                    return GetParameter(elem, parameterName) != null;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// True when the instance or its type has the parameter.
        /// </summary>
        public static bool HasParameterInstanceOrType(this Element elem, string parameterName)
        {
            try
            {
                if (elem != null)
                {
                    return GetParameter_InstanceOrType(elem, parameterName) != null;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Built-in check on the instance only.
        /// </summary>
        public static bool HasParameter(this Element elem, BuiltInParameter bic)
        {
            try
            {
                if (elem != null)
                {
                    return GetParameter(elem, bic) != null;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Get's the parameter names in group parameterGroup from element.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameterGroup"></param>
        /// <returns></returns>
        public static List<string> GetParameterNamesInGroup(Element element, ForgeTypeId parameterGroup)
        {
            List<string> output = new List<string>();
            try
            {
                if (element != null)
                {
                    foreach (Parameter p in element.Parameters)
                    {
                        if (GetParameterGroupForgeId(p.Definition) == parameterGroup)
                        {
                            output.Add(p.Definition.Name);
                        }
                    }
                }
            }
            catch
            { }
            return output;
        }

        /// <summary>
        /// Copies each name from from to to through CopyParameterValue, so each missing source
        /// parameter clears its target; a failure on one name does not stop the others.
        /// </summary>
        public static void CopyParameterValues(Element from, Element to, List<string> parameterNames)
        {
            try
            {
                foreach (string parameterName in parameterNames)
                {
                    CopyParameterValue(from, to, parameterName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Item1 names the target parameter and Item2 the source parameter. Null source values are
        /// skipped, so targets are not cleared here. onCopyParameter runs after each write attempt
        /// with the target element, target name and value, whether or not the write succeeded.
        /// </summary>
        public static void CopyParameterValues(Element from, Element to, List<Tuple<string, string>> parameterNames, Action<Element, string, object> onCopyParameter = null)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(parameterNames))
                {
                    foreach (Tuple<string, string> parameterName in parameterNames)
                    {
                        object value = GetParameterValue(from, parameterName.Item2);
                        if (value != null)
                        {
                            SetParameterValue(to, parameterName.Item1, value);
                            onCopyParameter?.Invoke(to, parameterName.Item1, value);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Built-in list copy with the same enum on both sides, skipping null source values.
        /// </summary>
        public static void CopyParameterValues(Element from, Element to, List<BuiltInParameter> parameters)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(parameters))
                {
                    foreach (BuiltInParameter parameterName in parameters)
                    {
                        object value = GetParameterValue(from, parameterName);
                        if (value != null)
                        {
                            SetParameterValue(to, parameterName, value);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Extended text read for a family type. forTypeCatalogExport takes precedence for doubles
        /// whose spec MyUnit.HasDisplayUnitType accepts: the value is formatted by
        /// MyUnit.ConvertFromApiToVisibleStringValue with FormatOptions built from the parameter's
        /// unit, fractional inches and feet-fractional-inches switched to decimal inches and feet,
        /// accuracy 0.001, and trailing zeros trimmed. Otherwise returnApi gives the raw AsDouble
        /// text for those doubles, and AsValueString is the default. For integers, returnApi
        /// returns the raw number, Yes/No included.
        /// </summary>
        public static string GetParameterValueAsString(Document familyDocument, FamilyType familyType, FamilyParameter familyParameter, bool returnApi = false, bool forTypeCatalogExport = false)
        {
            try
            {
                switch (familyParameter.StorageType)
                {
                    default:
                        break;

                    case StorageType.Double:
                        {
                            string value = "";
                            // AsDouble returns double?, and a null result makes the method return
                            // an empty string at once.
                            if (forTypeCatalogExport && MyUnit.HasDisplayUnitType(familyParameter.Definition.GetDataType()))
                            {
                                double? dRes = familyType.AsDouble(familyParameter);
                                if (dRes != null)
                                {
                                    FormatOptions fo = null;
                                    try
                                    {
                                        // If building the FormatOptions throws, the catch keeps
                                        // whatever fo holds, null or partly configured, and
                                        // formatting still runs with it.
                                        fo = new FormatOptions(familyParameter.GetUnitTypeId());
                                        if (familyParameter.GetUnitTypeId() == UnitTypeId.FractionalInches)
                                        {
                                            fo.SetUnitTypeId(UnitTypeId.Inches);
                                        }
                                        else if (familyParameter.GetUnitTypeId() == UnitTypeId.FeetFractionalInches)
                                        {
                                            fo.SetUnitTypeId(UnitTypeId.Feet);
                                        }
                                        fo.Accuracy = 0.001;
                                    }
                                    catch { }

                                    value = MyUnit.ConvertFromApiToVisibleStringValue((double)dRes, familyDocument, familyParameter, false, fo);
                                }
                                else
                                {
                                    return "";
                                }
                            }
                            else if (MyUnit.HasDisplayUnitType(familyParameter.Definition.GetDataType()) && returnApi)
                            {
                                // Raw double text through double?.ToString in the current culture.
                                value = familyType.AsDouble(familyParameter) != null ? familyType.AsDouble(familyParameter).ToString() : "";
                            }
                            else
                            {
                                value = familyType.AsValueString(familyParameter);
                            }

                            // Only text that ends in zeros changes: a value followed by a unit
                            // symbol, such as "12.500 mm", keeps its zeros, and a decimal comma is
                            // not recognised because the check looks for a dot.
                            if (forTypeCatalogExport && !string.IsNullOrWhiteSpace(value) && value.Contains("."))
                            {
                                // Trailing zeros, then a trailing dot, are removed. For example,
                                // "12.500" becomes "12.5", and "3.000" becomes "3". A value
                                // without a decimal point, such as "100", is left as it is.
                                value = value.TrimEnd('0');
                                if (value.EndsWith("."))
                                {
                                    value = value.TrimEnd('.');
                                }
                            }
                            return value;
                        }

                    case StorageType.String:
                        return familyType.AsString(familyParameter);

                    case StorageType.ElementId:
                        {
                            ElementId elementId = familyType.AsElementId(familyParameter);
                            Element element = CollectorUtils.GetElement(familyDocument, elementId);

                            if (element != null)
                                return element.Name;

                            return string.Empty;
                        }

                    // returnApi returns the raw integer text for every integer parameter, Yes/No
                    // included, so a checked Yes/No gives "1".
                    case StorageType.Integer:
                        {
                            if (returnApi)
                            {
                                var api = familyType.AsInteger(familyParameter);
                                return api.ToString();
                            }
                            else
                            {
                                if (familyParameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                {
                                    return familyType.AsInteger(familyParameter) == 1 ? Convert.ToString(true) : Convert.ToString(false);
                                }
                                else
                                {
                                    var api = familyType.AsInteger(familyParameter);
                                    return api.ToString();
                                }
                            }
                        }
                }
            }
            catch
            {
                return string.Empty;
            }
            return string.Empty;
        }
        #endregion
        
        /// <summary>
        /// Returns the ordered parameters of an element as a ParameterSet.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static ParameterSet ParametersSet(this Element e)
        {
            try
            {
                var parametersCollection = e?.GetOrderedParameters();

                if (parametersCollection != null)
                {
                    ParameterSet parameters = new ParameterSet();
                    foreach (Parameter p in parametersCollection)
                    {
                        parameters.Insert(p);
                    }
                    return parameters;
                }
            }
            catch { }
            return new ParameterSet();
        }

        /// <summary>
        /// Copy between two elements with explicit source and target names, target first. Null
        /// elements are ignored; a missing source clears the target.
        /// </summary>
        public static void CopyParameter(Element to, string toName, Element from, string fromName)
        {
            try
            {
                if (from != null && to != null)
                    SetParameterValue(to, toName, GetParameterValue(from, fromName));
            }
            catch
            { }
        }

        /// <summary>
        /// Built-in copy, target first, with the same clearing rule.
        /// </summary>
        public static void CopyParameter(Element to, Element from, BuiltInParameter bic)
        {
            try
            {
                if (from != null && to != null)
                    SetParameterValue(to, bic, GetParameterValue(from, bic));
            }
            catch
            { }
        }

        /// <summary>
        /// Mark text through the display-string reader; an empty string when the element is null or
        /// has no mark parameter.
        /// </summary>
        public static string GetMark(this Element element)
        {
            return GetParameterValueString(element, BuiltInParameter.ALL_MODEL_MARK);
        }

        /// <summary>
        /// Writes through the built-in string overload, whose result is discarded; a null element
        /// throws to the caller.
        /// </summary>
        public static void SetMark(this Element element, string mark)
        {
            SetParameterValue(element, BuiltInParameter.ALL_MODEL_MARK, mark);
        }

        /// <summary>
        /// Looks up the element's built-in parameter and associates it with the named family
        /// parameter.
        /// </summary>
        public static void AssociateFamilyParameter(FamilyManager familyManager, string familyParamName, Element element, BuiltInParameter elementParamName)
        {
            Parameter p = GetParameter(element, elementParamName);
            AssociateFamilyParameter(familyManager, familyParamName, p);
        }

        public static void AssociateFamilyParameter(FamilyManager familyManager, string familyParamName, Element element, string elementParamName)
        {
            Parameter p = GetParameter(element, elementParamName);
            AssociateFamilyParameter(familyManager, familyParamName, p);
        }

        /// <summary>
        /// Links an element parameter in a family document to a family parameter so that the family
        /// parameter drives it. Does nothing when either is missing, and a rejected association is
        /// swallowed, so callers cannot tell whether it happened.
        /// </summary>
        public static void AssociateFamilyParameter(FamilyManager familyManager, string familyParamName, Parameter elementParam)
        {
            FamilyParameter fParam = GetParameter(familyManager, familyParamName);
            if (fParam != null && elementParam != null)
            {
                try
                {
                    familyManager.AssociateElementParameterToFamilyParameter(elementParam, fParam);
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Copies the parameter values from Element from to Element to, based on fromParameterGroup and startsWith strings
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="fromParameterGroup"></param>
        /// <param name="startsWith"></param>
        /// <param name="takeNamesFromToElement"></param>
        /// <param name="trySetAsString">For type parameters wich are set as string but containing numeric or matzim value</param>
        public static void CopyParameterValues(Element from, Element to, ForgeTypeId fromParameterGroup, string startsWith, bool takeNamesFromToElement = false, bool trySetAsString = false)
        {
            try
            {
                List<string> parametersNamesAvailable = new List<string>();

                if (takeNamesFromToElement)
                {
                    parametersNamesAvailable.AddRange(GetParameterNamesInGroup(to, fromParameterGroup));
                    var toType = to.GetElementType();
                    if (toType != null)
                    {
                        parametersNamesAvailable.AddRange(GetParameterNamesInGroup(toType, fromParameterGroup));
                    }
                }
                else
                {
                    parametersNamesAvailable = GetParameterNamesInGroup(from, fromParameterGroup);
                    var fromType = from.GetElementType();
                    if (fromType != null)
                    {
                        parametersNamesAvailable.AddRange(GetParameterNamesInGroup(fromType, fromParameterGroup));
                    }
                }

                // Distinct leaves one entry per name, so a name present on both instance and type
                // is copied once.
                parametersNamesAvailable = parametersNamesAvailable.FindAll(x => x.StartsWith(startsWith))?.Distinct()?.ToList();

                if (parametersNamesAvailable.Count > 0)
                {
                    List<Tuple<string, string>> parametersToCopy = new List<Tuple<string, string>>();

                    if (takeNamesFromToElement)
                    {
                        // Tuples are (target name, source name): the full prefixed name is the
                        // target and the stripped name is read from the source.
                        parametersNamesAvailable.ForEach(x => parametersToCopy.Add(new Tuple<string, string>(x, x.Substring(startsWith.Length))));//parameter name from TO, parameter name from FROM
                    }
                    else
                    {
                        // Here the stripped name is the target and the full prefixed name is the
                        // source.
                        parametersNamesAvailable.ForEach(x => parametersToCopy.Add(new Tuple<string, string>(x.Substring(startsWith.Length), x)));//parameter name to TO, parameter name FROM
                    }

                    CopyParameterValuesInstanceOrType(from, to, parametersToCopy, trySetAsString);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// For each (target, source) pair, reads the source with instance-then-type fallback, skips
        /// null values, and requires the target to exist on the instance or type. With
        /// trySetAsString and a String target, the source's display text is written; otherwise
        /// SetParameterValueInstanceOrType writes the raw value. A single exception ends the
        /// remaining pairs, since the try wraps the whole loop.
        /// </summary>
        public static void CopyParameterValuesInstanceOrType(Element from, Element to, List<Tuple<string, string>> parameterNames, bool trySetAsString = false)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(parameterNames))
                {
                    foreach (Tuple<string, string> parameterName in parameterNames)
                    {
                        object value = GetParameterValueInstaceOrType(from, parameterName.Item2);
                        if (value != null)
                        {
                            Parameter pTo = GetParameter_InstanceOrType(to, parameterName.Item1);
                            if (pTo != null)
                            {
                                // The source parameter is looked up again, with type fallback,
                                // only to obtain its display text.
                                if (trySetAsString && TryToCopyAsString(pTo, GetParameter_InstanceOrType(from, parameterName.Item2), value))
                                {
                                    continue;
                                }
                                SetParameterValueInstanceOrType(to, parameterName.Item1, value);
                            }
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Writes display text into a String target instead of the raw value. The text is
        /// GetParameterValueString(sourceP), for example a Length formatted by AsValueString, or,
        /// when that is blank, fromValue's own ToString text. Returns true whenever non-blank text
        /// was handed to SetParameterValue, whether or not Revit accepted it; false for non-String
        /// targets or blank text, which lets the caller fall back to a raw write.
        /// </summary>
        public static bool TryToCopyAsString(Parameter targetP, Parameter sourceP, object fromValue)
        {
            if (targetP.StorageType == StorageType.String)
            {
                var sourceValueAsString = GetParameterValueString(sourceP, false);

                // A null sourceP gives an empty string from GetParameterValueString, so the raw
                // value's text is used; a boxed double prints in the current culture.
                if (string.IsNullOrWhiteSpace(sourceValueAsString) && fromValue != null && !string.IsNullOrWhiteSpace($"{fromValue}"))
                {
                    sourceValueAsString = $"{fromValue}";
                }

                if (!string.IsNullOrWhiteSpace(sourceValueAsString))
                {
                    //we do not have parameter targetP.IsReadOnly = true for family parameters, that is why we check if !string.IsNullOrWhiteSpace(sourceValueAsString)
                    SetParameterValue(targetP, sourceValueAsString);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets parameters in group parameterGroup from element. Could filter by mandatory parameter name start.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameterGroup"></param>
        /// <param name="startsWith"></param>
        /// <returns></returns>
        public static List<Parameter> GetParametersInGroupWhichStartWith(Element element, ForgeTypeId parameterGroup, string startsWith)
        {
            List<Parameter> output = new List<Parameter>();
            try
            {
                if (element != null)
                {
                    foreach (Parameter p in element.Parameters)
                    {
                        // The default for string is null, so this branch handles any non-null
                        // prefix and the next branch only a null one.
                        if (GetParameterGroupForgeId(p.Definition) == parameterGroup
                            && startsWith != default && p.Definition.Name.StartsWith(startsWith))
                        {
                            output.Add(p);
                        }
                        else if (GetParameterGroupForgeId(p.Definition) == parameterGroup
                            && string.IsNullOrEmpty(startsWith))
                        {
                            output.Add(p);
                        }
                    }
                }
            }
            catch
            { }
            return output;
        }
    }
}
