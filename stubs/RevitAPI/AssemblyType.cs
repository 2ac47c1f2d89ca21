// Stand-in for the Revit host (RevitAPI): the type of assembly instances (its name is the assembly's type name).
namespace Autodesk.Revit.DB
{
    public class AssemblyType : ElementType
    {
        public AssemblyType(Document document) : base(document) { }
    }
}
