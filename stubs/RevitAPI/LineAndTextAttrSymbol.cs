// Stand-in for the Revit host (RevitAPI): annotation types with line and text attributes (section heads,
// callout heads and the like).
namespace Autodesk.Revit.DB
{
    public class LineAndTextAttrSymbol : ElementType
    {
        public LineAndTextAttrSymbol(Document document) : base(document) { }
    }
}
