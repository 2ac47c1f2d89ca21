using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// Matches element information against filter criteria: every field the filter sets must
    /// equal the element's field of the same name.
    /// </summary>
    internal static class ElementFilter
    {
        internal static bool MatchElement(ElementInfoCS element, ElementFilterInfo filter)
        {
            if (element == null || filter == null)
                return false;
            foreach (var property in typeof(ElementFilterInfo).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanRead))
            {
                var wanted = (string)property.GetValue(filter);
                if (string.IsNullOrEmpty(wanted))
                    continue;
                var field = typeof(ElementInfoCS).GetField(property.Name);
                if (field != null && field.FieldType == typeof(string) && (string)field.GetValue(element) != wanted)
                    return false;
            }
            return true;
        }

        /// <summary>True when the element matches any of the filters.</summary>
        internal static bool MatchElement(ElementInfoCS element, List<ElementFilterInfo> filters) =>
            filters.Any(f => MatchElement(element, f));

        /// <summary>
        /// The grouping levels, one a field name: a filter with that field set to its own name,
        /// which tells FormFilterTree the field the level groups by.
        /// </summary>
        internal static List<ElementFilterInfo> FormFilterList(IEnumerable<string> fieldNames)
        {
            var levels = new List<ElementFilterInfo>();
            foreach (string name in fieldNames)
            {
                var level = new ElementFilterInfo();
                typeof(ElementFilterInfo).GetProperty(name).SetValue(level, name);
                levels.Add(level);
            }
            return levels;
        }

        /// <summary>
        /// Adds below the node one child for each value the elements have in the field of the first
        /// level ("&lt;Empty&gt;" for none, last), tagged with the parent's filter plus that value,
        /// and so on down the levels; a leaf's tag matches the elements of its group.
        /// </summary>
        internal static void FormFilterTree(TreeNode node, List<ElementFilterInfo> levels, IEnumerable<ElementInfoCS> elements, ElementFilterInfo parentFilter)
        {
            if (levels.Count == 0)
                return;
            var property = typeof(ElementFilterInfo).GetProperties().First(p => p.PropertyType == typeof(string) && p.GetValue(levels[0]) != null);
            var field = typeof(ElementInfoCS).GetField(property.Name);
            foreach (var group in elements.GroupBy(e => field?.GetValue(e) as string ?? "").OrderBy(g => g.Key == "").ThenBy(g => g.Key))
            {
                var filter = parentFilter?.Clone() ?? new ElementFilterInfo();
                property.SetValue(filter, group.Key == "" ? null : group.Key);
                var child = node.Nodes.Add(group.Key == "" ? "<Empty>" : group.Key);
                child.Tag = filter;
                FormFilterTree(child, levels.Skip(1).ToList(), group, filter);
            }
        }
    }
}
