// Stand-in for the Revit host (RevitAPI): an assembly instance, an element grouping member elements.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class AssemblyInstance : Element
    {
        public AssemblyInstance(Document document) : base(document) { }
        public Transform Transform { get; set; } = Transform.Identity;
        private readonly List<ElementId> _members = new List<ElementId>();
        public ElementId NamingCategoryId { get; set; } = ElementId.InvalidElementId;
        /// <summary>The name of the assembly's type.</summary>
        public string AssemblyTypeName => Document.GetElement(GetTypeId())?.Name;
        public ICollection<ElementId> GetMemberIds() => _members.ToList();
        public void AddMemberIds(ICollection<ElementId> memberIds) => _members.AddRange(memberIds.Where(id => !_members.Contains(id)));
        public Transform GetTransform() => new Transform(Transform);
    }
}
