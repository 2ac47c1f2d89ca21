/*
 * A two-list picker for parameter columns. The left grid binds a table of not-yet-chosen
 * parameters, rebuilt from the all or common dictionary. The right grid binds a table of chosen
 * ones whose row order is the column order. Moving a row between the lists copies its three values
 * into a new row of the other table, deletes the source and commits the source table. Moving up or
 * down rebuilds the row at its new index. OK collects the ParameterInfo of every remaining chosen
 * row into SelectedParameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Chooses the parameter columns of a grid: the available parameters (with the check box,
    /// only those all elements share) on the left, the chosen ones in their order on the right.
    /// OK hands the chosen ones back in SelectedParameters.
    /// </summary>
    public class SelectElementsForm : Form
    {
        /// <summary>
        /// Both grids are read-only with full-row selection, so selected cells always cover whole
        /// rows.
        /// </summary>
        public DataGridView dgAvailable = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, RowHeadersVisible = false };
        public DataGridView dgSelected = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, RowHeadersVisible = false };
        protected Button btAdd = new Button { Text = ">" }, btRemove = new Button { Text = "<" }, btMoveUp = new Button { Text = "^" }, btMoveDown = new Button { Text = "v" };

        public CheckBox checkBoxCommonParameters = new CheckBox { AutoSize = true };
        /// <summary>
        /// available is replaced on every FillAvailable; selected lives for the whole dialog and
        /// keeps the chosen order.
        /// </summary>
        protected DataTable available, selected;
        /// <summary>
        /// Both dictionaries are keyed by parameter name.
        /// </summary>
        protected Dictionary<string, ParameterInfo> allParameters, commonParameters;

        public List<ParameterInfo> SelectedParameters = new List<ParameterInfo>();

        public SelectElementsForm(List<ParameterInfo> allParameters, List<ParameterInfo> commonParameters, List<ParameterInfo> selectedParameters)
            : this(ByName(allParameters), ByName(commonParameters), selectedParameters)
        {
        }

        /// <summary>
        /// Duplicate names keep the first ParameterInfo, and a null list gives an empty dictionary.
        /// For example, [A, A2, B] where A2 shares A's name gives {A: A, B: B}.
        /// </summary>
        static Dictionary<string, ParameterInfo> ByName(List<ParameterInfo> parameters)
        {
            return (parameters ?? new List<ParameterInfo>()).GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First());
        }

        public SelectElementsForm(Dictionary<string, ParameterInfo> allParameters, Dictionary<string, ParameterInfo> commonParameters, List<ParameterInfo> selectedParameters)
        {
            Text = Ac.Mui.Localization.GetString("globalCaptionSelectParameters");
            Width = 700;
            Height = 500;
            this.allParameters = allParameters ?? new Dictionary<string, ParameterInfo>();
            this.commonParameters = commonParameters ?? new Dictionary<string, ParameterInfo>();
            // selected must exist before FillAvailable runs, because FillAvailable leaves out
            // names that are already chosen.
            dgSelected.DataSource = selected = ToTable(selectedParameters ?? new List<ParameterInfo>());
            checkBoxCommonParameters.Text = Ac.Mui.Localization.GetString("globalCaptionCommonParameters");
            // The common list is shown first whenever it has any entries.
            checkBoxCommonParameters.Checked = this.commonParameters.Count > 0;
            checkBoxCommonParameters.CheckedChanged += (s, e) => FillAvailable();
            FillAvailable();
            // Column settings are applied after binding completes, because the grid creates its
            // columns from the bound table and creates them again on each rebind.
            dgAvailable.DataBindingComplete += (s, e) => HideColumns(dgAvailable);
            dgSelected.DataBindingComplete += (s, e) => HideColumns(dgSelected);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            buttons.Controls.AddRange(new Control[] { btAdd, btRemove, btMoveUp, btMoveDown });
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = Ac.Mui.Localization.GetString("globalCaptionCancel"), DialogResult = DialogResult.Cancel };
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            bottom.Controls.AddRange(new Control[] { cancel, ok, checkBoxCommonParameters });
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.Controls.Add(dgAvailable, 0, 0);
            layout.Controls.Add(buttons, 1, 0);
            layout.Controls.Add(dgSelected, 2, 0);
            Controls.Add(layout);
            Controls.Add(bottom);
            AcceptButton = ok;
            CancelButton = cancel;

            btAdd.Click += (s, e) => btAdd_Click(s, e);
            btRemove.Click += (s, e) => btRemove_Click(s, e);
            btMoveUp.Click += (s, e) => btMoveUp_Click(s, e);
            btMoveDown.Click += (s, e) => btMoveDown_Click(s, e);
            // A double-click in the left grid adds all selected left rows, the same as the >
            // button.
            dgAvailable.CellDoubleClick += (s, e) => btAdd_Click(s, e);
            dgSelected.SelectionChanged += (s, e) => dgSelected_SelectionChanged(s, e);
            dgSelected.CellBeginEdit += (s, e) => dgSelected_CellBeginEdit(s, e);
            dgSelected.CellEndEdit += (s, e) => dgSelected_CellEndEdit(s, e);
            // Rows marked deleted are skipped, since reading their values would throw.
            ok.Click += (s, e) => SelectedParameters = selected.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => (ParameterInfo)r["ParameterInfo"]).ToList();
        }

        /// <summary>
        /// The parameters not chosen yet: all of them, or with the check box those all elements share.
        /// </summary>
        private void FillAvailable()
        {
            // Names already chosen are excluded, so switching the check box never offers a chosen
            // parameter again.
            var chosen = new HashSet<string>(selected.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => (string)r["Name"]));
            // The offered rows are sorted by the text shown to the user.
            dgAvailable.DataSource = available = ToTable((checkBoxCommonParameters.Checked ? commonParameters : allParameters).Values.Where(p => !chosen.Contains(p.Name)).OrderBy(Description));
        }

        /// <summary>
        /// Copies the three columns that ToTable creates from one row to another; the ref
        /// parameters are never reassigned.
        /// </summary>
        protected void InitRowData(ref DataRow target, ref DataRow source)
        {
            target["Description"] = source["Description"];
            target["Name"] = source["Name"];
            target["ParameterInfo"] = source["ParameterInfo"];
        }

        /// <summary>
        /// Localized text for mlCode when it is set; otherwise the parameter name.
        /// </summary>
        private static string Description(ParameterInfo parameterInfo) =>
            string.IsNullOrEmpty(parameterInfo.mlCode) ? parameterInfo.Name : Ac.Mui.Localization.GetString(parameterInfo.mlCode);

        private static DataTable ToTable(IEnumerable<ParameterInfo> parameters)
        {
            var table = new DataTable();
            table.Columns.Add("Description", typeof(string));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("ParameterInfo", typeof(object));
            foreach (ParameterInfo parameterInfo in parameters)
                table.Rows.Add(Description(parameterInfo), parameterInfo.Name, parameterInfo);
            return table;
        }

        private static void HideColumns(DataGridView dataGridView)
        {
            // Looks columns up by name, so the bound table must hold the columns that ToTable
            // creates.
            dataGridView.Columns["ParameterInfo"].Visible = false;
            dataGridView.Columns["Name"].Visible = false;
            dataGridView.Columns["Description"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        /// <summary>The rows of the chosen list that hold a selected cell.</summary>
        protected List<DataGridViewRow> GetSelectedRows() =>
            dgSelected.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow).Distinct().ToList();

        /// <summary>
        /// A move needs exactly one selected row. For example, with three rows, row 0 can only move
        /// down and row 2 can only move up.
        /// </summary>
        protected virtual bool CanMoveUp() => GetSelectedRows().Count == 1 && GetSelectedRows()[0].Index > 0;

        protected virtual bool CanMoveDown() => GetSelectedRows().Count == 1 && GetSelectedRows()[0].Index < dgSelected.RowCount - 1;

        protected virtual void btAdd_Click(object sender, EventArgs e)
        {
            // The picks are sorted by grid index so they arrive in shown order. The list is built
            // first because deleting source rows changes the grid's rows while looping.
            foreach (DataGridViewRow row in dgAvailable.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).ToList())
            {
                DataRow source = ((DataRowView)row.DataBoundItem).Row;
                DataRow target = selected.NewRow();
                InitRowData(ref target, ref source);
                selected.Rows.Add(target);
                source.Delete();
            }
            // Commits the table so no row stays marked as deleted.
            available.AcceptChanges();
        }

        protected virtual void btRemove_Click(object sender, EventArgs e)
        {
            // GetSelectedRows returns a list built before any deletion, so deleting rows during
            // the loop is harmless.
            foreach (DataGridViewRow row in GetSelectedRows())
            {
                DataRow source = ((DataRowView)row.DataBoundItem).Row;
                DataRow target = available.NewRow();
                InitRowData(ref target, ref source);
                available.Rows.Add(target);
                source.Delete();
            }
            // Commits the chosen table so no removed row stays behind marked as deleted.
            selected.AcceptChanges();
        }

        protected virtual void btMoveUp_Click(object sender, EventArgs e) => Move(-1);

        protected virtual void btMoveDown_Click(object sender, EventArgs e) => Move(1);

        private void Move(int step)
        {
            if (step < 0 ? !CanMoveUp() : !CanMoveDown())
                return;
            // The row is rebuilt as a copy, the original removed and the copy inserted one place
            // up or down; for example, moving index 2 up puts the copy at index 1.
            int index = GetSelectedRows()[0].Index;
            DataRow row = selected.Rows[index];
            DataRow moved = selected.NewRow();
            InitRowData(ref moved, ref row);
            selected.Rows.Remove(row);
            selected.Rows.InsertAt(moved, index + step);
            // Selecting the moved row keeps it selected for further clicks and triggers
            // SelectionChanged, which updates the move buttons.
            dgSelected.ClearSelection();
            dgSelected.Rows[index + step].Cells["Description"].Selected = true;
        }

        protected virtual void dgSelected_SelectionChanged(object sender, EventArgs e)
        {
            // The move buttons are enabled only while a move in that direction is possible.
            btMoveUp.Enabled = CanMoveUp();
            btMoveDown.Enabled = CanMoveDown();
        }

        /// <summary>
        /// Does nothing here; it is virtual and wired to the chosen grid's CellBeginEdit event.
        /// </summary>
        protected virtual void dgSelected_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e) { }

        /// <summary>
        /// Does nothing here; it is virtual and wired to the chosen grid's CellEndEdit event.
        /// </summary>
        protected virtual void dgSelected_CellEndEdit(object sender, DataGridViewCellEventArgs e) { }
    }
}
