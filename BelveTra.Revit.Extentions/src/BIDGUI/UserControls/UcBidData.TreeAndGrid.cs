/*
 * Part of the UcBidData user control that drives its tree-and-grid view. Selecting a tree node
 * copies the live source rows stored in _treeRows for that node and all its descendants into a
 * fresh DataTable shaped by GetTmpTable, binds that table to the grid, then localizes headers and
 * colors cells by parameter kind. Every copied row is mapped back to its source row in
 * _newOldRows. The button handlers first defer to any externally assigned handler; several
 * otherwise run a built-in flow that rebuilds data through BidDataHolder and ends in UpdateTree.
 * Flags on FilterAndSortControl, reset by tree clicks, decide whether the next selection
 * re-applies the node's row filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.Utilities;
using BelveTra.Common;
using BelveTra.Revit.Extentions.BID;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.BIDGUI.CommandsController;
using BelveTra.Revit.Extentions.BIDGUI.UpdateTriggers;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormMultiConfiguration;
using System.ComponentModel.Design;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.BIDGUI.ElementViewController;
using BelveTra.Revit.Extentions.BIDGUI.Forms;
using BelveTra.Revit.Extentions.BIDGUI.Utils;
using System.Data;
using BelveTra.Repository;

using SelectElementsForm = BelveTra.Revit.Extentions.Common.Controls.SelectElementsForm;
using GlobalColorValues = BelveTra.Revit.WPFStyles.GlobalColorValues;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    public partial class UcBidData : UserControl
    {
        #region Methods

        /// <summary>
        /// Builds the command infrastructure in a fixed order: menus and executors, then commands,
        /// then context-menu items, then the element view control, and only then the menu-strip
        /// items. The strip items are generated from the context-menu items, so both surfaces show
        /// the same commands. Passing null selects the element-oriented controller; any other
        /// controller is used as given.
        /// </summary>
        public virtual void InitializeCommandsManager(BidDataCommandsController predefinedCommandsController)
        {
            if (predefinedCommandsController == null)
            {
                CommandsController = new BidDataCommandsController_Elements(this);
            }
            else
            {
                CommandsController = predefinedCommandsController;
            }
            // The placeholder and context menu must exist before commands are registered and items
            // are created, because the later steps fill these containers.
            CommandsController.CreateSideMenuPlaceHolder();
            CommandsController.CreateContextMenu();
            CommandsController.RegisterExecutors(new List<CommandExecutor>(new CommandExecutor[] { new ToolStripMenuItemCommandExecutor() }));
            CommandsController.AddCommandsToCommandManager();
            CommandsController.CreateContextMenuItems();

            // The element view controller is created after the context-menu items but before they
            // are tied to command UI instances and ordered. The strip order used below is the
            // variant that includes element-view commands.
            _elementViewControl = new ElementViewControl(this, "AGAElementHid", _docHolder);
            _elementViewControl.InitializeConroller();

            CommandsController.AssignMenuStripItemInstancesToCommandUiInstances();
            // Inserts context-menu items in the configured order for the main element commands;
            // CreateMenuStripItemsFromContexMenuItems then copies them into strip items, so this
            // ordering step has to come first.
            CommandsController.InsertToolStripItemsToContextMenu(CommandsController.contextMenuStrip, GlobalConstants.GetMainElementContextMenuCommandsOrder(true));
            CommandsController.CreateMenuStripItemsFromContexMenuItems();
            CommandsController.AssignMenuStripInstancesToCommandUiInstances();
            CommandsController.InsertMenuStripItemsToMenuStripControl(GlobalConstants.GetMainElementCommandsOrderWithElementViewControl());
            // Runs last, once every item exists, so hiding applies to both the context menu and
            // the menu strip.
            CommandsController.HideCommands();
        }

        /// <summary>
        /// Any exception is discarded. If the constructor throws, _dynamicSectionBoxCreator keeps
        /// its previous value. If only CreateDynamicSectionBoxControl throws, the field holds a
        /// creator that has no control.
        /// </summary>
        public void InitializeDynamicSectionBox(string modellesDomainName = "", bool setSectionBoxOnRowSelection = false)
        {
            try
            {
                _dynamicSectionBoxCreator = new DynamicSectionBoxCreator(this, _docHolder, modellesDomainName,
                                                                        setSectionBoxOnRowSelection);
                _dynamicSectionBoxCreator.CreateDynamicSectionBoxControl();
            }
            catch { }
        }

        public virtual void UpdateTree()
        {
            ITreeViewController.UpdateTree();
        }

        /// <summary>
        /// Resets the flags that treeView_AfterSelect reads. The next selection then re-applies the
        /// node's row filter and replaces RowFilterGrid with an empty list.
        /// </summary>
        private void treeView_MouseClick(object sender, MouseEventArgs e)
        {
            FilterAndSortControl.DataSettingsStarted = false;
            FilterAndSortControl._resetRowFilterGrid = true;
        }

        /// <summary>
        /// Rebuilds the grid for the selected node. It reuses or creates the copy-to-source map,
        /// optionally applies the node's row filter, builds an empty table with GetTmpTable, fills
        /// it from the node's subtree, binds it, and then raises TreeAfterSelect. Nothing happens
        /// when ProceedTreeAfterSelect is false. Any exception discards the rest of the rebuild,
        /// including the external event.
        /// </summary>
        protected void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (ProceedTreeAfterSelect)
                {
                    // The map is cleared rather than replaced, so any holder of the same
                    // dictionary instance sees the new contents.
                    if (_newOldRows != null)
                    {
                        _newOldRows.Clear();
                    }
                    else
                    {
                        _newOldRows = new Dictionary<DataRow, DataRow>();
                    }

                    // While DataSettingsStarted is true, the row filter is left as it is. This
                    // lets a caller that is restoring settings avoid having the selection
                    // overwrite them.
                    if (!FilterAndSortControl.DataSettingsStarted)
                    {
                        FilterAndSortControl.SetRowFilter(e.Node);
                        if (FilterAndSortControl._resetRowFilterGrid)
                        {
                            FilterAndSortControl.RowFilterGrid = new List<KeyValue>();
                            FilterAndSortControl._resetRowFilterGrid = false;
                        }
                    }

                    DataTable t = GetTmpTable();
                    // BidDataHolder.SelectedElements limits the copy to those elements. It is
                    // cleared right after use, so the restriction applies to this one rebuild only
                    // and later selections show every row again.
                    ViewGridRows(t, e.Node, BidDataHolder.SelectedElements);
                    if (BidDataHolder.SelectedElements != null && BidDataHolder.SelectedElements.Count > 0)
                    {
                        BidDataHolder.SelectedElements.Clear();
                    }

                    ShowTmpTable(t);

                    InvokeTreeAfterSelectEventHandler(sender, e);
                }
            }
            catch
            {
                ;
            }
        }

        public void InvokeTreeAfterSelectEventHandler(object sender, TreeViewEventArgs e)
        {
            if (TreeAfterSelect != null)
            {
                TreeAfterSelect.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Runs when the grid's DataSource is set. A non-null source gets optional auto column
        /// widths, with HiddenColumns passed in and a value of 25, then column hiding and header
        /// localization. Setting the source to null, as ShowTmpTable does first, does nothing here.
        /// </summary>
        private void dataGridView_DataSourceChanged(object sender, EventArgs e)
        {
            if (dataGridView.DataSource != null)
            {
                if (SetColumnsAutoWidth)
                {
                    DgvUtils.SetAutoColumnWidths(dataGridView, BidDataHolder.HiddenColumns, 25, false);
                }

                HideHiddenColumns();

                // For any subclass instance, the predefined parameter list is replaced before
                // headers are localized. SetGridMultiLanguage then finds it non-null and uses it
                // instead of loading the grouping parameters itself. Failures are ignored, and the
                // previous list stays in place.
                try
                {
                    // We dont now if this form is 2BID or another form based on UcBidData
                    if (GetType() != typeof(UcBidData))
                    {
                        BidDataHolder.BidDataPredefinedParameters = BidDataBidGroupingConstants.GetInfiniBimParameters(BidDataHolder.AddBidGoupingParameters);
                    }
                }
                catch { }

                SetGridMultiLanguage();
            }
        }

        /// <summary>
        /// Sorting reorders the grid rows, so the colors are reapplied. performColoring is switched
        /// on here, so this call and later calls to ColorCells do the coloring.
        /// </summary>
        private void dataGridView_Sorted(object sender, EventArgs e)
        {
            performColoring = true;
            ColorCells();
        }

        /// <summary>
        /// Colors and locks cells one row at a time from the row's hidden "ParameterInfoList" and
        /// "AGAElementHid" cells. If either cell is missing or holds another type, the row stays
        /// uncolored. An exception stops only the current row. Hidden columns that are not grouping
        /// fields are never touched.
        /// </summary>
        public virtual void ColorCells()
        {
            if (performColoring)
            {
                if (dataGridView.Rows != null && dataGridView.Rows.Count > 0
                    && dataGridView.Columns != null && dataGridView.Columns.Count > 0)
                {
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        try
                        {
                            var rowExtraDataVisibleParametersList = row.Cells["ParameterInfoList"].Value as List<global::BelveTra.ElementExtentions.ParameterInfo>;
                            var elementInfoCS = row.Cells["AGAElementHid"].Value as ElementInfoCS;
                            if (rowExtraDataVisibleParametersList != null && elementInfoCS != null)
                            {
                                foreach (DataGridViewColumn dgvColumn in dataGridView.Columns)
                                {
                                    // Assigned for every column on every row. With programmatic
                                    // sort mode, clicking a header does not sort automatically.
                                    dgvColumn.SortMode = DataGridViewColumnSortMode.Programmatic;

                                    // This branch handles ordinary visible columns, meaning those
                                    // that are neither hidden nor grouping fields.
                                    if (!BidDataHolder.HiddenColumns.Any(hC => hC == dgvColumn.Name) && !(_groupFields.Any(gF => gF == dgvColumn.Name)))
                                    {
                                        var paramInfo = rowExtraDataVisibleParametersList.Where(pIQ => pIQ.Name == dgvColumn.Name).FirstOrDefault();
                                        // A column with no ParameterInfo for this element is
                                        // locked either way. A bid-grouping parameter name gets
                                        // the read-only color; any other name gets the
                                        // no-parameter color.
                                        if (paramInfo == null) //Or not in selected - Not exist or no Value
                                        {
                                            if (GlobalConstantsBid.BidGroupingParameters.Contains(dgvColumn.Name))
                                            {
                                                row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.Color_readOnlyValue;
                                                row.Cells[dgvColumn.Name].ReadOnly = true;
                                            }
                                            else
                                            {
                                                row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.Color_noParameter;
                                                row.Cells[dgvColumn.Name].ReadOnly = true;
                                            }
                                        }
                                        else
                                        {
                                            // An element marked read-only locks all of its
                                            // parameter cells, whatever the kind of each
                                            // parameter.
                                            if (elementInfoCS.ReadOnly)
                                            {
                                                row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.Color_readOnlyValue;
                                                row.Cells[dgvColumn.Name].ReadOnly = true;
                                            }
                                            else
                                            {
                                                var param = rowExtraDataVisibleParametersList.Where(pIQ => pIQ.Name == dgvColumn.Name).FirstOrDefault();
                                                if (param != null)
                                                {
                                                    // Order of precedence: read-only, type-caption or
                                                    // category parameters are locked first; otherwise
                                                    // shared parameters get the shared color; otherwise
                                                    // type parameters get the type color. A non-shared
                                                    // instance parameter keeps its default color and
                                                    // stays editable. For example, a writable shared
                                                    // instance parameter "Width" gets the shared color
                                                    // only.
                                                    if (param.IsReadOnly || param.mlCode == "globalCaptionType"
                                                        || param.BuiltinParam == BuiltInParameter.ELEM_CATEGORY_PARAM)
                                                    {
                                                        row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.Color_readOnlyValue;
                                                        row.Cells[dgvColumn.Name].ReadOnly = true;
                                                    }
                                                    else if (param.IsShared)
                                                    {
                                                        row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.Color_sharedParameter;
                                                    }
                                                    else if (param.Instance == false)
                                                    {
                                                        row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.Color_typeParameter;
                                                    }

                                                    // When schedule coloring is checked, this runs after
                                                    // the color above and can override it. A parameter
                                                    // whose id matches no valid schedulable field id
                                                    // gets the not-schedulable color, even if the cell
                                                    // is read-only.
                                                    if ((BidDataHolder.ScheduleColorController != null) &&
                                                         SchedulableFieldColorController._isChecked &&
                                                         BidDataHolder.ScheduleColorController.SchedulableFields != null)
                                                    {
                                                        if (!BidDataHolder.ScheduleColorController.SchedulableFields.Any(x => x.ParameterId != ElementId.InvalidElementId
                                                                                                                               && x.ParameterId.IntegerValue == param.ParameterId))
                                                        {
                                                            row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.Color_NotSchedulableField;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Colouring of grouping columns
                                    else if (BidDataHolder.ScheduleColorController != null
                                            && SchedulableFieldColorController._isChecked
                                            && BidDataHolder.ScheduleColorController.SchedulableFields != null
                                            && _groupFields.Any(gF => gF == dgvColumn.Name))
                                    {
                                        if (BidDataHolder.BidDataPredefinedParameters == null)
                                        {
                                            BidDataHolder.BidDataPredefinedParameters = BidDataBidGroupingConstants.GetBidGroupingParameterInfos(BidDataHolder.AddBidGoupingParameters);
                                        }
                                        var paramInfo = BidDataHolder.BidDataPredefinedParameters.Where(pIQ => pIQ.Name == dgvColumn.Name).FirstOrDefault();
                                        if (paramInfo != null)
                                        {
                                            if (!BidDataHolder.ScheduleColorController.SchedulableFields.Any(x => x.ParameterId != ElementId.InvalidElementId
                                                                                                                    && x.ParameterId.IntegerValue == paramInfo.ParameterId))
                                            {
                                                row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.Color_NotSchedulableField;
                                            }
                                            else if (GlobalConstantsBid.ScheduleNoFiltersparameters.Contains(paramInfo.ParameterId))
                                            {
                                                row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.NotFilterableSchedulaleFieldColor;
                                            }
                                            else if (_groupFields.Any(gF => gF == dgvColumn.Name))
                                            {
                                                row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.GroupingParameter;
                                            }
                                        }
                                    }
                                    else if (_groupFields.Any(gF => gF == dgvColumn.Name))
                                    {
                                        row.Cells[dgvColumn.Name].Style.BackColor = GlobalColorValues.GroupingParameter;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            ;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides each name in HiddenColumns that exists in the grid. Names that are not present are
        /// skipped, so the list may hold columns that the current table lacks.
        /// </summary>
        private void HideHiddenColumns()
        {
            if (BidDataHolder.HiddenColumns != null && BidDataHolder.HiddenColumns.Count > 0)
            {
                foreach (string hidColName in BidDataHolder.HiddenColumns)
                {
                    if (dataGridView.Columns.Contains(hidColName))
                    {
                        dataGridView.Columns[hidColName].Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces header text with localized strings looked up by mlCode, for any column named
        /// after a parameter. The predefined pass runs second, so a name found in both lists ends
        /// up with the predefined parameter's header. Parameters with an empty mlCode keep their
        /// raw column name.
        /// </summary>
        public virtual void SetGridMultiLanguage()
        {
            // An empty selection is reloaded from the persisted choice before headers are set.
            // This branch reads Count, so SelectedParameters must be non-null at this point.
            if (BidDataHolder.SelectedParameters.Count == 0)
            {
                BidDataHolder.SelectedParameters = FormContentController.LoadSelectedParameters();
            }

            if (BidDataHolder.BidDataPredefinedParameters == null)
            {
                BidDataHolder.BidDataPredefinedParameters = BidDataBidGroupingConstants.GetBidGroupingParameterInfos(BidDataHolder.AddBidGoupingParameters);
            }

            if (BidDataHolder.SelectedParameters != null)
            {
                foreach (global::BelveTra.ElementExtentions.ParameterInfo parInfo in BidDataHolder.SelectedParameters)
                {
                    if (!String.IsNullOrEmpty(parInfo.mlCode))
                    {
                        if (dataGridView.Columns.Contains(parInfo.Name))
                        {
                            dataGridView.Columns[parInfo.Name].HeaderText = Ac.Mui.Localization.GetString(parInfo.mlCode);
                        }
                    }
                }
            }

            if (BidDataHolder.BidDataPredefinedParameters != null && BidDataHolder.BidDataPredefinedParameters.Count > 0)
            {
                foreach (global::BelveTra.ElementExtentions.ParameterInfo _parInfo in BidDataHolder.BidDataPredefinedParameters)
                {
                    if (_parInfo != null)
                    {
                        if (!String.IsNullOrEmpty(_parInfo.mlCode))
                        {
                            if (dataGridView.Columns.Contains(_parInfo.Name))
                            {
                                dataGridView.Columns[_parInfo.Name].HeaderText = Ac.Mui.Localization.GetString(_parInfo.mlCode);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses depth-first into the children before copying the node's own rows. A parent's
        /// rows therefore come after all of its descendants' rows. Rows that are Deleted or
        /// Detached are skipped, because their current values cannot be read.
        /// </summary>
        public virtual void ViewGridRows(DataTable t, TreeNode node, List<ElementInfoCS> viewOnlyElements)
        {
            foreach (TreeNode child in node.Nodes)
            {
                ViewGridRows(t, child, viewOnlyElements);
            }

            if (_treeRows.ContainsKey(node))
            {
                foreach (DataRow dataRow in _treeRows[node])
                {
                    if (dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                    {
                        // Filtering applies only when a non-empty element list is given; a null or
                        // empty list keeps every row.
                        if (!viewOnlyElements.IsNullOrEmpty())
                        {
                            if (CheckIfRowShouldBeOmmited(dataRow, viewOnlyElements))
                            {
                                continue;
                            }
                        }

                        // Copies values by column name. Every column in t must exist in the source
                        // row's table, which holds when t comes from GetTmpTable, since that
                        // method adds only columns present in BidDataHolder.DT.
                        DataRow newDataRow = t.NewRow();
                        foreach (DataColumn column in t.Columns)
                        {
                            newDataRow[column.ColumnName] = dataRow[column.ColumnName];
                        }
                        // Each copy is a new row, so the key is never duplicated. A source row
                        // listed under two nodes in the subtree yields two copies that point at
                        // the same source.
                        _newOldRows.Add(newDataRow, dataRow);
                        t.Rows.Add(newDataRow);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true, meaning the row is dropped, when the row's "AGAElementHid" value is not in
        /// the list. If reading that cell throws, for example because the column is missing, the
        /// row is kept.
        /// </summary>
        protected virtual bool CheckIfRowShouldBeOmmited(DataRow row, List<ElementInfoCS> viewOnlyElements)
        {
            try
            {
                if (!viewOnlyElements.Contains((row["AGAElementHid"] as ElementInfoCS)))
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Same post-order copy as the filtering overload, but without element filtering. It also
        /// adds to _newOldRows, so the map has to be created before this overload is called.
        /// </summary>
        public virtual void ViewGridRows(DataTable t, TreeNode node)
        {
            foreach (TreeNode child in node.Nodes)
            {
                ViewGridRows(t, child);
            }

            if (_treeRows.ContainsKey(node))
            {
                foreach (DataRow dataRow in _treeRows[node])
                {
                    if (dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                    {
                        DataRow newDataRow = t.NewRow();
                        foreach (DataColumn column in t.Columns)
                        {
                            newDataRow[column.ColumnName] = dataRow[column.ColumnName];
                        }
                        _newOldRows.Add(newDataRow, dataRow);
                        t.Rows.Add(newDataRow);
                    }
                }
            }
        }

        /// <summary>
        /// Creates an empty table whose columns come only from BidDataHolder.DT, in this order:
        /// grouping fields, selected parameters, hidden columns, additional visible columns. A name
        /// appears only once, at its first position. For example, group fields [Category, Mark],
        /// selected [Mark, Width] and hidden [Id] give Category, Mark, Width, Id. Grouping and
        /// hidden columns are read-only; the other columns can be edited at column level, and
        /// ColorCells may still lock single cells.
        /// </summary>
        public virtual DataTable GetTmpTable()
        {
            DataTable newTable = new DataTable();

            // ExtraDataDictionary does not contain IfcGUID key. It should be handled ad hoc.
            // All data cells showing IfcGUIDs are in fact values from the BIDGroupingFields collection
            // IfcGUID's are specific type of grouping value -> like Revit name, system name, category or mark
            if (!_groupFields.IsNullOrEmpty())
            {
                foreach (string groupField in _groupFields)
                {
                    if (BidDataHolder.DT.Columns.Contains(groupField))
                    {
                        if (!newTable.Columns.Contains(groupField))
                        {
                            newTable.Columns.Add(groupField, BidDataHolder.DT.Columns[groupField].DataType).ReadOnly = true;
                        }
                    }
                }
            }

            if (!BidDataHolder.SelectedParameters.IsNullOrEmpty())
            {
                foreach (global::BelveTra.ElementExtentions.ParameterInfo parInfo in BidDataHolder.SelectedParameters)
                {
                    // A failure on one parameter skips only that column; the remaining parameters
                    // are still added.
                    try
                    {
                        // If parInfo is not in the columns created by the GroupedField loop
                        if (!_groupFields.Contains(parInfo.Name))
                        {
                            if (BidDataHolder.DT.Columns.Contains(parInfo.Name, true))
                            {
                                // The new table does not contain it already
                                // => (Ussualy because CategoryGrouped tree 
                                // contains it both in grouping and as SelectedParameter
                                if (!newTable.Columns.Contains(parInfo.Name, true))
                                {
                                    newTable.Columns.Add(parInfo.Name, BidDataHolder.DT.Columns[parInfo.Name].DataType);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Hidden columns are carried along so that code reading rows, such as ColorCells and
            // CheckIfRowShouldBeOmmited, can find them. HideHiddenColumns later makes them
            // invisible.
            if (!BidDataHolder.HiddenColumns.IsNullOrEmpty())
            {
                foreach (string hiddenColumnName in BidDataHolder.HiddenColumns)
                {
                    if (BidDataHolder.DT.Columns.Contains(hiddenColumnName))
                    {
                        if (!newTable.Columns.Contains(hiddenColumnName))
                        {
                            newTable.Columns.Add(hiddenColumnName, BidDataHolder.DT.Columns[hiddenColumnName].DataType).ReadOnly = true;
                        }
                    }
                }
            }


            if (!BidDataHolder.AdditionalVisibleColumns.IsNullOrEmpty())
            {
                foreach (string additionalColumnName in BidDataHolder.AdditionalVisibleColumns)
                {
                    if (BidDataHolder.DT.Columns.Contains(additionalColumnName))
                    {
                        if (!newTable.Columns.Contains(additionalColumnName))
                        {
                            newTable.Columns.Add(additionalColumnName, BidDataHolder.DT.Columns[additionalColumnName].DataType);
                        }
                    }
                }
            }

            return newTable;
        }

        /// <summary>
        /// Unbinding first and then binding t makes the grid raise DataSourceChanged for the new
        /// table, which runs dataGridView_DataSourceChanged for widths, hiding and headers.
        /// Tooltips and the control's own DataSourceChanged event follow, and coloring comes last,
        /// once the bound rows exist.
        /// </summary>
        public virtual void ShowTmpTable(DataTable t)
        {
            dataGridView.DataSource = null;
            GC.Collect();
            dataGridView.DataSource = t;
            if (ParameterData != null)
            {
                ParameterData.SetToolTips(ref dataGridView);
            }

            if (DataSourceChanged != null)
            {
                DataSourceChanged(dataGridView, new EventArgs());
            }

            ColorCells();
        }

        /// <summary>
        /// Default flow: shows the category dialog preset from BidDataHolder and extracts the
        /// matching elements. When both are non-empty, it rebuilds the control. A cancelled dialog,
        /// an empty selection or no extracted elements leaves everything unchanged.
        /// </summary>
        public virtual void buttonSelectCategories_Click(object sender, EventArgs e)
        {
            if (SelectCategoriesClick != null)
            {
                SelectCategoriesClick(sender, e);
            }
            else
            {
                var categorySelector = new ModifyElementsCategories(BidDataHolder.DocumentHolder.CurrentProjectDocument)
                {
                    PreselectedCategories = BidDataHolder.Categories,
                    CategoryIds = BidDataHolder.PredefinedCategories,
                    MultiSelect = BidDataHolder.CategoryMultiSelect
                };

                if (categorySelector.PromptSelectCategoryWithCategoryGroupingTabs(null))
                {
                    if (categorySelector.SelectedCategories != null && categorySelector.SelectedCategories.Count > 0)
                    {
                        var allDocsElementInfosCs = BidDataHolder.ExtractElemenentByCategories(categorySelector.SelectedCategories, null);

                        if (allDocsElementInfosCs != null && allDocsElementInfosCs.Count > 0)
                        {
                            RefreshBidControllWithData(categorySelector.SelectedCategories, allDocsElementInfosCs);

                            // In modeless mode, the category change is also passed to the modeless
                            // update trigger, run through TaskExecutor under ModelessDomainName.
                            if (IsModeless)
                            {
                                TaskExecutor.ExecuteTaskModalOrModless(() => BidDataFormModlessTriger.UpdateTriggerCategoriesHandler(DocumentHolder.UiApp.Application.ActiveAddInId, DocumentHolder.CurrentProjectDocument, categorySelector.SelectedCategories)
                          , ModelessDomainName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds all content for a new element set. Old category, element and parameter
        /// collections are cleared before the new ones are assigned. Content controllers are
        /// reinitialized, with schedule coloring and formulas enabled only if they were present
        /// before. Then the table, the title and the tree are rebuilt, sort and filter are
        /// reapplied, and command visibility is refreshed. A null or empty element list leaves the
        /// control untouched.
        /// </summary>
        public virtual void RefreshBidControllWithData(List<Category> categories, List<ElementInfoCS> allDocsElementInfosCs)
        {
            if (allDocsElementInfosCs != null && allDocsElementInfosCs.Count > 0)
            {
                BidDataHolder.ClearOutCategoriesAndElementCollections();
                BidDataHolder.ClearOutParametersCollections();

                BidDataHolder.Categories = categories;
                BidDataHolder.AllElements = allDocsElementInfosCs;
                InitializeContentControllers(BidDataHolder.ScheduleColorController != null, FormMultiConfigurationController != null && FormMultiConfigurationController._formulasController != null, false, "", "", "");

                // fill table
                BidDataHolder.BuildTable(false, true);

                SetFormNameByCategories();

                // Redraw tree
                UpdateTree();

                if (FormMultiConfigurationController != null)
                {
                    FormMultiConfigurationController.SetSortFilter();
                }

                if (CommandsController != null)
                {
                    CommandsController.HideCommands();
                }
            }
        }

        /// <summary>
        /// Keeps the window title as the text before the first " - " plus the category name when
        /// exactly one category is selected. For example, "Quantities - Walls" with [Doors] becomes
        /// "Quantities - Doors"; with two categories it becomes "Quantities"; "Quantities" with
        /// [Walls] becomes "Quantities - Walls". Errors, such as having no parent form, are
        /// ignored.
        /// </summary>
        public void SetFormNameByCategories()
        {
            try
            {
                int index = (this.FindForm().Text).IndexOf(" - ");
                if (index != -1)
                {
                    if (BidDataHolder.Categories.Count == 1)
                    {
                        this.FindForm().Text = this.FindForm().Text.Substring(0, index) + " - " + BidDataHolder.Categories[0].Name;
                    }
                    else
                    {
                        this.FindForm().Text = this.FindForm().Text.Substring(0, index);
                    }
                }
                else
                {
                    if (BidDataHolder.Categories.Count == 1)
                    {
                        this.FindForm().Text += " - " + BidDataHolder.Categories[0].Name;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Default flow: opens the parameter picker, persists an OK result, stores it in
        /// BidDataHolder, and then either raises AfterSelectParameters or refreshes in place.
        /// </summary>
        private void buttonSelectParameters_Click(object sender, EventArgs e)
        {
            if (SelectParametersClick != null)
            {
                SelectParametersClick(sender, e);
            }
            else
            {
                SelectElementsForm selectParamForm = new SelectElementsForm(BidDataHolder.AllParameters, BidDataHolder.CommonParameters, BidDataHolder.SelectedParameters);
                selectParamForm.Text = Ac.Mui.Localization.GetString("buttonSelectParameters");

                // Lets typing in the available-parameters grid move the current cell, matching
                // against the "Description" field.
                DgvUtils dguUtils = new DgvUtils();
                dguUtils.KeyFieldName = "Description";
                selectParamForm.dgAvailable.KeyPress += new KeyPressEventHandler(dguUtils.DataGridView_SetCurrentCell);

                selectParamForm.ShowDialog();
                if (selectParamForm.DialogResult == DialogResult.OK)
                {
                    FormContentController.SaveSelectedParameters(selectParamForm.SelectedParameters);
                    BidDataHolder.SelectedParameters = selectParamForm.SelectedParameters;

                    if (AfterSelectParameters != null)
                    {
                        AfterSelectParameters(null, null);
                    }
                    else
                    {
                        // The visible elements and UI settings are captured before
                        // AddMissingValues and UpdateTree rebuild the data, and restored
                        // afterwards. This keeps the user's filter and visible set across the
                        // refresh.
                        FilterAndSortControl.TemporaryStoreVisibleElements();
                        FilterAndSortControl.CollectUiData();

                        BidDataHolder.AddMissingValues();
                        UpdateTree();

                        FilterAndSortControl.TemporaryRestoreSeenElements();
                        FilterAndSortControl.SetUiData();
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the persisted parameter selection and redraws the tree. Nothing happens when
        /// there is no FormContentController, and errors are ignored.
        /// </summary>
        public void RefreshBIDDataByReloadingSelectedParametersAndGrouping()
        {
            try
            {
                if (FormContentController != null)
                {
                    BidDataHolder.SelectedParameters = FormContentController.LoadSelectedParameters();
                    UpdateTree();
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears the element row filter and redraws the tree, so every element becomes eligible
        /// again. Nothing happens when FilterAndSortControl is null, and errors are ignored.
        /// </summary>
        public void ResetInternalRowFilter()
        {
            try
            {
                if (FilterAndSortControl != null)
                {
                    FilterAndSortControl.RowFilterForElements = new List<KeyValue>();
                    UpdateTree();
                }
            }
            catch { }
        }

        private void buttonDrawTable_Click(object sender, EventArgs e)
        {
            if (DrawTableClick != null)
            {
                DrawTableClick(sender, e);
            }
            else
            {
                // Without an external handler, the table-drawing dialog runs through TaskExecutor
                // under ModelessDomainName.
                TaskExecutor.ExecuteTaskModalOrModless(() => buttonDrawTableTask_Click(), ModelessDomainName);
            }
        }

        /// <summary>
        /// Opens the table formatting dialog on the current grid. initTransaction4Modless is true
        /// only when the parent form is shown non-modally; with no parent form it stays false.
        /// </summary>
        private void buttonDrawTableTask_Click()
        {
            bool morph2Modless = false;
            Form parentForm = FindForm();
            if (parentForm != null)
            {
                if (parentForm.Modal == false)
                {
                    morph2Modless = true;
                }
            }

            Action<Action> actionInvoker = null;
            // Turns off the grid's user new-row placeholder before the grid is handed to the
            // formatting dialog, so that dialog never sees that empty row.
            dataGridView.AllowUserToAddRows = false;

            Revit.Extentions.DrawDataTable.TableDataFormatForm fmTableDataFormat = new Revit.Extentions.DrawDataTable.TableDataFormatForm(dataGridView, BidDataHolder.DocumentHolder.UiApp, actionInvoker);
            fmTableDataFormat.initTransaction4Modless = morph2Modless;
            fmTableDataFormat.ShowDialog();
        }

        public virtual void buttonExport2Excel_Click(object sender, EventArgs e)
        {
            if (Export2ExcelClick != null)
            {
                Export2ExcelClick(sender, e);
            }
            else
            {
                // Exports the grid's current contents as BidDataUtils.GetDataForExcel converts
                // them. Nothing happens without a bound source, and export errors are ignored.
                if (dataGridView != null && dataGridView.DataSource != null)
                {
                    try
                    {
                        DataTable dataTableForExcel = BidDataUtils.GetDataForExcel(dataGridView);
                        Export.Excel.ExportToExcel(dataTableForExcel);
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Default flow: raises BeforeConfigure, runs the grouping selection with the clicked
        /// button's text, and on success redraws the tree. The UI state is collected and the
        /// visible elements stored before the redraw, then restored after it. AfterConfigure runs
        /// before SetUiData, so its handlers see the restored elements but not yet the reapplied UI
        /// settings. sender must be a Button here.
        /// </summary>
        public virtual void buttonConfigureGrouping_Click(object sender, EventArgs e)
        {
            if (ConfigureGroupingClick != null)
            {
                ConfigureGroupingClick(sender, e);
            }
            else
            {
                // Used by Docking

                if (BeforeConfigure != null)
                {
                    BeforeConfigure(sender, e);
                }

                bool selectionResult = FormContentController.InvokeGroupingSelection((sender as Button).Text, null, false);
                if (selectionResult)
                {
                    FilterAndSortControl.CollectUiData();
                    FilterAndSortControl.TemporaryStoreVisibleElements();
                    UpdateTree();
                    FilterAndSortControl.TemporaryRestoreSeenElements();

                    if (AfterConfigure != null)
                    {
                        AfterConfigure(sender, e);
                    }

                    FilterAndSortControl.SetUiData();
                }
            }
        }

        /// <summary>
        /// OK, Refresh and Cancel only forward to their external handlers and do nothing when none
        /// is assigned.
        /// </summary>
        public void buttonOK_Click(object sender, EventArgs e)
        {
            if (OKClick != null)
            {
                OKClick(sender, e);
            }
        }

        public void buttonRefreshClick(object sender, EventArgs e)
        {
            if (RefreshClick != null)
            {
                RefreshClick(sender, e);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (CancelClick != null)
            {
                CancelClick(sender, e);
            }
        }

        /// <summary>
        /// Row additions and removals share one handler, so the external event and the count label
        /// update together.
        /// </summary>
        private void dataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            dgvRowsChanged(sender, e);
        }

        private void dataGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            dgvRowsChanged(sender, e);
        }

        /// <summary>
        /// Raises RowCountChanged, then shows the grid's row count in the label: exactly 1 uses the
        /// singular caption, and any other count, including 0, is formatted into the plural
        /// caption.
        /// </summary>
        private void dgvRowsChanged(object sender, EventArgs e)
        {
            if (RowCountChanged != null)
            {
                this.RowCountChanged(sender, e);
            }

            if (dataGridView.Rows != null)
            {
                labelSelectedItems.Text = (dataGridView.Rows.Count == 1) ?
                    Ac.Mui.Localization.GetString("globalCaptionSelected1Item") : string.Format(Ac.Mui.Localization.GetString("globalCaptionSelectedItems"), dataGridView.Rows.Count);
            }
            else
            {
                labelSelectedItems.Text = string.Format(Ac.Mui.Localization.GetString("globalCaptionSelectedItems"), 0);
            }
        }

        #endregion Methods
    }
}
