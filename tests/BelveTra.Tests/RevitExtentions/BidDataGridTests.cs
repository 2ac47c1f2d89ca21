/*
 * Opens the bid data grid through BidDataShowManger on three selected walls and runs each test's
 * checks inside the live form. OpenGrid builds the document and gives every wall the Comments
 * values wall 0, wall 1 and wall 2. It drops the saved column and grouping choices both before and
 * after showing. It hooks Shown so the test callback runs once the form is up, then closes the
 * form. Exceptions are captured and asserted null, so a failure inside the dialog surfaces in the
 * test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Global;
using BelveTra.Revit.Extentions.BIDGUI.Forms;
using BelveTra.Revit.Extentions.BIDGUI.UserControls;
using BelveTra.Revit.Extentions.Common.Controls;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The bid data grid opened through its show manager on three selected walls, two on level 1
    /// and one on level 2, with their Comments as the chosen column.
    /// </summary>
    public class BidDataGridTests
    {
        static List<Wall> OpenGrid(Action<UcBidData> whenShown)
        {
            var doc = new Document();
            Level level1 = Level.Create(doc, 0);
            level1.Name = "Level 1";
            Level level2 = Level.Create(doc, 10);
            level2.Name = "Level 2";
            var type = new WallType(doc) { Name = "Wall", Width = 1 };
            // Walls at y = 0, 5 and 10 at the elevation of their level: two on Level 1 and one on
            // Level 2.
            var walls = new[] { level1, level1, level2 }.Select((level, i) =>
                Wall.Create(doc, Line.CreateBound(new XYZ(0, i * 5, level.Elevation), new XYZ(10, i * 5, level.Elevation)), type.Id, level.Id, 10, 0, false, false)).ToList();
            for (int i = 0; i < walls.Count; i++)
                walls[i].AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, "Comments", StorageType.String, "wall " + i));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            uiApp.ActiveUIDocument.Selection.SetElementIds(walls.Select(w => w.Id).ToList());

            // The grid's saved choice of columns and grouping for walls is dropped first.
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("sp_Walls.xml", true);
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("grouping_sp_Walls.xml", true);
            // Modal, so ShowBidData blocks until the form closes, and the code after it sees the
            // finished state.
            var manager = new BidDataShowManger(uiApp) { FormDialogType = FormDialogType.Modal };
            manager.FormDefaultParameters = new List<ParameterInfo> { new ParameterInfo(walls[0].LookupParameter("Comments"), true) };
            // The form must be initialised before its Shown event can be hooked below.
            Assert.True(manager.InitBidDataForm("", true));
            string error = null;
            // BeginInvoke defers the callback until Shown handling has finished. Any exception is
            // kept as text so the form still closes and the failure is reported by Assert.Null
            // below.
            manager.formBidData.Shown += (s, e) => manager.formBidData.BeginInvoke((MethodInvoker)delegate
            {
                try { whenShown(manager.formBidData.bidData); }
                catch (Exception ex) { error = ex.ToString(); }
                // Closing runs even after a failure; otherwise the modal ShowBidData would never
                // return.
                manager.formBidData.Close();
            });
            manager.ShowBidData();
            // The choice saved for walls is dropped again (the Modify elements grid reads the same file).
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("sp_Walls.xml", true);
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("grouping_sp_Walls.xml", true);
            Assert.Null(error);
            return walls;
        }

        [Fact]
        public void TheGridGroupsTheSelectedWallsByLevelAndWritesAnEditedCell()
        {
            string[] levels = null;
            int rowsOfLevel1 = 0;
            List<Wall> walls = OpenGrid(bidData =>
            {
                TreeNode root = bidData.treeView.Nodes[0];
                // Each level node's text with the number of rows TreeRows maps to it, sorted so
                // the result does not depend on node order.
                levels = root.Nodes.Cast<TreeNode>().Select(n => n.Text + ":" + bidData.TreeRows[n].Count).OrderBy(t => t).ToArray();
                bidData.treeView.SelectedNode = root.Nodes.Cast<TreeNode>().First(n => n.Text == "Level 1");
                // Selecting the Level 1 node narrows the grid to that level's two walls.
                rowsOfLevel1 = bidData.dataGridView.Rows.Count;
                // The user starts editing the cell and types a value.
                DataGridViewCell cell = bidData.dataGridView.Rows[0].Cells["Comments"];
                bidData.dataGridView.CurrentCell = cell;
                // The edit goes through BeginEdit and EndEdit so the grid's end-edit path writes
                // the value to the wall's parameter, which is checked after the form closes.
                bidData.dataGridView.BeginEdit(false);
                cell.Value = "edited";
                bidData.dataGridView.EndEdit();
            });

            Assert.Equal(new[] { "Level 1:2", "Level 2:1" }, levels);
            Assert.Equal(2, rowsOfLevel1);
            // One wall of level 1 got the value; the other two keep theirs.
            Assert.Equal(new[] { "edited", "wall 2" }, walls.Select(w => w.LookupParameter("Comments").AsString()).OrderBy(c => c).Where(c => c != "wall 0" && c != "wall 1"));
        }

        [Fact]
        public void FilteringBySelectedCellsKeepsTheirRowsAndRemovingTheFilterShowsAllAgain()
        {
            string[] filtered = null;
            int all = 0;
            OpenGrid(bidData =>
            {
                DataGridView grid = bidData.dataGridView;
                grid.ClearSelection();
                grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["Comments"].Value == "wall 2").Cells["Comments"].Selected = true;
                // The menu handlers are called directly. Filtering leaves only the row whose
                // Comments cell was selected.
                bidData.menuItemFilterBySelectedData_Click(null, EventArgs.Empty);
                filtered = grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Comments"].Value).ToArray();
                bidData.menuItemRemoveFilter_Click(null, EventArgs.Empty);
                // Removing the filter brings all three rows back.
                all = grid.Rows.Count;
            });

            Assert.Equal(new[] { "wall 2" }, filtered);
            Assert.Equal(3, all);
        }

        [Fact]
        public void RenamingASavedSetToTheNameOfAnotherIsRefusedAndBothStay()
        {
            string[] listed = null;
            OpenGrid(bidData =>
            {
                var controller = bidData.FormMultiConfigurationController;
                // The name dialog is answered, and the warning that follows is closed.
                void Answer(string name, Action action)
                {
                    EventHandler idle = (s, e) =>
                    {
                        // A message box is recognised only by a type name containing MessageBox.
                        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && (f is FormGetValue || f.GetType().Name.Contains("MessageBox")));
                        if (form is FormGetValue dialog) { dialog.tbValue.Text = name; dialog.AcceptButton.PerformClick(); }
                        else form?.Close();
                    };
                    Application.Idle += idle;
                    try { action(); } finally { Application.Idle -= idle; }
                }
                Answer("Set A", controller.SaveFileAs);
                Answer("Set B", controller.SaveFileAs);
                // The rename asks for Set A, which already exists. The warning is closed and both
                // sets remain.
                Answer("Set A", controller.RenameClick);
                // Rows whose Value is DBNull are skipped, leaving only the saved set names.
                listed = controller._comboBoxSavedConfiguration.Items.Cast<DataRowView>().Where(r => !(r["Value"] is DBNull)).Select(r => r["Value"].ToString()).ToArray();
            });
            // The files written for the two saved sets are dropped so later runs start without
            // them.
            foreach (string file in new[] { "Walls/sp_Set A.xml", "Walls/sg_Set A.xml", "Walls/sp_Set B.xml", "Walls/sg_Set B.xml", "SortingFilters/Walls/Set A.xml", "SortingFilters/Walls/Set B.xml" })
                BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("MultiConfigurations/" + file, true);

            Assert.Equal(new[] { "Set A", "Set B" }, listed);
        }
    }
}
