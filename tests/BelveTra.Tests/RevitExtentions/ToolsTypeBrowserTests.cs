/*
 * Three tests of category type browsing, each run on the same model built by
 * ModelWithTwoDoorFamiliesAndAWindowFamily. The first checks the family tree that
 * MCategoryBrowserControl1 builds for doors. The second checks that ElementTypeBrowserControl1
 * gives two window instances of one type a single row. The third checks that
 * MElementTypeSearchManager filters type ids by family name. Both controls are disposed through
 * using blocks.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Forms;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The type browser of a category: two door families with their types and a window family in
    /// the model; the browser opened on doors lists the door families with their types only.
    /// </summary>
    public class ToolsTypeBrowserTests
    {
        /// <summary>A new model with the door families Single Door (800x2100, 900x2100) and Double Door (1600x2100) and the window family Window (1200x1500).</summary>
        internal static Document ModelWithTwoDoorFamiliesAndAWindowFamily()
        {
            var doc = new Document();
            // Two types are made under Single Door and one under Double Door, so the test can tell
            // families from their types.
            var single = new Family(doc, "Single Door", BuiltInCategory.OST_Doors);
            new FamilySymbol(single, "800x2100");
            new FamilySymbol(single, "900x2100");
            new FamilySymbol(new Family(doc, "Double Door", BuiltInCategory.OST_Doors), "1600x2100");
            // The window family gives the browser another category to leave out.
            new FamilySymbol(new Family(doc, "Window", BuiltInCategory.OST_Windows), "1200x1500");
            return doc;
        }

        [Fact]
        public void TheBrowserListsTheFamilyTypesOfItsCategory()
        {
            var doc = ModelWithTwoDoorFamiliesAndAWindowFamily();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            using (var browser = new MCategoryBrowserControl1())
            {
                browser.Init(uiApp, new ElementId(BuiltInCategory.OST_Doors));

                // Family nodes sit one level below the top nodes, which SelectMany flattens, so
                // the test does not depend on how the top level is grouped.
                var families = browser.familyTree.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).ToList();
                // Sorting makes the check independent of tree order; Window must not appear.
                Assert.Equal(new[] { "Double Door", "Single Door" }, families.Select(f => f.Text).OrderBy(t => t));
                Assert.Equal(new[] { "800x2100", "900x2100" }, families.Single(f => f.Text == "Single Door").Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
            }
        }

        [Fact]
        public void TwoSelectedWindowsOfOneFamilyGiveTheFamilyOneRow()
        {
            var doc = ModelWithTwoDoorFamiliesAndAWindowFamily();
            // The window type is found by its name, which is unique in this model.
            var window = doc.Elements.OfType<FamilySymbol>().Single(s => s.Name == "1200x1500");
            var level = Level.Create(doc, 0);
            var first = doc.Create.NewFamilyInstance(XYZ.Zero, window, level, StructuralType.NonStructural);
            // The second instance stands at x = 5, so the two are separate elements of one type.
            var second = doc.Create.NewFamilyInstance(new XYZ(5, 0, 0), window, level, StructuralType.NonStructural);
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            using (var browser = new ElementTypeBrowserControl1())
            {
                // The instance ids are passed as plain integers.
                browser.Init(uiApp, new ElementId(BuiltInCategory.OST_Windows), new List<int> { first.Id.IntegerValue, second.Id.IntegerValue }, true);

                // The single row reports the first instance's id in InstanceID.
                Assert.Equal(first.Id, browser.DataTable.Rows.Cast<DataRow>().Single()["InstanceID"]);
            }
        }

        [Fact]
        public void TheFamilyNameSearchFindsTheTypesOfTheFamily()
        {
            var doc = ModelWithTwoDoorFamiliesAndAWindowFamily();
            // Every type in the model is a candidate: three door types and one window type.
            var types = new HashSet<ElementId>(doc.Elements.OfType<FamilySymbol>().Select(s => s.Id));
            var request = new MSearchRequestManager
            {
                SearchType = Localization.GetString("comboBoxItemSearchControlSearchFamilyName"),
                SearchCondition = Localization.GetString("comboBoxItemSearchContains"),
                SearchText = "single"
            };

            var found = new MElementTypeSearchManager(types, request, new UIApplication { ActiveUIDocument = new UIDocument(doc) }, doc).Search();

            // The ids found are mapped back to type names, and only the two Single Door types may
            // remain.
            Assert.Equal(new[] { "800x2100", "900x2100" }, found.Select(id => doc.GetElement(id).Name).OrderBy(n => n));
        }
    }
}
