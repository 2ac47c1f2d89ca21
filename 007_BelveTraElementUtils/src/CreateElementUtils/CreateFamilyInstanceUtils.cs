using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.ElementUtils.CreateElementUtils
{
    /// <summary>
    /// Places family instances; the family type is activated first when it is not yet, as the
    /// host requires before placing it.
    /// </summary>
    public static class CreateFamilyInstanceUtils
    {
        public static void ActivateSymbolIfNeeded(FamilySymbol symbol)
        {
            if (symbol != null && !symbol.IsActive) symbol.Activate();
        }

        public static FamilyInstance NewFamilyInstance(Document doc, XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(location, symbol, level, structuralType);
        }

        public static FamilyInstance NewFamilyInstance(Document doc, XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(location, symbol, host, level, structuralType);
        }

        public static FamilyInstance NewFamilyInstance(Document doc, Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(curve, symbol, level, structuralType);
        }

        /// <summary>A view-specific instance (annotation or detail item) at the point in the view.</summary>
        public static FamilyInstance NewFamilyInstance(Document doc, XYZ origin, FamilySymbol symbol, View view)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(origin, symbol, view);
        }

        public static FamilyInstance NewFamilyInstance(Document doc, XYZ location, FamilySymbol symbol) =>
            NewFamilyInstance(doc, location, symbol, (Level)null, StructuralType.NonStructural);
    }
}
