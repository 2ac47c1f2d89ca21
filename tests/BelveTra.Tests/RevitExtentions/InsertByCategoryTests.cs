/*
 * Runs the insert-elements form end to end on an in-memory model and a saved rule. The first test
 * builds a wall with a window and a room on one side, saves one rule for windows through a grid,
 * and points the form's element browser at the window. It then shows the form modally, and a
 * delegate queued from Shown presses the buttons and reads the type grid. The results are checked
 * after ShowDialog returns. The second test only checks which element manager a modeless Init
 * gives the type browser.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.InsertElements.ByCategory;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Insertion by category in the insert form, with a rule "socket under window" for windows saved
    /// and a window selected: "Add types" lists the wall-hosted socket type with that rule (not the
    /// ceiling lamp, which no rule fits), and Insert places a socket under the window, on the room
    /// side of its wall, at the rule's elevation.
    /// </summary>
    public class InsertByCategoryTests
    {
        [Fact]
        public void AddTypesListsTheSocketTypeAndInsertPlacesItUnderTheWindow()
        {
            var doc = new Document("Flat");
            Level level = Level.Create(doc, 0);
            // The wall runs along X from 0 to 20 and is 0.66 wide, so its faces lie at y = 0.33
            // and y = -0.33.
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), new WallType(doc) { Name = "Brick", Width = 0.66 }.Id, level.Id, 10, 0, false, false);
            // The room starts at the wall's -0.33 face and reaches y = -10, so -Y is the room side
            // of the wall.
            var p = new[] { new XYZ(0, -0.33, 0), new XYZ(20, -0.33, 0), new XYZ(20, -10, 0), new XYZ(0, -10, 0) };
            // (i + 1) % 4 closes the loop: for i = 3 it joins (0, -10) back to (0, -0.33).
            new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])), 0, 10);
            // The window sits at x = 5 in the wall, and the socket placed later is expected at
            // that same X.
            var window = doc.Create.NewFamilyInstance(new XYZ(5, 0, 3), new FamilySymbol(new Family(doc, "Window", BuiltInCategory.OST_Windows), "1200"), wall, level, StructuralType.NonStructural);
            var sockets = new Family(doc, "Socket", BuiltInCategory.OST_ElectricalFixtures);
            // The socket family is wall-hosted to match the rule's HostType of Wall; the lamp
            // below is ceiling-hosted, so the expected list holds only the socket type.
            sockets.AddParameter(new Parameter(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR, "Host", StorageType.Integer, (int)FamilyHostingBehavior.Wall));
            var socket = new FamilySymbol(sockets, "Double");
            var lamps = new Family(doc, "Lamp", BuiltInCategory.OST_LightingFixtures);
            lamps.AddParameter(new Parameter(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR, "Host", StorageType.Integer, (int)FamilyHostingBehavior.Ceiling));
            new FamilySymbol(lamps, "Round");

            var rules = new DataGridView();
            var configuration = new RulesConfiguration { Rules = new System.Data.DataTable() };
            // The grid is passed by ref and bound to the configuration's table, which supplies the
            // named columns the cells below are set by.
            configuration.SetDataSource(ref rules);
            // Rows.Add() returns the new row's index, and that index is used to fetch the row.
            var rule = rules.Rows[rules.Rows.Add()];
            rule.Cells["Name"].Value = "Socket under window";
            rule.Cells["Category"].Value = (int)BuiltInCategory.OST_Windows;
            rule.Cells["HostType"].Value = (int)HostType.Wall;
            rule.Cells["Rule"].Value = (int)ElementInserRulesType.UnderWindowsPower;
            // The elevation is stored as text; the last assertion expects 1 on the placed socket's
            // instance elevation parameter.
            rule.Cells["Elevation"].Value = "1";
            // The rule is saved here, before the form is created below.
            configuration.Serialize(rules, null);

            // What ShowDialog2 does for the selected window after its progress window (Ac's WPF
            // window, which does not load under Mono); the form's Load then links the two grids.
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            var form = new InsertElements();
            var related = new List<ElementInfoCS> { new ElementInfoCS(window) };
            form.elementBrowser.Init("sp_Windows.xml");
            // The controller replaces the one set up by the first Init and is given the grouping
            // and parameter file names for windows.
            form.elementBrowser.controler = new ElementInfoControlerModify2("grouping_sp_Windows.xml", "sp_Windows.xml");
            string category = "Windows";
            // The window is in both the listed collection and the selected set, so the browser
            // starts with it selected.
            form.elementBrowser.Init(uiApp, new List<Document> { doc }, related, new HashSet<ElementInfoCS>(related), null, true, ref category, false);
            form.elementBrowserSymbols.InitData(uiApp);
            // listed stays null if the queued delegate never runs, and the first assertion then
            // fails.
            string[] listed = null;
            // BeginInvoke defers the clicks until the Shown handlers have returned and the modal
            // loop is pumping messages.
            form.Shown += (s, e) => form.BeginInvoke((MethodInvoker)delegate
            {
                // Single() throws unless the panel holds exactly one
                // FamilySymbolManagementControl.
                form.elementBrowserSymbols.bidBrowser.tableLayoutPanel1.Controls.OfType<FamilySymbolManagementControl>().Single().buttonAddTypes.PerformClick();
                DataGridView types = form.elementBrowserSymbols.bidBrowser.dataGridView;
                // Each row is read as "type: rule", for example "Double: Socket under window".
                listed = types.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Type"].Value + ": " + r.Cells[FamilySymbolController.InsertRule_ParameterName].Value).ToArray();
                // Selecting a cell of the first row picks that type for the insert button clicked
                // next.
                types.Rows[0].Cells[0].Selected = true;
                form.elementBrowserSymbols.bidBrowser.GenericButton.PerformClick();
                // Closing the form ends ShowDialog, so the assertions after it run.
                form.Close();
            });
            form.ShowDialog();

            Assert.Equal(new[] { "Double: Socket under window" }, listed);
            // Single fails if no socket instance, or more than one, was placed.
            var placed = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(f => f.Symbol.Id == socket.Id);
            Assert.Equal(wall.Id, placed.Host.Id);
            // Compared to 6 decimal places.
            Assert.Equal(5, ((LocationPoint)placed.Location).Point.X, 6);
            Assert.Equal(1, placed.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble(), 6);
        }

        [Fact]
        public void AModelessInitOfTheTypeBrowserGivesItTheModelessElementManager()
        {
            var doc = new Document("Flat");
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            // The type browser is taken from a form that is never shown.
            var browser = new InsertElements().elementBrowserSymbols;
            var controller = new FamilySymbolController();
            // One controller instance serves as both controler and controler4FamilySymbol.
            controller.Init("grouping_ie_SelectedParameters.xml", "ie_SelectedParameters.xml");
            browser.controler = controller;
            browser.controler4FamilySymbol = controller;
            string category = "";

            // The last argument requests the modeless init, and Init must report success before
            // the manager is checked.
            Assert.True(browser.Init(uiApp, new List<Document> { doc }, new List<ElementInfoCS>(), new HashSet<ElementInfoCS>(), null, true, ref category, true));
            Assert.IsType<InterFerenceCheck_BidBrowserElementManager>(browser._bem);
        }
    }
}
