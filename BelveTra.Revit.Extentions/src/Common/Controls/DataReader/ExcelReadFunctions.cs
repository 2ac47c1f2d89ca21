/*
 * Reads the first worksheet of an Excel workbook through ClosedXML into a DataTable of strings.
 * The header row becomes the table's columns. The header names are handed back as the fields to
 * configure, each paired with a new DataReaderParameterInfo.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ClosedXML.Excel;

namespace BelveTra.Revit.Extentions.Common.Controls.DataReader
{
    public static class ExcelReadFunctions
    {
        /// <summary>The first sheet of a workbook as a table: the first row names the columns, which are also the fields to configure.</summary>
        public static DataTable OpenExcelFileAndExtractRequiredDataForDataReader(string fileName, ref List<string> fields, ref Dictionary<string, DataReaderParameterInfo> parameterInfo)
        {
            using (var workbook = new XLWorkbook(fileName))
            {
                // RangeUsed is null when the sheet has no used cells. That case, like a sheet with
                // no rows, returns null and leaves both ref arguments as they were.
                var rows = workbook.Worksheet(1).RangeUsed()?.RowsUsed().ToList();
                if (rows == null || rows.Count == 0)
                    return null;
                var table = new DataTable();
                foreach (var cell in rows[0].Cells())
                    table.Columns.Add(cell.GetString());
                foreach (var row in rows.Skip(1))
                    table.Rows.Add(row.Cells(1, table.Columns.Count).Select(c => (object)c.GetString()).ToArray());
                // Both ref arguments are replaced rather than merged, so any fields or info passed
                // in are discarded.
                fields = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                parameterInfo = fields.ToDictionary(f => f, f => new DataReaderParameterInfo());
                return table;
            }
        }
    }
}
