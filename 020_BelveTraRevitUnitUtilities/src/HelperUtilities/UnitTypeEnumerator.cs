using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.UnitUtilities.HelperUtilities
{
    public static class UnitTypeEnumerator
    {
        /// <summary>
        /// The labels of the built-in parameter groups, each keyed by the text shown for it. The
        /// value is the plain label, the one a group is found by again; a label that two groups
        /// share gets the group id added to its key so both stay listed.
        /// </summary>
        public static Dictionary<string, string> StandartGroupeNames()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            foreach (ForgeTypeId group in ParameterUtils.GetAllBuiltInGroups())
            {
                string label = LabelUtils.GetLabelForGroup(group);
                names[names.ContainsKey(label) ? label + " (" + group.TypeId + ")" : label] = label;
            }
            return names;
        }
    }
}
