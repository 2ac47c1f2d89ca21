/*
 * Works out which aggregated ElementFieldGroups flags a selection touches. Each selected entry is
 * matched to a catalogue field by localized caption, and that field's first group is then found by
 * Name. GetAgregattedGroupFromGroupName maps the group's localized caption to a flag and ORs it
 * into the running result. The result always includes Common, because it starts there and flags
 * are only added.
 */
using BelveTra.Global;
using Ac.Mui;

using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
    public static class GroupUtils
    {
        #region Elements Filter Handler
        public static ElementFieldGroups GetAgregattedGroupsFromFields(ElementFilterSelected elementFilterSelected, ElementFilter elementFilter)
        {
            // Flags are combined with |, so the result only grows, and an exception partway
            // through returns what has been gathered so far.
            ElementFieldGroups resultAgregatedGroup = ElementFieldGroups.Common;

            try
            {
                foreach (string field in elementFilterSelected.Fields)
                {
                    List<Field> elementFields = new List<Field>();
                    if (elementFilter.Fields != null)
                    {
                        foreach (Field elementFilterField in elementFilter.Fields)
                        {
                            if (elementFilterField != null)
                                if (elementFilterField.mlCode != null)
                                {
                                    try
                                    {
                                        // Selected entries are compared with the localized caption
                                        // from mlCode, not with Field.Name, so an entry stored by
                                        // Name matches only where the two texts agree.
                                        if (Localization.GetString(elementFilterField.mlCode) == field)
                                        {
                                            elementFields.Add(elementFilterField);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                        }
                    }
                    // Only the first matching field, and only its first group, is considered. For
                    // example, a field in Architectural and Structural adds just the Architectural
                    // flag.
                    if (elementFields.Count > 0)
                    {
                        if (elementFields[0].GroupCollection != null)
                        {
                            if (elementFields[0].GroupCollection.Count > 0)
                            {
                                List<Group> elementGroups = new List<Group>();
                                // A null Groups list throws here, and the outer catch returns the
                                // flags gathered so far.
                                foreach (Group elementFilterGroups in elementFilter.Groups)
                                {
                                    if (elementFilterGroups != null)
                                    {
                                        // A group qualifies only when it has a non-null Name and
                                        // mlCode and its Name equals the field's first group.
                                        if (elementFilterGroups.Name != null && elementFields[0].GroupCollection[0] != null)
                                        {
                                            if (elementFilterGroups.mlCode != null)
                                            {
                                                if (elementFilterGroups.Name == elementFields[0].GroupCollection[0])
                                                {
                                                    elementGroups.Add(elementFilterGroups);
                                                }
                                            }
                                        }
                                    }
                                }
                                if (elementGroups != null)
                                {
                                    if (elementGroups.Count > 0)
                                    {
                                        // The first qualifying group's caption is localized and
                                        // passed on as a name. For example, Architectural's code
                                        // gives the text that passes the Architectural check
                                        // below.
                                        string groupMlCodeValue = Localization.GetString(elementGroups[0].mlCode);
                                        GetAgregattedGroupFromGroupName(ref resultAgregatedGroup, groupMlCodeValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return resultAgregatedGroup;
        }
        #endregion

        /// <summary>
        /// Compares groupName with the localized captions of six codes, each in its own if, and ORs
        /// in the flag of every match; no match leaves the value unchanged. The Structural and Room
        /// Number captions are not among the six, so those groups add no flag unless their text
        /// equals one of these captions.
        /// </summary>
        public static void GetAgregattedGroupFromGroupName(ref ElementFieldGroups agregatedFieldGroup, string groupName)
        {
            if (groupName == Localization.GetString("globalCaptionArchitectural"))
            {
                agregatedFieldGroup = agregatedFieldGroup | ElementFieldGroups.Architectural;
            }

            if (groupName == Localization.GetString("globalCaptionCommon"))
            {
                agregatedFieldGroup = agregatedFieldGroup | ElementFieldGroups.Common;
            }

            if (groupName == Localization.GetString("globalCaptionHost"))
            {
                agregatedFieldGroup = agregatedFieldGroup | ElementFieldGroups.Host;
            }

            if (groupName == Localization.GetString("globalCaptionMechanical"))
            {
                agregatedFieldGroup = agregatedFieldGroup | ElementFieldGroups.Mechanical;
            }

            if (groupName == Localization.GetString("globalCaptionCosts"))
            {
                agregatedFieldGroup = agregatedFieldGroup | ElementFieldGroups.Costs;
            }

            if (groupName == Localization.GetString("globalCaptionAssembly"))
            {
                agregatedFieldGroup = agregatedFieldGroup | ElementFieldGroups.Assembly;
            }
        }

    }
}
