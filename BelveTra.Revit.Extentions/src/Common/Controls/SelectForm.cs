/*
 * Shows a named table of a DataSet in a read-only, multi-select grid. When OK is clicked, the
 * picked rows are copied into a second table of the same set, which is created as a schema clone
 * of the source if it does not exist yet. VisibleColumns and VisibleColumnsHeaders limit and
 * rename the shown columns each time the grid finishes binding.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Picks rows of a table of a data set; on OK the picked rows are copied into the data set's
    /// table of selected rows (made when missing), which is cleared first.
    /// </summary>
    public class SelectForm : Form
    {
        private readonly DataSet _dataSet;
        private readonly string _tableName;
        private readonly string _selectedTableName;
        private readonly DataGridView _dataGrid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = true };
        private readonly Panel _panelMove = new Panel { Dock = DockStyle.Top, Height = 4 };

        public string[] VisibleColumns;
        public string[] VisibleColumnsHeaders;
        public DataGridViewAutoSizeColumnsMode AutoSizeColumnsMode { get => _dataGrid.AutoSizeColumnsMode; set => _dataGrid.AutoSizeColumnsMode = value; }

        public SelectForm(ref DataSet dataSet, string tableName, string selectedTableName)
        {
            _dataSet = dataSet;
            _tableName = tableName;
            _selectedTableName = selectedTableName;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The copy runs in the Click handler, so the selected table is filled by the time
            // ShowDialog returns OK.
            ok.Click += (s, e) => CopySelectedRows();
            Controls.Add(_dataGrid);
            Controls.Add(_panelMove);
            Controls.Add(ok);
            AcceptButton = ok;
            // The grid binds the data set's own table, so its rows are the source rows.
            _dataGrid.DataSource = _dataSet.Tables[_tableName];
            _dataGrid.DataBindingComplete += (s, e) => ShowColumns();
        }

        /// <summary>Hides the strip above the grid that the form is dragged by.</summary>
        public void HidePanelMove()
        {
            _panelMove.Visible = false;
        }

        private void ShowColumns()
        {
            if (VisibleColumns == null)
                return;
            foreach (DataGridViewColumn column in _dataGrid.Columns)
            {
                // A column's position in VisibleColumns chooses its header. For example,
                // VisibleColumns {A, B} with headers {Alpha} shows A as Alpha, shows B under its
                // own header and hides every other column.
                int i = System.Array.IndexOf(VisibleColumns, column.Name);
                column.Visible = i >= 0;
                if (i >= 0 && VisibleColumnsHeaders != null && i < VisibleColumnsHeaders.Length)
                    column.HeaderText = VisibleColumnsHeaders[i];
            }
        }

        private void CopySelectedRows()
        {
            DataTable source = _dataSet.Tables[_tableName];
            DataTable selected = _dataSet.Tables[_selectedTableName];
            if (selected == null)
            {
                // Clone copies only the schema, never the rows.
                selected = source.Clone();
                selected.TableName = _selectedTableName;
                _dataSet.Tables.Add(selected);
            }
            // Earlier picks are cleared, so the table holds only the rows picked this time.
            selected.Rows.Clear();
            // Rows are copied in grid order, not in the order they were clicked.
            foreach (DataGridViewRow row in _dataGrid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index))
                selected.ImportRow(((DataRowView)row.DataBoundItem).Row);
        }
    }
}
