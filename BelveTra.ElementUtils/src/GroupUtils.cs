using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
    /// <summary>Model groups of elements.</summary>
    public static class GroupUtils
    {
        /// <summary>The id of the group the element is in; the invalid id when it is in none.</summary>
        public static ElementId GetGroupID(this Element element) => element?.GroupId ?? ElementId.InvalidElementId;

        public static Group GetGroup(this Element element) => element?.Document.GetElement(GetGroupID(element)) as Group;

        /// <summary>The elements in the group.</summary>
        public static List<Element> GetGroupElements(this Group group) =>
            group == null ? new List<Element>() : group.GetMemberIds().Select(group.Document.GetElement).Where(e => e != null).ToList();

        /// <summary>The elements in the group and, for each group nested in it, that group's elements in turn.</summary>
        public static List<Element> GetAllGroupElements(this Group group)
        {
            var result = new List<Element>();
            foreach (var element in GetGroupElements(group))
            {
                result.Add(element);
                if (element is Group nested) result.AddRange(GetAllGroupElements(nested));
            }
            return result;
        }

        /// <summary>The placed groups of the group's type; with excludeGroup the group itself is left out.</summary>
        public static List<Group> GetGroupTypeGroups(this Group group, bool excludeGroup) =>
            group?.GroupType == null ? new List<Group>() : group.GroupType.Groups.Cast<Group>().Where(g => !excludeGroup || g.Id != group.Id).ToList();

        public static Group NewGroup(Document doc, ICollection<ElementId> elementIds) => doc.Create.NewGroup(elementIds);

        /// <summary>The elements of every group in the set.</summary>
        public static List<Element> GetGroupsElements(this GroupSet groups) => groups.Cast<Group>().SelectMany(GetGroupElements).ToList();
    }
}
