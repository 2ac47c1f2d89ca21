using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Lists the distinct values of the grid's columns (one column each) for the user to pick the
    /// values to filter by; OK leaves the picked cells in SelectedCells.
    /// </summary>
    public class DistinctValuesForm : Form
    {
        public DataGridView dataGridView = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            SelectionMode = DataGridViewSelectionMode.CellSelect
        };

        public DataGridViewSelectedCellCollection SelectedCells => dataGridView.SelectedCells;

        public DistinctValuesForm(DataTable distinctValues) : this(distinctValues, null) { }

        /// <summary>columnCaptions gives the header text shown for a column name.</summary>
        public DistinctValuesForm(DataTable distinctValues, Dictionary<string, string> columnCaptions)
        {
            ClientSize = new System.Drawing.Size(500, 400);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(dataGridView);
            Controls.Add(ok);
            AcceptButton = ok;
            dataGridView.DataSource = distinctValues;
            dataGridView.DataBindingComplete += (s, e) =>
            {
                if (columnCaptions == null) return;
                foreach (DataGridViewColumn column in dataGridView.Columns)
                {
                    if (columnCaptions.TryGetValue(column.Name, out string caption)) column.HeaderText = caption;
                }
            };
        }
    }
}
