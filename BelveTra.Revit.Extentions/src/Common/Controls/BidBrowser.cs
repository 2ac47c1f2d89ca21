/*
 * Shows a DataTable as a tree grouped by configured fields, next to a grid that lists the rows
 * under the selected tree node. Init stores the table, the Revit application and the controller,
 * reads the grouping fields from the controller's filter and builds the tree. Selecting a node
 * copies that node's source rows into a fresh temporary table and binds it to the grid.
 * _newOldRows links each shown row to its source row. Cell edits, filters, sorts and deletes go
 * through that map to reach the source rows. CollectUiData and SetUiData save and restore the
 * sort, the row filters and the current cell around operations that rebuild the tree. Public
 * events let the hosting form step in before and after configuring, selecting columns, deleting
 * and sorting.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Global;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.Forms;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.EventHandlers;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Revit.Extentions.Properties;
using BelveTra.Revit.Extentions.Export;
using BelveTra.Revit.Extentions.DrawDataTable;
using Ac;
using Ac.ProgressBar;
using ElementFilter = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.ElementFilter;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class BidBrowser : UserControl
    {
        /// <summary>
        /// Documents list set only by the third Init overload; FillMoreElementInfoIfNeeded passes
        /// it to the refill call.
        /// </summary>
        private List<Document> _allDocuments;
        /// <summary>
        /// Element infos from the third Init overload, used to rebuild the source table when new
        /// field groups are added.
        /// </summary>
        public List<ElementInfoCS> _elements;
        public List<ParameterInfo> _allParameters;
        public List<ParameterInfo> _selectedParameter;
        /// <summary>
        /// Source table for the control. The tree is built from its DefaultView, temporary tables
        /// copy their column types from it, and the values stored in _newOldRows are its rows.
        /// </summary>
        public DataTable _dataTable;
        /// <summary>
        /// Predicate used by FilterRows; it receives the DataRow behind a grid row and returns true
        /// to keep that row.
        /// </summary>
        public delegate bool ShowRow<T>(T x);
        public UIApplication _uiApp;
        /// <summary>
        /// Supplies the ElementFilter pair through GetFilter; Init must set it before anything
        /// reads the filter.
        /// </summary>
        private BidBrowserControler _controler;

        /// <summary>
        /// Maps the deepest node a row reached while the tree was built to the source rows grouped
        /// there. ViewGridRows gathers rows from a node and all nodes below it through this map.
        /// </summary>
        Dictionary<TreeNode, List<DataRow>> _treeRows;
        
        /// <summary>
        /// Ordered names of the fields that make up the tree levels. The same fields come first in
        /// every temporary table and are tinted in the grid.
        /// </summary>
        private List<string> _groupFields;

        /// <summary>Binding rows from temporary DataGridView source with original source
        /// </summary>
        private Dictionary<DataRow, DataRow> _newOldRows;
        
        /// <summary>
        /// When not null, limits the non-grouping grid columns to these names, in this order; when
        /// null, every source column is shown.
        /// </summary>
        private List<string> _visibleColumns;
        private Document _document;
        /// <summary>
        /// Only used to read the project name for the root node's caption.
        /// </summary>
        private UIDocument _uidoc;

        /// <summary>DataGridView columns names and his temporary widths.
        /// </summary>
        private Dictionary<string, int> _columnsWidths;

        /// <summary>
        /// Snapshot of the grid cells selected when "filter by selected data" was last run.
        /// </summary>
        private List<DataGridViewCell> selected;

        /// <summary>All propeties appearance in datagridview
        /// </summary>
        public event EventHandler DataSourceChanged;

        /// <summary>Treeview node select
        /// </summary>
        public event EventHandler TreeAfterSelect;

        /// <summary>DataGrid row delete
        /// </summary>
        public event EventHandler DataUpdate;

        /// <summary>Delate info from revit document
        /// </summary>
        public event DataRowChangeEventHandler RowDeleted;

        /// <summary>
        /// Raised before the grouping dialog opens. AfterConfigure is raised only when the dialog
        /// returns OK, after the tree has been rebuilt and before the saved UI state is restored.
        /// </summary>
        public event EventHandler BeforeConfigure;
        public event EventHandler AfterConfigure;

        /// <summary>
        /// Raised around miSelectColumn_Click, whether or not a column was found to select.
        /// </summary>
        public event EventHandler BeforeSelectColumns;
        public event EventHandler AfterSelectColumns;

        /// <summary>
        /// BeforeDelete is raised before rows are collected. AfterDelete is raised once after the
        /// last row is deleted, and also when the delete throws.
        /// </summary>
        public event EventHandler BeforeDelete;
        public event EventHandler AfterDelete;

        /// <summary>
        /// Raised at the end of each grid refill caused by selecting an ordinary tree node.
        /// </summary>
        public event EventHandler AfterInsert;

        /// <summary>
        /// Raised by the "Insert New Data Row" menu item; the control inserts nothing by itself.
        /// </summary>
        public event EventHandler InsertNewDataRow;

        /// <summary>
        /// When a handler is attached, it takes over sorting in SortDataGridView and in
        /// column-header sorting. The handler must fill the temporary table and the row map it is
        /// given.
        /// </summary>
        public event SortDataEventHandler SortDataEvent;
        public delegate void SortDataEventHandler(object sender, BidBrowserSortDataEventArgs e);

        /// <summary>
        /// Returns the live map, not a copy. Keys are the rows of the table bound to the grid;
        /// values are the matching rows of the source table.
        /// </summary>
        public Dictionary<DataRow, DataRow> NewOldRows
        {
            get { return _newOldRows; }
        }

        /// <summary>Grid context menu strip for call from outside BidBrowser
        /// </summary>
        public ContextMenuStrip GridContextMenu
        {
            get { return this.cmGrid; }
        }

        /// <summary>Grid for call from outside BidBrowser
        /// </summary>
        public DataGridView DataGridView
        {
            get { return dataGridView; }
        }

        /// <summary>
        /// Setting this does not rebuild the tree; call UpdateTree afterwards so the tree and grid
        /// reflect the new table.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; }
        }

        /// <summary>Fields after grouping
        /// </summary>
        public List<string> GroupFields
        {
            // Returns the control's own list, so changing it changes the tree levels on the next
            // UpdateTree.
            get { return _groupFields; }
        }

        /// <summary>
        /// The selection half of the filter last fetched from the controller; null until Init has
        /// run.
        /// </summary>
        public ElementFilterSelected FilterSelected
        {
            get { return _filterSelected; }
        }

        /// <summary>
        /// The designer hides both generic buttons; a host must make them visible and attach its
        /// own Click handlers.
        /// </summary>
        public Button GenericButton
        {
            get { return btGeneric; }
        }

        public Button GenericButton1
        {
            get { return btGeneric1; }
        }

        public Button ConfigureGroupingButton
        {
            get { return buttonConfigureGrouping; }
        }

        public TreeView TreeView
        {
            get { return treeView; }
        }

        /// <summary>
        /// Collects the distinct owning columns of the selected cells, hidden columns included.
        /// cmGrid_Opening enables its single-column actions only when the count is one.
        /// </summary>
        List<DataGridViewColumn> GetSelectedColumns()
        {
            return dataGridView.SelectedCells.Cast<DataGridViewCell>()
                .Select(c => c.OwningColumn).Distinct().ToList();
        }

        /// <summary>
        /// One-shot guard for SetData. While it is true, treeView_AfterSelect skips SetRowFilter,
        /// so node selections made while restoring a filter do not overwrite RowFilter. A tree
        /// mouse click and SetUiData set it back to false.
        /// </summary>
        public bool DataSettingsStarted = false;

        /// <summary>
        /// Field names of the sort applied last. It is reset to empty when a sort throws, and saved
        /// and restored by CollectUiData and SetUiData.
        /// </summary>
        public List<string> Sort = new List<string>();

        /// <summary>Filter for tree and datagridview row filter filds selected from table.
        /// Format de dictionary: Key - column name; Value - filter;
        /// </summary>
        public List<KeyValue> RowFilter = new List<KeyValue>();
        /// <summary>
        /// Column-name and cell-text pairs from the last filter built from grid cells. SetUiData
        /// applies them again. They are cleared on the next node selection once _resetRowFilterGrid
        /// is set.
        /// </summary>
        public List<KeyValue> RowFilterGrid = new List<KeyValue>();

        /// <summary>
        /// Saved current-cell position; -1 in either index means nothing is saved. Filled before
        /// operations that rebind the grid and reset after the cell is restored.
        /// </summary>
        public int ColumnIndex = -1;
        public int RowIndex = -1;

        /// <summary>
        /// When false, the next ShowTmpTable call skips binding and sets this back to true, so
        /// setting it false suppresses exactly one grid refresh.
        /// </summary>
        public bool RefreshDataNeeded = true;
        /// <summary>
        /// When true, UpdateTree sorts the source view by the grouping fields while it builds
        /// nodes, so sibling nodes appear in sorted order, then clears the sort.
        /// </summary>
        public bool SortTreeView = false;
        /// <summary>
        /// True only when the grouping dialog last returned OK; derived classes can read it after
        /// buttonConfigureGrouping_Click.
        /// </summary>
        protected bool ConfigureGroupingOK = false;

        /// <summary>
        /// Filter pair fetched from the controller. _filterSelected also serves as the baseline
        /// GetNewlyAddedGroups compares against.
        /// </summary>
        private ElementFilter _filter = null;
        private ElementFilterSelected _filterSelected = null;

        /// <summary>
        /// These flags are read each time the context menu opens. hideLastSeparator removes the
        /// last separator once and then sets itself back to false.
        /// </summary>
        public bool hideCopyRow = true;
        public bool hideInserRow = true;
        public bool hideLastSeparator = false;
        public bool hideSearch = true;

        public BidBrowser()
        {
            InitializeComponent();

            try
            {
                // The draw-table button starts hidden; the guard keeps a failure here from
                // stopping construction.
                if (buttonDrawTable != null)
                {
                    buttonDrawTable.Visible = false;
                }
            }
            catch
            {
            }

            // Outside design mode, applies localized texts and creates the collections. The
            // buttons and menu stay disabled until Init, because their handlers need the
            // controller and the data table.
            if (!DesignMode)
            {
                Ac.Mui.Localization.SetControlsText(this);
                SetMenuItemsMultiLanguage();

                _treeRows = new Dictionary<TreeNode, List<DataRow>>();
                _newOldRows = new Dictionary<DataRow, DataRow>();
                _columnsWidths = new Dictionary<string, int>();

                buttonConfigureGrouping.Enabled = false;
                buttonExportToExcel.Enabled = false;
                buttonDrawTable.Enabled = false;
                cmGrid.Enabled = false;
            }
        }

        /// <summary>
        /// Replaces the designer's menu texts with localized strings whose keys match the item
        /// names.
        /// </summary>
        private void SetMenuItemsMultiLanguage()
        {
            menuItemDeleteRows.Text = Ac.Mui.Localization.GetString("menuItemDeleteRows");
            menuItemChangeValue.Text = Ac.Mui.Localization.GetString("menuItemChangeValue");
            menuItemSelectColumn.Text = Ac.Mui.Localization.GetString("menuItemSelectColumn");
            menuItemSort.Text = Ac.Mui.Localization.GetString("menuItemSort");
            menuItemFilterBySelectedData.Text = Ac.Mui.Localization.GetString("menuItemFilterBySelectedData");
            menuItemDistinctValues.Text = Ac.Mui.Localization.GetString("menuItemDistinctValues");
            menuItemRemoveFilter.Text = Ac.Mui.Localization.GetString("menuItemRemoveFilter");
            menuItemCopyToClipboard.Text = Ac.Mui.Localization.GetString("menuItemCopyToClipboard");
            menuItemCopyDataRow.Text = Ac.Mui.Localization.GetString("menuItemCopyDataRow");
            menuItemInsertNewDataRow.Text = Ac.Mui.Localization.GetString("menuItemInsertNewDataRow");
            menuItemSearch.Text = Ac.Mui.Localization.GetString("menuItemSearch");
        }    

        /// <summary>
        /// The order matters: the controller must be stored before GetFilter, and _groupFields must
        /// be set before UpdateTree, since the tree levels come from it. Controls are enabled only
        /// after the tree exists.
        /// </summary>
        public void Init(UIApplication uiApp, DataTable dataTable, BidBrowserControler controler)
        {
            _dataTable = dataTable;
            _uiApp = uiApp;
            _controler = controler;
            // Both the document and a new UIDocument wrapper come from the active document at the
            // time of Init.
            _document = uiApp.ActiveUIDocument.Document;
            _uidoc = new UIDocument(_document);

            _controler.GetFilter(out _filter, out _filterSelected);

            _groupFields = _filter.DeserializeSelected().Fields;

            UpdateTree();

            buttonConfigureGrouping.Enabled = true;
            buttonExportToExcel.Enabled = true;
            buttonDrawTable.Enabled = true;
            cmGrid.Enabled = true;
        }

        /// <summary>
        /// Stores the visible columns and the tree-sort flag before delegating, because UpdateTree
        /// inside the base Init reads both.
        /// </summary>
        public void Init(UIApplication uiApp, DataTable dataTable, List<string> visibleColumns, BidBrowserControler controler, bool sortTreeView = false)
        {
            _visibleColumns = visibleColumns;
            SortTreeView = sortTreeView;
            Init(uiApp, dataTable, controler);
        }

        /// <summary>
        /// Stores the elements and documents that FillMoreElementInfoIfNeeded needs later.
        /// SortTreeView keeps whatever value it already had.
        /// </summary>
        public void Init(UIApplication uiApp, DataTable dataTable, List<string> visibleColumns, BidBrowserControler controler, List<ElementInfoCS> elements, List<Document> allDocuments)
        {
            _allDocuments = allDocuments;
            _elements = elements;
            _visibleColumns = visibleColumns;
            Init(uiApp, dataTable, controler);

        }

        #region methods #

        private void buttonExport2Excel_Click(object sender, EventArgs e)
        {
            // Exports what the grid currently shows, so active filters and sort order carry over.
            Excel.ExportToExcel(dataGridView);
        }

        private void buttonDrawTable_Click(object sender, EventArgs e)
        {
            
            System.Windows.Forms.Form formOwner = this.FindForm();
            // Stops the grid from showing an empty new-row line before it is handed to the table
            // dialog.
            dataGridView.AllowUserToAddRows = false;

            TableDataFormatForm f = new TableDataFormatForm(dataGridView, _uiApp, buttonDrawTable.Text, null);
            f.ShowDialog();
        }


        private void miCopyToClipboard_Click(object sender, EventArgs e)
        {
            // The clipboard is cleared first, so with no selection it is left empty rather than
            // holding older content.
            Clipboard.Clear();
            if (dataGridView.SelectedCells.Count > 0)
            {
                Clipboard.SetDataObject(dataGridView.GetClipboardContent());
            }
        }

        private void miSelectColumn_Click(object sender, EventArgs e)
        {
            if (BeforeSelectColumns != null)
                BeforeSelectColumns(sender, e);

            // Picks the first visible column among the selected cells, then selects that column's
            // cell in every row. The existing selection is added to, not replaced.
            DataGridViewColumn column = dataGridView.SelectedCells
                .Cast<DataGridViewCell>()
                .Where(cell => cell.OwningColumn.Visible)
                .Select(cell => cell.OwningColumn)
                .Distinct()
                .FirstOrDefault();

            if (column != null)
            {
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    row.Cells[column.Index].Selected = true;
                }
            }

            if (AfterSelectColumns != null)
                AfterSelectColumns(sender, e);
        }

        /// <summary>
        /// Runs the selection handler again for the current node, rebuilding the grid from
        /// _treeRows with the current filters.
        /// </summary>
        public void Refresh()
        {
            TreeViewEventArgs e = new TreeViewEventArgs(treeView.SelectedNode);
            this.treeView_AfterSelect(treeView, e);
        }

        private void miRemoveFilter_Click(object sender, EventArgs e)
        {
            TreeViewEventArgs te = new TreeViewEventArgs(treeView.SelectedNode);
            // Setting the reset flag before reselecting makes treeView_AfterSelect clear
            // RowFilterGrid, so the node's rows come back unfiltered.
            _resetRowFilterGrid = true;
            treeView_AfterSelect(sender, te);
        }

        /// <summary>
        /// If user added new filds after configuring filter and those fields saves into XMl file,
        /// the elements must be upgraded with new info and dataTable must be refilled with new info with new groupping settings.
        /// If there is nothing new, just return.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FillMoreElementInfoIfNeeded(object sender, EventArgs e)
        {
            // Fetches the current filter from the controller and compares its groups with those
            // stored in _filterSelected when Init or the grouping dialog last ran.
            _controler.GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected);

            ElementFieldGroups addedFields = GetNewlyAddedGroups(filterSelected.Groups);

            // An empty flag set means no new field group was chosen, so the table is left as is.
            if (addedFields == 0)
            {
                return;
            }

            ElementsToDataTable elementsToDataTable = new ElementsToDataTable(false);

            // These collections start empty; tmpFilter is a copy of the empty temporary list.
            Dictionary<string, ParameterInfo> temporaryParameterList = new Dictionary<string, ParameterInfo>();
            HashSet<string> headerCaptions = new HashSet<string>();
            Dictionary<string, ParameterInfo> tmpFilter = new Dictionary<string, ParameterInfo>(temporaryParameterList);
            List<ParameterInfo> selectedParameters = new List<ParameterInfo>();

            // Replaces the source table with one refilled from the stored elements for the added
            // groups only, then rebuilds the tree from it.
            _dataTable = elementsToDataTable.RefillDataTable(_elements,
                                    headerCaptions,
                                    ref temporaryParameterList,
                                    ref tmpFilter,
                                    _allDocuments,
                                    true,
                                    _dataTable,
                                    addedFields,
                                    _allDocuments);
            UpdateTree();
        }

        /// <summary>
        /// Get the groups that are added in current session
        /// </summary>
        /// <param name="groupList">List of all group fields for the tree </param>
        public ElementFieldGroups GetNewlyAddedGroups(List<string> groupList)
        {
            // Builds a flag set from the group names that are not already in _filterSelected. For
            // example, stored {"Common"} and new {"Common","Host","Cost"} give HostField |
            // NSCostTitle. Names other than the five tested strings add nothing.
            ElementFieldGroups retFieldGroup = 0;
            foreach (string item in groupList)
            {
                if (!_filterSelected.Groups.Contains(item))
                {
                    if (item == "Architectural")
                    {
                        retFieldGroup |= ElementFieldGroups.ArchitecturalField;
                    }
                    if (item == "Common")
                    {
                        retFieldGroup |= ElementFieldGroups.CommonField;
                    }
                    if (item == "Host")
                    {
                        retFieldGroup |= ElementFieldGroups.HostField;
                    }
                    if (item == "Mechanical")
                    {
                        retFieldGroup |= ElementFieldGroups.MechanicalField;
                    }
                    if (item == "Cost")
                    {
                        retFieldGroup |= ElementFieldGroups.NSCostTitle;
                    }
                }
            }

            return retFieldGroup;
        }

        protected virtual void buttonConfigureGrouping_Click(object sender, EventArgs e)
        {
            if (BeforeConfigure != null)
                BeforeConfigure(sender, e);

            // The flag is cleared first, so it stays false when the dialog is cancelled.
            ConfigureGroupingOK = false;
            // The filter is fetched again so the dialog edits the controller's current objects,
            // which _filter then refers to.
            _controler.GetFilter(out _filter, out _filterSelected);

            FormConfgirueFilterModify2 f = new FormConfgirueFilterModify2(_filter, _filterSelected, ((Button)sender).Text);
            f.ShowDialog();

            if (f.DialogResult == DialogResult.OK)
            {
                // UpdateTree selects the root node and rebinds the grid, losing sort, filters and
                // current cell, so these are saved first and restored by SetUiData at the end.
                CollectUiData();

                _groupFields = _filter.DeserializeSelected().Fields;
                UpdateTree();

                ConfigureGroupingOK = true;

                if (AfterConfigure != null)
                    AfterConfigure(sender, e);

                SetUiData();            
            }
        }

        /// <summary>
        /// Method to collect local sort, row filter from grid and column and row selection 
        /// before ConfigureGrouping and after ConfigureGrouping
        /// before Merge, LoadSlave, LoadMaster()
        /// before Export to Excel(already sorted)
        /// before Unhide elements()
        /// </summary>
        public void CollectUiData()
        {
            // Clones the lists so later changes to Sort or RowFilter do not alter the snapshot.
            // With no selected cell, SelectedCells[0] throws and both indexes become -1.
            _sortTmp = StringUtils.Clone(Sort);
            _rowFilterTmp = KeyValue.Clone(RowFilter);
            
            try
            {
                ColumnIndex = dataGridView.SelectedCells[0].ColumnIndex;
                RowIndex = dataGridView.SelectedCells[0].RowIndex;
            }
            catch (Exception)
            {
                ColumnIndex = -1;
                RowIndex = -1;
            }
        }

        /// <summary>
        /// Method to set local sort, row filter from grid and column and row selection 
        /// before ConfigureGrouping and after ConfigureGrouping
        /// after Merge, LoadSlave, LoadMaster()
        /// after Export to Excel(already sorted)
        /// after Unhide elements()
        /// </summary>
        public void SetUiData()
        {
            {
                try
                {
                    // The tree filter is restored only when the snapshot holds entries.
                    // DataSettingsStarted is cleared so SetData runs and expands the tree path
                    // those entries describe.
                    if (_rowFilterTmp.Count > 0)
                    {
                        RowFilter = KeyValue.Clone(_rowFilterTmp);
                        DataSettingsStarted = false;
                        SetData();
                    }

                    try
                    {
                        // Applies the grid-cell filter again to the rows now shown; a column that
                        // no longer exists makes the lookup throw, which is ignored.
                        if (RowFilterGrid.Count > 0)
                        {
                            FilterByCells(RowFilterGrid);
                        }
                    }
                    catch
                    {

                    }

                    // The saved sort is applied after filtering, so it orders the filtered rows.
                    if (_sortTmp.Count > 0)
                    {
                        Sort = StringUtils.Clone(_sortTmp);
                        SortDataGridView(Sort);
                    }

                    // Empties the snapshot, so a second SetUiData without a new CollectUiData
                    // restores nothing.
                    _sortTmp = new List<string>();
                    _rowFilterTmp = new List<KeyValue>();

                    if (ColumnIndex >= 0 && RowIndex >= 0)
                    {
                        try
                        {
                            // After filtering the saved position may not exist; the resulting
                            // exception is swallowed and the current cell stays where binding put
                            // it.
                            dataGridView.CurrentCell = dataGridView.Rows[RowIndex].Cells[ColumnIndex];
                        }
                        catch
                        {

                        }
                    }

                    ColumnIndex = -1;
                    RowIndex = -1;
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Methord to create tree view from datatable.
        /// </summary>
        /// <param name="selectedNode">Selected node after tree was refresed.
        /// if it is null, first node will be selected.</param>
        public void UpdateTree(TreeNode selectedNode = null)
        {
            // Both the node map and the nodes are cleared, because the old node objects would
            // otherwise stay as keys in _treeRows.
            _treeRows.Clear();
            treeView.Nodes.Clear();

            treeView.BeginUpdate();

            TreeNode rootNode = null;

            // The root node shows the project name when one is set, otherwise a localized generic
            // document caption.
            if (_uidoc != null && _uidoc.Document != null && _uidoc.Document.ProjectInformation != null && !string.IsNullOrEmpty(_uidoc.Document.ProjectInformation.Name))
            {
                rootNode = treeView.Nodes.Add(_uidoc.Document.ProjectInformation.Name);
            }
            else
            {
                rootNode = treeView.Nodes.Add(Ac.Mui.Localization.GetString("globalCaptionDocument"));
            }


            if (SortTreeView)
            {
                try
                {
                    // If the sort string is rejected, the exception is ignored and nodes follow
                    // the view's existing order.
                    string dataViewSorting = BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetSortString4DataView(_groupFields);
                    _dataTable.DefaultView.Sort = dataViewSorting;
                }
                catch
                {

                }
            }

            // Iterating DefaultView applies the temporary sort, and DefaultView leaves out rows in
            // the Deleted state.
            foreach (DataRowView drv in _dataTable.DefaultView)
            {
                DataRow row = drv.Row;

                TreeNode parent = rootNode;
                // Descends one level per grouping field. A field missing from the table is
                // skipped, so that level is left out rather than failing.
                foreach (string field in _groupFields)
                {
                    if (!_dataTable.Columns.Contains(field))
                        continue;

                    object fieldValue = row[field];

                    TreeNode child = null;

                    // Finds an existing child by Equals on the stored value, which checks type as
                    // well as value, so 1 and "1" give separate nodes. DBNull values all equal
                    // each other and share one node.
                    foreach (TreeNode node in parent.Nodes)
                    {
						BidBrowserTreeViewTag nodeTag = node.Tag as BidBrowserTreeViewTag;
						if (fieldValue.Equals(nodeTag.FieldValue))
                        {
                            child = node;
                            break;
                        }
                    }

                    if (child == null)
                    {
                        // DBNull and empty strings both land here, because DBNull.ToString() is
                        // empty; such nodes get a localized placeholder caption.
                        if (fieldValue == null || string.IsNullOrEmpty(fieldValue.ToString()))
                        {
                            child = parent.Nodes.Add(TranslationUtilities.GetMessageText("globalCaptionEmptyPlus"));
                        }
                        else
                        {
                            child = parent.Nodes.Add(fieldValue.ToString());
                        }

                        // The tag keeps the field name and the raw value, which the lookup above
                        // and the row-filter code compare against.
                        child.Tag = new BidBrowserTreeViewTag(field, fieldValue);
                    }
                    parent = child;
                }

                // Each row is stored under the deepest node it reached. For grouping fields
                // [Level, Category], a row with L1 and Walls goes under root, then "L1", then
                // "Walls". With no grouping fields, rows go under the root.
                if (!_treeRows.ContainsKey(parent))
                {
                    _treeRows.Add(parent, new List<DataRow>());
                }
                _treeRows[parent].Add(row);
            }

            treeView.EndUpdate();
            rootNode.Expand();

            // Setting SelectedNode raises AfterSelect, so the grid is filled here; choosing the
            // root shows every row.
            if (selectedNode == null)
            {
                treeView.SelectedNode = rootNode;
            }
            else
            { 
                // Only the root's direct children are searched, by Name when both nodes have one
                // and otherwise by text. Nodes created above have no Name, so text decides. If
                // nothing matches, this method selects nothing.
                try
                {
                    foreach (TreeNode node in rootNode.Nodes)
                    {
                        if ((!string.IsNullOrEmpty(node.Name) && !string.IsNullOrEmpty(selectedNode.Name) && node.Name.Equals(selectedNode.Name))
                        || (string.IsNullOrEmpty(node.Name) && string.IsNullOrEmpty(selectedNode.Name) && node.ToString().Equals(selectedNode.ToString())))
                        {
                            treeView.SelectedNode = node;
                            break;
                        }
                    }
                }
                catch
                {
                    treeView.SelectedNode = rootNode;
                }
            }


            // Clears the temporary sort so later readers of the source view get its unsorted
            // order.
            if (SortTreeView)
            {
                _dataTable.DefaultView.Sort = "";
            }
        }

        private void miFilterBySelectedData_Click(object sender, EventArgs e)
        {
            // Copies the selection before filtering, because rebinding the grid clears
            // SelectedCells.
            selected = new List<DataGridViewCell>();
            foreach (DataGridViewCell item in dataGridView.SelectedCells)
            {
                selected.Add(item);
            }

            // Stores the filter as column-name and text pairs, so SetUiData can apply it again
            // after the grid is rebuilt.
            RowFilterGrid = GetDictionary(selected);
            FilterByCells(RowFilterGrid);


        }

        private List<KeyValue> GetDictionary(List<DataGridViewCell> cells)
        {
            // One entry per cell, duplicates kept; each value is turned into text.
            List<KeyValue> returnList = new List<KeyValue>();
            foreach (DataGridViewCell cell in cells)
            {
                returnList.Add(new KeyValue(cell.OwningColumn.Name, cell.Value.ToString()));
            }
            return returnList;
        }

        private void FilterByCells(List<DataGridViewCell> cells)
        {
            DataTable tmp = GetTmpTable();
            // For each row, a row is kept when every column that appears among the cells has at
            // least one matching cell. Selected cells Category=Walls, Category=Doors and Level=L1
            // keep rows whose Category is Walls or Doors and whose Level is L1.
            Dictionary<int, bool> matches = new Dictionary<int, bool>(cells.Count);

            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                matches.Clear();
                foreach (DataGridViewCell cell in cells)
                {
                    if (!matches.ContainsKey(cell.ColumnIndex))
                    {
                        matches.Add(cell.ColumnIndex, false);
                    }

                    // Values are compared with Equals on the raw objects, so type must match as
                    // well as value.
                    if (row.Cells[cell.ColumnIndex].Value.Equals(cell.Value))
                    {
                        matches[cell.ColumnIndex] = true;
                    }
                }

                bool show = true;

                foreach (bool match in matches.Values)
                {
                    if (!match)
                    {
                        show = false;
                        break;
                    }
                }
                // Every row currently shown has its pair removed from the map. Only rows that pass
                // the filter get a new pair, so afterwards the map holds only the rows shown.
                DataRow newRow = ((DataRowView)row.DataBoundItem).Row;
                DataRow originalRow = null;

                //izbrikuje se originalen red od datagridview i se dodava modificiran
                if (_newOldRows.ContainsKey(newRow))
                {
                    originalRow = _newOldRows[newRow];
                    _newOldRows.Remove(newRow);
                }
                else
                {
                    // A row with no map entry is treated as its own source row.
                    originalRow = newRow;
                }

                if (show)
                {
                    DataRow dr = tmp.NewRow();

                    foreach (DataColumn dataColumn in tmp.Columns)
                    {
                        dr[dataColumn.ColumnName] = newRow[dataColumn.ColumnName];
                    }

                    tmp.Rows.Add(dr);
                    _newOldRows.Add(dr, originalRow);
                }
            }

            // Binding the new table replaces the old one, whose rows are no longer in the map.
            ShowTmpTable(tmp);
        }

        /// <summary>
        /// Same matching as the cell-based overload, but columns are looked up by name and values
        /// compared as text. That lets saved pairs apply to a freshly rebuilt grid, where the
        /// number 3 and the text "3" both match "3".
        /// </summary>
        public void FilterByCells(List<KeyValue> filterData)
        {
            DataTable tmp = GetTmpTable();
            Dictionary<int, bool> matches = new Dictionary<int, bool>(filterData.Count);

            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                matches.Clear();
                foreach (KeyValue item in filterData)
                {
                    DataGridViewColumn column = dataGridView.Columns[item.Key];
                    if (!matches.ContainsKey(column.Index))
                    {
                        matches.Add(column.Index, false);
                    }

                    if (row.Cells[column.Index].Value.ToString() == item.Value)
                    {
                        matches[column.Index] = true;
                    }
                }

                bool show = true;

                foreach (bool match in matches.Values)
                {
                    if (!match)
                    {
                        show = false;
                        break;
                    }
                }
                DataRow newRow = ((DataRowView)row.DataBoundItem).Row;
                DataRow originalRow = null;

                //izbrikuje se originalen red od datagridview i se dodava modificiran
                if (_newOldRows.ContainsKey(newRow))
                {
                    originalRow = _newOldRows[newRow];
                    _newOldRows.Remove(newRow);
                }
                else
                {
                    originalRow = newRow;
                }

                if (show)
                {
                    DataRow dr = tmp.NewRow();

                    foreach (DataColumn dataColumn in tmp.Columns)
                    {
                        dr[dataColumn.ColumnName] = newRow[dataColumn.ColumnName];
                    }

                    tmp.Rows.Add(dr);
                    _newOldRows.Add(dr, originalRow);
                }
            }

            ShowTmpTable(tmp);
        }

        /// <summary>
        /// Keeps rows for which the predicate returns true. The DataRow behind each grid row must
        /// have a map entry. With a null predicate no row is copied and the grid ends up empty.
        /// </summary>
        public void FilterRows(ShowRow<object> showRow)
        {
            DataTable tmp = GetTmpTable();

            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                DataRow newRow = ((DataRowView)row.DataBoundItem).Row;
                DataRow originalRow = _newOldRows[newRow];
                _newOldRows.Remove(newRow);

                if (showRow != null)
                {
                    if (showRow.Invoke(newRow))
                    {
                        DataRow dr = tmp.NewRow();

                        foreach (DataColumn dataColumn in tmp.Columns)
                        {
                            dr[dataColumn.ColumnName] = newRow[dataColumn.ColumnName];
                        }

                        tmp.Rows.Add(dr);
                        _newOldRows.Add(dr, originalRow);
                    }
                }
            }

            ShowTmpTable(tmp);
        }

        /// <summary>Replace whole grid view with new data.
        /// </summary>
        private void ShowTmpTable(DataTable t)
        {
            // Uses up a single suppression request: skips this refresh and turns RefreshDataNeeded
            // back on for the next call.
            if (!RefreshDataNeeded)
            {
                RefreshDataNeeded = true;
                return;
            }

            // The old source is released before the new one is bound, so the grid regenerates its
            // columns from the new table.
            dataGridView.DataSource = null;

            GC.Collect();

            dataGridView.DataSource = t;

            // Grouping columns get a pale yellow background: fully opaque, red 255, green 255,
            // blue 128.
            foreach (string item in _groupFields)
            {
                if (!_dataTable.Columns.Contains(item))
                    continue;

                dataGridView.Columns[item].DefaultCellStyle.BackColor
                    = System.Drawing.Color.FromArgb(255, 255, 255, 128);
            }

            // The width handler writes into _columnsWidths, which the loop below enumerates. It is
            // detached so setting widths cannot change the dictionary during the loop.
            dataGridView.ColumnWidthChanged -= new DataGridViewColumnEventHandler(dataGridView_ColumnWidthChanged);
            foreach (string item in _columnsWidths.Keys)
            {
                if (!dataGridView.Columns.Contains(item))
                    continue;


                dataGridView.Columns[item].Width = _columnsWidths[item];
            }
            dataGridView.ColumnWidthChanged += new DataGridViewColumnEventHandler(dataGridView_ColumnWidthChanged);

            // Raised after every rebind, with the grid as sender.
            if (DataSourceChanged != null)
                DataSourceChanged(dataGridView, new EventArgs());
        }

        private DataTable GetTmpTable()
        {
            // Builds an empty table shaped like the grid: grouping columns first, read-only except
            // "globalCaptionParameterGroup", then the visible or all other columns. For grouping
            // [Level] and visible [Name, Level, Area], this gives Level (read-only), Name, Area.
            DataTable tmp = new DataTable();

            foreach (string item in _groupFields)
            {
                if (!_dataTable.Columns.Contains(item))
                    continue;

                if (item == "globalCaptionParameterGroup")
                {
                    tmp.Columns.Add(item, _dataTable.Columns[item].DataType).ReadOnly = false;
                }
                else
                {
                    tmp.Columns.Add(item, _dataTable.Columns[item].DataType).ReadOnly = true;
                }
            }

            if (_visibleColumns != null)
            {
                foreach (string item in _visibleColumns)
                {
                    if (!_dataTable.Columns.Contains(item) || _groupFields.Contains(item))
                        continue;

                    tmp.Columns.Add(item, _dataTable.Columns[item].DataType);
                }
            }
            else
            {
                foreach (DataColumn column in _dataTable.Columns)
                {
                    if (_groupFields.Contains(column.ColumnName))
                        continue;

                    tmp.Columns.Add(column.ColumnName, column.DataType);
                }
            }

            return tmp;
        }

        /// <summary>Refill grid view according to selected node.
        /// </summary>
        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Nodes tagged with TreeViewNodeCommands are handled by the hosting form when it
            // implements ITreeViewNodeCommandsProceeder; the form gets the grid by reference. Such
            // nodes never pass through the normal refill.
            TreeViewNodeCommands action = e.Node.Tag as TreeViewNodeCommands;

            if (action != null)
            {
                if (this.FindForm() is ITreeViewNodeCommandsProceeder proceeder)
                {
                    proceeder.AfterSelect(ref dataGridView, e.Node);
                }
            }
            else
            {
                // The map is emptied because every shown row is about to be replaced by a new copy
                // from ViewGridRows.
                _newOldRows.Clear();
                DataTable tmp = GetTmpTable();

                if (!DataSettingsStarted)
                {
                    // Skipped while SetData is restoring a path, so that restore does not rewrite
                    // the filter it is reading.
                    SetRowFilter(e.Node);
                    if(_resetRowFilterGrid)
                    {
                        RowFilterGrid = new List<KeyValue>();
                        _resetRowFilterGrid = false;
                    }
                }

                ViewGridRows(tmp, e.Node);

                ShowTmpTable(tmp);

                if (TreeAfterSelect != null)
                    TreeAfterSelect(sender, e);

                // AfterInsert is raised after each ordinary node refill, even when no row was
                // inserted.
                if (AfterInsert != null)
                {
                    AfterInsert(sender, e);
                }
            }
        }

		/// <summary>Recursive method to refill grid table.
		/// </summary>
		private void ViewGridRows(DataTable t, TreeNode node)
        {
            // Visits children first, then adds the node's own rows, so a node shows every row
            // grouped anywhere below it. Rows in the Deleted or Detached state are skipped.
            foreach (TreeNode child in node.Nodes)
            {
                ViewGridRows(t, child);
            }
            if (_treeRows.ContainsKey(node))
            {
                foreach (DataRow row in _treeRows[node])
                {
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                    {
                        DataRow dr = t.NewRow();
                        foreach (DataColumn dataColumn in t.Columns)
                        {
                            dr[dataColumn.ColumnName] = row[dataColumn.ColumnName];
                        }
                        _newOldRows.Add(dr, row);

                        t.Rows.Add(dr);
                    }
                }
            }
        }

        private void miDistinctValues_Click(object sender, EventArgs e)
        {
            IEnumerable<DataGridViewColumn> columns = null;
            // Only visible columns among the selection are used; each appears once.
            columns = (from cell in dataGridView.SelectedCells.Cast<DataGridViewCell>()
                       where cell.OwningColumn.Visible
                       select cell.OwningColumn).Distinct();

            DataTable tmp = new DataTable();
            Dictionary<string, string> columnHeaderCaptionDictionary = new Dictionary<string, string>();

            // One table column per chosen column, in grid order, with header captions kept for the
            // dialog.
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                if (columns.Contains(column))
                {
                    tmp.Columns.Add(column.Name, column.ValueType);
                    columnHeaderCaptionDictionary.Add(column.Name, column.HeaderText);
                }
            }

            foreach (DataGridViewColumn column in columns)
            {
                // Distinct, sorted, non-null values from visible rows, filled down from row 0.
                // Columns of different lengths share rows: with three Levels and five Categories
                // there are five rows, and Level is DBNull in the last two.
                List<object> list = (from row in dataGridView.Rows.Cast<DataGridViewRow>()
                                     where row.Visible && row.Cells[column.Index].Value != DBNull.Value
                                     orderby row.Cells[column.Index].Value
                                     select row.Cells[column.Index].Value).Distinct().ToList();
                int counter = 0;
                foreach (var ret in list)
                {
                    DataRow dr;
                    if (counter < tmp.Rows.Count)
                    {
                        dr = tmp.Rows[counter];
                    }
                    else
                    {
                        dr = tmp.NewRow();
                        tmp.Rows.Add(dr);
                    }
                    dr[column.Name] = ret;
                    counter++;
                }
            }

            DistinctValuesForm dis = new DistinctValuesForm(tmp, columnHeaderCaptionDictionary);
            dis.ShowDialog();

            if (dis.DialogResult == DialogResult.OK)
            {
                // For each value picked in the dialog, the first grid cell in that column with an
                // equal value stands for it. FilterByCells then keeps every row holding any of the
                // picked values.
                List<DataGridViewCell> selected = new List<DataGridViewCell>();
                foreach (DataGridViewCell cell in dis.SelectedCells)
                {
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        if (cell.Value.Equals(row.Cells[cell.OwningColumn.Name].Value))
                        {
                            selected.Add(row.Cells[cell.OwningColumn.Name]);
                            break;
                        }
                    }
                }
                RowFilterGrid = GetDictionary(selected);
                FilterByCells(selected);
            }
        }

        private void menuItemSearch_Click(object sender, EventArgs e)
        {
            InitializeSearchInSelectedColumn(dataGridView);
        }

        private void InitializeSearchInSelectedColumn(DataGridView currentDataGridView)
        {
            // Any exception during the search dialog or filtering is swallowed, leaving the grid
            // unchanged.
            try
            {
                FormGetValueComboBoxEPPx3 fgvcb = new FormGetValueComboBoxEPPx3(Ac.Mui.Localization.GetString("menuItemSearch"), typeof(string));

                DataTable dtSource = new DataTable();
                dtSource.Columns.Add("Key");
                dtSource.Columns.Add("Value");

                // Key and Value both hold the same localized text, and Search compares the chosen
                // text against these same strings.
                dtSource.Rows.Add((Ac.Mui.Localization.GetString("comboBoxItemSearchEquals")), (Ac.Mui.Localization.GetString("comboBoxItemSearchEquals")));
                dtSource.Rows.Add((Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotEqual")), (Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotEqual")));
                dtSource.Rows.Add((Ac.Mui.Localization.GetString("comboBoxItemSearchContains")), (Ac.Mui.Localization.GetString("comboBoxItemSearchContains")));
                dtSource.Rows.Add((Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotContain")), (Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotContain")));
                dtSource.Rows.Add((Ac.Mui.Localization.GetString("comboBoxItemSearchBeginsWith")), (Ac.Mui.Localization.GetString("comboBoxItemSearchBeginsWith")));
                dtSource.Rows.Add((Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotBeginWith")), (Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotBeginWith")));
                dtSource.Rows.Add((Ac.Mui.Localization.GetString("comboBoxItemSearchEndsWith")), (Ac.Mui.Localization.GetString("comboBoxItemSearchEndsWith")));
                dtSource.Rows.Add((Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotEndWith")), (Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotEndWith")));

                fgvcb.comboBoxValues.DataSource = dtSource.DefaultView;
                fgvcb.comboBoxValues.DisplayMember = "Value";
                fgvcb.comboBoxValues.ValueMember = "Key";
                fgvcb.comboBoxValues.SelectedValue = Ac.Mui.Localization.GetString("comboBoxItemSearchBeginsWith");
                fgvcb.Width = 250;
                fgvcb.FormBorderStyle = FormBorderStyle.FixedSingle;
                fgvcb.labelValue.Text = "Value";
                fgvcb.labelValueSelectComboBox.Text = Ac.Mui.Localization.GetString("labelSearchType");

                fgvcb.ShowDialog();

                // A cancelled dialog, or a value that is empty or only whitespace, ends the search
                // with no change.
                if (fgvcb.DialogResult == DialogResult.OK && !String.IsNullOrEmpty(fgvcb.ReturnValue.Trim()))
                {
                    string searchType = fgvcb.comboBoxValues.Text;
                    string searchValue = fgvcb.ReturnValue;

                    // Searches the column of the first selected cell.
                    List<DataGridViewRow> findRows = Search(searchType, searchValue, currentDataGridView);

                    if (findRows != null && findRows.Count > 0)
                    {
                        List<DataGridViewCell> selected = new List<DataGridViewCell>();
                        foreach (DataGridViewRow cell in findRows)
                        {
                            foreach (DataGridViewRow row in currentDataGridView.Rows)
                            {
                                // Each matching row is reduced to the first grid row with the same
                                // value in that column. Equal values map to one cell, and
                                // filtering then keeps every row holding it.
                                if (row.Cells[currentDataGridView.SelectedCells[0].OwningColumn.Name].Value.Equals(cell.Cells[currentDataGridView.SelectedCells[0].OwningColumn.Name].Value))
                                {
                                    selected.Add(row.Cells[currentDataGridView.SelectedCells[0].OwningColumn.Name]);
                                    break;
                                }
                            }
                        }
                        // The search result becomes an ordinary grid-cell filter, so SetUiData and
                        // "Remove All Filters" treat it like any other.
                        RowFilterGrid = GetDictionary(selected);
                        FilterByCells(selected);
                    }
                    else
                    {
                        MessageBoxUtilities.ShowMessage("messageSearchYieldedNoResults", MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Every branch checks only visible rows with a non-null value in the first selected cell's
        /// column, comparing that value's text. Equals and Contains compare ordinally and
        /// case-sensitively; StartsWith and EndsWith use the current culture. The negated options
        /// also exclude empty cells. An unknown option or an exception returns null.
        /// </summary>
        private List<DataGridViewRow> Search(string searchType, string searchValue, DataGridView searchDatagridView)
        {
            List<DataGridViewRow> findedRows = null;
            try
            {
                if (searchType.Equals(Ac.Mui.Localization.GetString("comboBoxItemSearchEquals")))
                {
                    IEnumerable<DataGridViewRow> list = from row in searchDatagridView.Rows.Cast<DataGridViewRow>()
                                                        where (row.Visible && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != DBNull.Value
                                                            && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != null &&
                                                             row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value.ToString().Equals(searchValue))
                                                        select row;
                    findedRows = list.ToList();
                    return findedRows;
                }
                else if (searchType.Equals(Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotEqual")))
                {
                    IEnumerable<DataGridViewRow> list = from row in searchDatagridView.Rows.Cast<DataGridViewRow>()
                                                        where (row.Visible && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != DBNull.Value
                                                            && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != null &&
                                                             !row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value.ToString().Equals(searchValue))
                                                        select row;
                    findedRows = list.ToList();
                    return findedRows;
                }
                else if (searchType.Equals(Ac.Mui.Localization.GetString("comboBoxItemSearchContains")))
                {
                    IEnumerable<DataGridViewRow> list = from row in searchDatagridView.Rows.Cast<DataGridViewRow>()
                                                        where (row.Visible && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != DBNull.Value
                                                            && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != null &&
                                                             row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value.ToString().Contains(searchValue))
                                                        select row;
                    findedRows = list.ToList();
                    return findedRows;
                }
                else if (searchType.Equals(Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotContain")))
                {
                    IEnumerable<DataGridViewRow> list = from row in searchDatagridView.Rows.Cast<DataGridViewRow>()
                                                        where (row.Visible && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != DBNull.Value
                                                            && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != null &&
                                                             !row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value.ToString().Contains(searchValue))
                                                        select row;
                    findedRows = list.ToList();
                    return findedRows;
                }
                else if (searchType.Equals(Ac.Mui.Localization.GetString("comboBoxItemSearchBeginsWith")))
                {
                    IEnumerable<DataGridViewRow> list = from row in searchDatagridView.Rows.Cast<DataGridViewRow>()
                                                        where (row.Visible && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != DBNull.Value
                                                            && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != null &&
                                                             row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value.ToString().StartsWith(searchValue))
                                                        select row;
                    findedRows = list.ToList();
                    return findedRows;
                }
                else if (searchType.Equals(Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotBeginWith")))
                {
                    IEnumerable<DataGridViewRow> list = from row in searchDatagridView.Rows.Cast<DataGridViewRow>()
                                                        where (row.Visible && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != DBNull.Value
                                                            && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != null &&
                                                             !row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value.ToString().StartsWith(searchValue))
                                                        select row;
                    findedRows = list.ToList();
                    return findedRows;
                }
                else if (searchType.Equals(Ac.Mui.Localization.GetString("comboBoxItemSearchEndsWith")))
                {
                    IEnumerable<DataGridViewRow> list = from row in searchDatagridView.Rows.Cast<DataGridViewRow>()
                                                        where (row.Visible && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != DBNull.Value
                                                            && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != null &&
                                                             row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value.ToString().EndsWith(searchValue))
                                                        select row;
                    findedRows = list.ToList();
                    return findedRows;
                }
                else if (searchType.Equals(Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotEndWith")))
                {
                    IEnumerable<DataGridViewRow> list = from row in searchDatagridView.Rows.Cast<DataGridViewRow>()
                                                        where (row.Visible && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != DBNull.Value
                                                            && row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value != null &&
                                                             !row.Cells[searchDatagridView.SelectedCells[0].ColumnIndex].Value.ToString().EndsWith(searchValue))
                                                        select row;
                    findedRows = list.ToList();
                    return findedRows;
                }
                else
                {
                    findedRows = null;
                    return findedRows;
                }
            }
            catch
            {
                findedRows = null;
                return findedRows;
            }
        }

        /// <summary>
        /// Handling this event stops the grid from showing its default error dialog for values it
        /// cannot convert or display.
        /// </summary>
        private void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            //surpress
        }

        private void dataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // A negative row index means a header changed, which has no data row behind it.
            if (e.RowIndex < 0)
                return;

            // Copies every column of the edited shown row into its mapped source row. Columns that
            // fail to copy are skipped one at a time. Edits to unmapped rows stay in the temporary
            // table only.
            DataRow changed = ((DataRowView)dataGridView.Rows[e.RowIndex].DataBoundItem).Row;
            if (_newOldRows.ContainsKey(changed))
            {
                DataRow original = _newOldRows[changed];
                foreach (DataColumn column in changed.Table.Columns)
                {
                    try
                    {
                        original[column.ColumnName] = changed[column.ColumnName];

                    }
                    catch
                    {
                    }
                }
            }


        }


        private void cmGrid_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Hiding is re-applied each time the menu opens, so setting a flag takes effect on the
            // next opening.
            if (hideCopyRow)
            {
                menuItemCopyDataRow.Visible = false;
            }
            if (hideInserRow)
            {
                menuItemInsertNewDataRow.Visible = false;
            }
            if(hideSearch && menuItemSearch != null)
            {
                menuItemSearch.Visible = false;
            }
            if (hideLastSeparator)
            {
                try
                {
                    // The separator is removed for good and the flag cleared, so it is not removed
                    // again on later openings.
                    int index = GuiControlUtils.GetLastMenuSeparatorIndex(cmGrid.Items);
                    cmGrid.Items.RemoveAt(index);
                    hideLastSeparator = false;
                }
                catch
                { }
            }

            // Change Value needs exactly one selected column that is not read-only and no
            // read-only selected cell. Select Column and Search need exactly one column. Delete
            // needs whole rows selected.
            List<DataGridViewColumn> cSelected = GetSelectedColumns();

            menuItemChangeValue.Enabled = false;
            menuItemSelectColumn.Enabled = false;
            if(menuItemSearch != null)
                menuItemSearch.Enabled = false;

            if (cSelected.Count == 1)
            {
                menuItemSelectColumn.Enabled = true;
                if (menuItemSearch != null)
                {
                    menuItemSearch.Enabled = true;
                }

                if (!cSelected[0].ReadOnly)
                {
                    menuItemChangeValue.Enabled = true;
                }
            }

            if (dataGridView.SelectedRows.Count == 0)
            {
                menuItemDeleteRows.Enabled = false;
            }
            else
            {
                menuItemDeleteRows.Enabled = true;
            }

            foreach (DataGridViewCell item in dataGridView.SelectedCells)
            {
                if (item.ReadOnly)
                {
                    menuItemChangeValue.Enabled = false;
                    break;
                }
            }

            // Search is also disabled when any selected cell is not a text box cell holding
            // strings.
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                if (cell.ValueType != typeof(System.String) || !(cell is DataGridViewTextBoxCell))
                {
                    menuItemSearch.Enabled = false;
                    break;
                }
            }
        }

        protected virtual void miChangeValue_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedCells.Count > 0)
            {
                // The discipline path applies when the grid has the AGAElementHid column and the
                // selected column is named like the Revit view-discipline parameter label. A
                // first-cell value that does not parse as ViewDiscipline does nothing.
                if (dataGridView.Columns.Contains("AGAElementHid") && dataGridView.SelectedCells[0].OwningColumn.Name == GetDisciplineParameterName())
                {
                    string dValue = dataGridView.SelectedCells[0].Value.ToString();

                    ViewDiscipline vDiscipline = ViewDiscipline.Architectural;

                    if (Enum.TryParse(dValue, out vDiscipline))
                    {
                        InvokeChangeValueForDiscipline(vDiscipline);
                    }
                }
                else
                {
                    // The dialog is seeded from the first selected cell, but the result goes to
                    // every selected cell that is not read-only.
                    FormGetValue fgv = new FormGetValue(Ac.Mui.Localization.GetString("menuItemChangeValue"), dataGridView.SelectedCells[0]);
                    fgv.ShowDialog();
                    if (fgv.DialogResult == DialogResult.OK)
                    {
                        string columnStringSort = "";
                        List<Tuple<DataRow, string>> r4d = new List<Tuple<DataRow, string>>();
                        // The before and after BidBrowserModify2 calls wrap the writes, passing
                        // along the sort string and the r4d list produced by the first call.
                        BidBrowserModify2.IfColumnSortedBeforeChange(dataGridView, out columnStringSort, out r4d);


                        foreach (DataGridViewCell item in dataGridView.SelectedCells)
                        {
                            if (!item.ReadOnly)
                            {
                                // Each write raises CellValueChanged, which copies the row back
                                // into its source row through the map.
                                item.Value = fgv.ReturnValue;
                            }
                        }

                        BidBrowserModify2.IfColumnSortedAfterChange(dataGridView, columnStringSort, r4d);
                        buttonExportToExcel.Focus();
                    }
                }
            }
            
        }

        internal void InvokeChangeValueForDiscipline(ViewDiscipline initialDiscipline)
        {
            // Shows a dropdown-only dialog of disciplines. The chosen item's Value text is parsed
            // back into a ViewDiscipline and its name written to every selected cell that is not
            // read-only.
            FormGetValueComboBoxEPPx3 fgv = new FormGetValueComboBoxEPPx3(Ac.Mui.Localization.GetString("menuItemChangeValue"), typeof(string));

            DataTable dtSource = new DataTable();
            dtSource.Columns.Add("Key");
            dtSource.Columns.Add("Value");

            // Key holds the number paired with each discipline and Value the discipline; both
            // columns were added without a type and so hold strings.
            dtSource.Rows.Add(1, ViewDiscipline.Architectural);
            dtSource.Rows.Add(4095, ViewDiscipline.Coordination);
            dtSource.Rows.Add(8, ViewDiscipline.Electrical);
            dtSource.Rows.Add(4, ViewDiscipline.Mechanical);
            dtSource.Rows.Add(16, ViewDiscipline.Plumbing);
            dtSource.Rows.Add(2, ViewDiscipline.Structural);
            fgv.comboBoxValues.DataSource = dtSource.DefaultView;
            fgv.comboBoxValues.DisplayMember = "Value";
            fgv.comboBoxValues.ValueMember = "Key";

            if (initialDiscipline == ViewDiscipline.Architectural)
            {
                fgv.comboBoxValues.SelectedValue = 1;
            }
            else
            {
                fgv.comboBoxValues.SelectedValue = (int)initialDiscipline;
            }


            fgv.Width = 250;
            fgv.FormBorderStyle = FormBorderStyle.FixedSingle;
            fgv.labelValue.Text = "Value";
            fgv.labelValueSelectComboBox.Text = "";

            // The free-text input is hidden and the height reduced, so only the dropdown is left.
            fgv.labelValue.Visible = false;
            fgv.tbValue.Visible = false;
            fgv.checkBoxValue.Visible = false;

            fgv.Height = 123;
            fgv.ShowDialog();

            if (fgv.DialogResult == DialogResult.OK)
            {
                Autodesk.Revit.DB.ViewDiscipline newDiscipline;

                DataRow selected = (fgv.comboBoxValues.SelectedItem as DataRowView).Row;
                if (selected != null)
                {
                    string selectedValue = selected["Value"].ToString();

                    if (Enum.TryParse(selectedValue, out newDiscipline))
                    {
                        string columnStringSort = "";
                        List<Tuple<DataRow, string>> r4d = new List<Tuple<DataRow, string>>();
                        BidBrowserModify2.IfColumnSortedBeforeChange(dataGridView, out columnStringSort, out r4d);
                        foreach (DataGridViewCell item in dataGridView.SelectedCells)
                        {
                            if (!item.ReadOnly)
                            {
                                item.Value = Enum.GetName(typeof(ViewDiscipline), newDiscipline);
                            }
                        }

                        BidBrowserModify2.IfColumnSortedAfterChange(dataGridView, columnStringSort, r4d);
                    }
                }
            }
        }

        internal string GetDisciplineParameterName()
        {
            // Gets the parameter label from Revit's labels; if that call throws, the empty result
            // makes the name check in miChangeValue_Click fail and the generic path run.
            string name = String.Empty;
            try
            {
                name = LabelUtils.GetLabelFor(BuiltInParameter.VIEW_DISCIPLINE);

            }
            catch
            { }
            return name;
        }

        /// <summary>Delete rows from grid view.
        /// Proceeder for RowDeleted event is responsible 
        /// to remove the rows from the source data table.
        /// </summary>
        private void miDeleteRows_Click(object sender, EventArgs e)
        {
            // Works only on whole selected rows; cell-only selections do nothing.
            if (dataGridView.SelectedRows.Count > 0)
            {
                try
                {
                    if (BeforeDelete != null)
                        BeforeDelete(sender, e);

                    List<DataRow> DataTableRowForDelate = new List<DataRow>(dataGridView.SelectedRows.Count);
                    ElementSet _elementSetForDelete = new ElementSet();
                    foreach (DataGridViewRow row in dataGridView.SelectedRows)
                    {
                        // The shown rows are collected first; their source rows are reached
                        // through the map below.
                        DataTableRowForDelate.Add(((DataRowView)row.DataBoundItem).Row);

                        // Revit elements are collected only when RowDeleted has a subscriber. The
                        // AGAElementHid cell may hold an Element or an ElementInfoCS, and the
                        // latter's Element is used.
                        if (RowDeleted != null)
                        {

                            if (row.DataGridView.Columns.Contains("AGAElementHid"))
                            {
                                if (row.Cells["AGAElementHid"].Value is Element)
                                {
                                    Element el = row.Cells["AGAElementHid"].Value as Element;
                                    if (e != null)
                                    {
                                        try
                                        {
                                            _elementSetForDelete.Insert(el);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }

                                if (row.Cells["AGAElementHid"].Value is ElementInfoCS)
                                {
                                    ElementInfoCS elementInfo = row.Cells["AGAElementHid"].Value as ElementInfoCS;
                                    if (elementInfo != null && elementInfo.Element != null)
                                    {
                                        try
                                        {
                                            _elementSetForDelete.Insert(elementInfo.Element);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                        }
                    }

                    DataTable dataTableForDelate = (DataTable)dataGridView.DataSource;

                    // A marquee progress window is shown while rows are removed and is hidden on
                    // both the normal and the failure path.
                    Progress.Show(Ac.Mui.Localization.GetString("messageBoxCaptionDeletingElements"), true);
                    Progress.ProgressMargue();

                    int maxNumOfrow = DataTableRowForDelate.Count;
                    int oldNum = DataTableRowForDelate.Count;
                    for (int i = 0; i < DataTableRowForDelate.Count; i++)
                    {
                        Progress.SetComment(string.Format(Ac.Mui.Localization.GetString("messageDeletingElement"), maxNumOfrow.ToString(), oldNum));
                        // A shown row with no map entry throws here; the catch hides progress and
                        // raises AfterDelete without rebuilding the tree.
                        DataRow original = _newOldRows[DataTableRowForDelate[i]];
                        _newOldRows.Remove(DataTableRowForDelate[i]);
                        // Both the source row and the shown row are deleted. The source row's
                        // deleted state keeps it out of later tree builds and out of ViewGridRows.
                        original.Delete();
                        DataTableRowForDelate[i].Delete();

                        // Fires only after the last row; the count of rows is taken before the
                        // loop.
                        if (maxNumOfrow - 1 == i && AfterDelete != null)
                        {
                            if (AfterDelete != null)
                                AfterDelete(sender, e);
                        }
                    }

                    if (RowDeleted != null)
                    {
                        // Element deletion in the Revit document also depends only on RowDeleted
                        // having a subscriber.
                        DeleteElements(_elementSetForDelete);
                    }

                    Progress.Hide();

                    // Rebuilds the tree without the deleted rows and selects the root, so the grid
                    // shows all remaining rows.
                    UpdateTree();
                }

                catch (Exception)
                {
                    Progress.Hide();
                    if (AfterDelete != null)
                        AfterDelete(sender, e);
                    return;
                }
            }
        }

        private void DeleteElements(ElementSet elementSetForDelete)
        {
            // Nothing is sent to the document when the set is empty or no application is stored;
            // failures are swallowed.
            try
            {
                if (elementSetForDelete != null && elementSetForDelete.Size > 0 && _uiApp != null)
                {
                    BelveTra.ElementUtils.DocumentUtils.DeleteElement(_uiApp.ActiveUIDocument.Document, elementSetForDelete);
                }
            }
            catch
            {
            }
        }

        #endregion

        private void BidBrowser_Load(object sender, EventArgs e)
        {
            try
            {
                // When the grid is shorter than the tree, the difference is added to the grouping
                // button's bottom margin. A tree of 330 and a grid of 300 give a bottom margin of
                // 30.
                if (this.dataGridView.Height != this.treeView.Height)
                {
                    if(this.dataGridView.Height < this.treeView.Height)
                    {
                        buttonConfigureGrouping.Margin = new Padding(buttonConfigureGrouping.Margin.Left, buttonConfigureGrouping.Margin.Top, buttonConfigureGrouping.Margin.Right, this.treeView.Height - this.dataGridView.Height);
                    }
                }
            }
            catch
            { }
        }

        private void dataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // Remembers widths by column name, so ShowTmpTable can apply them again after each
            // rebind creates new columns.
            _columnsWidths[e.Column.Name] = e.Column.Width;
        }

        public void SetDataTable(DataTable dataTable)
        {
            // Only replaces the table reference; the tree is not rebuilt.
            _dataTable = dataTable;
        }

        /// <summary>
        /// Snapshot of Sort taken by CollectUiData and emptied by SetUiData.
        /// </summary>
        private List<string> _sortTmp = new List<string>();
        /// <summary>
        /// Set by the grid's Sorted event; the header-click handler acts only while it is set, then
        /// clears it.
        /// </summary>
        private bool sorted = false;
        public List<KeyValue> _rowFilterTmp = new List<KeyValue>();
        /// <summary>
        /// When set, the next ordinary node selection clears RowFilterGrid and then clears this
        /// flag.
        /// </summary>
        public bool _resetRowFilterGrid = false;

        private void miSort_Click(object sender, EventArgs e)
        {
            // The sort controller builds its filter pair from the grid's current columns,
            // independent of the grouping filter.
            BidBrowserSortControler sortControler = new BidBrowserSortControler(dataGridView);

            ElementFilter filter = null;
            ElementFilterSelected filterSelected = null;
            
            sortControler.GetFilter(out filter, out filterSelected);

            try
            {
                // The current cell is saved before the dialog, because sorting rebinds the grid.
                ColumnIndex = dataGridView.SelectedCells[0].ColumnIndex;
                RowIndex = dataGridView.SelectedCells[0].RowIndex;
            }
            catch
            {
                ColumnIndex = -1;
                RowIndex = -1;
            }


            FormConfgirueFilterModify2 f = new FormConfgirueFilterModify2(filter, filterSelected, Ac.Mui.Localization.GetString("message052"));
            f.ShowDialog();

            if (f.DialogResult == DialogResult.OK)
            {
                try
                {
                    // The fields picked in the dialog, in order, become the sort keys.
                    List<string> fields = filter.DeserializeSelected().Fields;
                    SortDataGridView(fields);

                    if (ColumnIndex >= 0 && RowIndex >= 0)
                    {
                        try
                        {
                            dataGridView.CurrentCell = dataGridView.Rows[RowIndex].Cells[ColumnIndex];
                        }
                        catch
                        {

                        }
                    }

                }
                catch (Exception)
                { }

            }

            // Saved indexes are cleared whatever the dialog result.
            ColumnIndex = -1;
            RowIndex = -1;
        }

        public void SortDataGridView(List<string> fields)
        {
            try
            {
                DataTable currentDataTable = this.dataGridView.DataSource as DataTable;

                // Keeps the old pairs so each reordered copy can be linked to the source row its
                // predecessor pointed to.
                Dictionary<DataRow, DataRow> oldRows = new Dictionary<DataRow, DataRow>(_newOldRows);
                _newOldRows.Clear();

                if (currentDataTable != null)
                {
                    DataTable tmp = GetTmpTable();

                    // Default path: sorts the bound table's view, copies rows in view order into a
                    // new table, and maps each copy to its source row. A row missing from the old
                    // map maps to itself. Sort is updated only on this path.
                    if (SortDataEvent == null)
                    {
                        DataView view = currentDataTable.DefaultView;
                        view.Sort = BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetSortString4DataView(fields);
                        Sort = fields;

                        foreach (DataRowView row in view)
                        {
                            DataRow dr = tmp.NewRow();
                            foreach (DataColumn dataColumn in currentDataTable.Columns)
                            {
                                if (tmp.Columns.Contains(dataColumn.ColumnName))
                                {
                                    dr[dataColumn.ColumnName] = row[dataColumn.ColumnName];
                                }
                            }
                            tmp.Rows.Add(dr);
                            _newOldRows.Add(dr, oldRows.ContainsKey(row.Row) ? oldRows[row.Row] : row.Row);
                        }
                    }
                    else
                    {
                        // A handler receives the bound table, the empty temporary table, the
                        // fields and the cleared map, and must fill the table and the map before
                        // it is bound.
                        BidBrowserSortDataEventArgs e = new BidBrowserSortDataEventArgs(currentDataTable, tmp, fields, _newOldRows);
                        SortDataEvent(this, e);
                    }

                    ShowTmpTable(tmp);
                }
            }
            catch (Exception)
            {
                // Any failure leaves the recorded sort empty; the grid keeps whatever was last
                // bound.
                Sort = new List<string>();
            }
        }

        public void SetData()
        {
            // Runs once until DataSettingsStarted is cleared again by SetUiData or a tree click.
            if (DataSettingsStarted)
                return;

            DataSettingsStarted = true;


            if (treeView.Nodes == null)
                return;

            // The tree must have exactly one root, as built by UpdateTree.
            if (treeView.Nodes.Count != 1)
                return;

            bool eExpand = false;
            int v = 0;
            ExpandNodes(treeView.Nodes[0], ref v, ref eExpand);


            // When the saved path cannot be fully matched, the tree filter is discarded and the
            // root is selected, showing all rows.
            if (!eExpand)
            {
                try
                {
                    RowFilter = new List<KeyValue>();
                    treeView.SelectedNode = treeView.Nodes[0];
                    treeView.Focus();
                }
                catch
                { }


            }


        }

        private void ExpandNodes(TreeNode node, ref int index, ref bool allNodesFound)
        {
            // Once every RowFilter entry has been matched, the node reached is selected, which
            // refills the grid for it.
            if (RowFilter.Count <= index)
            {
                treeView.SelectedNode = node;
                treeView.Focus();

                return;
            }

            bool ee = false;
            foreach (TreeNode nd in node.Nodes)
            {
                // Children are matched by displayed text against the entry value at the current
                // depth. For entries L1 then Walls, root leads to "L1" and then to "Walls", which
                // is selected.
                if (nd.Text == RowFilter[index].Value)
                {
                    nd.Expand();
                    index++;
                    allNodesFound = true;
                    ee = true;
                    ExpandNodes(nd, ref index, ref allNodesFound);
                    break;
                }
            }


            // A level succeeds only if it found a match and every deeper level did too; otherwise
            // the flag goes false and stays false all the way back to SetData.
            if (ee && allNodesFound)
            {
                return;
            }

            allNodesFound = false;
        }

        private void SetRowFilter(TreeNode node)
        {
            // The hosting form decides the row filter when it implements IBidBrowserForm;
            // otherwise the filter is cleared.
            if(this.FindForm() is IBidBrowserForm iBidBrowserForm)
            {
                iBidBrowserForm.SetRowFilter(node);
            }
            else
            {
                RowFilter.Clear();
            }
        }

        private void SetRowFilter(TreeNode node, ref List<BidBrowserTreeViewTag> fields)
        {
            // Collects node tags from the given node up to, but not including, the root, deepest
            // first.
            if (node.Parent == null)
                return;

            fields.Add(node.Tag as BidBrowserTreeViewTag);

            SetRowFilter(node.Parent, ref fields);
        }

        #region Revit.Extentions.BelveTra

        private void dataGridView_Sorted(object sender, EventArgs e)
        {
            // Also saves the current cell so the header-click handler can restore it after any
            // custom re-sort.
            sorted = true;

            try
            {
                ColumnIndex = dataGridView.SelectedCells[0].ColumnIndex;
                RowIndex = dataGridView.SelectedCells[0].RowIndex;
            }
            catch (Exception)
            {
                ColumnIndex = -1;
                RowIndex = -1;
            }
        }

        private void dataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (sorted)
            {
                // A header sort replaces the recorded sort with that single column.
                Sort = new List<string>();

                try
                {
                    Sort.Add(dataGridView.Columns[e.ColumnIndex].Name);

                    // Without a handler the grid's own sort stays in place; the same DataRows
                    // remain bound, so the map stays valid. With a handler the table is rebuilt
                    // through it and bound again.
                    if (SortDataEvent != null)
                    {
                        DataTable currentDataTable = this.dataGridView.DataSource as DataTable;

                        _newOldRows.Clear();

                        if (currentDataTable != null)
                        {
                            DataTable tmp = GetTmpTable();
                            BidBrowserSortDataEventArgs sortArgs = new BidBrowserSortDataEventArgs(currentDataTable, tmp, Sort, _newOldRows);


                            SortDataEvent(this, sortArgs);

                            ShowTmpTable(sortArgs.Temporary);
                        }
                    }

                    SetCurrentCell();
                }
                catch (Exception)
                {
                }

                ColumnIndex = -1;
                RowIndex = -1;
                // Saved indexes are cleared after the attempt, whether or not it succeeded.
                GC.Collect();

                sorted = false;
            }

        }

        /// <summary>
        /// Restores the current cell in grid after sort if needed.
        /// </summary>
        private void SetCurrentCell()
        {
            // The finally block clears the saved indexes even when the position is out of range
            // and the assignment fails.
            if (ColumnIndex >= 0 && RowIndex >= 0)
            {
                try
                {
                    try
                    {
                        dataGridView.CurrentCell = dataGridView.Rows[RowIndex].Cells[ColumnIndex];
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    RowIndex = -1;
                    ColumnIndex = -1;
                }
            }
        }

        #endregion

        private void treeView_MouseClick(object sender, MouseEventArgs e)
        {
            // A user click on the tree ends the restore mode and marks the grid-cell filter to be
            // cleared on the next selection.
            DataSettingsStarted = false;
            _resetRowFilterGrid = true;
        }

        /// <summary>For external use to get the exact data for in some node.
        /// </summary>
        public DataTable GetNodeData(TreeNode node)
        {
            // Builds the node's rows as a new table without binding it; ViewGridRows also records
            // the new rows in _newOldRows.
            DataTable tmp = GetTmpTable();

            ViewGridRows(tmp, node);
            return tmp;
        }

        private void menuItemCopyDataRow_Click(object sender, EventArgs e)
        {
            try
            {
                DataTable currentDataTable = this.dataGridView.DataSource as DataTable;

                if (currentDataTable != null)
                {
                    DataGridViewRow selectedRow = null;

                    // Needs one whole selected row, or any selected cell when the grid has a
                    // single row; otherwise a message asks for one row.
                    if (dataGridView.SelectedRows.Count == 1)
                    {
                        selectedRow = dataGridView.SelectedRows[0];
                    }
                    else if (dataGridView.Rows.Count == 1 && dataGridView.SelectedCells.Count > 0)
                    {
                        selectedRow = dataGridView.SelectedCells[0].OwningRow;
                    }

                    if (selectedRow == null)
                    {
                        System.Windows.Forms.MessageBox.Show(Ac.Mui.Localization.GetString("messagePleaseSelectOnlyOneRow"), Ac.Mui.Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    TreeNode selectedNode = treeView.SelectedNode;

                    // The copy is a new source-table row filled from the grid row by column
                    // position.
                    DataRow dr = _dataTable.NewRow();

                    dr = CloneWithValues(selectedRow, dr);

                    // When the grid shows as many rows as the source table, the copy goes right
                    // after the selected index. Otherwise the source row with the same guid is
                    // found and the copy goes after it. Without a guid column the copy is not
                    // inserted.
                    if (dataGridView.Rows.Count == _dataTable.Rows.Count)
                    {
                        _dataTable.Rows.InsertAt(dr, selectedRow.Index + 1);
                    }
                    else
                    {
                        int indx = selectedRow.Index;

                        if (_dataTable.Columns.Contains("guid"))
                        {
                            for (int i = 0; i < _dataTable.Rows.Count; i++)
                            {
                                if (_dataTable.Rows[i]["guid"].ToString().Equals(selectedRow.Cells["guid"].Value.ToString()))
                                {
                                    indx = i + 1;
                                    break;
                                }
                            }

                            _dataTable.Rows.InsertAt(dr, indx);
                        }
                    }

                    // A non-root node is reselected after the rebuild; from the root, the tree is
                    // rebuilt and the root selected.
                    if (selectedNode.Parent != null)
                    {
                        UpdateTree(selectedNode);
                    }
                    else
                    {
                        UpdateTree();
                    }

                    
                }
            }
            catch
            {
            }
        }

        private DataRow CloneWithValues(DataGridViewRow rowFrom, DataRow rowTo)
        {
            // Copies grid cells into the target row by position; a column named guid, in any case,
            // gets a fresh Guid so the copy is distinct from its source.
            for (int i = 0; i < rowFrom.Cells.Count; i++)
            {
                if (rowFrom.Cells[i].OwningColumn.Name.ToLower().Equals("guid"))
                {
                    rowTo[i] = Guid.NewGuid().ToString();
                }
                else
                {
                    rowTo[i] = rowFrom.Cells[i].Value;
                }
            }

            return rowTo;
        }

        private void menuItemInsertNewDataRow_Click(object sender, EventArgs e)
        {
            // Adding a row is left entirely to subscribers.
            if (InsertNewDataRow != null)
                InsertNewDataRow(sender, e);
        }

        /// <summary>
        /// Empty handlers that the designer wires to the grid, for derived classes to override.
        /// </summary>
        protected virtual void dataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        protected virtual void dataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
        }

        protected virtual void dataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
        }
    }
}
