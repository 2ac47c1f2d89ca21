using System;
using System.Linq;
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

        /// <summary>
        /// The parameter types a new parameter can take, grouped as measurable (with units) or
        /// not, each by its label.
        /// </summary>
        public static Dictionary<ForgeTypeId, Dictionary<string, ForgeTypeId>> GetGroupedParameterTypesByUnitGroup(Document document)
        {
            var groups = new Dictionary<ForgeTypeId, Dictionary<string, ForgeTypeId>>();
            foreach (ForgeTypeId spec in SpecUtils.GetAllSpecs())
            {
                ForgeTypeId group = UnitUtils.IsMeasurableSpec(spec) ? SpecTypeId.Number : SpecTypeId.String.Text;
                if (!groups.ContainsKey(group))
                    groups[group] = new Dictionary<string, ForgeTypeId>();
                groups[group][LabelUtils.GetLabelForSpec(spec)] = spec;
            }
            return groups;
        }

        /// <summary>The built-in group a data file names as "pg_name" (pg_data, pg_identity_data, ...), or null; the names come lower-cased, the group ids in camel case.</summary>
        public static ForgeTypeId GetParameterGroup(string name)
        {
            string key = name.Substring(name.IndexOf('_') + 1).Replace("_", "");
            foreach (ForgeTypeId group in ParameterUtils.GetAllBuiltInGroups())
                if (string.Equals(group.TypeId.Split(':').Last().Split('-')[0].Replace("_", ""), key, StringComparison.OrdinalIgnoreCase))
                    return group;
            return null;
        }
    }
}
