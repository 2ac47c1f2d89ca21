/*
 * Implements the grid context-menu actions of a user control that lists element data in a
 * DataGridView beside a TreeView: selecting a column, clipboard copy, deleting rows together with
 * their elements, distinct-value filtering, filtering by selection, sorting, mark sorting,
 * resetting the filter and copying values between rows. Actions that change the document are
 * passed as lambdas to TaskExecutor.ExecuteTaskModalOrModless under ModelessDomainName. They open
 * a transaction with StartTransaction, commit with EndTransaction(false) before refreshing, and
 * call EndTransaction(true) in a finally block. Filtering and sorting go through
 * FilterAndSortControl, whose ColumnIndex and RowIndex carry the selected cell across a sort.
 * cellValues carries copied values from the copy handler to the paste handler, and _newOldRows
 * pairs each displayed row with a second row that is deleted along with it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.CommonControls;
using BelveTra.Common;
using BelveTra.Common.Excecutors;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Global;
using Ac.Mui;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.SortGrids;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormMultiConfiguration;
using BelveTra.Revit.Extentions.BIDGUI.CommandsController;
using BelveTra.Revit.Extentions.BIDGUI.ElementViewController;
using BelveTra.Revit.Extentions.BIDGUI.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.BIDGUI.Utils;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    public partial class UcBidData : UserControl
    {
        #region Delegates


        /// <summary>
        /// Plain delegate fields rather than events; the row-deletion task invokes them.
        /// BeforeDelete runs right after the transaction is started and before any row is touched.
        /// </summary>
        public EventHandler BeforeDelete;
        /// <summary>
        /// Raised by the deletion task after the last selected row is deleted, and again in its
        /// finally block.
        /// </summary>
        public EventHandler AfterDelete;
        /// <summary>
        /// Raised after both the rows and their Revit elements have been deleted, before the tree
        /// is updated and the transaction committed.
        /// </summary>
        public EventHandler AfterDeletedAllOfSelected;

        #endregion

        #region Variables

        /// <summary>
        /// Passed to every ExecuteTaskModalOrModless call in this class to choose where the
        /// deferred task runs.
        /// </summary>
        public string ModelessDomainName;

        public EventHandler BeforeConfigure;
        public EventHandler AfterConfigure;

        /// <summary>
        /// SetValuesForElementsAndParameter_Task sets this to false while it writes parameter
        /// values and back to true when it finishes.
        /// </summary>
        public bool ExecuteUpdater;                    //Can be used when preventing Updater event to start in Updater is needed
        protected bool AllowCellValueChanged;          //If we need to prevent CellValueChanged event execution if needed

        public bool ProceedTreeAfterSelect;
        public bool SetColumnsAutoWidth;
        
        //Configuration of UserControl
        //Variables needed by UserControl
        private List<DataGridViewCell> selected; //Selected cells from DataGridView
        /// <summary>
        /// Filled by menuItemCopy_Click in ascending row order and read by menuItemPaste_Click; it
        /// stays null until the first copy.
        /// </summary>
        private List<object> cellValues;

        Dictionary<TreeNode, List<DataRow>> _treeRows;
        /// <summary>
        /// Keyed by the DataRow behind a displayed grid row; the value is a second DataRow that the
        /// delete task removes together with the key row.
        /// </summary>
        public Dictionary<DataRow, DataRow> _newOldRows;
        List<string> _groupFields;

        #region Variables for work with Formwork library

        public string LibraryLocation;

        public BidDataCommandsController CommandsController;

        #endregion

        DocumentContainer _docHolder;

        BidDataHolder _bidDataHolder;

        bool _allowMultiCategory = false;

        /// <summary>
        /// Indicator whether we can select multiple elements from project if we decide to find mark for selected element
        /// mark can be set for only one element at a time, but user can select all elements for which mark need to be set which mark from selection (via keyboard Tab)
        /// </summary>
        bool _workOnlyWithSelectedElements;
        /// <summary>
        /// Indicator whether user can select(return from selection) multiple categories
        /// </summary>
        public bool CategoryMultiSelect;

        #endregion

        #region Properties

        public InternalFilterAndSortControl FilterAndSortControl;
        public ElementInfoBidDataController FormContentController;
        public MultiConfigurationController FormMultiConfigurationController;
        public ElementViewControl _elementViewControl;
        public DynamicSectionBoxCreator _dynamicSectionBoxCreator;
        #endregion

        public ParameterDataManager ParameterData;

        /// <summary>
        /// Indicator to trigger coloring on refresh button click on BID Data GUI
        /// </summary>
        public bool performColoring;

        #region Controls

        private System.ComponentModel.IContainer components;
        public TreeView treeView;
        public DataGridView dataGridView;
        public TableLayoutPanel tableLayoutPanelTree;
        public SplitContainer splitContainerTreeAndDataGridView;
        public TableLayoutPanel tableLayoutPanelGrouping;
        public TableLayoutPanel tableLayoutPanelButtons;
        public TableLayoutPanel tableLayoutPanelLeftSide;
        private TableLayoutPanel tableLayoutPanelBottomStrip;
        private Label labelSelectedItems;
        private TableLayoutPanel tableLayoutPanelOKCancel;
        private Button buttonOK;
        private Button buttonCancel;
        private Button buttonSelectElementParameters;
        private Button buttonSelectCategories;
        private Button buttonExporttoExcel;
        private Button buttonDrawTable;
        private Button buttonConfigureGrouping;
        public TableLayoutPanel tableLayoutPanelMainControl;
        public TableLayoutPanel tableLayoutPanelDynamic;
        private Button buttonImportFromExcel;

        #endregion

        public event EventHandler BeforeSelectColumns;
        public event EventHandler AfterSelectColumns;
        public event DataRowChangeEventHandler RowDeleted;

        #region Transactions

        /// <summary>
        /// Opens a document transaction only when the control is modeless; in modal use this and
        /// EndTransaction do nothing.
        /// </summary>
        public void StartTransaction(string transactionName)
        {
            if (IsModeless)
            {
                DocumentHolder.StartTransaction(transactionName, null, null);
            }
        }

        /// <summary>
        /// rollback=false commits and rollback=true rolls back. Like StartTransaction, it acts only
        /// when IsModeless is true.
        /// </summary>
        public void EndTransaction(bool rollback, bool dispose = false)
        {
            if (IsModeless)
            {
                DocumentHolder.CommitTransaction(rollback, dispose);
            }
        }

        /// <summary>
        /// Unlike the top-level transaction methods, sub-transactions are forwarded to
        /// DocumentHolder whether or not the control is modeless.
        /// </summary>
        public void StartSubTransaction()
        {
            DocumentHolder.StartSubTransaction(null);
        }

        public void EndSubTransaction(bool rollback, bool dispose = false)
        {
            DocumentHolder.CommitSubTransaction(rollback, dispose);
        }

        #endregion

        #region Filtering functionality

        #region Filter by selected column
        /// <summary>
        /// Takes the column of the first selected cell and selects that column's cell in every grid
        /// row, including rows not currently displayed. Existing selections are not cleared, so the
        /// column is added to them.
        /// </summary>
        public void menuItemSelectColumn_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedCells != null && dataGridView.SelectedCells.Count > 0)
            {
                if (BeforeSelectColumns != null)
                    BeforeSelectColumns(sender, e);
                
                //Selecting column in datagridview
                int columnIndex = dataGridView.SelectedCells[0].OwningColumn.Index;
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    row.Cells[columnIndex].Selected = true;
                }
                
                if (AfterSelectColumns != null)
                    AfterSelectColumns(sender, e);
            }
        }
        #endregion

        #region Copy Cell Content to clipboard
        public void menuItemCopyToClipboard_Click(object sender, EventArgs e)
        {
            // The clipboard is cleared first, so with nothing selected it ends up empty rather
            // than keeping older content.
            Clipboard.Clear();
            if (dataGridView.SelectedCells.Count > 0)
            {
                Clipboard.SetDataObject(dataGridView.GetClipboardContent());
            }
        }

        #endregion
        #endregion

        #region Delete rows from excel

        /// <summary>
        /// The deletion task below is run through the task executor, so it runs within the
        /// execution context named by ModelessDomainName.
        /// </summary>
        public void menuItemDeleteRows_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => meuItemDeleteRows_ClickTask(sender, e), ModelessDomainName);
        }
        private void meuItemDeleteRows_ClickTask(object sender, EventArgs e)
        {
            //If no rows selected return
            if (dataGridView.SelectedRows.Count > 0)
            {
                try
                {
                    //if handling with document
                    StartTransaction(sender.ToString());

                    if (BeforeDelete != null)
                        BeforeDelete(sender, e);

                    //If user decide to delete elements from table and project
                    //First we need to collect rows and element for deletion
                    //Getting all DataRows
                    List<DataRow> deleteRows = new List<DataRow>(dataGridView.SelectedRows.Count);
                    ElementSet elementSetForDelete = new ElementSet();
                    foreach (DataGridViewRow row in dataGridView.SelectedRows)
                    {
                        // Each grid row is bound through a DataRowView, and the underlying DataRow
                        // is what gets deleted below.
                        deleteRows.Add(((DataRowView)row.DataBoundItem).Row);
                        //Second collect the elements
                        if (row.DataGridView.Columns.Contains("AGAElementHid"))
                        {
                            ExtractElementForDelete(elementSetForDelete, row);
                        }
                    }

                    //Delete lines
                    DataTable dataTable = (DataTable)dataGridView.DataSource;
                    Ac.ProgressBar.Progress.Show(Localization.GetString("messageBoxCaptionDeletingElements"), true);
                    Ac.ProgressBar.Progress.ProgressMargue();
                    int rowCountForDelete = deleteRows.Count;
                    int totalRowCount = deleteRows.Count;
                    for (int i = 0; i < deleteRows.Count; i++)
                    {
                        Ac.ProgressBar.Progress.SetComment(string.Format(Localization.GetString("messageDeletingElement"), rowCountForDelete.ToString(), totalRowCount));


                        // A displayed row with no entry in _newOldRows throws here. The empty
                        // catch swallows it and skips the remaining deletions, element removal and
                        // commit, going straight to the finally block.
                        DataRow row = _newOldRows[deleteRows[i]];
                        _newOldRows.Remove(deleteRows[i]);

                        row.Delete();
                        deleteRows[i].Delete();

                        // The condition is true on the last loop pass, so AfterDelete is raised
                        // once all rows are deleted.
                        if (rowCountForDelete - 1 == i && AfterDelete != null)
                            if (AfterDelete != null)
                                AfterDelete(sender, e);
                    }

                    //Delete Elements
                    if (elementSetForDelete != null && elementSetForDelete.Size > 0)
                    {
                        // Optional filter supplied by BidDataHolder. It may replace the collected
                        // set, for example with a smaller one, before anything is removed from the
                        // model.
                        if (BidDataHolder.FilterElementsForDelete != null)
                        {
                            elementSetForDelete = BidDataHolder.FilterElementsForDelete(elementSetForDelete);
                        }

                        DeleteElements(elementSetForDelete);
                    }

                    if (AfterDeletedAllOfSelected != null)
                        AfterDeletedAllOfSelected(sender, e);

                    ProgressUtilities.Hide();

                    UpdateTree();

                    // Commits on the normal path. The finally block then calls EndTransaction with
                    // rollback set on every path, so any exit before this line ends the
                    // transaction with a rollback.
                    EndTransaction(false, false);
                }
                catch
                {
                }
                finally
                {
                    EndTransaction(true, false);
                    if (AfterDelete != null)
                        AfterDelete(sender, e);
                }
            }
            // Also reached when no rows were selected, so the progress bar is hidden in every
            // case.
            ProgressUtilities.Hide();
        }

        /// <summary>
        /// The hidden element column may hold either a Revit Element or an ElementInfoCS wrapper.
        /// Both are handled, and a wrapper with a null Element is skipped. Exceptions from
        /// ElementSet.Insert are ignored, so a failing element is simply left out of the set.
        /// </summary>
        protected void ExtractElementForDelete(ElementSet elementSetForDelete, DataGridViewRow row)
        {
            
                if (row.Cells["AGAElementHid"].Value is Element)
                {
                    Element e = row.Cells["AGAElementHid"].Value as Element;
                    try
                    {
                        elementSetForDelete.Insert(e);
                    }
                    catch { }
                }
                if (row.Cells["AGAElementHid"].Value is ElementInfoCS)
                {
                    ElementInfoCS ei = row.Cells["AGAElementHid"].Value as ElementInfoCS;
                    if (ei != null && ei.Element != null)
                    {
                        try
                        {
                            elementSetForDelete.Insert(ei.Element);
                        }
                        catch { }
                    }
                }
            
        }

        /// <summary>
        /// Deletes the whole set from the current project document in one call. Any exception is
        /// swallowed, so a failed deletion leaves the table rows deleted while the elements remain.
        /// </summary>
        protected void DeleteElements(ElementSet elementSetForDelete)
        {
            try
            {
                if (elementSetForDelete != null && elementSetForDelete.Size > 0)
                    DocumentUtils.DeleteElement(this.DocumentHolder.CurrentProjectDocument, elementSetForDelete);
            }
            catch { }
        }

        #endregion

        #region Distinct values

        /// <summary>
        /// Builds a table of the distinct values of each selected visible column, shows it in
        /// DistinctValuesForm, and filters the grid to the values the user picks there.
        /// </summary>
        public void menuItemDistinctValues_Click(object sender, EventArgs e)
        {
            //Getting all unique columns which data is selected
            IEnumerable<DataGridViewColumn> columns = dataGridView.SelectedCells.Cast<DataGridViewCell>()
                .Where(cell => cell.OwningColumn.Visible)
                .Select(cell => cell.OwningColumn).Distinct();

            //Creating datatable with data from selected columns
            DataTable dtForConvert = new DataTable();
            Dictionary<string, string> datatableColumnHeader = new Dictionary<string, string>();
            // Iterating the grid's columns rather than the selection keeps the new table's columns
            // in grid display order.
            foreach (DataGridViewColumn dataGridViewColumn in dataGridView.Columns)
            {
                if (columns.Contains(dataGridViewColumn))
                {
                    //Prevent for primary keys for datatable with different types
                    if (!dtForConvert.Columns.Contains(dataGridViewColumn.Name))
                    {
                        dtForConvert.Columns.Add(dataGridViewColumn.Name, dataGridViewColumn.ValueType);
                        datatableColumnHeader.Add(dataGridViewColumn.Name, dataGridViewColumn.HeaderText);
                    }
                }
            }

            //Fill data in new datatable
            foreach (DataGridViewColumn column in columns)
            {
                //Selecting distinct values from grid
                IEnumerable<object> values = dataGridView.Rows.Cast<DataGridViewRow>().Where(row => row.Visible && !(row.Cells[column.Index].Value == DBNull.Value))
                    .OrderBy(row => row.Cells[column.Index].Value).Select(row => row.Cells[column.Index].Value).Distinct();

                // Columns are filled independently and share rows by position. If column A has 3
                // distinct values and column B has 5, the table gets 5 rows, and rows 3 and 4 hold
                // DBNull in column A.
                int rowIndex = 0;
                foreach (object value in values)
                {
                    DataRow dr;
                    if (rowIndex < dtForConvert.Rows.Count)
                    {
                        dr = dtForConvert.Rows[rowIndex];
                    }
                    else
                    {
                        dr = dtForConvert.NewRow();
                        dtForConvert.Rows.Add(dr);
                    }

                    dr[column.Name] = value;

                    rowIndex++;
                }
            }

            //Creating Custom Form
            DistinctValuesForm form = new DistinctValuesForm(dtForConvert, datatableColumnHeader);

            //Calculating if the form is small add more width to form
            double colWidth = dtForConvert.Columns.Count * 120;
            if (colWidth < this.Width)
            {
                if (colWidth > 300)
                    form.Width = (int)colWidth;
            }

            //Opening form
            form.ShowDialog();

            //Resolving data selected on opened form
            if (form.DialogResult == DialogResult.OK)
            {
                List<DataGridViewCell> cellList = new List<DataGridViewCell>();
                // Each picked value is mapped back to the first grid row, visible or not, whose
                // same-named column holds an equal value. That one grid cell stands for the value
                // in the filter.
                foreach (DataGridViewCell cell in form.SelectedCells)
                {
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        if (cell.Value.Equals(row.Cells[cell.OwningColumn.Name].Value))
                        {
                            cellList.Add(row.Cells[cell.OwningColumn.Name]);
                            break;
                        }
                    }
                }
                //Fill grid filter
                FilterAndSortControl.RowFilterGrid = FilterAndSortControl.GetDictionary(cellList);
                FilterAndSortControl.FilterByCells(cellList);
            }
        }
        #endregion

        #region Filter by selected elements
        /// <summary>
        /// Filters the grid to the elements currently selected in the Revit UI, restricted to the
        /// categories the control is set to. Each step stops silently on missing or empty results,
        /// and any exception is swallowed.
        /// </summary>
        public void menuItemFilterSelectedEleemnts_Click(object sender, EventArgs e)
        {
            try
            {
                if (BidDataHolder.CategoriesAreSet())
                {
                    List<int> catIds = BidDataHolder.CategoriesId;
                    if (catIds != null && catIds.Count > 0)
                    {
                        List<Element> elements = SelectionUtils.GetElementsFromSelection(BidDataHolder.DocumentHolder.ActiveUiDocument, catIds);
                        if (elements != null && elements.Count > 0)
                        {
                            List<ElementInfoCS> elementsInfo = BidDataHolder.ConvertElementsToElementInfo(elements);
                            if (elementsInfo != null && elementsInfo.Count > 0)
                            {
                                FilterAndSortControl.ShowSelectedElements(elementsInfo);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        public void menuItemFilterBySelectedData_Click(object sender, EventArgs e)
        {
            // The selection is copied into the selected field before filtering, so filtering works
            // on a fixed list of cells.
            selected = new List<DataGridViewCell>();
            foreach (DataGridViewCell c in dataGridView.SelectedCells)
            {
                selected.Add(c);
            }

            FilterAndSortControl.RowFilterGrid = FilterAndSortControl.GetDictionary(selected);
            // Unlike the distinct-values path, this passes the dictionary built from the cells
            // rather than the cell list itself.
            FilterAndSortControl.FilterByCells(FilterAndSortControl.RowFilterGrid);
        }

        #endregion

        #region Sorting
        public void menuItemSort_Click(object sender, EventArgs e)
        {
            //Getting sort by data
            BidDataSortControler sortControler = new BidDataSortControler(dataGridView);
            BidDataFormInfoPersistance.ElementFilter elementFilter;
            ElementFilterSelected elementFilterSelected;
            // GetFilter fills elementFilter from the grid, and the same object is passed to the
            // sort form. After OK, the sort columns are read back from it.
            sortControler.GetFilter(out elementFilter, out elementFilterSelected);

            //GetSelectedCellLocation
            try
            {
                // Throws when no cell is selected. The catch then stores -1 for both indices,
                // which turns off restoring the current cell after sorting.
                FilterAndSortControl.ColumnIndex = dataGridView.SelectedCells[0].ColumnIndex;
                FilterAndSortControl.RowIndex = dataGridView.SelectedCells[0].RowIndex;
            }
            catch
            {
                FilterAndSortControl.ColumnIndex = -1;
                FilterAndSortControl.RowIndex = -1;
            }

            //Show form and getting result
            FormSortDgv fs = new FormSortDgv(elementFilter, elementFilterSelected, Localization.GetString("message052"));
            fs.ShowDialog();

            //Sort grid
            if (fs.DialogResult == DialogResult.OK)
            {
                try
                {
                    //Sorting by selection or all rows
                    List<string> columns = elementFilter.DeserializeSelected().Fields;
                    FilterAndSortControl.SortDataGridView(columns);

                    if (!(FilterAndSortControl.ColumnIndex < 0 || FilterAndSortControl.RowIndex < 0))
                    {
                        try
                        {
                            // Restores the current cell at the same row and column position. After
                            // sorting, that position may hold a different element's row.
                            dataGridView.CurrentCell = dataGridView.Rows[FilterAndSortControl.RowIndex].Cells[FilterAndSortControl.ColumnIndex];
                        }
                        catch { }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Both indices are reset to -1 on every path, so a later call never sees stale
            // coordinates.
            FilterAndSortControl.ColumnIndex = -1;
            FilterAndSortControl.RowIndex = -1;
        }

        #endregion

        #region Sort mark
        public void menuItemSortMark_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemSortMark_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Works out which elements to mark, runs either grid-specific sorting or the general
        /// mark-sort dialog inside a transaction, then refreshes the affected rows and the
        /// parameter columns involved.
        /// </summary>
        public void menuItemSortMark_ClickTask(object sender, EventArgs e)
        {
            try
            {
                string defaultParameterForMarkFinding = null;

                List<Element> elements = BidDataUtils.GetSelectedElements(dataGridView);

                //If there are no selection or selection is of one element, select all elements available
                if (elements == null || (elements != null && (elements.Count == 0 || elements.Count == 1)))
                    elements = BidDataUtils.GetGridViewRowsElements(dataGridView, "");

                if (elements != null && elements.Count > 0)
                {
                    StartTransaction(Localization.GetString("FormSortMark_TabPageSortMark"));

                    //We need to check category for selection in order to decide wheter standard sort mark or sort mark for grid selection should be executed
                    List<Category> categories = ExtractAvailableCategoriesFromElements(elements);

                    // Grid mode is chosen only when all the elements belong to the single category
                    // OST_Grids. Mixed selections, or selections of other categories, go to the
                    // general mark dialog.
                    if (categories.Count == 1 && categories[0].Id.IntegerValue == (int)BuiltInCategory.OST_Grids)
                    {
                        //If only grids are selected get all grids for mark finding
                        elements = BidDataHolder.GetAllElementsAsElementsForCategory((int)BuiltInCategory.OST_Grids);
                        
                        if (elements != null && elements.Count > 0)
                        {
                            SortGrids.Sort(DocumentHolder.CurrentProjectDocument, true, null, elements);
                            // Commits the grid sorting before the refresh below reads the
                            // elements.
                            EndTransaction(false, false);

                            //Default value
                            defaultParameterForMarkFinding = "Name";
                            
                            //If LabelUtils cannot resolve real name for builtInParameter for any reason then default value "Name" will be set
                            try
                            {
                                string s = LabelUtils.GetLabelFor(BuiltInParameter.DATUM_TEXT);
                                if (!string.IsNullOrWhiteSpace(s))
                                {
                                    defaultParameterForMarkFinding = s;
                                }
                            }
                            catch { }
                            #region Add parameter is not availalbe
                            // Each call reports whether a column had to be added. The
                            // non-short-circuit | combines both already-computed results, so one
                            // refresh is enough.
                            bool setRefreshingNeeded = AddToSelectedAndAllParametersIfNotExist(defaultParameterForMarkFinding, elements);
                            bool setRefreshingNeeded2 = AddToSelectedAndAllParametersIfNotExist(ParameterInfo.GetTypeParameterInfo());
                            #endregion


                            // Refreshes the grids with their name parameter and Type so the new
                            // values appear in the grid.
                            RefreshDataLIGHT(elements, new List<string>() { defaultParameterForMarkFinding, "Type" }, (setRefreshingNeeded | setRefreshingNeeded2));
                        }
                    }
                    else
                    {
                        #region Selecting parameter for which to find line mark
                        Parameter parameterForMarkFinding = null;
                        // Lets the user pick the parameter that receives the marks, with
                        // defaultParameterForMarkFinding and parameterForMarkFinding returned by
                        // reference. A false return skips sorting entirely.
                        if (ParameterSelectionUtils.GetParameterForSortMark(dataGridView, DocumentHolder.CurrentProjectDocument, ref defaultParameterForMarkFinding, ref parameterForMarkFinding, elements))
                        #endregion
                        {
                            List<Element> elementsWereMarkCantBeSet = null;
                            // The first element's category is passed for the whole list, and
                            // elements is passed by reference so the call can replace it.
                            FormExitCodes code = SortMarkFunctions.Sort(
                                                                DocumentHolder.UiApp
                                                                , elements[0].Category
                                                                , defaultParameterForMarkFinding
                                                                , ref elements
                                                                , out elementsWereMarkCantBeSet
                                                                , LibraryLocation);

                            // Any exit code other than Applied leaves the transaction uncommitted,
                            // and the finally block ends it with a rollback.
                            if (code == FormExitCodes.Applied)
                            {
                                bool setRefreshingNeeded = AddToSelectedAndAllParametersIfNotExist(defaultParameterForMarkFinding, elementsWereMarkCantBeSet);

                                EndTransaction(false, false);

                                // Only the elements returned in elementsWereMarkCantBeSet are
                                // refreshed, with the chosen mark parameter.
                                RefreshDataLIGHT(elementsWereMarkCantBeSet, new List<string>() { defaultParameterForMarkFinding }, setRefreshingNeeded);

                            }
                        }
                    }
                    
                }
            }
            catch { }
            finally
            {
                EndTransaction(true, false);
            }

            Ac.ProgressBar.Progress.Hide();


        }

        #endregion
        #region Restore filter
        /// <summary>
        /// Sets the reset flag on the filter control and then calls the tree's AfterSelect handler
        /// directly for the current node, so the grid is rebuilt as if that node had just been
        /// selected.
        /// </summary>
        public void menuItemRemoveFilter_Click(object sender, EventArgs e)
        {
            TreeViewEventArgs tvArgs = new TreeViewEventArgs(treeView.SelectedNode);
            FilterAndSortControl._resetRowFilterGrid = true;
            treeView_AfterSelect(sender, tvArgs);
        }
        #endregion

        #region Copy paste values
        //19.10.2016
        public void menuItemCopy_Click(object sender, EventArgs e)
        {
            // Replaced on every copy, so a failed or empty copy makes the next paste insert
            // nothing.
            cellValues = new List<object>();
            Dictionary<int, object> cellDictionary = new Dictionary<int, object>();
            try
            {
                //Collecting value info
                foreach (DataGridViewCell cell in dataGridView.SelectedCells)
                {
                    // Keys are row indices, so selecting two cells in the same row throws on Add.
                    // The catch then empties cellValues, which limits copying to one cell per row,
                    // normally a single column.
                    cellDictionary.Add(cell.RowIndex, cell.Value);
                }

                //Sorting collected values dictionary by row value
                //Fill list that can be used (via defaule copy/paste functionality) to copy many parameters from single selected element to every other
                if (cellDictionary != null && cellDictionary.Count > 0)
                {
                    // Values come out ordered by row. Selecting rows 5, 2 and 3 yields the values
                    // of rows 2, 3 and 5 in that order.
                    cellValues.AddRange(cellDictionary.OrderBy(x => x.Key).ToDictionary(k=>k.Key, v=>v.Value).Values);
                }
            }
            catch
            {
                cellValues = new List<object>();
            }
        }

        //19.10.2016
        public void menuItemPaste_Click(object sender, EventArgs e)
        {
            // Paste needs exactly one target cell, which sets both the column and the first row to
            // receive values.
            if (dataGridView.SelectedCells.Count == 1 && cellValues != null)
            {
                DataGridViewCell firstSelectedCel = dataGridView.SelectedCells[0];
                int currentRowIndex = firstSelectedCel.RowIndex;

                List<ElementParameterAndObject> elementsToModify = new List<ElementParameterAndObject>();
                foreach (object value in cellValues)
                {
                    // Values go into consecutive rows from the target downward, regardless of gaps
                    // in the copied rows. Values past the last grid row are dropped, and rows
                    // lacking the element or parameter still use up a value.
                    if (currentRowIndex < dataGridView.Rows.Count)
                    {
                        var elAndParams = BidDataUtils.GetElementAndReadParameters(dataGridView.Rows[currentRowIndex]);
                        if (elAndParams != null)
                        {
                            // The parameter is looked up by the target column's name with no
                            // storage-type filter.
                            var parameter = elAndParams.GetParameterFromList(firstSelectedCel.OwningColumn.Name, StorageType.None);
                            if (parameter != null)
                            {
                                elementsToModify.Add(new ElementParameterAndObject(elAndParams.Element, parameter.P, value));
                            }
                        }
                    }

                    currentRowIndex++;
                }

                if (elementsToModify != null && elementsToModify.Count > 0)
                {                
                    // Writing is deferred to the task executor with the list gathered here.
                    // Nothing runs when no row yielded an element and parameter.
                    BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => SetValuesForElementsAndParameter_Task(firstSelectedCel.OwningColumn.Name, elementsToModify), ModelessDomainName);
                }
            }
        }

        public void SetValuesForElementsAndParameter_Task(string parameterName, List<ElementParameterAndObject> elementsToModify)
        {
            // Turned off during the writes and back on at the end. The catch swallows every
            // exception, so the reset on the last line is always reached.
            ExecuteUpdater = false;

            try
            {
                if (elementsToModify != null && elementsToModify.Count > 0)
                {
                    StartTransaction(Localization.GetString("menuItemCopyValue"));

                    List<Element> elsModified = new List<Element>();
                    foreach (ElementParameterAndObject el in elementsToModify)
                    {
                        if (el != null && el.Element != null && el.Param != null)
                        {
                            // Each value is set through a non-API helper, and only elements whose
                            // write reports success are kept for commit and refresh.
                            if(ParameterUtilsAc.SetParameterValueNonApi(DocumentHolder.CurrentProjectDocument, el.Param, el.Value))
                            {
                                elsModified.Add(el.Element);
                            }
                        }
                    }
                    // If no write succeeded, nothing is committed. The finally block then ends the
                    // transaction with a rollback and the grid is not refreshed.
                    if (elsModified != null && elsModified.Count > 0)
                    {
                        EndTransaction(false, false);
                        // Refreshes only the modified elements and the single pasted parameter
                        // column, with no forced column refresh.
                        RefreshDataLIGHT(elsModified, new List<string>() { parameterName }, false);
                    }
                }
            }
            catch { }
            finally
            {
                EndTransaction(true, false);
            }

            ExecuteUpdater = true;

        }

        #endregion
        #region Copy value

        //20.10.2016
        public void menuItemCopyValue_Click(object sender, EventArgs e)
        {
            // The copy-value work runs as a deferred task under ModelessDomainName, like the other
            // document-changing menu actions.
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCopyValue_ClickTask(sender, e), ModelessDomainName);
        }
        #endregion
    }
}
