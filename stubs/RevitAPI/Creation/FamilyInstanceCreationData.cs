// Stand-in for the Revit host (RevitAPI): the data of one family instance to create in a batch
// (FamilyItemFactory.NewFamilyInstances2 adds one instance per entry).
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class FamilyInstanceCreationData
    {
        public FamilyInstanceCreationData(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            Location = location; Symbol = symbol; StructuralType = structuralType;
        }

        internal XYZ Location { get; }
        internal FamilySymbol Symbol { get; }
        internal StructuralType StructuralType { get; }
    }
}
