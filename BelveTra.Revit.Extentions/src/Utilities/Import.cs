using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>Reads a workbook the user picks into a table.</summary>
    public static class Import
    {
        /// <summary>
        /// Adds the rows of the first sheet to the table: the sheet's first row names the columns,
        /// matched to the table's by name; other columns are ignored. Nothing when cancelled.
        /// </summary>
        public static void ImportFromExcel(ref DataTable table)
        {
            using (var dialog = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                ImportFromExcel(dialog.FileName, table);
            }
        }

        public static void ImportFromExcel(string fileName, DataTable table)
        {
            using (var workbook = new XLWorkbook(fileName))
            {
                var rows = workbook.Worksheet(1).RangeUsed()?.RowsUsed().ToList();
                if (rows == null || rows.Count == 0)
                    return;
                var headers = rows[0].Cells().Select(c => c.GetString()).ToList();
                foreach (var sheetRow in rows.Skip(1))
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < headers.Count; i++)
                    {
                        if (!table.Columns.Contains(headers[i]))
                            continue;
                        string text = sheetRow.Cell(i + 1).GetString();
                        DataColumn column = table.Columns[headers[i]];
                        row[column] = string.IsNullOrEmpty(text) ? DBNull.Value : Convert.ChangeType(text, column.DataType);
                    }
                    table.Rows.Add(row);
                }
            }
        }
    }
}
