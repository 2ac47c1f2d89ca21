using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Controls;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// A door family with two types and a window family with one; the type browser of the door
    /// category is shown on a form.
    /// </summary>
    public class ToolsTypeBrowserTests
    {
        [Fact]
        public void TheDoorFamilyAndItsTypesAreListedAndTheWindowIsNot()
        {
            var doc = new Document();
            var door = new Family(doc, "Single Door", BuiltInCategory.OST_Doors);
            new FamilySymbol(door, "900 x 2100");
            new FamilySymbol(door, "1000 x 2100");
            new FamilySymbol(new Family(doc, "Casement", BuiltInCategory.OST_Windows), "600 x 1200");
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            using (var form = new Form())
            {
                var browser = new MElementTypeBrowserControl1 { Dock = DockStyle.Fill };
                form.Controls.Add(browser);
                form.Show();
                browser.Init(uiApp, new ElementId(BuiltInCategory.OST_Doors));

                var texts = browser.familyTree.Nodes.Cast<TreeNode>()
                    .SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>().SelectMany(c => new[] { c }.Concat(c.Nodes.Cast<TreeNode>()))))
                    .Select(n => n.Text).ToList();
                Assert.Contains("Single Door", texts);
                Assert.Contains("900 x 2100", texts);
                Assert.Contains("1000 x 2100", texts);
                Assert.DoesNotContain("Casement", texts);
                Assert.DoesNotContain("600 x 1200", texts);
            }
        }
    }
}
