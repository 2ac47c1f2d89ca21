// Stand-in for the Revit host (RevitAPI): Document.Create, the creation calls of a project document.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document : ItemFactoryBase
    {
        private readonly Autodesk.Revit.DB.Document _document;

        internal Document(Autodesk.Revit.DB.Document document) : base(document) { _document = document; }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            new FamilyInstance(_document, symbol, new LocationPoint(location), level, null, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType) =>
            new FamilyInstance(_document, symbol, new LocationPoint(location), level, host, structuralType);

        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            new FamilyInstance(_document, symbol, new LocationCurve(curve), level, null, structuralType);
    }
}
