/*
 * Creates, for each test, a 10 × 10 ft room on a level and a diffuser type with a body, then
 * exercises the RvtGroup grouping logic. The tests cover filling a one-element group out to a 2 ×
 * 2 grid and giving ungrouped elements groups of their own. They also check that picking one
 * member selects its group only within the room, and that types picked in the browser are inserted
 * onto virtual-grid placeholders. WithBody and GridPickedInTheBrowser are internal and static, so
 * other test classes can reuse them.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.Revit.Extentions.InsertElements.HiddenGroup;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using BelveTra.Revit.Extentions.Forms;
using Form = System.Windows.Forms.Form;
using Timer = System.Windows.Forms.Timer;
using TreeNode = System.Windows.Forms.TreeNode;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// A 10 × 10 ft room on Level 1 and an unhosted diffuser family.
    /// </summary>
    public class VirtualGridGroupTests
    {
        private readonly Document _doc = new Document();
        private readonly Level _level;
        private readonly FamilySymbol _diffuser;
        private readonly Room _room;

        public VirtualGridGroupTests()
        {
            _level = Level.Create(_doc, 0);
            var corners = new[] { XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 10, 0), new XYZ(0, 10, 0) };
            // The boundary is a closed square of four lines; (i + 1) % 4 joins the last corner
            // back to the first.
            _room = new Room(_doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])), 0, 9) { LevelId = _level.Id };
            _diffuser = WithBody(new FamilySymbol(new Family(_doc, "Diffuser", BuiltInCategory.OST_DuctTerminal), "600x600"));
        }

        /// <summary>A 2 × 2 ft box body, so that instances have a bounding box.</summary>
        internal static FamilySymbol WithBody(FamilySymbol symbol)
        {
            // A square of ±1 ft around the origin, swept 0.5 ft along Z, gives a 2 × 2 ft body.
            var square = new[] { new XYZ(-1, -1, 0), new XYZ(1, -1, 0), new XYZ(1, 1, 0), new XYZ(-1, 1, 0) };
            symbol.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop> { CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(square[i], square[(i + 1) % 4])).ToList()) }, XYZ.BasisZ, 0.5));
            return symbol;
        }

        /// <summary>
        /// Placeholders of <paramref name="gridSymbol"/> on the four points of a 2 × 2 virtual grid "VG1" of the room, grouped,
        /// the first one selected; the timer picks the type <paramref name="typeName"/> in the category browser once it opens.
        /// </summary>
        internal static (XYZ[] points, List<FamilyInstance> placeholders, UIApplication uiApp, Timer timer) GridPickedInTheBrowser(Document doc, Level level, Room room, FamilySymbol gridSymbol, string typeName)
        {
            // The points sit at height 8, inside the room. Index i gets cell (i / 2 + 1, i % 2 +
            // 1): i = 1 gives (1, 2) at (2, 7) and i = 2 gives (2, 1) at (7, 2). The first index
            // therefore follows X and the second Y.
            var points = new[] { new XYZ(2, 2, 8), new XYZ(2, 7, 8), new XYZ(7, 2, 8), new XYZ(7, 7, 8) };
            var placeholders = points.Select(p => doc.Create.NewFamilyInstance(p, gridSymbol, level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural)).ToList();
            RvtGroup.MakeGroupSubcomponents(placeholders.Select((f, i) => new InsertedElement(f, points[i], i / 2 + 1, i % 2 + 1)).ToList(), "VG1",
                new VirtualGridInfo(), room, new GroupToGroupBinding(GroupToGroupBindingType.PlaceHolderToObject, ""), null);
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            uiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { placeholders[0].Id });
            var timer = new Timer { Interval = 50 };
            // The timer polls for the category browser. Its tree runs from category to family to
            // type, so the type nodes are two levels down.
            timer.Tick += (s, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.OfType<CategoryBrowserForm>().FirstOrDefault();
                if (form == null) return;
                timer.Stop();
                var tree = form.catBrowser.familyTree;
                // Single throws unless exactly one type node has that text.
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).SelectMany(f => f.Nodes.Cast<TreeNode>()).Single(n => n.Text == typeName);
                ((System.Windows.Forms.Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
            };
            timer.Start();
            // The timer is returned to the caller along with the grid data.
            return (points, placeholders, uiApp, timer);
        }

        /// <summary>
        /// Instances are placed at height 8, the same height as the grid points.
        /// </summary>
        private FamilyInstance Place(double x, double y) =>
            _doc.Create.NewFamilyInstance(new XYZ(x, y, 8), _diffuser, _level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

        [Fact]
        public void AGroupOfOneIsFilledOutToTheGridAndGroupedByCell()
        {
            FamilyInstance fi = Place(2, 2);
            var first = new List<InsertedElement> { new InsertedElement(fi, new XYZ(2, 2, 8), 1, 1) };
            // The group starts with just fi, in cell (1, 1).
            RvtGroup.MakeGroupXY(first, _room, "", new GroupToGroupBinding(GroupToGroupBindingType.ObjectToPalceHolder, ""));
            // coords[x, y] holds the point of cell (x + 1, y + 1); for example, coords[0, 1] = (2,
            // 7) is cell (1, 2).
            var coords = new XYZ[2, 2] { { new XYZ(2, 2, 8), new XYZ(2, 7, 8) }, { new XYZ(7, 2, 8), new XYZ(7, 7, 8) } };

            // fi is passed by ref, so the assertions below use whatever instance the call leaves
            // in it.
            var group = RvtGroup.UpdateGroupElementsXYAuto(new DiffuserInsertManager(), ref fi, first, 4, coords, _doc, "", _level);

            // Four instances means three were added to the original one and none were duplicated.
            Assert.Equal(4, new FilteredElementCollector(_doc).OfClass(typeof(FamilyInstance)).GetElementCount());
            var cells = RvtGroup.GetGroupElementsXY(group.Select(g => g.Fi).ToList());
            // Each cell is written as "x index,y index X,Y" and the strings are sorted, so the
            // comparison does not depend on the order of the cells.
            Assert.Equal(new[] { "1,1 2,2", "1,2 2,7", "2,1 7,2", "2,2 7,7" },
                cells.Select(c => $"{c.XIndex},{c.YIndex} {((LocationPoint)c.Fi.Location).Point.X},{((LocationPoint)c.Fi.Location).Point.Y}").OrderBy(s => s));
            Assert.Single(group.Select(g => RvtGroup.GetGroup(g.Fi)).Distinct());
            Assert.NotEqual(RvtGroup.invalidGroup, RvtGroup.GetGroup(fi));
        }

        [Fact]
        public void UngroupedElementsAreGivenGroupsOfTheirOwn()
        {
            // Both calls use a one-cell grid and a count of 1, so nothing is added and only the
            // grouping is tested.
            var coords = new XYZ[1, 1] { { new XYZ(2, 2, 8) } };
            FamilyInstance a = Place(2, 2), b = Place(7, 7);
            RvtGroup.UpdateGroupElementsXYAuto(new DiffuserInsertManager(), ref a, new List<InsertedElement> { new InsertedElement(a, new XYZ(2, 2, 8), 1, 1) }, 1, coords, _doc, "", _level);
            RvtGroup.UpdateGroupElementsXYAuto(new DiffuserInsertManager(), ref b, new List<InsertedElement> { new InsertedElement(b, new XYZ(7, 7, 8), 1, 1) }, 1, coords, _doc, "", _level);

            Assert.NotEqual(RvtGroup.invalidGroup, RvtGroup.GetGroup(a));
            // Two separate calls must produce different groups, not one shared group.
            Assert.NotEqual(RvtGroup.GetGroup(a), RvtGroup.GetGroup(b));
        }

        [Fact]
        public void PickingOneMemberSelectsItsGroupInTheRoomOnly()
        {
            // The third member at (15, 15) lies outside the room, so it must be left out of the
            // selection.
            var groupA = new[] { Place(2, 2), Place(7, 7), Place(15, 15) };
            var groupB = new[] { Place(2, 7) };
            var binding = new GroupToGroupBinding(GroupToGroupBindingType.PlaceHolderToObject, "");
            // The points are null here; each member gets x index i + 1 in group "A".
            RvtGroup.MakeGroupSubcomponents(groupA.Select((f, i) => new InsertedElement(f, null, i + 1, 1)).ToList(), "A", new VirtualGridInfo(), _room, binding, null);
            RvtGroup.MakeGroupSubcomponents(groupB.Select(f => new InsertedElement(f, null, 1, 1)).ToList(), "B", new VirtualGridInfo(), _room, binding, null);
            var uiDoc = new UIDocument(_doc);
            uiDoc.Selection.SetElementIds(new List<ElementId> { groupA[0].Id });

            Assert.Equal(Result.Succeeded, HidenGroupSelection.SelectElementsWithSameHiddenGroup(uiDoc));

            // Ids are sorted on both sides. Group B's member also lies in the room, at (2, 7), yet
            // must not be selected.
            Assert.Equal(groupA.Take(2).Select(f => f.Id).OrderBy(id => id.IntegerValue), uiDoc.Selection.GetElementIds().OrderBy(id => id.IntegerValue));
        }
    
        [Fact]
        public void DiffusersPickedInTheBrowserArePlacedOnTheGridAndBoundToIt()
        {
            var gridSymbol = WithBody(new FamilySymbol(new Family(_doc, "Virtual Grid", BuiltInCategory.OST_GenericModel), "Supply"));
            // "600x600" is the diffuser's type, so the browser pick selects the diffuser for
            // insertion.
            var (points, placeholders, uiApp, _) = GridPickedInTheBrowser(_doc, _level, _room, gridSymbol, "600x600");

            new VGFamilyInstanceInsertionManager(uiApp).InsertToVirtualGrid(_doc, true, "Diffusers");

            var diffusers = new FilteredElementCollector(_doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(f => f.Symbol.Id == _diffuser.Id).ToList();
            // Only X and Y are compared; each diffuser must sit on one grid point, and the count
            // of both lists must match.
            Assert.Equal(points.Select(p => $"{p.X},{p.Y}").OrderBy(t => t), diffusers.Select(d => ((LocationPoint)d.Location).Point).Select(p => $"{p.X},{p.Y}").OrderBy(t => t));
            Assert.Single(diffusers.Select(RvtGroup.GetGroup).Distinct());
            // The first diffuser's virtual-grid subcomponent must be one of the placeholders,
            // which shows it is bound to the grid.
            Assert.Contains(VirtualGridSubcomponent.GetVGSubComponentFromElement(_doc, diffusers[0]).Id, placeholders.Select(p => p.Id));
            // No floors may be created as a side effect of the insertion.
            Assert.Empty(new FilteredElementCollector(_doc).OfClass(typeof(Floor)).ToElements());
        }
    }
}
