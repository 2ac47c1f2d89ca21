// Stand-in for the Revit host (RevitAPI): an assembly instance, an element grouping member elements.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class AssemblyInstance : Element
    {
        public AssemblyInstance(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Assemblies); }

        /// <summary>An assembly of the elements with a new assembly type, named after the naming category's members.</summary>
        public static AssemblyInstance Create(Document document, ICollection<ElementId> assemblyMemberIds, ElementId namingCategoryId)
        {
            var type = new AssemblyType(document) { Name = "Assembly " + (document.Elements.OfType<AssemblyType>().Count() + 1) };
            var assembly = new AssemblyInstance(document) { NamingCategoryId = namingCategoryId, TypeId = type.Id };
            assembly.AddMemberIds(assemblyMemberIds);
            foreach (ElementId id in assemblyMemberIds)
                if (document.GetElement(id) is Element member) member.AssemblyInstanceId = assembly.Id;
            // Its origin (location point) is the centre of its members' boxes.
            var boxes = assemblyMemberIds.Select(id => { try { return document.GetElement(id)?.get_BoundingBox(null); } catch { return null; } }).Where(b => b != null).ToList();
            if (boxes.Any())
                assembly.SetTransform(Transform.CreateTranslation((new XYZ(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z))
                    + new XYZ(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z))) / 2));
            return assembly;
        }
        public Transform Transform { get; set; } = Transform.Identity;
        private readonly List<ElementId> _members = new List<ElementId>();
        public ElementId NamingCategoryId { get; set; } = ElementId.InvalidElementId;
        /// <summary>The name of the assembly's type.</summary>
        public string AssemblyTypeName
        {
            get => Document.GetElement(GetTypeId())?.Name;
            set { if (Document.GetElement(GetTypeId()) is Element type) type.Name = value; }
        }
        public ICollection<ElementId> GetMemberIds() => _members.ToList();
        public void AddMemberIds(ICollection<ElementId> memberIds)
        {
            foreach (ElementId id in memberIds.Where(id => !_members.Contains(id)).ToList())
            {
                _members.Add(id);
                if (Document.GetElement(id) is Element member) member.AssemblyInstanceId = Id;
            }
        }
        public Transform GetTransform() => new Transform(Transform);
        public void SetTransform(Transform transform) { Transform = new Transform(transform); Location = new LocationPoint(transform.Origin); }
        public void RemoveMemberIds(ICollection<ElementId> memberIds)
        {
            foreach (ElementId id in memberIds)
                if (_members.Remove(id) && Document.GetElement(id) is Element member) member.AssemblyInstanceId = ElementId.InvalidElementId;
        }
        /// <summary>Releases the members from the assembly and deletes it; the members' ids are returned.</summary>
        public ICollection<ElementId> Disassemble()
        {
            var members = GetMemberIds();
            foreach (ElementId id in members)
                if (Document.GetElement(id) is Element member) member.AssemblyInstanceId = ElementId.InvalidElementId;
            Document.Delete(Id);
            return members;
        }
        /// <summary>Assembly views can be made once the assembly has members.</summary>
        public bool AllowsAssemblyViewCreation() => _members.Count > 0;
        /// <summary>Valid when every element is in the document, is no type, and belongs to no other assembly.</summary>
        public static bool AreElementsValidForAssembly(Document document, ICollection<ElementId> elementIds, ElementId assemblyId) =>
            elementIds.All(id => document.GetElement(id) is Element e && !(e is ElementType)
                && (e.AssemblyInstanceId == ElementId.InvalidElementId || e.AssemblyInstanceId == assemblyId));
    }
}
