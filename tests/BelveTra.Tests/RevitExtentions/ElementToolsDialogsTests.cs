/*
 * Opens the element tools' dialogs as their commands do and answers them as a user would. Modal
 * forms get their answer queued on Shown through WhenShown, which always closes the form
 * afterward. Dialogs opened inside a call are found by polling Application.Idle for the visible
 * form. Each test then checks what the dialog saved, erased or kept. Each test gets its own
 * in-memory document and UIApplication from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.IFC;
using BelveTra.Revit.Extentions.Utilities;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The element tools' dialogs as their starts open them, answered as a user would.
    /// </summary>
    [Collection("Modal dialogs")]
    public class ElementToolsDialogsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty document.
        /// </summary>
        private readonly Document _doc = new Document();
        private readonly UIApplication _uiApp;

        public ElementToolsDialogsTests()
        {
            _uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };
        }

        /// <summary>
        /// Queues answer to run after Shown has finished. The finally closes the form even if
        /// answer throws, so ShowDialog always returns.
        /// </summary>
        private static void WhenShown(Form form, Action<Form> answer) =>
            form.Shown += (s, e) => form.BeginInvoke((MethodInvoker)delegate { try { answer(form); } finally { form.Close(); } });

        /// <summary>
        /// Searches nested controls by name. Single throws when the name matches none or more than
        /// one control of type T.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => form.Controls.Find(name, true).OfType<T>().Single();

        [Fact]
        public void TheChosenFileAndGroupOfTheCreationSettingsAreSaved()
        {
            // Writes a tab-separated shared parameter file that defines two groups, Rooms and
            // Walls, and no parameters.
            string file = Path.Combine(Path.GetTempPath(), "i43a_shared_parameters.txt");
            File.WriteAllLines(file, new[] { "*GROUP\tID\tNAME", "GROUP\t1\tRooms", "GROUP\t2\tWalls", "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE" });
            // Saving "Rooms" first lets the test check that the form opens on the stored group.
            new SharedParametersSettings(false, file, "Rooms").Save();

            var form = new FormSharedParameterCreationSettings(SharedParametersSettings.OpenSettings(), _doc);
            string shown = null;
            WhenShown(form, f =>
            {
                ComboBox groups = Find<ComboBox>(f, "comboBoxSelectGroup");
                shown = (string)groups.SelectedItem;
                groups.SelectedItem = "Walls";
                Find<Button>(f, "buttonOk").PerformClick();
            });
            // Clicking buttonOk makes ShowDialog return OK.
            Assert.Equal(DialogResult.OK, form.ShowDialog());

            Assert.Equal("Rooms", shown);
            SharedParametersSettings saved = SharedParametersSettings.OpenSettings();
            // After the change the settings hold the new group "Walls", while UseGeneral and the
            // file are kept unchanged.
            Assert.Equal(new object[] { false, file, "Walls" }, new object[] { saved.UseGeneral, saved.File, saved.Group });
        }

        [Fact]
        public void TheSchemaPickedInTheSchemaManagerIsErasedWithItsData()
        {
            Wall wall = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(_doc) { Name = "Wall", Width = 1 }.Id, Level.Create(_doc, 0).Id, 10, 0, false, false);
            Guid guid = Guid.NewGuid();
            // The schema has a single string field, "Note", which is filled on the wall so it has
            // data to erase.
            Schema schema = SchemaUtils.CreateSchema("I43aNotes", guid, "Note");
            var entity = new Entity(schema);
            entity.Set(schema.GetField("Note"), "kept");
            wall.SetEntity(entity);

            var listed = new List<string>();
            EventHandler erase = null;
            erase = (s, e) =>
            {
                // Only a FormShowData whose grid context menu has items matches, which singles out
                // the schema manager's window.
                FormShowData form = Application.OpenForms.OfType<FormShowData>().FirstOrDefault(f => f.Visible && f.GridContextMenuStrip?.Items.Count > 0);
                if (form == null) return;
                Application.Idle -= erase;
                listed.AddRange(form.dataGrid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["SchemaName"].Value));
                form.dataGrid.ClearSelection();
                // Only the row whose GUID cell equals this test's schema is selected, so no other
                // schema is erased.
                form.dataGrid.Rows.Cast<DataGridViewRow>().Single(r => guid.Equals(r.Cells["GUID"].Value)).Selected = true;
                // The menu is opened on the grid, as a right click does; Mono records the control a menu is
                // opened on only for a real right click, so it is set as that click would.
                form.GridContextMenuStrip.Show(form.dataGrid, 0, 0);
                // If the field does not exist, the null-conditional skips the call.
                typeof(ContextMenuStrip).GetField("source_control", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(form.GridContextMenuStrip, form.dataGrid);
                form.GridContextMenuStrip.Items["miDeleteSchemas"].PerformClick();
                form.Close();
            };
            Application.Idle += erase;
            new MySchemaManager().ManageSchemas(_doc);
            Application.Idle -= erase;

            Assert.Contains("I43aNotes", listed);
            // Both the schema and the wall's entity for it are gone, so the wall's data was erased
            // together with the schema.
            Assert.Null(Schema.Lookup(guid));
            Assert.False(wall.GetEntity(schema).IsValid());
        }

        [Fact]
        public void TheToolTipsStoredInTheProjectAreListed()
        {
            // Stores one tooltip for "Fire rating" in the "Walls" group and serializes it into the
            // project before the list is opened.
            ParameterDataManager stored = ParameterDataManager.Init(_uiApp);
            stored.UpdateParameterToolTip("Fire rating", "EI 60 at least", "Walls");
            stored.Serialize();

            string[] rows = null;
            EventHandler read = null;
            read = (s, e) =>
            {
                FormShowData form = Application.OpenForms.OfType<FormShowData>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                Application.Idle -= read;
                // The grid's new-row placeholder is skipped, so only stored tooltips appear as
                // "Name: ToolTip".
                rows = form.dataGrid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells["Name"].Value + ": " + r.Cells["ToolTip"].Value).ToArray();
                form.Close();
            };
            Application.Idle += read;
            ParameterDataManager.ShowToolTips(_uiApp);
            Application.Idle -= read;

            Assert.Equal(new[] { "Fire rating: EI 60 at least" }, rows);
        }

        [Fact]
        public void TheConfirmedIfcRulesAreKeptForTheSession()
        {
            // ParameterSet is static, so it is cleared before and after the test to keep other
            // tests from seeing it.
            ConstantsIfc.ParameterSet = null;
            try
            {
                FormRuleParameters shown = null;
                EventHandler confirm = null;
                confirm = (s, e) =>
                {
                    shown = Application.OpenForms.OfType<FormRuleParameters>().FirstOrDefault(f => f.Visible);
                    if (shown == null) return;
                    Application.Idle -= confirm;
                    // The form is confirmed through its AcceptButton.
                    shown.AcceptButton.PerformClick();
                };
                Application.Idle += confirm;
                // Configure returns Cancelled even though the rules were confirmed.
                Assert.Equal(Result.Cancelled, new IfcInsertElements(_uiApp).Configure("IFC objects rules"));
                Application.Idle -= confirm;

                Assert.Equal("IFC objects rules", shown.Text);
                // The static ParameterSet is the very instance the form held, not a copy.
                Assert.Same(shown.ParameterSet, ConstantsIfc.ParameterSet);
            }
            finally
            {
                ConstantsIfc.ParameterSet = null;
            }
        }
    }
}
