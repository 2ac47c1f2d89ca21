using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Where the user was in a grid (scroll position and current cell), kept across a refill of
    /// its data.
    /// </summary>
    public class DataGridViewState
    {
        int _firstDisplayedRowIndex = -1;
        int _horizontalScrollingOffset;
        int _rowIndex = -1;
        int _columnIndex = -1;

        public DataGridViewState(DataGridView dataGridView)
        {
            _firstDisplayedRowIndex = dataGridView.FirstDisplayedScrollingRowIndex;
            _horizontalScrollingOffset = dataGridView.HorizontalScrollingOffset;
            if (dataGridView.CurrentCell != null)
            {
                _rowIndex = dataGridView.CurrentCell.RowIndex;
                _columnIndex = dataGridView.CurrentCell.ColumnIndex;
            }
        }

        /// <summary>
        /// Positions that the refilled grid no longer has are skipped.
        /// </summary>
        public void RestoreState(DataGridView dataGridView)
        {
            try
            {
                if (_rowIndex >= 0 && _rowIndex < dataGridView.RowCount && _columnIndex >= 0 && _columnIndex < dataGridView.ColumnCount && dataGridView.Columns[_columnIndex].Visible)
                    dataGridView.CurrentCell = dataGridView.Rows[_rowIndex].Cells[_columnIndex];
                if (_firstDisplayedRowIndex >= 0 && _firstDisplayedRowIndex < dataGridView.RowCount)
                    dataGridView.FirstDisplayedScrollingRowIndex = _firstDisplayedRowIndex;
                dataGridView.HorizontalScrollingOffset = _horizontalScrollingOffset;
            }
            catch { }
        }
    }
}
