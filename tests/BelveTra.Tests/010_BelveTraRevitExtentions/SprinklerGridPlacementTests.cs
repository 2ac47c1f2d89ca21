using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using Timer = System.Windows.Forms.Timer;
using TreeNode = System.Windows.Forms.TreeNode;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The sprinkler placement on a virtual grid of four sprinkler placeholders in a 10 × 10 ft room: the
    /// sprinkler type picked in the browser is placed on the grid's points and grouped.
    /// </summary>
    [Collection("Modal dialogs")]
    public class SprinklerGridPlacementTests
    {
        private static FamilySymbol WithBody(FamilySymbol symbol)
        {
            var square = new[] { new XYZ(-1, -1, 0), new XYZ(1, -1, 0), new XYZ(1, 1, 0), new XYZ(-1, 1, 0) };
            symbol.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop> { CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(square[i], square[(i + 1) % 4])).ToList()) }, XYZ.BasisZ, 0.5));
            return symbol;
        }

        [Fact]
        public void SprinklersPickedInTheBrowserArePlacedOnTheGridAndGrouped()
        {
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            var corners = new[] { XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 10, 0), new XYZ(0, 10, 0) };
            var room = new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])), 0, 9) { LevelId = level.Id };
            FamilySymbol sprinkler = WithBody(new FamilySymbol(new Family(doc, "Sprinkler", BuiltInCategory.OST_Sprinklers), "K80"));
            FamilySymbol gridSymbol = WithBody(new FamilySymbol(new Family(doc, "Virtual Grid", BuiltInCategory.OST_GenericModel), "Sprinkler"));
            gridSymbol.AddParameter(new Parameter(new InternalDefinition { Name = GlobalParametersVG.VirtualGridSubComponentParameter }, StorageType.String, GlobalParametersVG.VirtualGridSubComponentParameterValueSprinkler));
            var points = new[] { new XYZ(2, 2, 8), new XYZ(2, 7, 8), new XYZ(7, 2, 8), new XYZ(7, 7, 8) };
            var placeholders = points.Select(p => doc.Create.NewFamilyInstance(p, gridSymbol, level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural)).ToList();
            RvtGroup.MakeGroupSubcomponents(placeholders.Select((f, i) => new InsertedElement(f, points[i], i / 2 + 1, i % 2 + 1)).ToList(), "VG1",
                new VirtualGridInfo(), room, new GroupToGroupBinding(GroupToGroupBindingType.PlaceHolderToObject, ""), null);
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            uiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { placeholders[0].Id });
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.OfType<CategoryBrowserForm>().FirstOrDefault();
                if (form == null) return;
                timer.Stop();
                var tree = form.catBrowser.familyTree;
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).SelectMany(f => f.Nodes.Cast<TreeNode>()).Single(n => n.Text == "K80");
                ((System.Windows.Forms.Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
            };
            timer.Start();

            new VGFamilyInstanceInsertionManager(uiApp).InsertToVirtualGridSprinkler(doc, true, "Sprinklers");
            timer.Stop();

            var placed = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(f => f.Symbol.Id == sprinkler.Id).ToList();
            Assert.Equal(points.Select(p => $"{p.X},{p.Y}").OrderBy(t => t), placed.Select(d => ((LocationPoint)d.Location).Point).Select(p => $"{p.X},{p.Y}").OrderBy(t => t));
            Assert.Single(placed.Select(RvtGroup.GetGroup).Distinct());
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(Floor)).ToElements());
        }
    }
}
