/*
 * Checks that ticking the bid data grid's dynamic section box trims the active 3D view to the
 * shown rows' levels. The test builds an in-memory model with levels at elevations 0 and 10 and
 * three walls, selects them, and boxes the view far around the model. It then opens the bid data
 * form modally. A callback queued on Shown picks the "Level 1" node, ticks the check box and
 * closes the form, which lets ShowBidData return. Only after that are the section box's Z bounds
 * checked.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Global;
using BelveTra.Revit.Extentions.BIDGUI.Forms;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The dynamic section box of the bid data grid: with the active 3D view boxed around the
    /// model, ticking the box while level 1's walls are shown cuts the view from just below level 1
    /// to just below level 2.
    /// </summary>
    public class BidDataSectionBoxTests
    {
        [Fact]
        public void TickingTheBoxCutsTheViewToTheLevelsOfTheShownRows()
        {
            var doc = new Document();
            Level level1 = Level.Create(doc, 0);
            level1.Name = "Level 1";
            Level level2 = Level.Create(doc, 10);
            level2.Name = "Level 2";
            var type = new WallType(doc) { Name = "Wall", Width = 1 };
            // Wall i sits at y = i * 5, so the walls lie at y 0 and 5 on level 1 and at y 10 on
            // level 2, each 10 high with no offset.
            var walls = new[] { level1, level1, level2 }.Select((level, i) =>
                Wall.Create(doc, Line.CreateBound(new XYZ(0, i * 5, level.Elevation), new XYZ(10, i * 5, level.Elevation)), type.Id, level.Id, 10, 0, false, false)).ToList();
            View3D view = View3D.CreateIsometric(doc, ElementId.InvalidElementId);
            // The box reaches ±50 on every axis, so the Z bounds of −1 and 9 checked at the end
            // can only come from ticking the check box.
            view.SetSectionBox(new BoundingBoxXYZ { Min = new XYZ(-50, -50, -50), Max = new XYZ(50, 50, 50) });
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            uiApp.ActiveUIDocument.ActiveView = view;
            uiApp.ActiveUIDocument.Selection.SetElementIds(walls.Select(w => w.Id).ToList());

            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("grouping_sp_Walls.xml", true);
            var manager = new BidDataShowManger(uiApp) { FormDialogType = FormDialogType.Modal };
            // formBidData is used below, so initialization must succeed first; a false here stops
            // the test before any form is shown.
            Assert.True(manager.InitBidDataForm("", true));
            string error = null;
            // BeginInvoke runs the answer after Shown has finished, inside the modal loop. An
            // exception thrown there is stored in error rather than escaping the message loop.
            manager.formBidData.Shown += (s, e) => manager.formBidData.BeginInvoke((MethodInvoker)delegate
            {
                try
                {
                    var bidData = manager.formBidData.bidData;
                    // First throws when no child of the first root node reads "Level 1"; the catch
                    // records that failure.
                    bidData.treeView.SelectedNode = bidData.treeView.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Level 1");
                    var checkBox = (CheckBox)bidData.tableLayoutPanelDynamic.Controls["checkBoxDynamicSectionBox"];
                    checkBox.Checked = true;
                }
                catch (System.Exception ex) { error = ex.ToString(); }
                // Close sits outside the try, so the form closes even after a failure and
                // ShowBidData below can return.
                manager.formBidData.Close();
            });
            // The form is modal, so this call blocks until the queued callback closes it.
            manager.ShowBidData();
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("sp_Walls.xml", true);
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("grouping_sp_Walls.xml", true);

            Assert.Null(error);
            BoundingBoxXYZ box = view.GetSectionBox();
            // With only level 1 shown, the box runs from 1 below level 1's elevation 0 to 1 below
            // level 2's elevation 10, giving −1 and 9, compared to 6 decimal places.
            Assert.Equal(-1, box.Min.Z, 6);
            Assert.Equal(9, box.Max.Z, 6);
        }
    }
}
