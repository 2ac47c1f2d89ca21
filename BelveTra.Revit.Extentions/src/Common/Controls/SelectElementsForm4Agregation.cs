/*
 * A parameter-selection dialog that adds a boolean Total column to the grid of chosen parameters.
 * A Total box can be ticked only where the parameter's column in the supplied element table holds
 * doubles, and res_Quantity is always ticked. The constructor stores the element table before
 * InitSelectElementsForm runs, because that method reads column types from it. Move up and down
 * shift blocks of selected rows by copying DataRows. Add and remove transfer rows between the
 * available and selected tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using Ac.Mui;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;


namespace BelveTra.Revit.Extentions.Common.Controls
{
    public class SelectElementsForm4Agregation : SelectElementsForm
    {
        /// <summary>
        /// The element table whose column types decide which parameters may be totalled; looked up
        /// by parameter name during setup and when an edit begins.
        /// </summary>
        private DataTable _allElements;

        public SelectElementsForm4Agregation(Dictionary<string, ParameterInfo> allParameters, Dictionary<string, ParameterInfo> commonParameters, List<ParameterInfo> selectedParameters, ref DataTable allElements)
            : base(allParameters, commonParameters, selectedParameters)
        {
            Width += 100;
            // Must be set before the next call, which reads column types from this table for every
            // row.
            _allElements = allElements;
            InitSelectElementsForm(this);
        }

        /// <summary>
        /// Allowed only when at least one row is selected and none is the first row, so every
        /// selected row has a slot above it.
        /// </summary>
        protected override bool CanMoveUp()
        {
            List<DataGridViewRow> rows = GetSelectedRows();

            if (rows.Count == 0)
            {
                return false;
            }

            foreach (var r in rows)
            {
                if (r.Index == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirror of CanMoveUp: refuses when nothing is selected or any selected row is already the
        /// last row.
        /// </summary>
        protected override bool CanMoveDown()
        {
            List<DataGridViewRow> rows = GetSelectedRows();

            if (rows.Count == 0)
            {
                return false;
            }

            foreach (var r in rows)
            {
                if (r.Index == dgSelected.RowCount - 1)
                {
                    return false;
                }
            }

            return true;
        }

        protected override void btMoveDown_Click(object sender, EventArgs e)
        {
            if (!CanMoveDown())
            {
                return;
            }

            List<DataGridViewRow> rows = GetSelectedRows();
            // Ends as the smallest selected row index; after the move the grid scrolls to the row
            // below it.
            int index = rows[0].Index;

            for (int i = 0; i < rows.Count; i++)
            {
                if (index > rows[i].Index)
                {
                    index = rows[i].Index;
                }
            }

            List<int> rowIndexes = new List<int>();

            foreach (var r in rows)
            {
                rowIndexes.Add(r.Index);
            }

            // Rows are processed from the bottom up so moving one row never changes the index of a
            // selected row still waiting. For example, rows 2 and 3 move as 3 to 4 and then 2 to
            // 3, staying adjacent.
            rowIndexes = rowIndexes.OrderByDescending(x => x).ToList();

            foreach (var i in rowIndexes)
            {
                // Each row moves by copying its column values into a new row, deleting the
                // original and inserting the copy one position lower.
                DataRow r0 = selected.Rows[i];
                DataRow r1 = selected.NewRow();

                foreach (DataColumn dc in r0.Table.Columns)
                {
                    r1[dc.ColumnName] = r0[dc.ColumnName];
                }

                r0.Delete();
                selected.Rows.InsertAt(r1, i + 1);
            }

            // The Description cell of each moved row is reselected at its new position, so
            // repeated clicks keep moving the same block.
            dgSelected.ClearSelection();

            foreach (var i in rowIndexes)
            {
                dgSelected.Rows[i + 1].Cells["Description"].Selected = true;
            }

            dgSelected.FirstDisplayedScrollingRowIndex = index + 1;
        }

        protected override void btMoveUp_Click(object sender, EventArgs e)
        {
            if (!CanMoveUp())
            {
                return;
            }

            List<DataGridViewRow> rows = GetSelectedRows();
            int index = rows[0].Index;

            for (int i = 0; i < rows.Count; i++)
            {
                if (index > rows[i].Index)
                {
                    index = rows[i].Index;
                }
            }

            List<int> rowIndexes = new List<int>();

            foreach (var r in rows)
            {
                rowIndexes.Add(r.Index);
            }

            // Ascending order is the mirror of the downward case: the topmost row moves first, so
            // lower selected rows keep their indexes until their turn.
            rowIndexes.Sort();

            foreach (var i in rowIndexes)
            {
                DataRow r0 = selected.Rows[i];
                DataRow r1 = selected.NewRow();

                foreach (DataColumn dc in r0.Table.Columns)
                {
                    r1[dc.ColumnName] = r0[dc.ColumnName];
                }

                r0.Delete();
                selected.Rows.InsertAt(r1, i - 1);
            }

            dgSelected.ClearSelection();

            foreach (var i in rowIndexes)
            {
                dgSelected.Rows[i - 1].Cells["Description"].Selected = true;
            }

            dgSelected.FirstDisplayedScrollingRowIndex = index - 1;
        }

        /// <summary>
        /// The grid uses cell selection, so rows are gathered from the selected cells. The hash set
        /// keeps a row once even when several of its cells are selected. The result has no
        /// guaranteed order, so callers take the minimum or sort the indexes.
        /// </summary>
        private List<DataGridViewRow> GetSelectedRows()
        {
            HashSet<DataGridViewRow> rows = new HashSet<DataGridViewRow>();

            foreach (DataGridViewCell cell in dgSelected.SelectedCells)
            {
                rows.Add(cell.OwningRow);
            }

            return rows.ToList();
        }

        /// <summary>
        /// Editing is allowed for a Total cell only when the parameter's element-table column is
        /// double, and never for res_Quantity. Other columns can be edited only when their value
        /// type is bool. Every other case falls through to the final cancel.
        /// </summary>
        protected override void dgSelected_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (dgSelected.Columns[e.ColumnIndex].Name == "Total")
            {
                if (dgSelected.Rows[e.RowIndex].Cells["ParameterInfo"].Value is ParameterInfo pi)
                {
                    if (pi.Name == "res_Quantity")
                    {
                        e.Cancel = true;
                        return;
                    }

                    if (_allElements.Columns[pi.Name].DataType == typeof(double))
                    {
                        e.Cancel = false;
                        return;
                    }
                }
            }
            else
            {
                if (dgSelected.Columns[e.ColumnIndex].ValueType == typeof(bool))
                {
                    e.Cancel = false;
                    return;
                }
            }

            e.Cancel = true;
        }

        /// <summary>
        /// When a Total cell is committed, its value is written as text under the Total key of the
        /// row parameter's key-value list. Any exception here is swallowed and the edit stays in
        /// the grid.
        /// </summary>
        protected override void dgSelected_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                DataGridViewRow dgw = dgSelected.Rows[e.RowIndex];

                if (dgw.Cells["ParameterInfo"].Value is ParameterInfo pi)
                {
                    List<KeyValue> curKVL = pi.KeyValueList;

                    switch (dgSelected.Columns[e.ColumnIndex].Name)
                    {
                        case "Total":
                            KeyValue.AddItem(ref curKVL, "Total", dgw.Cells[e.ColumnIndex].Value.ToString());
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds the Total column, switches the grid to cell selection with only Total editable,
        /// then sets each row's Total state. It does nothing when the grid's data source is not a
        /// DataTable.
        /// </summary>
        protected void InitSelectElementsForm(SelectElementsForm f)
        {
            if (f.dgSelected.DataSource is DataTable dt)
            {
                dt.Columns.Add("Total", typeof(bool));

                f.dgSelected.SelectionMode = DataGridViewSelectionMode.CellSelect;
                f.dgSelected.ReadOnly = false;

                foreach (DataGridViewColumn dc in f.dgSelected.Columns)
                {
                    dc.ReadOnly = true;
                }

                f.dgSelected.Columns["Total"].ReadOnly = false;
                f.dgSelected.Columns["Total"].HeaderText = Localization.GetString("globalCaptionTotal");

                foreach (DataGridViewRow r in f.dgSelected.Rows)
                {
                    try
                    {
                        if (r.Cells["ParameterInfo"].Value is ParameterInfo pi)
                        {
                            // The read-only flag set here is then replaced by the column-type
                            // check below; the ticked value remains.
                            if (pi.Name == "res_Quantity")
                            {
                                r.Cells["Total"].ReadOnly = true;
                                r.Cells["Total"].Value = true;
                            }

                            // The type is compared by its full name. A parameter with no column in
                            // the element table throws here, and the catch skips the remaining
                            // steps for that row.
                            if (_allElements.Columns[pi.Name].DataType.ToString() == "System.Double")
                            {
                                r.Cells["Total"].ReadOnly = false;
                            }
                            else
                            {
                                r.Cells["Total"].ReadOnly = true;
                            }

                            // A Total flag already stored in the parameter's key-value list ticks
                            // the box again when the dialog reopens.
                            if (KeyValue.GetItemValueAsBoolean(pi.KeyValueList, "Total"))
                            {
                                r.Cells["Total"].Value = true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // These columns stay in the table for lookups but are hidden from the user.
                f.dgSelected.Columns["ParameterInfo"].Visible = false;
                f.dgSelected.Columns["Name"].Visible = false;
            }
        }

        /// <summary>
        /// A selected row returns to the available list only when the common-parameters filter is
        /// off or its name is a common parameter. Either way it is deleted from the selected table.
        /// </summary>
        protected override void btRemove_Click(object sender, EventArgs e)
        {
            List<DataGridViewRow> rows = GetSelectedRows();

            foreach (var r in rows)
            {
                DataRow dr = ((DataRowView)r.DataBoundItem).Row;

                if (!checkBoxCommonParameters.Checked
                    || commonParameters.Keys.Contains((string)dr["Name"]))
                {
                    DataRow dr0 = available.NewRow();

                    InitRowData(ref dr0, ref dr);

                    available.Rows.Add(dr0);
                }

                dr.Delete();
            }
        }

        protected override void btAdd_Click(object sender, EventArgs e)
        {
            // Each chosen available row is copied into the selected table and then deleted from
            // the available table.
            for (int i = (dgAvailable.SelectedRows.Count - 1); i >= 0; i--)
            {
                DataGridViewRow r = dgAvailable.SelectedRows[i];
                DataRow dr = ((DataRowView)r.DataBoundItem).Row;
                DataRow dr0 = selected.NewRow();

                InitRowData(ref dr0, ref dr);

                selected.Rows.Add(dr0);

                // res_Quantity is always ticked on add, and the flag is written back into its
                // key-value list so it persists with the parameter.
                if (dr0["Name"].ToString() == "res_Quantity")
                {
                    dr0["Total"] = true;

                    if (dr0["ParameterInfo"] is ParameterInfo pi)
                    {
                        List<KeyValue> curKVL = pi.KeyValueList;

                        KeyValue.AddItem(ref curKVL, "Total", dr0["Total"].ToString());
                        pi.KeyValueList = curKVL;
                    }
                }

                dr.Delete();
            }

            // The selection-changed handler is called directly so its handling runs after both
            // tables have changed.
            dgSelected_SelectionChanged(sender, e);
        }
    }
}
