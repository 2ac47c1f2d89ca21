// Stand-in for the Revit host (RevitAPI): GroupTypeId, the built-in parameter groups (the empty id
// is the group "Other"), with their labels; ParameterUtils lists them.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public static class GroupTypeId
    {
        private static readonly Dictionary<ForgeTypeId, string> Labels = new Dictionary<ForgeTypeId, string> { { new ForgeTypeId(), "Other" } };

        public static ForgeTypeId AdskModelProperties { get; } = G(nameof(AdskModelProperties), "Model Properties");
        public static ForgeTypeId Construction { get; } = G(nameof(Construction));
        public static ForgeTypeId Data { get; } = G(nameof(Data));
        public static ForgeTypeId EnergyAnalysis { get; } = G(nameof(EnergyAnalysis));
        public static ForgeTypeId General { get; } = G(nameof(General));
        public static ForgeTypeId IdentityData { get; } = G(nameof(IdentityData));
        public static ForgeTypeId Structural { get; } = G(nameof(Structural));

        private static ForgeTypeId G(string name, string label = null)
        {
            var id = new ForgeTypeId("autodesk.parameter.group:" + char.ToLowerInvariant(name[0]) + name.Substring(1) + "-1.0.0");
            Labels[id] = label ?? Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
            return id;
        }

        internal static string Label(ForgeTypeId groupTypeId) =>
            groupTypeId != null && Labels.TryGetValue(groupTypeId, out var l) ? l : throw new System.ArgumentException("Not a parameter group.", nameof(groupTypeId));

        internal static IList<ForgeTypeId> All() => Labels.Keys.ToList();
    }

    public static class ParameterUtils
    {
        /// <summary>
        /// Only the groups declared in GroupTypeId and the empty id come back, while Revit returns
        /// its full set of built-in parameter groups.
        /// </summary>
        public static IList<ForgeTypeId> GetAllBuiltInGroups() => GroupTypeId.All();
    }
}
