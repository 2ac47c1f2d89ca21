using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Shows a table in a grid with OK and Cancel. Per column the callers give the visibility, the
    /// width and the header text (arrays may be shorter than the column list or null).
    /// </summary>
    public class FormShowData : Form
    {
        public DataGridView dataGrid;
        public ContextMenuStrip GridContextMenuStrip;
        public TableLayoutPanel tableLayoutPanelContainer;
        public Label _msg;
        protected Label labelStatistics;
        protected Button buttonOK;
        protected Button buttonCancel;

        /// <summary>Raised once the form is shown and the grid filled.</summary>
        public event EventHandler ShowDataAfterShown;
        public event DataGridViewCellEventHandler ShowDataCellDoubleClick;
        /// <summary>Raised when the row count under the grid is updated; handlers may change the text.</summary>
        public event EventHandler SetStatisticsEvent;
        /// <summary>Raised on OK; a handler that sets OkValidated false keeps the dialog open and shows OkValidationMessage.</summary>
        public event EventHandler ShowDataOkValidator;
        public bool OkValidated = true;
        public string OkValidationMessage;

        public bool SetFormLocationByMouse = true;
        /// <summary>No row-count text is shown under the grid.</summary>
        public bool HideMessage = false;

        private readonly double _selectedRowIndex = -1;

        /// <summary>True once the form is shown; selection events raised while it fills are ignored by callers.</summary>
        public bool _isLoded;
        /// <summary>The tables shown together, by group; the grid shows their rows one after another.</summary>
        public System.Collections.Generic.Dictionary<string, DataTable> _groupedTabels;

        protected FormShowData()
        {
            dataGrid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, ReadOnly = true };
            buttonOK = new Button { Text = "OK", Dock = DockStyle.Right };
            buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            labelStatistics = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            _msg = labelStatistics;
            tableLayoutPanelContainer = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 30, ColumnCount = 2 };
            tableLayoutPanelContainer.Controls.Add(labelStatistics, 0, 0);
            var panel = new Panel { Dock = DockStyle.Right, Width = 160 };
            panel.Controls.Add(buttonOK);
            panel.Controls.Add(buttonCancel);
            Controls.Add(dataGrid);
            Controls.Add(panel);
            Controls.Add(tableLayoutPanelContainer);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Size = new Size(400, 300);
            buttonOK.Click += btOK_Click;
            dataGrid.CellDoubleClick += (s, e) => ShowDataCellDoubleClick?.Invoke(this, e);
            dataGrid.DataBindingComplete += (s, e) => SetStatistics();
            Shown += FormShowData_Shown;
        }

        public FormShowData(DataView dataView, string caption, DataGridViewSelectionMode selectionMode, bool multiSelect, bool[] columnsVisible = null)
            : this(dataView, caption, selectionMode, columnsVisible, null, null)
        {
            dataGrid.MultiSelect = multiSelect;
        }

        public FormShowData(DataView dataView, string caption, DataGridViewSelectionMode selectionMode, bool[] columnsVisible, int[] columnsWidth, string[] columnsHeader,
            double selectedRowIndex = -1, Size? size = null, DataGridViewCellEventHandler cellDoubleClick = null) : this()
        {
            Text = caption;
            _selectedRowIndex = selectedRowIndex;
            if (size.HasValue)
                Size = size.Value;
            dataGrid.SelectionMode = selectionMode;
            dataGrid.DataSource = dataView;
            if (cellDoubleClick != null)
                ShowDataCellDoubleClick += cellDoubleClick;
            dataGrid.DataBindingComplete += (s, e) => InitalizeDataGrid(columnsVisible, columnsWidth, columnsHeader, false);
        }

        /// <summary>
        /// Sets visibility, width and header text per column; fillLastColumn lets the last column
        /// take the remaining width.
        /// </summary>
        protected void InitalizeDataGrid(bool[] columnsVisible, int[] columnsWidth, string[] columnsHeader, bool fillLastColumn)
        {
            for (int i = 0; i < dataGrid.Columns.Count; i++)
            {
                if (columnsVisible != null && i < columnsVisible.Length)
                    dataGrid.Columns[i].Visible = columnsVisible[i];
                if (columnsWidth != null && i < columnsWidth.Length)
                    dataGrid.Columns[i].Width = columnsWidth[i];
                if (columnsHeader != null && i < columnsHeader.Length)
                    dataGrid.Columns[i].HeaderText = columnsHeader[i];
            }
            if (fillLastColumn && dataGrid.Columns.Count > 0)
                dataGrid.Columns[dataGrid.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        /// <summary>Selects the first row whose column holds the value, once the form is shown (in place of the row given by index).</summary>
        public void SetSelectedRow(string columnName, string value)
        {
            Shown += (s, e) =>
            {
                foreach (DataGridViewRow row in dataGrid.Rows)
                    if (dataGrid.Columns.Contains(columnName) && Convert.ToString(row.Cells[columnName].Value) == value)
                    {
                        dataGrid.ClearSelection();
                        dataGrid.CurrentCell = row.Cells[columnName].Visible ? row.Cells[columnName] : row.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                        row.Selected = true;
                        break;
                    }
            };
        }

        protected virtual void btOK_Click(object sender, EventArgs e)
        {
            OkValidated = true;
            ShowDataOkValidator?.Invoke(this, EventArgs.Empty);
            if (!OkValidated)
            {
                DialogResult = DialogResult.None;
                _msg.Text = OkValidationMessage;
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void SetStatistics()
        {
            labelStatistics.Text = HideMessage ? string.Empty : dataGrid.Rows.Count.ToString();
            SetStatisticsEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the rows of all grouped tables (of one layout) in one grid.
        /// </summary>
        public FormShowData(System.Collections.Generic.Dictionary<string, DataTable> groupedTables, string caption, DataGridViewSelectionMode selectionMode,
            bool[] columnsVisible, int[] columnsWidth, string[] columnsHeader, bool fillLastColumn) : this()
        {
            _groupedTabels = groupedTables;
            Text = caption;
            dataGrid.SelectionMode = selectionMode;
            DataTable all = null;
            foreach (DataTable table in groupedTables.Values)
            {
                if (table == null) continue;
                if (all == null) all = table.Clone();
                foreach (DataRow row in table.Rows) all.ImportRow(row);
            }
            dataGrid.DataSource = all;
            dataGrid.DataBindingComplete += (s, e) => InitalizeDataGrid(columnsVisible, columnsWidth, columnsHeader, fillLastColumn);
        }

        /// <summary>
        /// A typed character moves to the next row whose first shown text cell starts with it.
        /// </summary>
        public void dataGrid_KeyPress(object sender, KeyPressEventArgs e)
        {
            foreach (DataGridViewColumn column in dataGrid.Columns)
                if (column.Visible && column.ValueType == typeof(string))
                {
                    new BelveTra.Utilities.DgvUtils { KeyFieldName = column.Name }.DataGridView_SetCurrentCell(dataGrid, e);
                    return;
                }
        }

        private void FormShowData_Shown(object sender, EventArgs e)
        {
            _isLoded = true;
            if (SetFormLocationByMouse)
                Location = Cursor.Position;
            int row = (int)_selectedRowIndex;
            if (row >= 0 && row < dataGrid.Rows.Count)
            {
                dataGrid.ClearSelection();
                dataGrid.Rows[row].Selected = true;
            }
            ShowDataAfterShown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives the grid a context menu of its own, which callers fill with their commands.
        /// </summary>
        public void InitGridContextMenuStrip(FormShowData form)
        {
            form.GridContextMenuStrip = new ContextMenuStrip();
            form.dataGrid.ContextMenuStrip = form.GridContextMenuStrip;
        }

        /// <summary>
        /// A double click on a row accepts the dialog with that row selected.
        /// </summary>
        public void EnableDoubleClick()
        {
            dataGrid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex < 0) return;
                DialogResult = DialogResult.OK;
                Close();
            };
        }
    }
}
