// Stand-in for the Revit host (RevitAPI): generic annotation symbols. Placing an AnnotationSymbolType
// in a view (Document.Create.NewFamilyInstance(point, symbol, view)) adds an AnnotationSymbol.
namespace Autodesk.Revit.DB
{
    public class AnnotationSymbolType : FamilySymbol
    {
        public AnnotationSymbolType(Family family, string name) : base(family, name) { }
    }

    public class AnnotationSymbol : FamilyInstance
    {
        internal AnnotationSymbol(Document document, AnnotationSymbolType symbol, XYZ origin, View view)
            : base(document, symbol, new LocationPoint(origin), null, null, Structure.StructuralType.NonStructural) { OwnerViewId = view.Id; }
    }
}
