// Stand-in for the Revit host (RevitAPI): an assembly instance, an element grouping member elements.
namespace Autodesk.Revit.DB
{
    public class AssemblyInstance : Element
    {
        public AssemblyInstance(Document document) : base(document) { }
        public Transform Transform { get; set; } = Transform.Identity;
        public Transform GetTransform() => new Transform(Transform);
    }
}
