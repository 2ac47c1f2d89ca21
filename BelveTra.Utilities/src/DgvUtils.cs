using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Utilities
{
    /// <summary>
    /// Helpers for DataGridView selections, row lists and column widths. An instance is a
    /// type-ahead search of a grid over the column KeyFieldName.
    /// </summary>
    public class DgvUtils
    {
        public string KeyFieldName;

        /// <summary>
        /// A typed character moves the current cell to the next row (after the current one, then
        /// from the top) whose KeyFieldName cell starts with it.
        /// </summary>
        public void DataGridView_SetCurrentCell(object sender, KeyPressEventArgs e)
        {
            if (!(sender is DataGridView dataGridView) || !dataGridView.Columns.Contains(KeyFieldName) || dataGridView.RowCount == 0)
                return;
            int start = dataGridView.CurrentCell == null ? 0 : dataGridView.CurrentCell.RowIndex + 1;
            for (int i = 0; i < dataGridView.RowCount; i++)
            {
                DataGridViewRow row = dataGridView.Rows[(start + i) % dataGridView.RowCount];
                if (Convert.ToString(row.Cells[KeyFieldName].Value).StartsWith(e.KeyChar.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    dataGridView.CurrentCell = row.Cells[KeyFieldName];
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// The rows holding a selected cell, each once, top to bottom.
        /// </summary>
        public static List<DataGridViewRow> GetSelectedRows(DataGridView dataGridView)
            => dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow).Distinct().OrderBy(r => r.Index).ToList();

        /// <summary>
        /// All data rows, without the empty row for new entries.
        /// </summary>
        public static List<DataGridViewRow> GetDataGridViewRows(DataGridView dataGridView)
            => dataGridView.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList();

        /// <summary>
        /// A click on a combo box cell opens its list at once instead of only selecting the cell.
        /// </summary>
        public static void DataGridViewComboBox_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (!(sender is DataGridView dataGridView) || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            if (!(dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell))
                return;
            dataGridView.BeginEdit(true);
            if (dataGridView.EditingControl is ComboBox comboBox)
                comboBox.DroppedDown = true;
        }

        public static List<string> GetSelectedColumnsNames(DataGridView dataGridView)
            => dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningColumn.Name).Distinct().ToList();

        /// <summary>
        /// True when there are selected cells and they all lie in one row.
        /// </summary>
        public static bool IsSelectedCellsOnSameRow(DataGridViewSelectedCellCollection cells)
            => cells.Cast<DataGridViewCell>().Select(c => c.RowIndex).Distinct().Count() == 1;

        public static bool IsSelectedCellsOnSameColumn(DataGridViewSelectedCellCollection cells)
            => cells.Cast<DataGridViewCell>().Select(c => c.ColumnIndex).Distinct().Count() == 1;

        /// <summary>
        /// Shows the number of data rows in the label.
        /// </summary>
        public static void SetDataGridViewRowCount(DataGridView dataGridView, Label label)
            => label.Text = GetDataGridViewRows(dataGridView).Count.ToString();

        /// <summary>
        /// Sizes each visible column to its content (with or without its header), except the named
        /// ones, and never below minWidth pixels.
        /// </summary>
        public static void SetAutoColumnWidths(DataGridView dataGridView, List<string> excludedColumns, int minWidth, bool includeHeaders)
        {
            var mode = includeHeaders ? DataGridViewAutoSizeColumnMode.AllCells : DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                if (!column.Visible || (excludedColumns != null && excludedColumns.Contains(column.Name))) continue;
                dataGridView.AutoResizeColumn(column.Index, mode);
                column.Width = Math.Max(column.Width, minWidth);
            }
        }
    }
}
