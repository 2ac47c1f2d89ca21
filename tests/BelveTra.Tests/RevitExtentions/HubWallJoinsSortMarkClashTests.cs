/*
 * Drives the Modify elements hub against two selected walls: it checks the wall join and sort mark
 * items, runs the sprinkler clash check from its rule form, and loads the clash check command from
 * the add-in manifest. TwoSelectedWalls builds the shared document and clears saved column
 * choices. InHub opens the hub modally on the Mark column, runs one action once the hub is shown,
 * closes it and rethrows any failure. Dialogs opened from inside the hub are answered by a Windows
 * Forms timer ticking on the same message loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers.ModifyModlessFormControls;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The Modify elements hub's wall joins and sort mark items on two selected walls, the sprinkler
    /// clash check run from its rule grid, and its command in the 010 manifest.
    /// </summary>
    [Collection("Modal dialogs")]
    public class HubWallJoinsSortMarkClashTests
    {
        /// <summary>
        /// Builds two 10 ft walls of types A and B, 20 ft apart along Y, each with an empty Mark
        /// and the sort mark data parameter; both are selected so the hub lists them.
        /// </summary>
        private static (UIApplication uiApp, List<Wall> walls) TwoSelectedWalls()
        {
            // A parameter choice saved for walls by an earlier run would replace the Mark column asked for below.
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("sp_Walls.xml", true);
            // The grouping choice saved for walls is cleared for the same reason.
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("grouping_sp_Walls.xml", true);
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            var walls = new[] { "A", "B" }.Select((name, i) => Wall.Create(doc, Line.CreateBound(new XYZ(0, 20 * i, 0), new XYZ(10, 20 * i, 0)),
                new WallType(doc) { Name = name, Width = 1 }.Id, level.Id, 10, 0, false, false)).ToList();
            foreach (Wall wall in walls)
            {
                wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, ""));
                wall.AddParameter(new Parameter(SMConfig.ElementDataParameterName, StorageType.String));
            }
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            uiApp.ActiveUIDocument.Selection.SetElementIds(walls.Select(w => w.Id).ToList());
            return (uiApp, walls);
        }

        /// <summary>Opens the hub with the controller on the walls' Mark column and runs the action once it is shown.</summary>
        private static void InHub(UIApplication uiApp, List<Wall> walls, Modify2CommonCommandsCntroller controller, Action<DataGridView> action)
        {
            // FormDefaultParameters must be set before ModifyElementsModal, which opens the hub
            // modally and blocks until it is closed.
            var runner = new Runner(uiApp, "Modify elements");
            runner.FormDefaultParameters = new List<ParameterInfo> { new ParameterInfo(walls[0].get_Parameter(BuiltInParameter.ALL_MODEL_MARK), true) };
            Exception failure = null;
            // BeginInvoke defers the action until the Shown handler has returned, so it runs with
            // the hub's grid filled and its message loop running; the finally closes the hub even
            // when the action throws, which lets ModifyElementsModal return.
            runner.BeforeShowModal = form => form.Shown += (s, e) => form.BeginInvoke((MethodInvoker)delegate
            {
                // A failure is rethrown once the hub is closed, not left to the dialog's message loop.
                try { action(form.elementBrowser.bidBrowser.DataGridView); }
                catch (Exception ex) { failure = ex; }
                finally { form.Close(); }
            });
            runner.ModifyElementsModal(controller);
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        [Fact]
        public void TheWallJoinsItemsShowForSelectedWallsAndDisallowAndAllowTheJoinsAtTheirEnds()
        {
            var (uiApp, walls) = TwoSelectedWalls();
            var controller = new Modify2CommonCommandsCntroller();
            bool shown = false;
            bool[] disallowed = null, allowed = null;
            InHub(uiApp, walls, controller, grid =>
            {
                // Selecting every cell puts both walls in the selection the menu works on.
                grid.SelectAll();
                ContextMenuStrip menu = controller._elementBrowser.bidBrowser.GridContextMenu;
                // Called directly with the grid's menu to update item availability, as opening the
                // menu would.
                controller.cmGrid_Opening(menu, new CancelEventArgs());
                var joins = (ToolStripMenuItem)menu.Items["menuItemWallJoins"];
                shown = joins.Available;
                joins.DropDownItems["menuItemDisallowWallJoinsAtEnd"].PerformClick();
                // Four flags per call: end 0 and end 1 of the first wall, then of the second.
                disallowed = walls.SelectMany(w => new[] { WallUtils.IsWallJoinAllowedAtEnd(w, 0), WallUtils.IsWallJoinAllowedAtEnd(w, 1) }).ToArray();
                joins.DropDownItems["menuItemAllowWallJoinsAtEnd"].PerformClick();
                allowed = walls.SelectMany(w => new[] { WallUtils.IsWallJoinAllowedAtEnd(w, 0), WallUtils.IsWallJoinAllowedAtEnd(w, 1) }).ToArray();
            });

            Assert.True(shown);
            Assert.Equal(new[] { false, false, false, false }, disallowed);
            Assert.Equal(new[] { true, true, true, true }, allowed);
        }

        [Fact]
        public void TheSortMarkItemOpensTheSortMarkConfigurationsAndMarksWithTheChosenOne()
        {
            var (uiApp, walls) = TwoSelectedWalls();
            // A configuration of the walls saved in the Sort Mark tool's folder: numbered by type, marked "W-" and the number.
            var config = new SMConfig { ConfigurationName = "Walls by type", CategoryId = (int)BuiltInCategory.OST_Walls };
            // Numbering by type name gives each of the two walls, whose types differ, its own
            // number.
            config.ParamsNumberBy.Add(config.PredefinedParameters.ParameterTypeName);
            config.Mark.Add(new SMMarkPart(config.PredefinedParameters.ParameterSortMarkNumber, 2, 1, "W-", "", false, "", 0, 0, 0));
            // The configuration is saved in the walls' folder under ConfigurationsPath, where the
            // sort mark form lists it, and is deleted in the finally block.
            string folder = Path.Combine(SortMarkFunctions.ConfigurationsPath, BuiltInCategory.OST_Walls.ToString());
            Directory.CreateDirectory(folder);
            config.Save(Path.Combine(folder, "Walls by type.xml"));
            var controller = new Modify2CommonCommandsCntroller { initSortMark = true };
            string[] listed = null;
            var timer = new Timer { Interval = 200 };
            // The sort mark form is modal inside the hub, so the timer answers it: it waits until
            // a FormSortMark is visible, stops itself so it acts once, records the listed
            // configuration names, picks Walls by type and presses OK.
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<FormSortMark>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                var configurations = (ComboBox)form.Controls.Find("cbConfigurations", true).Single();
                listed = configurations.Items.Cast<BelveTra.Repository.Common.DeserializedObjectFromFile<SMConfig>>().Select(c => c.Item.ConfigurationName).ToArray();
                configurations.SelectedItem = configurations.Items.Cast<BelveTra.Repository.Common.DeserializedObjectFromFile<SMConfig>>().Single(c => c.Item.ConfigurationName == "Walls by type");
                ((Button)form.Controls.Find("buttonOK", true).Single()).PerformClick();
            };
            try
            {
                timer.Start();
                InHub(uiApp, walls, controller, grid =>
                {
                    // The Mark cell of each row is selected before the Sort Mark item is clicked;
                    // the expected result is a mark on both walls.
                    grid.ClearSelection();
                    foreach (DataGridViewRow row in grid.Rows)
                        row.Cells["Mark"].Selected = true;
                    controller.menuItemSortMark.PerformClick();
                });
            }
            finally
            {
                timer.Stop();
                File.Delete(Path.Combine(folder, "Walls by type.xml"));
            }

            Assert.Contains("Walls by type", listed);
            // Marks are ordered before comparing, since which wall gets 01 is not checked.
            Assert.Equal(new[] { "W-01", "W-02" }, walls.Select(w => w.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString()).OrderBy(m => m));
        }

        [Fact]
        public void RunInTheClashCheckRulesFindsTheClashOfThePickedSprinkler()
        {
            // With no rules saved, the sprinkler's own solids are checked.
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("_InterferenceCheck_RuleParameterConfiguration.xml", true);
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            // Corners of a 20 × 20 ft square; the space built from them is 10 ft high and contains
            // the sprinkler and the pipe.
            var p = new[] { XYZ.Zero, new XYZ(20, 0, 0), new XYZ(20, 20, 0), new XYZ(0, 20, 0) };
            new Autodesk.Revit.DB.Mechanical.Space(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])), 0, 10);
            var sprinklerType = new FamilySymbol(new Family(doc, "Sprinkler", BuiltInCategory.OST_Sprinklers), "K80");
            // A 0.5 ft cube centred on the instance point, so at (5, 5, 8) it spans 4.75 to 5.25
            // in Y and 7.75 to 8.25 in Z.
            sprinklerType.GeometryObjects.Add(Box(new XYZ(-0.25, -0.25, -0.25), new XYZ(0.25, 0.25, 0.25)));
            var sprinkler = doc.Create.NewFamilyInstance(new XYZ(5, 5, 8), sprinklerType, (Level)null, StructuralType.NonStructural);
            var pipe = Pipe.Create(doc, ElementId.InvalidElementId, new PipeType(doc).Id, ElementId.InvalidElementId, new XYZ(1, 5, 8), new XYZ(19, 5, 8));
            // The pipe's box runs from Y 4.9 to 5.1 and Z 7.9 to 8.1, inside the sprinkler's cube,
            // so the two clash.
            pipe.GeometryObjects.Add(Box(new XYZ(1, 4.9, 7.9), new XYZ(19, 5.1, 8.1)));
            foreach (Element element in new Element[] { sprinkler, pipe })
                element.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, "Wet"));
            // The queued reference answers the pick that the clash check asks for.
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(sprinkler));
            List<(int, int)> clashes = null;

            var rules = new InterferenceCheckRulesForm(uiApp, Path.GetTempPath());
            // Deferred until the rules form is shown. Pressing Run must open exactly one
            // InterferenceCheckForm, whose table is read before both forms are closed, which ends
            // ShowDialog.
            rules.Shown += (s, e) => rules.BeginInvoke((MethodInvoker)delegate
            {
                ((Button)rules.Controls.Find("buttonRun", true).Single()).PerformClick();
                var form = Application.OpenForms.OfType<InterferenceCheckForm>().Single();
                clashes = ((DataTable)form.dgData.DataSource).Rows.Cast<DataRow>().Select(r => ((int)r["ElementId"], (int)r["InterferingElementId"])).ToList();
                form.Close();
                rules.Close();
            });
            rules.ShowDialog();

            Assert.Equal(new[] { (sprinkler.Id.IntegerValue, pipe.Id.IntegerValue) }, clashes);
        }

        /// <summary>
        /// Extrudes the rectangle at min.Z upward by the box height; each p[i] joins p[(i + 1) %
        /// 4], so the loop closes.
        /// </summary>
        private static Solid Box(XYZ min, XYZ max)
        {
            var p = new[] { new XYZ(min.X, min.Y, min.Z), new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) };
            var loop = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])).ToList());
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, max.Z - min.Z);
        }

        [Fact]
        public void TheClashCheckCommandLoadsFromTheManifestAndIsRefusedByTheLicenceCheck()
        {
            var (uiApp, walls) = TwoSelectedWalls();
            // Counts non-type elements before the command so the test can show it created none.
            int count = new FilteredElementCollector(uiApp.ActiveUIDocument.Document).WhereElementIsNotElementType().Count();

            // Runs the commands listed in the manifest and keeps only the run of
            // cInterferenceCheck.
            var runs = HostManifest.RunCommands("BelveTra.Revit.Extentions.addin", uiApp).Where(r => r.Command == "cInterferenceCheck").ToList();

            Assert.Single(runs);
            Assert.Equal(Result.Failed, runs[0].Result);
            // Shown holds the text the refused command displayed, which must not be empty.
            Assert.False(string.IsNullOrEmpty(runs[0].Shown));
            // The refused command must not open the rules form.
            Assert.False(Application.OpenForms.OfType<InterferenceCheckRulesForm>().Any());
            Assert.Equal(count, new FilteredElementCollector(uiApp.ActiveUIDocument.Document).WhereElementIsNotElementType().Count());
        }
    }
}
