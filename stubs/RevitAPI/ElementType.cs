// Stand-in for the Revit host (RevitAPI): ElementType, the base of every type (family types, wall types...).
using System.Linq;
namespace Autodesk.Revit.DB
{
    public class ElementType : Element
    {
        public ElementType(Document document) : base(document) { }
        public string FamilyName { get; set; } = string.Empty;
        /// <summary>The type's preview picture; the stand-in's types have none.</summary>
        public System.Drawing.Bitmap GetPreviewImage(System.Drawing.Size size) => null;
        /// <summary>A copy of the type with its parameters under a new name, unique among the types of its family.</summary>
        public ElementType Duplicate(string name)
        {
            if (Document.Elements.OfType<ElementType>().Any(t => t.FamilyName == FamilyName && t.Category?.Id == Category?.Id && t.Name == name))
                throw new Exceptions.ArgumentException("The name is already in use.");
            var copy = (ElementType)CopyInDocument();
            copy.Name = name;
            return copy;
        }
    }
}
namespace Autodesk.Revit.DB
{
    /// <summary>A type of a family nested in a family document, by its family and type name.</summary>
    public class NestedFamilyTypeReference : ElementType
    {
        public NestedFamilyTypeReference(Document document, string familyName, string typeName) : base(document)
        {
            FamilyName = familyName;
            Name = typeName;
        }
        public string TypeName => Name;
    }
}
