/*
 * Runs replace type on two selected tables. An Application.Idle handler, firing inside the modal
 * category browser's message loop, reads the browser's family tree, selects the 1600x800 type and
 * presses OK. The test then checks the listed nodes, the command result and the tables' new type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.BID.ReplaceType;
using BelveTra.Revit.Extentions.Forms;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Replace type on two selected tables: the type picked in the browser of their category is given to both.
    /// </summary>
    [Collection("Modal dialogs")]
    public class ReplaceTypeTests
    {
        [Fact]
        public void ThePickedTypeIsGivenToTheSelectedInstances()
        {
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            var family = new Family(doc, "Table", BuiltInCategory.OST_Furniture);
            var small = new FamilySymbol(family, "800x800");
            var large = new FamilySymbol(family, "1600x800");
            // A second furniture family with no instances, so the listing shows the browser lists
            // the whole category, not only the selected families.
            new FamilySymbol(new Family(doc, "Chair", BuiltInCategory.OST_Furniture), "Standard");
            var tables = new[] { 0.0, 5.0 }.Select(x => doc.Create.NewFamilyInstance(new XYZ(x, 0, 0), small, level, StructuralType.NonStructural)).ToList();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            uiApp.ActiveUIDocument.Selection.SetElementIds(tables.Select(t => t.Id).ToList());

            List<string> listed = null;
            EventHandler pick = null;
            pick = (s, e) =>
            {
                CategoryBrowserForm form = Application.OpenForms.OfType<CategoryBrowserForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                // The handler unhooks itself before answering so the browser is answered only
                // once.
                Application.Idle -= pick;
                TreeView tree = form.catBrowser.familyTree;
                // Flattens the tree below its top level: each family node followed by its type
                // nodes, in tree order.
                List<TreeNode> nodes = tree.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).SelectMany(f => new[] { f }.Concat(f.Nodes.Cast<TreeNode>())).ToList();
                listed = nodes.Select(n => n.Text).ToList();
                tree.SelectedNode = nodes.Single(n => n.Text == "1600x800");
                ((Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
            };
            Application.Idle += pick;
            Result result = ReplaceType.ReplaceTypeForSelection(uiApp);
            // Unhooked again in case the browser never appeared.
            Application.Idle -= pick;

            // Families in name order, each followed by its types, so Chair comes before Table.
            Assert.Equal(new[] { "Chair", "Standard", "Table", "800x800", "1600x800" }, listed);
            Assert.Equal(Result.Succeeded, result);
            Assert.All(tables, t => Assert.Equal(large.Id, t.GetTypeId()));
        }
    }
}
