// Stand-in for the Revit host (RevitAPI): Category; each document keeps one per built-in category.
namespace Autodesk.Revit.DB
{
    public class Category
    {
        internal Category(Document document, BuiltInCategory builtIn, string name)
        {
            Id = new ElementId((int)builtIn);
            Name = name;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory => (BuiltInCategory)Id.IntegerValue;

        public static Category GetCategory(Document document, BuiltInCategory builtIn) => document.Settings.Categories.get_Item(builtIn);
        public static Category GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.get_Item((BuiltInCategory)categoryId.IntegerValue);
    }
}
