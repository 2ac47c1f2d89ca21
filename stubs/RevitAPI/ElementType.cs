// Stand-in for the Revit host (RevitAPI): ElementType, the base of every type (family types, wall types...).
namespace Autodesk.Revit.DB
{
    public class ElementType : Element
    {
        public ElementType(Document document) : base(document) { }
        public string FamilyName { get; set; } = string.Empty;
    }
}
