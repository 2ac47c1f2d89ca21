// Stand-in for the Revit host (RevitAPI): the structural material kinds of a family instance.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralMaterialType { Undefined = 0, Steel = 1, Concrete = 2, Wood = 3, Other = 4, PrecastConcrete = 5, Generic = 6, Aluminum = 7 }
}
