/*
 * Opens the analyse-quantities dialog on three parallel walls, one of them selected, and reads
 * what it shows. Proceed shows the dialog modally and blocks. A WinForms timer started beforehand
 * therefore polls every 200 ms on the same message loop. Once the form is open it reads the title
 * and the grid row count, then sets DialogResult to OK, which closes the modal form and lets
 * Proceed return.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.BID.AnalyzeQuantities;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Analyse quantities on one selected wall: its dialog lists every wall of the model (the
    /// selection's category), titled with the category.
    /// </summary>
    public class AnalyseQuantities1Tests
    {
        [Fact]
        public void DialogListsEveryElementOfTheSelectedCategory()
        {
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            var type = new WallType(doc) { Name = "Wall", Width = 1 };
            // Walls at y = 0, 20 and 40, each 10 long on one level, so the grid should list three
            // rows.
            var walls = new[] { 0.0, 20.0, 40.0 }.Select(y => Wall.Create(doc, Line.CreateBound(new XYZ(0, y, 0), new XYZ(10, y, 0)), type.Id, level.Id, 10, 0, false, false)).ToList();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            uiApp.ActiveUIDocument.Selection.SetElementIds(new[] { walls[0].Id }.ToList());

            string title = null;
            // -1 keeps a dialog that never opened distinguishable from an empty grid.
            int rows = -1;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<FormAnalyseQuantities1>().FirstOrDefault();
                // An early tick may come before the dialog is open. The timer stops only once the
                // form is found, so the values are read exactly once.
                if (form == null) return;
                timer.Stop();
                title = form.Text;
                rows = form.elementBrowser.bidBrowser.DataGridView.Rows.Count;
                form.DialogResult = DialogResult.OK;
            };
            timer.Start();
            new AnalyseQuantities1().Proceed(uiApp);

            Assert.EndsWith(" - " + walls[0].Category.Name, title);
            Assert.Equal(3, rows);
        }
    }
}
