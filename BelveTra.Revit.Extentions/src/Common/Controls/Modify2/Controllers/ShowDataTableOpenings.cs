/*
 * Prepares and shows the grid table for interference results. GetTmpTable makes an empty copy of
 * the table's schema restricted to the visible and grouping columns. ShowTmpTable binds a filled
 * table to the grid, adds tooltips, restores saved widths and raises the data-source-changed
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    /// <summary>
    /// Grid table of the interference check: the shown and grouped columns of the table, in the
    /// table's column order, with the column widths kept from before.
    /// </summary>
    public class ShowDataTableOpenings : IDislapayDataTable
    {
        /// <summary>
        /// Only columns are copied, never rows. A null visibleColumns keeps every column;
        /// groupFields is only read when visibleColumns is given.
        /// </summary>
        public DataTable GetTmpTable(DataTable dataTable, List<string> groupFields, List<string> visibleColumns)
        {
            DataTable tmp = new DataTable();
            foreach (DataColumn column in dataTable.Columns)
                if (visibleColumns == null || visibleColumns.Contains(column.ColumnName) || groupFields.Contains(column.ColumnName))
                    tmp.Columns.Add(column.ColumnName, column.DataType);
            return tmp;
        }

        public void ShowTmpTable(DataTable table, bool refreshDataNeeded, DataGridView dataGridView, List<string> groupFields, DataTable dataTable,
            ParameterDataManager parameterData, EventHandler dataSourceChanged, Dictionary<string, int> columnsWidths)
        {
            // Without a refresh request, the grid keeps its old source and the callback is not
            // raised.
            if (!refreshDataNeeded)
                return;
            dataGridView.DataSource = table;
            parameterData?.SetToolTips(ref dataGridView);
            // Widths are matched by grid column Name; columns with no saved width keep their own.
            if (columnsWidths != null)
                foreach (DataGridViewColumn column in dataGridView.Columns.Cast<DataGridViewColumn>().Where(c => columnsWidths.ContainsKey(c.Name)))
                    column.Width = columnsWidths[column.Name];
            dataSourceChanged?.Invoke(dataGridView, EventArgs.Empty);
        }
    }
}
