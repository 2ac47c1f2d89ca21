using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers.ModifyModlessFormControls;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Modify elements (the Modify2 grid editor) opened through its runner on two selected walls:
    /// an edited Mark cell is written to the wall of its row, and an emptied cell clears it.
    /// </summary>
    public class ModifyElementsTests
    {
        /// <summary>
        /// Two walls of a new model, each with the Mark that <paramref name="mark"/> gives it, both selected, and a runner
        /// named <paramref name="name"/> on them that asks for the Mark column.
        /// </summary>
        internal static (Runner runner, List<Wall> walls) RunnerOnTwoSelectedWalls(string name, Func<Wall, string> mark)
        {
            // A parameter choice saved for walls by an earlier run would replace the Mark column asked for below.
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("sp_Walls.xml", true);
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("grouping_sp_Walls.xml", true);
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            var type = new WallType(doc) { Name = "Wall", Width = 1 };
            var walls = new[] { 0.0, 20.0 }.Select(y => Wall.Create(doc, Line.CreateBound(new XYZ(0, y, 0), new XYZ(10, y, 0)), type.Id, level.Id, 10, 0, false, false)).ToList();
            foreach (Wall wall in walls)
                wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, mark(wall)));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            uiApp.ActiveUIDocument.Selection.SetElementIds(walls.Select(w => w.Id).ToList());

            var runner = new Runner(uiApp, name);
            runner.FormDefaultParameters = new List<ParameterInfo> { new ParameterInfo(walls[0].get_Parameter(BuiltInParameter.ALL_MODEL_MARK), true) };
            return (runner, walls);
        }

        [Fact]
        public void EditedMarksAreWrittenToTheirWalls()
        {
            var (runner, walls) = RunnerOnTwoSelectedWalls("Modify elements", wall => "M-" + wall.Id.IntegerValue);
            string[] edited = null, cleared = null;
            runner.BeforeShowModal = form => form.Shown += (s, e) => form.BeginInvoke((MethodInvoker)delegate
            {
                // Typing a value into the Mark cell of each row writes it to that row's wall.
                List<DataGridViewRow> rows = form.elementBrowser.bidBrowser.DataGridView.Rows.Cast<DataGridViewRow>().ToList();
                foreach (DataGridViewRow row in rows)
                    row.Cells["Mark"].Value = "W" + row.Index;
                edited = walls.Select(w => w.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString()).OrderBy(m => m).ToArray();
                // The edit handler does not refuse an empty cell: it clears the parameter.
                rows[0].Cells["Mark"].Value = System.DBNull.Value;
                cleared = walls.Select(w => w.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString()).OrderBy(m => m).ToArray();
                form.Close();
            });
            Assert.Equal(Result.Cancelled, runner.ModifyElementsModal(null));

            Assert.Equal(new[] { "W0", "W1" }, edited);
            Assert.Equal(new[] { "", "W1" }, cleared);
        }
    }
}
