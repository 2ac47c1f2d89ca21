/*
 * Shows rules loaded through RulesConfiguration in a grid, with a tree beside it that narrows
 * which grid rows are visible by grouping fields. Init clears the grid, loads and binds the
 * configuration, then builds the tree. InitFormData must run once the control sits on a form,
 * because the F10 handler in KeyUp writes to that form's caption. Each tree node carries a
 * TreeViewNodeCommands tag: a Filter row-filter expression, a GetChildFields level index into
 * _groupFields, or IsLeaf. Expanding a node builds its children on first use, and selecting a node
 * shows only the grid rows that match its filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.VB;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic;
namespace BelveTra.Revit.Extentions.VB;

internal partial class ConfigureRulesControl : System.Windows.Forms.UserControl
{
    private Autodesk.Revit.UI.UIApplication _uiApp;

    /// <summary>
    /// Stays false while Init binds the grid, so CellValueChanged events raised by loading do not
    /// call SetDistributionBy. It stays false if RulesConfiguration.init returns null.
    /// </summary>
    private bool _isLoaded = false;

    /// <summary>
    /// Recreated on every grouping load. GetFilter fills filter and filterSelected through ref
    /// parameters.
    /// </summary>
    private GroupingConfiguration _controlerGroupingConfiguration;

    private Common.Controls.DataSerializations.ElementFilter filter;
    private ElementFilterSelected filterSelected;

    private System.Windows.Forms.TreeNode _mainNode;

    /// <summary>
    /// Ordered grouping fields. Tree depth N groups by _groupFields[N], and a GetChildFields value
    /// is an index into this list.
    /// </summary>
    private List<string> _groupFields;

    public ConfigureRulesControl()
    {
        // This call is required by the designer.
        InitializeComponent();

        // Add any initialization after the InitializeComponent() call.
        if (!DesignMode)
            Ac.Mui.Localization.SetControlsText(this);
    }

    /// <summary>
    /// Can be called again. It first clears rows and columns, so data from an earlier call is gone
    /// even when init then returns null and the tree is not rebuilt.
    /// </summary>
    public void Init(UIApplication uiApp, string CoreLIBRARY_LOCATION, string fileName = null)
    {
        _isLoaded = false;
        dgData.Rows.Clear();
        dgData.Columns.Clear();

        _uiApp = uiApp;

        RulesConfiguration = RulesConfiguration.init(_uiApp, CoreLIBRARY_LOCATION, fileName);

        if (RulesConfiguration is null)
            return;
        var dataGrid = dgData;
        // The grid goes out by ref through a local and comes back through the dgData setter. The
        // setter detaches the handlers from the old instance and attaches them to the new one, so
        // handlers are never doubled.
        RulesConfiguration.SetDataSource(ref dataGrid);
        dgData = dataGrid;

        InitFilterGroups(true);

        SetMultilanguage();

        _isLoaded = true;
    }

    private System.Windows.Forms.Form _parentForm;
    private string _parentFormCaption;
    private string _editModePostfix;
    /// <summary>
    /// FindForm returns null before the control is hosted, and reading .Text would then throw.
    /// Setting the grid read-only here matches the ReadOnly default of EditMode.
    /// </summary>
    public void InitFormData()
    {
        _parentForm = FindForm();
        _parentFormCaption = _parentForm.Text;
        _editModePostfix = Ac.Mui.Localization.GetString("labelEditMode");
        dgData.ReadOnly = true;
    }

    private void SetMultilanguage()
    {
        menuItemCopy.Text = Ac.Mui.Localization.GetString("menuItemCopy");
        menuItemDelete.Text = Ac.Mui.Localization.GetString("menuItemDelete");
    }

    internal RulesConfiguration RulesConfiguration;

    /// <summary>
    /// A null file name is passed through to Serialize.
    /// </summary>
    internal void SaveData()
    {
        RulesConfiguration.Serialize(dgData, null);
    }

    internal void SaveData(string fileName)
    {
        RulesConfiguration.Serialize(dgData, fileName);
    }

    /// <summary>
    /// Only edits in the DistributionBy column are forwarded. Any exception is recorded and cleared
    /// in the VB error state, so the edit itself stands.
    /// </summary>
    private void dgData_CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
    {
        if (_isLoaded)
        {
            try
            {
                if (Operators.CompareString(dgData.Columns[e.ColumnIndex].Name, "DistributionBy", false) == 0)
                {
                    var row = dgData.Rows[e.RowIndex];
                    RulesConfiguration.SetDistributionBy(ref row);
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }
    }

    /// <summary>
    /// Handling DataError, even with an empty body, stops DataGridView from showing its default
    /// error dialog.
    /// </summary>
    private void dgData_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
    }

    /// <summary>
    /// Defaults go to the row before the added one. For example, with rows 0–2 and the new-row
    /// placeholder at 3, typing into row 3 appends a placeholder at 4, and row 3 receives the
    /// defaults. Nothing runs when the added row is at index 0.
    /// </summary>
    private void dgData_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
    {
        if (e.RowIndex > 0)
        {
            var row = dgData.Rows[e.RowIndex - 1];
            RulesConfiguration.SetDefaultValues(ref row);
        }
    }

    private void dgData_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
    {
        try
        {
            // The placeholder new row is skipped. Setting e.Cancel when CheckRow fails keeps focus
            // on the invalid row.
            if (!dgData.Rows[e.RowIndex].IsNewRow)
            {
                e.Cancel = !RulesConfiguration.CheckRow(dgData.Rows[e.RowIndex]);
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }
    }

    private void miCopy_Click(object sender, EventArgs e)
    {
        // Copying needs exactly one selected row, the same condition cmData_Opening uses.
        if (dgData.SelectedRows.Count == 1)
            RulesConfiguration.CopyRow(dgData.SelectedRows[0]);
    }

    private void cmData_Opening(object sender, CancelEventArgs e)
    {
        if (dgData.SelectedRows.Count == 1)
            menuItemCopy.Enabled = true;
        else
        {
            menuItemCopy.Enabled = false;
        }

        if (dgData.SelectedRows.Count > 0)
            menuItemDelete.Enabled = true;
        else
        {
            menuItemDelete.Enabled = false;
        }

        // Copy also needs Edit mode. Delete depends only on having a selection.
        if (EditMode == ConfigureRulesControl.ControlEditMode.ReadOnly)
            menuItemCopy.Enabled = false;
    }

    /// <summary>
    /// Starts read-only, and F10 in the grid switches between the two values.
    /// </summary>
    internal ConfigureRulesControl.ControlEditMode EditMode = ControlEditMode.ReadOnly;

    internal enum ControlEditMode : int
    {
        Edit = 1,
        ReadOnly = 2
    }

    private void btConfigureGrouping_Click(object sender, EventArgs e)
    {
        var gridCaption = Text;
        _controlerGroupingConfiguration = new GroupingConfiguration();
        _controlerGroupingConfiguration.GetFilter(ref filter, ref filterSelected);
        UtilitiesVB.SetCaptions(ref filter);
        // The dialog receives the same filter object. On OK the tree is rebuilt without reloading,
        // so the changes made in the dialog are used.
        var frm = new FormConfgirueFilter(filter, filterSelected, buttonConfigureGrouping.Text);
        frm.ShowDialog();
        if (frm.DialogResult == DialogResult.OK)
            InitFilterGroups(false);
        Text = gridCaption;
    }

    /// <summary>
    /// initFilter false keeps the current filter, as btConfigureGrouping_Click needs. The caption
    /// is saved first and restored at the end.
    /// </summary>
    private void InitFilterGroups(bool initFilter)
    {
        var gridCaption = Text;
        if (initFilter)
        {
            _controlerGroupingConfiguration = new GroupingConfiguration();
            _controlerGroupingConfiguration.GetFilter(ref filter, ref filterSelected);
        }

        var selectedRows = dgData;
        // All rows are made visible first so that a filter from the previous tree selection does
        // not stay applied.
        MyBid.SetAllRowsVisibe(ref selectedRows, true);
        dgData = selectedRows;
        _groupFields = filter.DeserializeSelected().Fields;
        tvFilterData.Nodes.Clear();
        _mainNode = tvFilterData.Nodes.Add(Ac.Mui.Localization.GetString("labelRules"));
        object commandValue = "";
        // The root has an empty filter, which matches every row, and child level 0.
        TreeViewNodeCommands tag = new TreeViewNodeCommands(TreeViewNodeCommandType.Filter, ref commandValue);
        commandValue = 0;
        tag.AddCommand(TreeViewNodeCommandType.GetChildFields, ref commandValue);
        _mainNode.Tag = tag;
        // This placeholder child makes the root expandable. Expand then raises BeforeExpand, which
        // replaces the placeholder with the first grouping level.
        _mainNode.Nodes.Add("******");
        _mainNode.Expand();
        Text = gridCaption;
    }

    private void miDelete_Click(object sender, EventArgs e)
    {
        var table = new DataTable();
        table.Columns.Add("index", typeof(int));
        foreach (DataGridViewRow row in dgData.SelectedRows)
        {
            if (!row.IsNewRow)
                table.Rows.Add(row.Index);
        }

        // Indices are removed in descending order so earlier removals do not shift later ones. For
        // example, with rows 1 and 3 selected, removing 1 first would move the original row 3 to
        // index 2.
        var view = new DataView(table, "", "index desc", DataViewRowState.CurrentRows);
        foreach (object row in view)
            dgData.Rows.RemoveAt(
                Conversions.ToInteger(NewLateBinding.LateIndexGet(row, new object[] { "index" }, null)));
    }

    /// <summary>
    /// For each Filter command, the grid is copied to a table and filtered, every row is hidden,
    /// and then the rows named by the __RowIndex column of each match are shown again. The root's
    /// empty filter therefore shows everything.
    /// </summary>
    private void tvFilterData_AfterSelect(object sender, TreeViewEventArgs e)
    {
        var node = e.Node;
        if (node.Tag != null)
            if (node.Tag is TreeViewNodeCommands)
            {
                var nodeCommands = (TreeViewNodeCommands)node.Tag;
                if (nodeCommands.Commands != null)
                {
                    foreach (var command in nodeCommands.Commands)
                    {
                        if (command.Type == TreeViewNodeCommandType.Filter)
                        {
                            var table = RulesConfiguration.ToDataTable(dgData);
                            table.DefaultView.RowFilter = Conversions.ToString(command.Value);
                            try
                            {
                                var selectFilter = dgData;
                                MyBid.SetAllRowsVisibe(ref selectFilter, false);
                                dgData = selectFilter;
                                foreach (object row in table.DefaultView)
                                    dgData.Rows[
                                        Conversions.ToInteger(
                                            NewLateBinding.LateIndexGet(row, new object[] { "__RowIndex" }, null))]
                                        .Visible = true;
                            }
                            catch (Exception ex)
                            {
                                ProjectData.SetProjectError(ex);
                                ProjectData.ClearProjectError();
                            }
                        }
                    }
                }
            }
    }

    /// <summary>
    /// Builds a node's children only once. The GetChildFields command is removed at the end, so
    /// later expansions keep the children already built.
    /// </summary>
    private void tvFilterData_BeforeExpand(object sender, TreeViewCancelEventArgs e)
    {
        var node = e.Node;
        if (node.Tag != null)
            if (node.Tag is TreeViewNodeCommands)
            {
                var nodeCommands = (TreeViewNodeCommands)node.Tag;
                if (nodeCommands.Commands != null)
                {
                    var filter = "";
                    TreeViewNodeCommand command;
                    command = nodeCommands.GetCommand(TreeViewNodeCommandType.Filter);
                    if (command != null)
                        filter = Conversions.ToString(command.Value);
                    command = nodeCommands.GetCommand(TreeViewNodeCommandType.GetChildFields);
                    if (command != null)
                    {
                        var table = RulesConfiguration.ToDataTable(dgData);
                        var view = new DataView(table, filter, "", DataViewRowState.CurrentRows);
                        // Removes the placeholder child.
                        node.Nodes.Clear();

                        var level = Conversions.ToInteger(command.Value);
                        var field = _groupFields[level];
                        // Distinct values of this level's field, taken only from rows that pass
                        // the parent's filter.
                        var distinctTable = view.ToTable(true, field);

                        foreach (DataRow row in distinctTable.Rows)
                        {
                            // Null values and, further down, empty strings get no node.
                            if (row.IsNull(field))
                                continue;
                            var rowFilter = MyDataSet.GetString4RowFilter(field, row[field]);
                            view.RowFilter = rowFilter;

                            if (string.IsNullOrEmpty(Conversions.ToString(row[field])))
                            {
                            }
                            else
                            {
                                var message = Conversions.ToString(row[field]);
                                // The child's filter is the parent's filter AND this value. For
                                // example, with fields [A, B], a child of an A node filters on "<A
                                // clause> AND <B clause>".
                                var value = filter;
                                if (Operators.CompareString(filter, "", false) != 0)
                                    value += " AND ";
                                value += rowFilter;
                                var childNode = node.Nodes.Add(message);
                                TreeViewNodeCommands tag;
                                object command1 = value;
                                tag = new TreeViewNodeCommands(TreeViewNodeCommandType.Filter, ref command1);
                                value = Conversions.ToString(command1);
                                // Nodes below the last level get a placeholder and the next level
                                // index. Nodes at the last level are marked IsLeaf and cannot
                                // expand.
                                if (level < _groupFields.Count - 1)
                                {
                                    command1 = level + 1;
                                    tag.AddCommand(TreeViewNodeCommandType.GetChildFields, ref command1);
                                    var childNodeEmpty = childNode.Nodes.Add("*****");
                                }
                                else
                                {
                                    command1 = true;
                                    tag.AddCommand(TreeViewNodeCommandType.IsLeaf, ref command1);
                                }

                                childNode.Tag = tag;
                            }
                        }

                        nodeCommands.RemoveCommand(command);
                    }
                }
            }
    }

    private void dgData_KeyUp(object sender, KeyEventArgs e)
    {
        // F10 switches between edit and read-only and changes the form caption, which needs
        // _parentForm from InitFormData.
        if (e.KeyCode == Keys.F10)
            switch (EditMode)
            {
                case ControlEditMode.Edit:
                    EditMode = ControlEditMode.ReadOnly;
                    _parentForm.Text = _parentFormCaption;
                    dgData.ReadOnly = true;
                    break;
                case ControlEditMode.ReadOnly:
                    EditMode = ControlEditMode.Edit;
                    _parentForm.Text = _parentFormCaption + " : " + _editModePostfix;
                    dgData.ReadOnly = false;
                    break;
            }
    }
}
