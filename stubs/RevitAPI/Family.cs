// Stand-in for the Revit host (RevitAPI): a loaded family and its types (FamilySymbol). Loading a
// family file is not played here: the host stand-in makes them from its model file.
namespace Autodesk.Revit.DB
{
    public class Family : Element
    {
        public Family(Document document, string name, BuiltInCategory category) : base(document)
        {
            Name = name;
            FamilyCategory = Category.GetCategory(document, category);
            Category = FamilyCategory;
        }

        public Category FamilyCategory { get; }
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family, string name) : base(family.Document)
        {
            Family = family;
            Name = name;
            FamilyName = family.Name;
            Category = family.FamilyCategory;
        }

        public Family Family { get; }
        public bool IsActive { get; private set; }
        public void Activate() => IsActive = true;
    }
}
