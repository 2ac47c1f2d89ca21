/*
 * Builds a metric document with a 20 ft wall selected. The first test runs every command named in
 * the VB tools' add-in manifest through HostManifest and checks that each one ends Failed at the
 * licence message and adds no elements. The second test writes a wall rule through the rules grid
 * and calls cInsertComponents.Insert directly, which must place the socket type along the selected
 * wall. The "Modal dialogs" collection keeps xUnit from running these tests in parallel with other
 * tests of that collection.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.Extentions.VB.Commands;
using Xunit;

namespace BelveTra.Tests.RevitExtentionsVB
{
    /// <summary>
    /// The VB tools' manifest: each command loads as the host loads it and is refused by the licence
    /// check; behind the check, the rule-based insertion places the project's socket type along the
    /// selected wall by the rule saved for walls.
    /// </summary>
    [Collection("Modal dialogs")]
    public class StartCommandsTests
    {
        private readonly Document _doc = new Document("Flat");
        private readonly UIApplication _uiApp;
        private readonly Wall _wall;

        public StartCommandsTests()
        {
            _uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };
            Level level = Level.Create(_doc, 0);
            _wall = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), new WallType(_doc) { Name = "Brick 200", Width = 0.66 }.Id, level.Id, 10, 0, false, false);
            _uiApp.ActiveUIDocument.Selection.SetElementIds(new[] { _wall.Id }.ToList());
        }

        [Fact]
        public void EachCommandIsRefusedByTheLicenceCheck()
        {
            // The element ids taken before the run must equal those after, so a refused command
            // changes nothing.
            var before = new FilteredElementCollector(_doc).ToElementIds().ToList();

            var runs = HostManifest.RunCommands("BelveTra.Revit.Extentions.VB.addin", _uiApp);

            // Commands are reported in the order the manifest lists them.
            Assert.Equal(new[] { "cConfigureRules", "cAnalyseQuantities", "cInsertComponents" }, runs.Select(r => r.Command));
            Assert.All(runs, r => Assert.Equal(Result.Failed, r.Result));
            // The refusal is the licence message box, not the tool's window.
            Assert.All(runs, r => Assert.EndsWith("OK $(messageConfigureLicencePath)", r.Shown));
            Assert.Equal(before, new FilteredElementCollector(_doc).ToElementIds());
        }

        [Fact]
        public void TheSavedRuleForWallsPlacesTheSocketTypeAlongTheSelectedWall()
        {
            var sockets = new Family(_doc, "Socket", BuiltInCategory.OST_ElectricalFixtures);
            // The socket family is hosted by walls.
            sockets.AddParameter(new Parameter(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR, "Host", StorageType.Integer, (int)FamilyHostingBehavior.Wall));
            var socket = new FamilySymbol(sockets, "Double");
            var lamps = new Family(_doc, "Lamp", BuiltInCategory.OST_LightingFixtures);
            // The lamp type is hosted by ceilings and also present, and none of the placed
            // instances may be of it.
            lamps.AddParameter(new Parameter(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR, "Host", StorageType.Integer, (int)FamilyHostingBehavior.Ceiling));
            new FamilySymbol(lamps, "Round");
            // The rules editor's grid: sockets along the wall, three spaces, 600 mm up.
            var grid = new DataGridView();
            var configuration = new RulesConfiguration { Rules = new System.Data.DataTable() };
            // SetDataSource takes the grid by ref, and the rule's cells below are addressed by
            // column name.
            configuration.SetDataSource(ref grid);
            var rule = grid.Rows[grid.Rows.Add()];
            rule.Cells["Name"].Value = "Sockets along the wall";
            rule.Cells["Category"].Value = (int)BuiltInCategory.OST_Walls;
            rule.Cells["HostType"].Value = (int)HostType.Wall;
            rule.Cells["Rule"].Value = (int)ElementInserRulesType.FaceLocationCurve;
            // These are the same values as in the along-the-wall test: three points with ends
            // kept, 609.6 mm (2 ft) up.
            foreach (var (name, value) in new[] { ("LayoutRule", "1"), ("LayoutRuleValue", "3"), ("SEExtensionOption", "3"), ("Elevation", "609.6"), ("Justification", "0") })
                rule.Cells[name].Value = value;
            // The rule written here is what the insertion below has to find for walls.
            configuration.Serialize(grid, null);

            // Insert is called directly, so the licence check of the first test is not in the way.
            var inserted = cInsertComponents.Insert(_uiApp);

            var placed = inserted.Items.Select(i => (FamilyInstance)i.InsertedElement).ToList();
            Assert.All(placed, s => Assert.Equal(socket.Id, s.Symbol.Id));
            Assert.All(placed, s => Assert.Equal(_wall.Id, s.Host.Id));
            // Three points over the 20 ft wall are 10 ft apart, at 0, 10 and 20.
            Assert.Equal(new[] { 0.0, 10.0, 20.0 }, placed.Select(s => System.Math.Round(((LocationPoint)s.Location).Point.X, 6)).OrderBy(x => x));
            Assert.All(placed, s => Assert.Equal(2.0, s.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble(), 6));
            Assert.Equal(3, new FilteredElementCollector(_doc).OfClass(typeof(FamilyInstance)).GetElementCount());
        }
    }
}
