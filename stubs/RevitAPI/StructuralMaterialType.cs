// Stand-in for the Revit host (RevitAPI): the structural material kinds of a family instance, and the filter by them.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralMaterialType { Undefined = 0, Steel = 1, Concrete = 2, Wood = 3, Other = 4, PrecastConcrete = 5, Generic = 6, Aluminum = 7 }

    /// <summary>Passes the family instances of the given structural material.</summary>
    public class StructuralMaterialTypeFilter : ElementFilter
    {
        private readonly StructuralMaterialType _materialType;
        public StructuralMaterialTypeFilter(StructuralMaterialType structuralMaterialType) { _materialType = structuralMaterialType; }
        public override bool PassesFilter(Element element) => element is FamilyInstance fi && fi.StructuralMaterialType == _materialType;
    }
}
