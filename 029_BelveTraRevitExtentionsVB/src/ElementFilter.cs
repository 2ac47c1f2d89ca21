using System.Collections.Generic;
using System.Linq;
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
    }
}
