/*
 * Writes tabular data to an .xlsx workbook through ClosedXML, in a sheet named "Data". A grid can
 * be exported through a save dialog or straight to a given path. The grid path writes a header row
 * and then only the visible data rows, in visible column display order. A DataTable is written
 * whole.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;

namespace BelveTra.Revit.Extentions.Export
{
    /// <summary>
    /// Writes the visible columns and rows of a grid to an Excel workbook the user names.
    /// </summary>
    public class Excel
    {
        public static void ExportToExcel(DataGridView grid)
        {
            // Nothing is written when the dialog is cancelled.
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", DefaultExt = "xlsx" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    ExportToExcel(grid, dialog.FileName);
            }
        }

        public static void ExportToExcel(DataTable table)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", DefaultExt = "xlsx" })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;
                using (XLWorkbook workbook = new XLWorkbook())
                {
                    // ClosedXML writes the whole DataTable as an Excel table, including every
                    // column and its column names.
                    workbook.Worksheets.Add(table, "Data");
                    workbook.SaveAs(dialog.FileName);
                }
            }
        }

        public static void ExportToExcel(DataGridView grid, string fileName)
        {
            // Hidden columns are left out, and the rest follow the order the user sees, not their
            // order in the collection.
            var columns = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            using (XLWorkbook workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.Worksheets.Add("Data");
                // Row 1 holds the header text; data starts at row 2 because row is incremented
                // before each write.
                int row = 1;
                for (int c = 0; c < columns.Count; c++)
                    sheet.Cell(row, c + 1).Value = columns[c].HeaderText;
                foreach (DataGridViewRow gridRow in grid.Rows)
                {
                    // The placeholder row for adding new records and hidden rows are skipped
                    // without using up a sheet row.
                    if (gridRow.IsNewRow || !gridRow.Visible) continue;
                    row++;
                    for (int c = 0; c < columns.Count; c++)
                        sheet.Cell(row, c + 1).Value = Convert.ToString(gridRow.Cells[columns[c].Index].Value);
                }
                // An existing file at this path is overwritten.
                workbook.SaveAs(fileName);
            }
        }
    }
}
