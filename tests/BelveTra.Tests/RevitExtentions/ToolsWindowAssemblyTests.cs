/*
 * Tests two static helpers of CategoryBrowserController on window families. One finds the assembly
 * type with a given size in millimetres; the other builds a type name that is still free. Sizes
 * are stored in feet, so each millimetre value is divided by 304.8; for example, 1200 mm is about
 * 3.937 ft.
 */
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
            // The local factory adds a type of the given width and height, both converted from
            // millimetres, to the assembly family.
            FamilySymbol Type(string name, double width, double height)
            {
                var symbol = new FamilySymbol(family, name);
                symbol.AddParameter(new Parameter(BuiltInParameter.WINDOW_WIDTH, "Width", StorageType.Double, width / 304.8));
                symbol.AddParameter(new Parameter(BuiltInParameter.WINDOW_HEIGHT, "Height", StorageType.Double, height / 304.8));
                return symbol;
            }
            // The other two types each share one dimension with the wanted type, so matching on
            // width alone or on height alone would return the wrong type.
            Type("900x1500", 900, 1500);
            FamilySymbol wide = Type("1200x1500", 1200, 1500);
            Type("1200x1200", 1200, 1200);

            Assert.Same(wide, CategoryBrowserController.FindFamilySymbolInFamily(family, 1200, 1500, doc));
        }

        [Fact]
        public void TheDefaultNameOfANewWindowTypeIsFreeInTheWindowFamily()
        {
            var doc = new Document();
            var assembly = new FamilySymbol(new Family(doc, "Window Assembly", BuiltInCategory.OST_Windows), "1200x1500");
            assembly.AddParameter(new Parameter(BuiltInParameter.WINDOW_WIDTH, "Width", StorageType.Double, 1200 / 304.8));
            assembly.AddParameter(new Parameter(BuiltInParameter.WINDOW_HEIGHT, "Height", StorageType.Double, 1500 / 304.8));
            var window = new Family(doc, "Window", BuiltInCategory.OST_Windows);
            // The first returned name is then taken, and so is the name with " 1" added. The next
            // free name is therefore expected to end in " 2".
            string name = CategoryBrowserController.FormatDefaultName(assembly, assembly, window, doc);
            new FamilySymbol(window, name);
            new FamilySymbol(window, name + " 1");

            Assert.Equal(name + " 2", CategoryBrowserController.FormatDefaultName(assembly, assembly, window, doc));
        }
    }
}
