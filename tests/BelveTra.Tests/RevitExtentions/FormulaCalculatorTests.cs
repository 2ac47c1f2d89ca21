/*
 * Runs the formula calculator's Calculate menu item on a grid cell and checks the value written
 * back to the wall. The wall gets an area parameter, a result parameter and a formula parameter.
 * The normative value of n is serialized onto the wall in its own transaction, while the
 * calculator is given the same formula data with no value for n, so the 1.5 can only come from the
 * element. The grid row holds the wall in the ElementObject column, and the selected cell sits in
 * the column named after the result parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.FormulaCalculator;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which keeps their modal dialogs
    /// and open forms apart.
    /// </summary>
    [Collection("Modal dialogs")]
    public class FormulaCalculatorTests
    {
        [Fact]
        public void TheCalculateCommandWritesTheFormulaOfTheElementsAreaAndItsNormative()
        {
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            Level level = Level.Create(doc, 0);
            Wall wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc).Id, level.Id, 10, 0, false, false);
            // Area is stored in internal units; the Area item below converts it back to square
            // metres, so the formula sees 12.
            wall.AddParameter(new Parameter("Area", StorageType.Double, UnitUtils.ConvertToInternalUnits(12, UnitTypeId.SquareMeters)));
            wall.AddParameter(new Parameter("Heat loss", StorageType.Double, 0.0));
            wall.AddParameter(new Parameter("Heat loss formula", StorageType.String, ""));

            // A local factory, so the stored normative data and the calculator's data agree in
            // everything except the value of n.
            FormulaData Data(double? q) => new FormulaData
            {
                ParameterName = "Heat loss",
                FormulaDataParameterName = "Heat loss formula",
                Formula = "round(Area * n ^ 2) + 0.5",
                NormativeData = new NormativeData
                {
                    NormativeDataItems = new List<NormativeDataItem>
                    {
                        new NormativeDataItem { Name = "Area", Source = NormativeDataItemSource.Element, CalculationDisplayUnitType = UnitTypeId.SquareMeters },
                        new NormativeDataItem { Name = "n", Source = NormativeDataItemSource.Normative, Value = q },
                    }
                }
            };
            using (var t = new Transaction(doc, "Normatives")) { t.Start(); Data(1.5).Serialize(wall); t.Commit(); }

            var calculator = new FormulaCalculator { FormulaDataList = new List<FormulaData> { Data(null) } };
            calculator.SetuiApp(uiApp);
            var menu = new ContextMenuStrip();
            // Passed by reference so the calculator can add its items, including
            // miFormulaCalculatorCalculate, to this menu.
            calculator.SetContextMenuStrip(ref menu);
            var grid = new DataGridView { Dock = DockStyle.Fill, ContextMenuStrip = menu };
            grid.Columns.Add("ElementObject", "");
            grid.Columns.Add("Heat loss", "Heat loss");
            using (var form = new Form())
            {
                form.Controls.Add(grid);
                // Shown so that the grid gets a handle and its rows and cell selection take
                // effect.
                form.Show();
                grid.Rows.Add(wall, 0.0);
                grid.ClearSelection();
                grid.Rows[0].Cells["Heat loss"].Selected = true;

                // The calculation writes parameters, so it runs inside a transaction that the test
                // opens and commits.
                using (var t = new Transaction(doc, "Calculate"))
                {
                    t.Start();
                    menu.Show(grid, Point.Empty);
                    // Mono leaves the menu's source control unset unless the menu is opened by a
                    // right click on the grid; it is set to the grid as that click would.
                    if (menu.SourceControl == null)
                        typeof(ContextMenuStrip).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                            .First(f => f.FieldType == typeof(Control)).SetValue(menu, grid);
                    menu.Items["miFormulaCalculatorCalculate"].PerformClick();
                    t.Commit();
                }
            }

            // 12 m² × 1.5² = 27, rounded, plus 0.5.
            Assert.Equal(27.5, wall.LookupParameter("Heat loss").AsDouble(), 6);
        }
    }
}
