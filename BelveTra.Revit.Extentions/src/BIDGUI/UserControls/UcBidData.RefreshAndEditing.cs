/*
 * Refreshes and edits the bid data grid and its grouping tree, which show Revit elements and their
 * parameter values held in BidDataHolder. Most refresh methods follow one order: switch coloring
 * off, snapshot the filter and sort UI (and sometimes the visible elements), prune removed rows,
 * refill values fully or for chosen elements, rebuild the tree, restore the UI state, then switch
 * coloring back on and recolor. Editing uses one flag across handlers: CellBeginEdit arms
 * AllowCellValueChanged, CellValidating checks numeric input, and CellValueChanged writes the
 * value to the model in a transaction and pushes it back into the bound rows. Formula
 * recalculation, Excel import and row or tree additions also go through these refresh paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using BelveTra.ElementExtentions;

using BelveTra.Common.Excecutors.AppDomainBasedStatic;


using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;


using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.IO;

using Ac.Mui;

using BelveTra.Revit.Extentions.BIDGUI.CommandsController;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using System.Data;
using BelveTra.Revit.Extentions.BIDGUI.Utils;

using BelveTra.Revit.UnitUtilities;

using MouseEventHandler = System.Windows.Forms.MouseEventHandler;

using    BelveTra.Revit.Extentions.Common.Controls;

using    BelveTra.Revit.Extentions.Utilities;


namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{    
    public partial class UcBidData : UserControl
    {
        #region Methods

        /// <summary>
        /// Added parameter in selected parameter and all parameters if parameter don't exist
        /// </summary>
        public bool AddToSelectedAndAllParametersIfNotExist(string parameterName, List<Element> elements)
        {
            // Returns true only when the parameter is newly added to the selected list; if
            // AddToAllParametersIfNeeded yields null, nothing is saved and false is returned.
            bool result = false;
            ParameterInfo pI = BidDataHolder.AddToAllParametersIfNeeded(parameterName, elements);
            if(pI != null)
            {
                if (BidDataHolder.AddToSelectedParameters(pI))
                {
                    // The selection is persisted only after AddToSelectedParameters reports
                    // success, so a false result leaves the stored settings unchanged.
                    FormContentController.SaveSelectedParameters(BidDataHolder.SelectedParameters);
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Overload for an existing ParameterInfo: the result of AddToAllParametersIfNeeded is
        /// ignored, so the outcome depends only on the selected-list add, and null input returns
        /// false.
        /// </summary>
        public bool AddToSelectedAndAllParametersIfNotExist(ParameterInfo pI)
        {
            bool result = false;
            if (pI != null)
            {
                BidDataHolder.AddToAllParametersIfNeeded(pI);
                if (BidDataHolder.AddToSelectedParameters(pI))
                {
                    FormContentController.SaveSelectedParameters(BidDataHolder.SelectedParameters);
                    result = true;
                }
            }
            return result;
        }
        public void RefreshBidControllWithData()
        {
            // Coloring stays off while the table is rebuilt; afterwards it is switched back on and
            // ColorCells runs once, even if the refresh threw, because the catch swallows every
            // exception.
            performColoring = false;
            try
            {
                // CollectUiData before the rebuild and SetUiData after it capture the filter and
                // sort settings and apply them again to the regenerated data.
                FilterAndSortControl.CollectUiData();
                // Full rebuild: every category in the holder is used, and its elements are
                // extracted again from the model.
                RefreshBidControllWithData(BidDataHolder.Categories, BidDataHolder.ExtractElemenentByCategories(BidDataHolder.Categories));
                if (RecalculateAvailable())
                {
                    // Recalculation runs only when RecalculateAvailable allows it and goes through
                    // TaskExecutor under ModelessDomainName; RecalculateAllFormulas ends with its
                    // own full refresh.
                    TaskExecutor.ExecuteTaskModalOrModless(() => RecalculateAllFormulas(), ModelessDomainName);
                }                
                FilterAndSortControl.SetUiData();
            }
            catch { }
            performColoring = true;
            ColorCells();
        }
        public void RefreshDataTable(ref List<Element> proceedElements, List<string> proceedParameterNames)
        {
            performColoring = false;
            try
            {                
                // With a null or empty element list or null parameter names, nothing is refilled,
                // but coloring is still reset below.
                if (proceedElements != null && proceedElements.Count > 0 && proceedParameterNames != null && proceedElements.Count > 0)
                {
                    // Removed rows are pruned first; the element list is then passed by ref and
                    // may come back shorter, so it is checked again before refilling, and the
                    // caller sees the pruned list.
                    BidDataHolder.CheckTableForRemovedItems();
                    CollectorUtils.CheckElementListForDestroyesElements(ref proceedElements);
                    if(proceedElements != null && proceedElements.Count > 0)
                    {
                        BidDataHolder.RefillValues(proceedElements, proceedParameterNames);
                    }
                }
            }
            catch { }
            performColoring = true;
            ColorCells();
        }
        /// <summary>
        /// Light refresh after parameter writes: it refills only what must change and keeps the
        /// grid's filter state and visible elements.
        /// </summary>
        public void RefreshDataLIGHT(List<Element> proceedElements, List<string> proceedParameterNames, bool addedNewParameter)
        {
            performColoring = false;
            try
            {                              
                if (proceedElements != null && proceedElements.Count > 0 && proceedParameterNames != null && proceedElements.Count > 0)
                {
                    // Pairs with TemporaryRestoreSeenElements below so the same elements stay
                    // visible after the tree is rebuilt.
                    FilterAndSortControl.TemporaryStoreVisibleElements();
                    FilterAndSortControl.CollectUiData();
                    BidDataHolder.CheckTableForRemovedItems();
                    CollectorUtils.CheckElementListForDestroyesElements(ref proceedElements);
                    if (proceedElements != null && proceedElements.Count > 0)
                    {
                        bool hasTypeParameter = ParameterUtilsAc.ContainsTypeParameter(proceedParameterNames, proceedElements);
                        // Falls back to refilling every element when a new parameter column was
                        // added, when ContainsTypeParameter reports true (in Revit, a type
                        // parameter value is shared by all elements of that type), or when every
                        // element was processed. Example: 2 of 10 elements with plain instance
                        // parameters refill just those 2; 10 of 10 refill all.
                        if (addedNewParameter || hasTypeParameter || proceedElements.Count == BidDataHolder.AllElements.Count)
                        {
                            BidDataHolder.RefillAllElementsValues(proceedParameterNames);
                        }
                        else
                        {
                            BidDataHolder.RefillValues(proceedElements, proceedParameterNames);
                        }
                    }
                    // The tree is rebuilt even when every processed element was destroyed, so
                    // removed rows disappear from the grouping.
                    UpdateTree();
                    FilterAndSortControl.TemporaryRestoreSeenElements();
                    FilterAndSortControl.SetUiData();
                }
            }
            catch { }
            performColoring = true;
            ColorCells();
        }
        /// <summary>
        /// Refills only the element info values of the given elements, with no check for destroyed
        /// elements, then rebuilds the tree with the visible set kept.
        /// </summary>
        public void RefreshElementInfoCS(List<Element> proceedElements)
        {
            performColoring = false;
            try
            {
                if (proceedElements != null && proceedElements.Count > 0)
                {
                    FilterAndSortControl.TemporaryStoreVisibleElements();
                    FilterAndSortControl.CollectUiData();
                    BidDataHolder.RefillElementInfosValues(proceedElements);
                    UpdateTree();
                    FilterAndSortControl.TemporaryRestoreSeenElements();
                    FilterAndSortControl.SetUiData();
                }
            }
            catch { }
            performColoring = true;
            ColorCells();
        }
        /// <summary>
        /// The element list acts only as a non-empty gate; its contents are not read, and the
        /// pruning covers the whole table.
        /// </summary>
        public void CheckBidDataElementsForClean(List<Element> proceedElements)
        {
            performColoring = false;
            try
            {
                if (proceedElements != null && proceedElements.Count > 0)
                {
                    FilterAndSortControl.CollectUiData();
                    BidDataHolder.CheckTableForRemovedItems();                    
                    UpdateTree();
                    FilterAndSortControl.SetUiData();
                }
            }
            catch { }
            performColoring = true;
            ColorCells();
        }

        /// <summary>
        /// Refresh additional data and all stored parameters
        /// </summary>
        public void RefreshDataLightByUpdatingInfoAndSavedParameters(List<Element> proceedElements)
        {
            // Same flow as RefreshDataLIGHT, but it refills element info together with all
            // selected parameters instead of named parameters.
            performColoring = false;
            try
            {
                if (proceedElements != null && proceedElements.Count > 0)
                {
                    FilterAndSortControl.TemporaryStoreVisibleElements();
                    FilterAndSortControl.CollectUiData();
                    BidDataHolder.CheckTableForRemovedItems();
                    CollectorUtils.CheckElementListForDestroyesElements(ref proceedElements);
                    if (proceedElements != null && proceedElements.Count > 0)
                    {                        
                        BidDataHolder.RefillElementInfosAndSelectedParametersValues(proceedElements);
                    }
                    UpdateTree();
                    FilterAndSortControl.TemporaryRestoreSeenElements();
                    FilterAndSortControl.SetUiData();
                }
            }
            catch { }
            performColoring = true;
            ColorCells();
        }

        /// <summary>
        /// Refresh additional data and all stored parameters
        /// </summary>
        public void RefreshDataLightByUpdatingInfoAndSavedParametersWithoutRefreshigTree(List<Element> proceedElements)
        {
            // Works on the grid's bound table, which is either a DataTable or a DataView's
            // underlying table, and leaves the tree alone.
            performColoring = false;
            try
            {
                if (proceedElements != null && proceedElements.Count > 0)
                {
                    DataTable tbl = dataGridView.DataSource as DataTable;
                    if(tbl == null && dataGridView.DataSource is DataView)
                    {
                        tbl = (dataGridView.DataSource as DataView).Table;
                    }
                    
                    // Read-only columns are made writable so the refill can write into them; their
                    // names are kept so exactly those columns are made read-only again afterwards.
                    HashSet<string> readOnlyColumns = new HashSet<string>();
                    foreach (DataColumn col in tbl.Columns)
                    {
                        if (col.ReadOnly)
                        {
                            col.ReadOnly = false;
                            readOnlyColumns.Add(col.ColumnName);
                        }
                    }

                    // Both the grid's bound table and the holder's own table are pruned and then
                    // refilled, which keeps them in step without a tree rebuild.
                    BidDataHolder.CheckTableForRemovedItems(tbl);
                    BidDataHolder.CheckTableForRemovedItems();

                    CollectorUtils.CheckElementListForDestroyesElements(ref proceedElements);
                    if (proceedElements != null && proceedElements.Count > 0)
                    {                        
                        BidDataHolder.RefillElementInfosAndSelectedParametersValues(proceedElements, tbl);                        
                        BidDataHolder.RefillElementInfosAndSelectedParametersValues(proceedElements);                        
                    }

                    // Restores the read-only flag only on the columns unlocked above; columns that
                    // were already writable stay as they were.
                    if (readOnlyColumns != null && readOnlyColumns.Count > 0)
                    {
                        foreach (string colName in readOnlyColumns)
                        {
                            tbl.Columns[colName].ReadOnly = true;
                        }
                    }
                }
            }
            catch { }            
            performColoring = true;
            ColorCells();
        }

        /// <summary>
        /// Refresh over every row, with additional data: the refill runs only when the holder's
        /// table has rows, but the tree and UI state are restored either way.
        /// </summary>
        public void RefreshAllDataByUpdatingInfoAndSavedParametersWithAdditionalData()
        {
            performColoring = false;
            try
            {
                FilterAndSortControl.TemporaryStoreVisibleElements();
                FilterAndSortControl.CollectUiData();
                BidDataHolder.CheckTableForRemovedItems();
                if (BidDataHolder.DT != null && BidDataHolder.DT.Rows != null && BidDataHolder.DT.Rows.Count > 0)
                {
                    BidDataHolder.RefillAllElementInfosAndSelectedParametersValuesWithAdditionalData();
                }
                UpdateTree();
                FilterAndSortControl.TemporaryRestoreSeenElements();
                FilterAndSortControl.SetUiData();
            }
            catch { }
            performColoring = true;
            ColorCells();
        }
        /// <summary>
        /// Same as the previous method, without the additional data; RecalculateAllFormulas calls
        /// it after computing values.
        /// </summary>
        public void RefreshAllDataByUpdatingInfoAndSavedParameters()
        {
            performColoring = false;
            try
            {
                FilterAndSortControl.TemporaryStoreVisibleElements();
                FilterAndSortControl.CollectUiData();
                BidDataHolder.CheckTableForRemovedItems();                                
                if(BidDataHolder.DT != null && BidDataHolder.DT.Rows != null && BidDataHolder.DT.Rows.Count > 0)
                {
                    BidDataHolder.RefillAllElementInfosAndSelectedParametersValues();
                }
                UpdateTree();
                FilterAndSortControl.TemporaryRestoreSeenElements();
                FilterAndSortControl.SetUiData();
            }
            catch { }
            performColoring = true;
            ColorCells();
        }

        /// <summary>
        /// Only prunes removed items and rebuilds the tree; UpdateBoundedTableRowValue calls it
        /// when the edited element no longer exists.
        /// </summary>
        public void RefreshTreeByEliminatingDestryedElementsInMainTable()
        {
            performColoring = false;
            try
            {
                FilterAndSortControl.TemporaryStoreVisibleElements();
                FilterAndSortControl.CollectUiData();
                BidDataHolder.CheckTableForRemovedItems();
                UpdateTree();
                FilterAndSortControl.TemporaryRestoreSeenElements();
                FilterAndSortControl.SetUiData();
            }
            catch { }
            performColoring = true;
            ColorCells();
        }   
        /// <summary>
        /// With exactly one category in the holder, that list is returned whatever the elements
        /// are; otherwise the categories are derived from the elements.
        /// </summary>
        public List<Category> ExtractAvailableCategoriesFromElements(List<Element> elements)
        {
            if (BidDataHolder.Categories.Count == 1)
            {
                return BidDataHolder.Categories;
            }
            else
            {
                return CategoryUtils.ExtractAvailableCategoriesFromElements(elements);
            }
        }

        #endregion Methods

        #region Events handlers
        /// <summary>
        /// A double click opens the change-value command only for a writable ElementId parameter of
        /// a single selected element, the kind that CellBeginEdit refuses to edit inline; the
        /// command must also be registered.
        /// </summary>
        protected virtual void dataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {            
            if (!dataGridView.SelectedCells[0].OwningColumn.ReadOnly)
            {
                if (CommandsController != null && CommandsController._commandManager.Commands.ContainsKey(GlobalConstants.menuItemChangeValue))
                {
                    var els = BidDataUtils.GetSelectedElementsAndReadParameters(dataGridView);
                    if (els != null && els.Count == 1)
                    {
                        var pI = els[0].GetParameterFromList(dataGridView.SelectedCells[0].OwningColumn.Name);
                        if (pI != null && !pI.IsReadOnly && pI.StorageType == StorageType.ElementId)
                        {
                            menuItemChangeValue_Click(sender, null);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Decides whether an inline edit may start.
        /// </summary>
        protected virtual void dataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if(dataGridView.SelectedCells.Count > 0)
            {
                var els = BidDataUtils.GetSelectedElementsAndReadParameters(dataGridView);
                if (els != null && els.Count == 1)
                {
                    // Elements from a linked document are never edited in place.
                    if (BelveTra.ElementUtils.DocumentUtils.IsElementLinked(els[0].Element, DocumentHolder.CurrentProjectDocument))
                    {
                        e.Cancel = true;
                        return;
                    }
                    var pI = els[0].GetParameterFromList(dataGridView.SelectedCells[0].OwningColumn.Name);
                    if (pI != null)
                    {
                        // ElementId parameters go through the change-value command instead, and
                        // read-only parameters can't be set, so both cancel the edit.
                        if (pI.StorageType == StorageType.ElementId || pI.IsReadOnly)
                        {
                            e.Cancel = true;
                        }
                    }
                }
                else if (dataGridView.SelectedCells[0].OwningColumn.ReadOnly)
                {
                    e.Cancel = true;
                }
            }

            // Only an accepted edit raises the public CellBeginEdit event and arms
            // AllowCellValueChanged; without it, the validating and value-changed handlers ignore
            // changes that didn't start here.
            if (!e.Cancel)
            {
                if (CellBeginEdit != null)
                {
                    CellBeginEdit(sender, e);
                }
                AllowCellValueChanged = true;
            }
        }
        /// <summary>
        /// Checks only Double parameters: blank input passes, and any exception cancels the edit.
        /// </summary>
        protected virtual void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (AllowCellValueChanged)
            {
                try
                {
                    if (e.FormattedValue != null && !String.IsNullOrWhiteSpace(e.FormattedValue.ToString()))
                    {
                        List<BelveTra.ElementExtentions.StorageClasses.ElementAndParameterInfoList> elementsAndParameters = Utils.BidDataUtils.GetSelectedElementsAndReadParameters(dataGridView);
                        if (elementsAndParameters != null && elementsAndParameters.Count == 1)
                        {
                            string columnName = dataGridView.Columns[e.ColumnIndex].Name;
                            ParameterInfo pI = elementsAndParameters[0].GetParameterFromList(columnName);
                            if (pI != null && pI.StorageType == StorageType.Double)
                            {
                                bool cancel = true;
                                double numberD = 0.0d;
                                // Plain numbers are accepted first; if that fails, the text is
                                // converted from its displayed form using the document units and
                                // the parameter's data type, and the edit is cancelled only if
                                // both attempts fail.
                                if (DoubleUtilities.TryParse(e.FormattedValue.ToString(), out numberD))
                                {
                                    cancel = false;
                                }
                                if (cancel)
                                {
                                    if (MyUnit.ConvertToApiFromVisibleStringValue(e.FormattedValue.ToString(), DocumentHolder.CurrentProjectDocument.GetUnits(), pI.P.Definition.GetDataType(), out numberD))
                                    {
                                        cancel = false;
                                    }
                                }
                                e.Cancel = cancel;
                            }
                        }
                    }
                }
                catch
                {         
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Writes the edited cell back to the model once per armed edit.
        /// </summary>
        protected virtual void dataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (AllowCellValueChanged)
            {
                try
                {
                    if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
                    {
                        List<BelveTra.ElementExtentions.StorageClasses.ElementAndParameterInfoList> elementsAndParameters = Utils.BidDataUtils.GetSelectedElementsAndReadParameters(dataGridView);
                        if (elementsAndParameters != null && elementsAndParameters.Count == 1 && elementsAndParameters[0].ParameterInfoList != null && elementsAndParameters[0].ParameterInfoList.Count > 0)
                        {
                            string columnName = dataGridView.Columns[e.ColumnIndex].Name;

                            ParameterInfo pI = elementsAndParameters[0].GetParameterFromList(columnName);
                            if (pI != null)
                            {
                                // The list is cut down to just the edited parameter, because the
                                // task below accepts exactly one ParameterInfo.
                                elementsAndParameters[0].ParameterInfoList = new List<ParameterInfo>() { pI };

                                // The write runs through TaskExecutor under ModelessDomainName,
                                // since the model is changed there and not in the grid event
                                // itself.
                                TaskExecutor.ExecuteTaskModalOrModless(() => dataGridView_CellValueChanged_Task(elementsAndParameters, e), ModelessDomainName);
                            }
                        }
                    }
                }
                catch { }
                // The flag is reset even after a failure, so each BeginEdit allows one write.
                AllowCellValueChanged = false;
            }
        }
        /// <summary>
        /// Sets the value in a named transaction, regenerates and refreshes the active view, ends
        /// the transaction, then updates the bound rows.
        /// </summary>
        private void dataGridView_CellValueChanged_Task(List<BelveTra.ElementExtentions.StorageClasses.ElementAndParameterInfoList> elementsAndParameters, DataGridViewCellEventArgs e)
        {
            try
            {
                if (elementsAndParameters != null && elementsAndParameters.Count == 1 && elementsAndParameters[0].ParameterInfoList != null && elementsAndParameters[0].ParameterInfoList.Count == 1)
                {
                    ParameterInfo pI = elementsAndParameters[0].ParameterInfoList[0];

                    if (pI != null)
                    {
                        StartTransaction(Ac.Mui.Localization.GetString("menuItemChangeValue"));
                        if (ParameterUtilsAc.SetParameterValueNonApi(DocumentHolder.CurrentProjectDocument, pI.P, dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value))
                        {
                            DocumentRefreshUtils.RegenerateWithRefreshActiveView(DocumentHolder.ActiveUiDocument);
                            // EndTransaction(false, false) runs only after a successful set; the
                            // finally block calls EndTransaction(true, false) on every path,
                            // including failures and a set that returns false.
                            EndTransaction(false, false);
                            UpdateBoundedTableRowValue(e, elementsAndParameters[0].Element, pI);
                        }
                    } 
                }
            }            
            catch
            {
            }
            finally
            {
                EndTransaction(true, false);
            }
        }
        /// <summary>
        /// Pushes a freshly read model value into the table rows after an edit.
        /// </summary>
        public void UpdateBoundedTableRowValue(DataGridViewCellEventArgs e, Element element, ParameterInfo pI)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                List<Element> proceedElements = new List<Element>() { element };                                

                // The element list is passed by ref; if the element was destroyed, the list comes
                // back empty and the else branch rebuilds the tree without it.
                RefreshDataTable(ref proceedElements, new List<string>() { pI.P.Definition.Name });
                if (proceedElements != null && proceedElements.Count > 0)
                {
                    // The value is read again from the parameter as a string, so the row shows
                    // what the model stored and not the raw typed text.
                    pI.Value = ParameterUtilsAc.GetParameterValueString(pI.P);

                    // _newOldRows is keyed by the grid's bound row; when it has an entry, the
                    // mapped row gets the new value in the column of the same name.
                    DataRow row = ((DataRowView)dataGridView.Rows[e.RowIndex].DataBoundItem).Row;
                    if (_newOldRows.ContainsKey(row))
                    {
                        DataRow sourceRow = _newOldRows[row];
                        if (sourceRow != null)
                        {
                            sourceRow[dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].OwningColumn.Name] = pI.Value;
                        }
                    }
                }
                else
                {
                    RefreshTreeByEliminatingDestryedElementsInMainTable();
                }
            }
        }
        /// <summary>
        /// Turns coloring on, recolors the cells and repaints the grid, whatever the checkbox state
        /// passed in.
        /// </summary>
        public void OnSchedulableFieldColorCheckBoxChanged(bool isChecked)
        {
            try
            {
                performColoring = true;
                ColorCells();
                dataGridView.Refresh();
            }
            catch { }
        }
        /// <summary>
        /// Runs only when the holder's table has rows and a ParameterInfoList column, from which
        /// the elements are read.
        /// </summary>
        public void RecalculateAllFormulas()
        {
            try
            {
                if (BidDataHolder.DT != null && BidDataHolder.DT.Rows != null && BidDataHolder.DT.Rows.Count > 0 && BidDataHolder.DT.Columns.Contains("ParameterInfoList"))
                {
                    var elements = Utils.BidDataUtils.GetDataTableRowsElements(BidDataHolder.DT);
                    if (elements != null && elements.Count > 0)
                    {
                        ProgressUtilities.ShowProgress(Ac.Mui.Localization.GetString("messageRecalculatingParameterValuesByFormulas"), true, true);

                        // The family file prefix depends on the display unit system. Imperial
                        // gives "I_FormulaCheckFamily.rfa" and any other system gives
                        // "M_FormulaCheckFamily.rfa".
                        string familyPath = Path.Combine(LibraryLocation, ($"{(DocumentHolder.DisplayUnitSystem == DisplayUnit.IMPERIAL ? "I" : "M")}_FormulaCheckFamily.rfa"));

                        // Each formula with a parameter and non-blank formula text is calculated
                        // for all elements; a user stop is checked before and after each formula,
                        // so at most the current formula finishes after a stop.
                        foreach (var formula in FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas)
                        {
                            if (ProgressUtilities.WasTerminatedByUser())
                            {
                                break;
                            }
                            if (formula != null && formula.CurrentFormula != null && formula.Parameter != null && !(string.IsNullOrWhiteSpace(formula.CurrentFormula.formulaTXT)))
                            {
                                ProgressUtilities.SetStatus(String.Format(Ac.Mui.Localization.GetString("messageCalculatingFormula"), formula.CurrentFormula.formulaTXT));

                                formula.CurrentFormula.CalculateFormulaForElements(DocumentHolder.CurrentProjectDocument, elements, formula.Parameter, familyPath, IsModeless);
                            }


                            if (ProgressUtilities.WasTerminatedByUser())
                            {
                                break;
                            }
                        }
                        // After the loop, the progress window is hidden and a full refresh reloads
                        // the values the formulas wrote.
                        ProgressUtilities.Hide();
                        RefreshAllDataByUpdatingInfoAndSavedParameters();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies each row of newDataTable that passes the current filter into the grid's bound
        /// table, matching columns by name.
        /// </summary>
        public void AddNewDataRowsToGrid(DataTable newDataTable)
        {
            try
            {
                DataTable tbl = dataGridView.DataSource as DataTable;
                if (tbl == null && dataGridView.DataSource is DataView)
                {
                    tbl = (dataGridView.DataSource as DataView).Table;
                }

                if (tbl != null && tbl.Columns != null)
                {
                    foreach (DataRow row in newDataTable.Rows)
                    {
                        // Rows that fail the active filter are skipped, so the grid only gets rows
                        // it would show.
                        if (FilterAndSortControl.CheckRowFilter(row, tbl))
                        {
                            DataRow newRow = tbl.NewRow();
                            foreach (DataColumn column in tbl.Columns)
                            {
                                // A column missing from the source row throws and is skipped, so
                                // that cell keeps its default; for example, a grid with columns A,
                                // B and C given a row with A and B leaves C as DBNull.
                                try
                                {
                                    newRow[column.ColumnName] = row[column.ColumnName];
                                }
                                catch { }
                            }
                            tbl.Rows.Add(newRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Delegates removal by element id to BidDataUtils for this grid.
        /// </summary>
        public void RemoveDataRowsFromGrid(List<int> elementIdsForRemove)
        {
            Utils.BidDataUtils.RemoveDataRowsFromGrid(dataGridView, elementIdsForRemove);
        }

        /// <summary>
        /// Adds the holder's rows under the grouping tree. BeginUpdate and EndUpdate suppress
        /// repainting while nodes are added.
        /// </summary>
        public void AddNewDataRowentryToTreeView()
        {
            treeView.BeginUpdate();
            TreeNode lastNode = null;
            // An empty tree gets a root named after the project information, or a localized
            // default when that name is blank; otherwise the first root node is reused.
            if (treeView.Nodes == null || treeView.Nodes.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(BidDataHolder.DocumentHolder.ProjectInformationName))
                {
                    lastNode = treeView.Nodes.Add(BidDataHolder.DocumentHolder.ProjectInformationName);
                }
                else
                {
                    lastNode = treeView.Nodes.Add(Ac.Mui.Localization.GetString("globalCaptionDocument"));
                }
            }
            else
            {
                lastNode = treeView.Nodes[0];
            }

            foreach (DataRow row in BidDataHolder.DT.Rows)
            {
                DataRow dataRow = row;
                TreeNode tn = lastNode;   
                // Each row walks _groupFields in order, reusing the child whose tag holds an equal
                // value or creating a new one. Example: with fields [Category, Level], a row
                // (Walls, L1) makes root/Walls/L1, and a later (Walls, L2) reuses Walls and adds
                // L2. Fields missing from the table are skipped.
                foreach (string groupField in _groupFields)
                {
                    if (!BidDataHolder.DT.Columns.Contains(groupField))
                    {
                        continue;
                    }

                    object value = dataRow[groupField];
                    TreeNode newNode = null;
                    foreach (TreeNode node in tn.Nodes)
                    {
                        BidBrowserTreeViewTag tag = node.Tag as BidBrowserTreeViewTag;
                        if (value.Equals(tag.FieldValue))
                        {
                            newNode = node;
                            break;
                        }
                    }
                    if (newNode == null)
                    {
                        // A database null reads as DBNull, whose text is empty, so such rows share
                        // a node with the localized empty caption.
                        if (value == null || string.IsNullOrEmpty(value.ToString()))
                        {
                            newNode = tn.Nodes.Add(BelveTra.Revit.Extentions.Utilities.TranslationUtilities.GetMessageText("globalCaptionEmptyPlus"));                            
                        }
                        else
                        {
                            newNode = tn.Nodes.Add(value.ToString());
                        }
                        newNode.Tag = new BidBrowserTreeViewTag(groupField, value);
                    }
                    tn = newNode;
                }
                
                // The leaf node maps to its rows in _treeRows; a row already listed is not added
                // again, so repeated calls don't duplicate rows.
                if (!_treeRows.ContainsKey(tn))
                {
                    _treeRows.Add(tn, new List<DataRow>());
                }
                if (!_treeRows[tn].Contains(dataRow))
                {
                    _treeRows[tn].Add(dataRow);
                }
            }
            treeView.EndUpdate();
        }
        /// <summary>
        /// A subscribed ImportFromExcelClick handler replaces the built-in import entirely.
        /// </summary>
        private void buttonImportFromExcel_Click(object sender, EventArgs e)
        {
            if (ImportFromExcelClick != null)
            {
                ImportFromExcelClick(sender, e);
            }
            else
            {
                if (dataGridView != null && dataGridView.DataSource != null)
                {
                    try
                    {
                        // The Excel table is built from the grid table's schema, with a hidden
                        // integer Id column; the internal ParameterInfoList and AGAElementHid
                        // columns are removed before the import fills it by ref.
                        DataTable dtForExcel = ((DataTable)dataGridView.DataSource).Clone();
                        dtForExcel.Columns.Add("Id", typeof(Int32));
                        dtForExcel.Columns["Id"].ExtendedProperties.Add("Visible", false);

                        foreach (DataRow row in dtForExcel.Rows)
                        {
                            row["Id"] = (row["AGAElementHid"] as ElementInfoCS).Id;
                        }
                        dtForExcel.Columns.Remove("ParameterInfoList");
                        dtForExcel.Columns.Remove("AGAElementHid");
                        Import.ImportFromExcel(ref dtForExcel);
                        ChangeValues(dtForExcel);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Applies imported values to the model in a single transaction, then refreshes only what
        /// changed.
        /// </summary>
        public void ChangeValues(DataTable dtForExcel)
        {
            try
            {
                if (dtForExcel != null && dtForExcel.Rows.Count > 0)
                {
                    List<Element> proceedElements = new List<Element>();
                    List<string> proceedParNames = new List<string>();
                    StartTransaction(Ac.Mui.Localization.GetString("menuItemChangeValue"));
                    foreach (DataRow row in dtForExcel.Rows)
                    {

                        // Each row's Id names the element; every column that matches an instance
                        // or type parameter of that element is written, except read-only columns
                        // and Id itself.
                        string id = row["Id"].ToString();
                        if (id != null)
                        {
                            Element el = this.DocumentHolder.CurrentProjectDocument.GetElement(new ElementId(Int32.Parse(id)));
                            foreach (DataColumn column in dtForExcel.Columns)
                            {
                                string parameterName = column.ColumnName;
                                Parameter p = ParameterUtilsAc.GetParameter_InstanceOrType(el, parameterName);
                                if (p != null)
                                {
                                    if(!column.ReadOnly && parameterName != "Id")
                                    {
                                        object value = row[parameterName];
                                        if (ParameterUtilsAc.SetParameterValueNonApi(DocumentHolder.CurrentProjectDocument, p, value))
                                        {
                                            // The element is added once per successful write, so
                                            // it can appear several times, while parameter names
                                            // are kept unique.
                                            proceedElements.Add(el);
                                            if (!proceedParNames.Any(x => x == parameterName))
                                            {
                                                proceedParNames.Add(parameterName);
                                            }
                                        }
                                    }                                    
                                }
                            }
                        }
                    }
                    // The transaction is ended without the true flag and the light refresh runs
                    // only when at least one write succeeded; the finally block then calls
                    // EndTransaction(true, false) on every path.
                    if(proceedElements.Count > 0 && proceedParNames.Count > 0)
                    {
                        EndTransaction(false, false);
                        RefreshDataLIGHT(proceedElements, proceedParNames, false);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                EndTransaction(true, false);
            }
            // ExecuteUpdater is set to true after the import, whether or not it succeeded.
            ExecuteUpdater = true;
        }
        #endregion Events handlers

        /// <summary>
        /// Disposes the components container when called with disposing set to true, then lets the
        /// base control release its resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
