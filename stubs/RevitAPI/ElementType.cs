// Stand-in for the Revit host (RevitAPI): ElementType, the base of every type (family types, wall types...).
namespace Autodesk.Revit.DB
{
    public class ElementType : Element
    {
        public ElementType(Document document) : base(document) { }
        public string FamilyName { get; set; } = string.Empty;
        /// <summary>The type's preview picture; the stand-in's types have none.</summary>
        public System.Drawing.Bitmap GetPreviewImage(System.Drawing.Size size) => null;
    }
}
