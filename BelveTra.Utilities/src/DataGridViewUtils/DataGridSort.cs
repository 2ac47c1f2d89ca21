using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BelveTra.Utilities.DataGridViewUtils
{
    /// <summary>
    /// Sorts a grid when a column header is clicked: ascending first, descending on the next click of
    /// the same column. Columns the grid sorts by itself (automatic sort mode) are left to it.
    /// DataSortChanged follows every sort.
    /// </summary>
    public class DataGridSort
    {
        public event EventHandler DataSortChanged;

        public void SortHandlerForms(object sender, DataGridViewCellMouseEventArgs e) => Sort(sender as DataGridView, e.ColumnIndex, false);

        public void SortHandlerFormsWithSortGlyphDirection(object sender, DataGridViewCellMouseEventArgs e) => Sort(sender as DataGridView, e.ColumnIndex, true);

        private void Sort(DataGridView grid, int columnIndex, bool showSortGlyph)
        {
            if (grid == null || columnIndex < 0 || columnIndex >= grid.Columns.Count) return;
            var column = grid.Columns[columnIndex];
            if (column.SortMode != DataGridViewColumnSortMode.Automatic)
            {
                bool descending = grid.SortedColumn == column && grid.SortOrder == SortOrder.Ascending;
                grid.Sort(column, descending ? ListSortDirection.Descending : ListSortDirection.Ascending);
                if (showSortGlyph) column.HeaderCell.SortGlyphDirection = descending ? SortOrder.Descending : SortOrder.Ascending;
            }
            DataSortChanged?.Invoke(grid, EventArgs.Empty);
        }
    }
}
