using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Forms;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The window assembly controller picks, in an assembly family, the type whose width and height
    /// (in the project's millimetres) are those asked for.
    /// </summary>
    public class ToolsWindowAssemblyTests
    {
        [Fact]
        public void TheAssemblyTypeOfTheWindowSizeIsFound()
        {
            var doc = new Document();
            var family = new Family(doc, "Window Assembly", BuiltInCategory.OST_Windows);
            FamilySymbol Type(string name, double width, double height)
            {
                var symbol = new FamilySymbol(family, name);
                symbol.AddParameter(new Parameter(BuiltInParameter.WINDOW_WIDTH, "Width", StorageType.Double, width / 304.8));
                symbol.AddParameter(new Parameter(BuiltInParameter.WINDOW_HEIGHT, "Height", StorageType.Double, height / 304.8));
                return symbol;
            }
            Type("900x1500", 900, 1500);
            FamilySymbol wide = Type("1200x1500", 1200, 1500);
            Type("1200x1200", 1200, 1200);

            Assert.Same(wide, CategoryBrowserController.FindFamilySymbolInFamily(family, 1200, 1500, doc));
        }
    }
}
