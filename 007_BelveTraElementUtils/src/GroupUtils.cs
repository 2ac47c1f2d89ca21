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
        public static ICollection<Element> GetGroupElements(this Group group) =>
            group == null ? new List<Element>() : group.GetMemberIds().Select(group.Document.GetElement).Where(e => e != null).ToList();
    }
}
