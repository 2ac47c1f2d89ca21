/*
 * Works out which element field groups a filter selection touches by matching its field captions
 * to filter fields and their groups, then merging the group flags. For each selected caption, it
 * collects the filter fields whose localized mlCode equals the caption. It reads the first match's
 * first group name and finds the filter groups with that Name. It localizes the first such group's
 * mlCode and passes it to GetAgregattedGroupFromGroupName, which ORs the matching flag into a
 * shared ref value. Exceptions are swallowed, so partial results are returned.
 */
using System.Collections.Generic;
using System.Text;

namespace BelveTra.Revit.Extentions.Common.Controls.DataSerializations
{
    public static class GroupUtils
    {
        public static BelveTra.Global.ElementFieldGroups GetAgregattedGroupsFromFields(ElementFilterSelected elementFilterSelected, ElementFilter elementFilter)
        {

            // The result starts as Common and flags are only ORed in, so Common's bits are present
            // even when no caption matches.
            BelveTra.Global.ElementFieldGroups agregatedFieldGroup = BelveTra.Global.ElementFieldGroups.Common;

            // An exception anywhere in the loop ends it and returns the flags gathered so far.
            try
            {
                foreach (string selectedField in elementFilterSelected.Fields)
                {
                    List<Field> fields = new List<Field>();

                    if (elementFilter.Fields != null)
                        foreach (Field field in elementFilter.Fields)
                        {
                            if (field != null)
                                if (field.mlCode != null)
                                {
                                    // A field whose localization lookup throws is skipped, and the
                                    // search goes on with the next field.
                                    try
                                    {
                                        if (Ac.Mui.Localization.GetString(field.mlCode) == selectedField)
                                            fields.Add(field);
                                    }
                                    catch { }
                                }
                        }

                    // Only the first matching field and its first group name count, even if
                    // several fields share the caption.
                    if (fields.Count != 0)
                        if (fields[0].GroupCollection != null)
                            if (fields[0].GroupCollection.Count != 0)
                            {
                                List<Group> reqGroups = new List<Group>();
                                foreach (Group group in elementFilter.Groups)
                                {
                                    if (group != null)
                                        if (group.Name != null && fields[0].GroupCollection[0] != null && group.mlCode != null)
                                        {
                                            // Groups are matched by their raw Name, not by a
                                            // localized caption.
                                            if (group.Name == fields[0].GroupCollection[0]) reqGroups.Add(group);
                                        }
                                }

                                if (reqGroups != null)
                                    if (reqGroups.Count != 0)
                                    {
                                        // This localized text is what gets compared with the fixed
                                        // captions in GetAgregattedGroupFromGroupName.
                                        string localizedGroupName = Ac.Mui.Localization.GetString(reqGroups[0].mlCode);
                                        GroupUtils.GetAgregattedGroupFromGroupName(ref agregatedFieldGroup, localizedGroupName);
                                    }
                            }
                }
            }
            catch { }

            return agregatedFieldGroup;
        }

        /// <summary>
        /// Compares the name with each localized caption and ORs in the matching flag, for example
        /// Host | globalCaptionMechanical gives Host | MEP. A name that matches no caption leaves
        /// the value unchanged.
        /// </summary>
        public static void GetAgregattedGroupFromGroupName(ref BelveTra.Global.ElementFieldGroups agregatedFieldGroup, string groupName)
        {
            if (groupName == Ac.Mui.Localization.GetString("globalCaptionArchitectural")) agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Architectural;
            if (groupName == Ac.Mui.Localization.GetString("globalCaptionCommon")) agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Common;
            if (groupName == Ac.Mui.Localization.GetString("globalCaptionHost")) agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Host;
            if (groupName == Ac.Mui.Localization.GetString("globalCaptionMechanical")) agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.MEP;
            if (groupName == Ac.Mui.Localization.GetString("globalCaptionCosts")) agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Costs;
            if (groupName == Ac.Mui.Localization.GetString("globalCaptionAssembly")) agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Assembly;
        }
    }
}
