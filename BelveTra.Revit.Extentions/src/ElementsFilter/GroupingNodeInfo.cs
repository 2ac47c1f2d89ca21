/*
 * Singly linked chain of grouping levels, each carrying a filter-type string.
 */
namespace BelveTra.Revit.Extentions.ElementsFilter
{
    public class GroupingNodeInfo
    {
        public GroupingNodeInfo NextLevelInfo { get; set; }
        public string filterTypeString { get; set; }
    }
}
