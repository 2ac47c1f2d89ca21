/*
 * Loads Revit elements into a table, shows them in the embedded bidBrowser grid and tree, and
 * rebuilds that view when the categories, chosen columns or tree contents change. Init and InitNew
 * store the application and selection, reset the parameter maps, ask for categories when no
 * elements are given, and then build _dataTable through ElementsToDataTable before passing it to
 * bidBrowser.Init together with selectedParameters and controler. The chosen column list is kept
 * in _selectedParametersInfoList and selectedParameters, loaded from and saved to a file named by
 * _specifiedParametersFileName, and must be set before the browser is initialised. RegenerateTree
 * rebuilds the table from the elements held in bidBrowser.ElementsDictionary and restores the
 * selected tree node. Context menu handlers copy and paste grid cells and open parameter creation
 * for the selected rows.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using BelveTra.Repository;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Global;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.BID;
using Autodesk.Revit.DB.Electrical;
using BelveTra.Revit.Extentions.Common;
using Ac.Mui;
using Application = System.Windows.Forms.Application;

// ReSharper disable once CheckNamespace
namespace BelveTra.Revit.Extentions.Common.Controls
{
    using BelveTra.Common.Excecutors;
    using AppDomainBasedStatic = BelveTra.Common.Excecutors.AppDomainBasedStatic;
    using BelveTra.ElementExtentions;
    using BelveTra.Revit.Extentions.BID;
    using BelveTra.Revit.Extentions.Common.Controls.DataReader;
    using BelveTra.Revit.Extentions.Common.Controls.Modify2;
    using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
    using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers.ModifyModlessFormControls;
    using BelveTra.Revit.Extentions.Common.Interfaces;
    using BelveTra.Revit.Extentions.Common.Normatives;
    using BelveTra.Revit.Extentions.Utilities;
    using BelveTra.Utilities;

    public partial class ElementBrowserModify2 : UserControl
    {
        #region Context Menu Event handlers
        /// <summary>
        /// Works only when the hosting form is a MODIFY2_TEST. It collects the non-null elements
        /// behind the selected rows and stops with a message if they span more than one category.
        /// With a LibraryLocation set, it runs NormativeData inside a SubTransaction and commits
        /// only on Succeeded; without one, it opens GeneralParameterCreatorForm as a modal dialog
        /// and refreshes the data on OK.
        /// </summary>
        private void menuItemShowGeneralParameterCreationForm_Click(object sender, EventArgs e)
        {
            // FindForm returns the top-level form, and the as-cast yields null for any other form
            // type, so the handler then does nothing.
            MODIFY2_TEST parentForm = this.FindForm() as MODIFY2_TEST;
            if (parentForm == null)
            {
                return;
            }

            List<ElementInfoCS> selectedElementInfos = GetSelectedElementInfoCSList();

            if (selectedElementInfos != null && selectedElementInfos.Count > 0)
            {
                List<Element> selectedElements = new List<Element>();

                // Holds category ids, so a count above one means mixed categories. For example,
                // two walls and a door give a set of two ids and the message is shown. Elements
                // without a category are still added to selectedElements but add nothing to this
                // set.
                HashSet<int> categoriesSet = new HashSet<int>();
                foreach (ElementInfoCS selectedElementInfo in selectedElementInfos)
                {
                    if (selectedElementInfo == null || selectedElementInfo.Element == null)
                    {
                        continue;
                    }
                    selectedElements.Add(selectedElementInfo.Element);
                    if (selectedElementInfo.Element.Category != null && selectedElementInfo.Element.Category.Id != null)
                    {
                        if (!categoriesSet.Contains(selectedElementInfo.Element.Category.Id.IntegerValue))
                        {
                            categoriesSet.Add(selectedElementInfo.Element.Category.Id.IntegerValue);
                        }
                    }
                }

                // A selection whose elements all lack a category leaves the set empty and passes
                // this check.
                if (categoriesSet.Count > 1)
                {
                    MessageBox.Show(Ac.Mui.Localization.GetString("messagePleaseSelectOnlyOneCartegory"), Ac.Mui.Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                if (parentForm.LibraryLocation != null)
                {
                    // Created before the try so the catch can roll it back. A Revit SubTransaction
                    // can only be started while a Transaction is already open on the same
                    // document.
                    SubTransaction subTransaction = new SubTransaction(uiApp.ActiveUIDocument.Document);

                    try
                    {
                        // The category id comes from this dictionary, not from categoriesSet built
                        // above. Both early returns happen before Start, so no sub-transaction is
                        // opened in those cases.
                        Dictionary<int, Category> categories = this.GetAllElementsCategories();
                        if (categories == null)
                        {
                            return;
                        }

                        if (categories.Count != 1)
                        {
                            return;
                        }

                        subTransaction.Start();
                        NormativeData normativeData = new NormativeData(uiApp, parentForm.LibraryLocation, null);
                        // ElementAt(0) is valid here because the count was checked to be exactly
                        // one.
                        normativeData.CategoryId = categories.ElementAt(0).Key;
                        normativeData.Elements = selectedElements;
                        string caption = Ac.Mui.Localization.GetString("menuItemShowGeneralParameterCreationForm");
                        Autodesk.Revit.UI.Result exitResult = normativeData.ManageData("PV_M_", caption);
                        if (exitResult == Result.Succeeded)
                        {
                            // The document is regenerated before RefreshAllData re-reads the data
                            // and again after it, and the commit comes last. A result other than
                            // Succeeded undoes every change NormativeData made.
                            DocumentRefreshUtils.RegenerateDocument(uiApp.ActiveUIDocument.Document);
                            this.RefreshAllData(removeAdditionalColumns: false);
                            DocumentRefreshUtils.RegenerateDocument(uiApp.ActiveUIDocument.Document);
                            SubTransactionUtilities.Commit(subTransaction);
                        }
                        else
                        {
                            SubTransactionUtilities.RollBack(subTransaction);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is dropped after the rollback, so the user gets no
                        // message.
                        SubTransactionUtilities.RollBack(subTransaction);
                    }
                }
                else
                {
                    // This branch opens no sub-transaction; the form is given the selected
                    // elements directly.
                    GeneralParameterCreatorForm form = new GeneralParameterCreatorForm(this.uiApp, Ac.Mui.Localization.GetString("commandCreateParametes"), selectedElements, useOpeningFileExistMap: true);
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        this.RefreshAllData(removeAdditionalColumns: false);
                    }
                }
            }
            else
            {
                MessageBox.Show(Ac.Mui.Localization.GetString("messagePleaseSelectOneDataRow"), Ac.Mui.Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Initalices element browser tree view with default parameters
        /// </summary>
        /// <param name="defaultParametersList"></param>
        public virtual void InitWithDefaultSelectedParameters(string specifiedParametersFileName, List<ParameterInfo> defaultParametersList)
        {
            // Set first so the file name is in place when the load and save calls below run.
            _specifiedParametersFileName = specifiedParametersFileName;

            try
            {
                // A load that throws is handled like a missing list, which sends control to the
                // defaults branch.
                _selectedParametersInfoList = LoadSelectedParameters();
            }
            catch
            {
                _selectedParametersInfoList = null;
            }

            if (_selectedParametersInfoList != null)
            {
                selectedParameters = new List<string>(_selectedParametersInfoList.Select(x => x.Name));
            }
            else
            {
                try
                {
                    // The defaults are written first and adopted only if the save succeeds. If it
                    // throws, _selectedParametersInfoList stays null and selectedParameters keeps
                    // whatever value it had before.
                    SaveSelectedParameters(defaultParametersList);

                    _selectedParametersInfoList = defaultParametersList;
                    selectedParameters = new List<string>(_selectedParametersInfoList.Select(x => x.Name));
                }
                catch
                {
                    _selectedParametersInfoList = null;
                }
            }

            // Hands the file name on to the single-argument Init overload.
            Init(specifiedParametersFileName);
        }

        /// <summary>
        /// Returns the index of the first ToolStripSeparator, for example 2 for [item, item,
        /// separator]. It also returns 0 when there is no separator, so that result cannot be told
        /// apart from a separator in the first position.
        /// </summary>
        internal int GetFirstMenuSeparatorIndex(ToolStripItemCollection toolStripItemCollection)
        {
            for (int i = 0; i < toolStripItemCollection.Count; i++)
            {
                if (toolStripItemCollection[i] is ToolStripSeparator)
                {
                    return i;
                }
            }
            return 0;
        }

        protected void bidBrowser_AfterDelete(object sender, EventArgs e)
        {
            // Paired with bidBrowser_BeforeDelete: the flag is false while a delete is running and
            // true once it has finished.
            _bem._deleteCompleted = true;
        }

        protected virtual void bidBrowser_BeforeDelete(object sender, EventArgs e)
        {
            _bem._deleteCompleted = false;
        }

        /// <summary>
        /// Unlike InitWithDefaultSelectedParameters, this has no try/catch, so load or save
        /// exceptions reach the caller. When nothing is stored, DefaultColumnsInitialization is
        /// given the null list, and its result is saved and adopted. AddSpecialColumns always runs
        /// last.
        /// </summary>
        public virtual void RefreshSelectedParameters(string specifiedParametersFileName)
        {
            _specifiedParametersFileName = specifiedParametersFileName;
            _selectedParametersInfoList = LoadSelectedParameters();

            if (_selectedParametersInfoList != null)
            {
                selectedParameters = new List<string>(_selectedParametersInfoList.Select(x => x.Name));
            }
            else
            {
                _selectedParametersInfoList = DefaultColumnsInitialization(_selectedParametersInfoList);
                SaveSelectedParameters(_selectedParametersInfoList);
                selectedParameters = new List<string>(_selectedParametersInfoList.Select(x => x.Name));
            }

            AddSpecialColumns();
        }

        public virtual bool Init(
            Form form,
            UIApplication uiApp,
            List<Document> allDocuments,
            List<ElementInfoCS> elements,
            HashSet<ElementInfoCS> selectedElements)
        {
            // Forwards with a null category dialog, so the full overload creates its own dialog if
            // one is needed.
            return Init(form, uiApp, allDocuments, elements, selectedElements, null);
        }

        public virtual bool Init(
            Form form,
            UIApplication uiApp,
            List<Document> allDocuments,
            List<ElementInfoCS> elements,
            HashSet<ElementInfoCS> selectedElements,
            SelectCategoryModify2 formSelectCategory)
         {
            // Returns false when the category dialog is cancelled or no table can be built, and
            // true after bidBrowser.Init. The parameter maps are replaced, and BuildTable fills
            // them through ref.
            this.uiApp = uiApp;
            this.selectedElements = selectedElements;

            allParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            // Copies the empty map created just above, so commonParameters also starts empty.
            commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
            ElementsToDataTable elementsToDataTable = new ElementsToDataTable(false);

            // With no elements given, the user picks a category. The chosen elements replace the
            // local list and are added to selectedElements, which is the same set object stored in
            // this.selectedElements, so the field sees the additions. That set must not be null on
            // this path.
            if (elements.Count == 0)
            {
                if (formSelectCategory == null)
                {
                    formSelectCategory = new SelectCategoryModify2(this.uiApp);
                }
                
                formSelectCategory.ShowDialog();
                if (formSelectCategory.DialogResult == DialogResult.OK)
                {
                    elements = formSelectCategory.CategoryElements;
                    foreach (ElementInfoCS item in elements)
                    {
                        selectedElements.Add(item);
                    }
                }
                else
                {
                    return false;
                }
            }

            // Defaulted to an empty set so BuildTable never receives null for the hidden
            // parameters.
            if (this.HiddenParameters == null)
            {
                this.HiddenParameters = new HashSet<string>();
            }

            _dataTable = elementsToDataTable.BuildTable(elements, hiddenColumns, HiddenParameters, ref allParameters, ref commonParameters, allDocuments, AddBidGoupingParameters);

            if (_dataTable == null)
            {
                return false;
            }

            try
            {
                // The controller may optionally adjust the table and allParameters before display.
                // Any exception it throws is ignored, and the unadjusted table is still shown.
                IBidBrowserDataProceeder proceeder = controler as IBidBrowserDataProceeder;
                if (proceeder != null)
                {
                    proceeder.PrepareBidBrowserData(_dataTable, ref allParameters);
                }
            }
            catch (Exception ex)
            {

            }

            // Uses selectedParameters as it stands, so the column list must already be set, for
            // example by InitWithDefaultSelectedParameters.
            bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);

            return true;
        }

        /// <summary>
        /// Rebuilds _dataTable from _allElements and _allDocuments and reinitialises the browser.
        /// It returns false only when BuildTable yields null. It does not reset allParameters,
        /// commonParameters or hiddenColumns; InitNew resets them before calling it.
        /// </summary>
        protected bool InitData()
        {
            ElementsToDataTable elementsToDataTable = new ElementsToDataTable(false);
            // When the flag is set, the table is built from the chosen columns in
            // _selectedParametersInfoList, so that list must be loaded first.
            if (!useCreateTableBySelectedParameters)
            {
                _dataTable = elementsToDataTable.BuildTable(_allElements, hiddenColumns, ref allParameters, ref commonParameters, _allDocuments, false, true, ref groupingParameters);
            }
            else
            {
                _dataTable = elementsToDataTable.BuildTableBySelectedParametersWithAllParametersExtraction(_allElements, _selectedParametersInfoList, hiddenColumns, new HashSet<string>(), ref allParameters, ref commonParameters, _allDocuments, false, true, ref groupingParameters);
            }

            if (_dataTable == null)
            {
                return false;
            }

            bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);

            return true;
        }

        /// <summary>
        /// Prompts for one or more categories and fills elements through ref. It also replaces
        /// controler and the selected-parameters file to match the choice and raises
        /// SelectedCategoriesChanged. It returns false when the prompt is cancelled or nothing is
        /// chosen. ProgressUtilities.Hide is called before each of the three returns.
        /// </summary>
        protected virtual bool InitFromEmptySelection(List<Document> allDocuments, ref List<ElementInfoCS> elements)
        {
            System.GC.Collect();

            // The current _selectedCategories list is passed in before it is replaced below.
            ModifyElementsCategories modifyElementCategory = new ModifyElementsCategories(uiApp.ActiveUIDocument.Document, null, _selectedCategories);
            modifyElementCategory.MultiSelect = true;
            bool res = modifyElementCategory.PromptSelectCategoryWithCategoryGroupingTabs(null);
            if (res)
            {
                List<Category> catSelected = modifyElementCategory.SelectedCategories;

                // Both are replaced before the empty check, so an empty choice leaves the caller's
                // list and _selectedCategories empty as well as returning false.
                this._selectedCategories = new List<Category>();
                elements = new List<ElementInfoCS>();

                if (catSelected == null || catSelected.Count == 0)
                {
                    ProgressUtilities.Hide();
                    return false;
                }

                selectedCategories.Clear();

                foreach (var cat in catSelected)
                {
                    try
                    {
                        _selectedCategories.Add(cat);
                        try
                        {
                            // The dictionary is keyed by name, so a second category with the same
                            // name throws here. That exception is ignored, and the category stays
                            // in _selectedCategories but not in the dictionary.
                            selectedCategories.Add(cat.Name, cat);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }

                // A single category gets its own column file, selectedParametersFilePreffix + Name
                // + ".xml"; a category named Walls, for example, gives the prefix followed by
                // "Walls.xml". Several categories share the prefix plus "Default.xml". In both
                // cases a new controller is built from the grouping prefix and the same file name
                // and is also handed to bidBrowser.
                if (_selectedCategories.Count == 1)
                {
                    _isMultipleCategories = false;
                    string partial = _selectedCategories[0].Name + ".xml";
                    string fileName = selectedParametersFilePreffix + partial;
                    controler = new ElementInfoControlerModify2(groupingFilePreffix + fileName, fileName);
                    bidBrowser._controler = controler;
                    _specifiedParametersFileName = fileName;

                    // Runs after the new controller and file name are set, so the columns load
                    // from the file for the new choice.
                    this.RefreshSelectedParameters(fileName);

                    SelectedCategoriesChanged.Invoke(_selectedCategories[0].Name, null);
                }
                else
                {
                    _isMultipleCategories = true;
                    string fileName = selectedParametersFilePreffix + "Default" + ".xml";
                    controler = new ElementInfoControlerModify2(groupingFilePreffix + fileName, fileName);
                    bidBrowser._controler = controler;
                    _specifiedParametersFileName = fileName;

                    this.RefreshSelectedParameters(fileName);

                    SelectedCategoriesChanged.Invoke("", null);
                }

                {
                    // The browser's current groups are read once and used for every category's
                    // element lookup.
                    var groups = bidBrowser.GetSelectedGroups();

                    foreach (var cat in _selectedCategories)
                    {
                        try
                        {
                            ElementInfoCS.GetCategoryPartialElementInfoCS(
                                allDocuments,
                                cat,
                                ref elements, groups);
                        }
                        catch
                        {
                            // An exception stops the loop, keeping the elements collected for
                            // earlier categories and skipping the rest.
                            break;
                        }
                    }
                }

                ProgressUtilities.Hide();
                return true;
            }
            else
            {
                ProgressUtilities.Hide();
                return false;
            }
        }

        /// <summary>
        /// Unlike Init, this keeps the documents, and the elements are finally built by InitData.
        /// An empty element list triggers the category prompt, which can replace elements through
        /// ref; cancelling that prompt returns false without building a table.
        /// </summary>
        public virtual bool InitNew(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements)
        {
            this.uiApp = uiApp;
            this.selectedElements = selectedElements;
            _allDocuments = allDocuments;
            _selectedCategories = new List<Category>();

            // Reset here because InitData does not clear these maps itself.
            allParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            commonParameters = new Dictionary<string, ParameterInfo>(allParameters);

            if (elements.Count == 0)
            {
                if (!InitFromEmptySelection(allDocuments, ref elements))
                {
                    return false;
                }
            }

            _allElements = elements;

            return InitData();
        }
        #endregion

        /// <summary>
        /// After the category list form is shown, it selects exactly the rows whose CategoryElement
        /// cell holds a category named like one in _selectedCategories and deselects the others.
        /// Matching is by name, not by id. Rows whose cell holds no Category keep their selection
        /// state. Nothing happens when no categories are stored.
        /// </summary>
        protected virtual void FormShowData_FormAfterShown(object sender, EventArgs e)
        {
            if (_selectedCategories != null)
            {
                if (_selectedCategories.Count > 0)
                {
                    FormShowData form = sender as FormShowData;
                    
                    if (form != null)
                    {
                        foreach (DataGridViewRow row in form.dataGrid.Rows)
                        {
                            Category category = row.Cells["CategoryElement"].Value as Category;
                            if (category != null)
                            {
                                bool exists = false;
                                foreach (Category selectedCategory in _selectedCategories)
                                {
                                    if (selectedCategory.Name == category.Name)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }

                                if (exists)
                                {
                                    row.Selected = true;
                                }
                                else
                                {
                                    row.Selected = false;
                                }
                            }
                        }

                        form.Width = 300;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after a reconfiguration and shows again only the rows captured by
        /// bidBrowser_BeforeConfigure, matching the ElementInfoCS stored in each row's
        /// AGAElementHid column. If filtering throws, all rows stay visible.
        /// </summary>
        protected virtual void bidBrowser_AfterConfigure(object sender, EventArgs e)
        {
            if (selectedElementsFromCurrentGridView != null && selectedElementsFromCurrentGridView.Count > 0)
            {
                try
                {
                    bidBrowser.FilterRows(
                        (a => selectedElementsFromCurrentGridView.Contains((ElementInfoCS)((DataRow)a)["AGAElementHid"])));
                }
                catch
                {
                }
            }
        }

        private void bidBrowser_BeforeConfigure(object sender, EventArgs e)
        {
            // Captures the visible elements before reconfiguring, so this must run before
            // bidBrowser_AfterConfigure.
            selectedElementsFromCurrentGridView = GetCurrentGridViewRows();
        }

        /// <summary>
        /// The first cell fixes the row index, and any later cell on another row returns false. For
        /// example, cells on rows 4, 4 and 5 give false. An empty collection returns true.
        /// </summary>
        private bool IsSelectedCellsOnSameRow(DataGridViewSelectedCellCollection dataGridViewSelectedCellCollection)
        {
            int rowIndex = -1;
            foreach (var cell in dataGridViewSelectedCellCollection)
            {
                if (rowIndex != -1)
                {
                    if (((DataGridViewCell)cell).RowIndex != rowIndex)
                    {
                        return false;
                    }

                }
                else
                {
                    rowIndex = ((DataGridViewCell)cell).RowIndex;
                }
            }
            return true;
        }

        private void miPaste_Click(object sender, EventArgs e)
        {
            // Paste needs exactly one target cell and a prior copy. Each copied cell keeps its
            // offset from the copied block's top-left corner. For example, copies at (row 2, col
            // 3) and (row 3, col 4) with a minimum of (2, 3), pasted at (10, 1), land at (10, 1)
            // and (11, 2).
            if (bidBrowser.DataGridView.SelectedCells.Count == 1 && cells != null)
            {
                DataGridViewCell toCell = bidBrowser.DataGridView.SelectedCells[0];

                foreach (var cellModel in cells)
                {
                    int colIndex = toCell.ColumnIndex + cellModel.ColumnIndex - minColumnIndex;
                    int rowIndex = toCell.RowIndex + cellModel.RowIndex - minRowIndex;
                    // Targets outside the grid and read-only cells are skipped one by one; the
                    // rest of the block is still pasted.
                    if (colIndex < 0 || colIndex >= bidBrowser.DataGridView.ColumnCount || rowIndex >= bidBrowser.DataGridView.RowCount || rowIndex < 0)
                    {
                        continue;
                    }
                    DataGridViewCell dataGridViewCell = bidBrowser.DataGridView.Rows[rowIndex].Cells[colIndex];
                    if (dataGridViewCell.ReadOnly)
                    {
                        continue;
                    }

                    // cells holds the cell objects rather than copies of their values, so the
                    // value pasted is the one each source cell has at paste time.
                    dataGridViewCell.Value = cellModel.Value;
                }
            }
        }

        private void miCopy_Click(object sender, EventArgs e)
        {
            // Replaces any earlier copy. With no selected cells the list stays empty and the
            // minimums stay at Int32.MaxValue, so a later paste writes nothing.
            cells = new List<DataGridViewCell>();

            minRowIndex = Int32.MaxValue;
            minColumnIndex = Int32.MaxValue;

            foreach (DataGridViewCell cell in bidBrowser.DataGridView.SelectedCells)
            {
                if (cell.ColumnIndex < minColumnIndex)
                {
                    minColumnIndex = cell.ColumnIndex;
                }
                if (cell.RowIndex < minRowIndex)
                {
                    minRowIndex = cell.RowIndex;
                }

                cells.Add(cell);
            }
        }

        /// <summary>
        /// Re-prompts for categories, and on success refreshes the data. A modal MODIFY2_TEST host
        /// instead selects the chosen categories' elements in the document, sets the ChangeCategory
        /// exit code and closes, skipping the rebuild. A modeless host queues the category-change
        /// handler through the task executor and then continues with the rebuild here.
        /// </summary>
        public virtual void GenericButton1_Click(object sender, System.EventArgs e)
        {
            if (InitFromEmptySelection(_allDocuments, ref _allElements))
            {
                MODIFY2_TEST parentForm = this.FindForm() as MODIFY2_TEST;
                if (parentForm != null)
                {
                    if (parentForm.Modal)
                    {
                        SelectionUtils.SelectElementsInDocument(uiApp.ActiveUIDocument, _selectedCategories, true);
                        parentForm.ExitCode = FormExitCodes.ChangeCategory;
                        parentForm.Close();
                        return;
                    }
                    else
                    {
                        AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(new Action(() => ModifyModlessTriger.UpdateTriggerCategoriesHandler(uiApp.ActiveAddInId, uiApp.ActiveUIDocument.Document, _selectedCategories)), "");
                    }
                }

                // _allElements was refilled through ref by InitFromEmptySelection, so the table is
                // rebuilt from the new categories. The multi-configuration controller is then
                // reinitialised with this control, and any exception there is ignored.
                InitData();

                try
                {
                    if (FormMultiConfigurationController != null)
                    {
                        ElementBrowserModify2 instance = this;
                        FormMultiConfigurationController.InitController(ref instance, false);
                        if (FormMultiConfigurationController.SortFilterController != null)
                        {
                            FormMultiConfigurationController.CloseDataRefresh();
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        public virtual void GenericButton_Click(object sender, EventArgs e)
        {
            // Cleared first, so a cancelled dialog leaves the field null.
            _selectedParametersInfoList = null;
            HashSet<ElementInfoCS> selectedElementsFromCurrentGridView = GetCurrentGridViewRows();
            
            bool hasPreviousElementsList = false;

            // Records whether the browser held tree elements before the dialog; this decides below
            // whether the tree is regenerated.
            if (bidBrowser.ElementsDictionary != null && bidBrowser.ElementsDictionary.Count > 0)
            {
                hasPreviousElementsList = true;
            }

            SelectElementsForm form = new SelectElementsForm(allParameters, commonParameters, LoadSelectedParameters());
            DgvUtils dgvUtils = new DgvUtils();
            dgvUtils.KeyFieldName = "Description";
            // Key presses in the available-parameters grid go to DgvUtils, which uses the
            // Description column as its key field.
            form.dgAvailable.KeyPress += new KeyPressEventHandler(dgvUtils.DataGridView_SetCurrentCell);

            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                // The choice is saved to the parameters file and then adopted in both the info
                // list and the name list.
                SaveSelectedParameters(form.SelectedParameters);
                _selectedParametersInfoList = form.SelectedParameters;
                selectedParameters = new List<string>(form.SelectedParameters.Select(x => x.Name));

                AddSpecialColumns();

                bool regenerateTable = true;
                // When a subscriber is attached to AfterSelectParameters, it replaces the whole
                // refresh below.
                if (AfterSelectParameters == null)
                {
                    // UI state is collected before bidBrowser.Init and restored by SetUiData
                    // afterward. When the table was built from the chosen columns,
                    // AddMissingValues fills in columns that are new in this choice.
                    bidBrowser.CollectUiData();

                    if (useCreateTableBySelectedParameters)
                    {
                        ElementsToDataTable.AddMissingValues(_selectedParametersInfoList, ref _dataTable);
                    }

                    // With a tree controller and tree elements present, reinitialising is enough.
                    // Otherwise, if elements existed before the dialog, RegenerateTree rebuilds
                    // the table from them.
                    if (bidBrowser.treeViewController != null && bidBrowser.ElementsDictionary != null && bidBrowser.ElementsDictionary.Count > 0)
                    {
                        bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);
                        regenerateTable = false;
                    }
                    else
                    {
                        bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);
                        if (hasPreviousElementsList)
                        {
                            RegenerateTree(hasPreviousElementsList);
                        }
                    }

                    bidBrowser.SetUiData();
                }
                else
                {
                    AfterSelectParameters(null, null);
                }

            }
        }

        /// <summary>
        /// Same flow as GenericButton_Click, but without saving and restoring UI state and without
        /// AddMissingValues. After a plain reinitialisation it filters back to the rows that were
        /// visible before the dialog.
        /// </summary>
        protected virtual void GenericButtonReadElements_Clickxx(object sender, EventArgs e)
        {
            _selectedParametersInfoList = null;
            HashSet<ElementInfoCS> selectedElementsFromCurrentGridView = GetCurrentGridViewRows();

            bool hasPreviousElementsList = false;

            if (bidBrowser.ElementsDictionary != null && bidBrowser.ElementsDictionary.Count > 0)
            {
                hasPreviousElementsList = true;
            }

            SelectElementsForm form = new SelectElementsForm(allParameters, commonParameters, LoadSelectedParameters());
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                SaveSelectedParameters(form.SelectedParameters);
                _selectedParametersInfoList = form.SelectedParameters;
                selectedParameters = new List<string>(form.SelectedParameters.Select(x => x.Name));

                AddSpecialColumns();

                bool regenerateTable = true;
                if (AfterSelectParameters == null)
                {
                    if (bidBrowser.treeViewController != null && bidBrowser.ElementsDictionary != null && bidBrowser.ElementsDictionary.Count > 0)
                    {
                        bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);
                        regenerateTable = false;
                    }
                    else
                    {
                        bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);
                        if (hasPreviousElementsList)
                        {
                            RegenerateTree(hasPreviousElementsList);
                        }
                    }

                    // Still true only when the branch that calls RegenerateTree was taken, so the
                    // filter applies only on that path.
                    if (regenerateTable)
                    {
                        if (selectedElementsFromCurrentGridView != null && selectedElementsFromCurrentGridView.Count > 0)
                        {
                            bidBrowser.FilterRows(
                                (a => selectedElementsFromCurrentGridView.Contains((ElementInfoCS)((DataRow)a)["AGAElementHid"])));
                        }
                    }
                }
                else
                {
                    AfterSelectParameters(null, null);
                }

            }
        }

        /// <summary>
        /// Reloads the stored column choice (falling back to saved defaults when none is stored)
        /// and reinitialises the browser on the existing _dataTable without rebuilding it.
        /// Afterward it filters back to the rows that were visible before.
        /// </summary>
        public void ReloadSelectedParameterAndRefreshBidBrowser()
        {
            #region refresh
            _selectedParametersInfoList = null;

            // Captured before bidBrowser.Init resets the view, so the filter below can restore it.
            HashSet<ElementInfoCS> selectedElementsFromCurrentGridView = GetCurrentGridViewRows();

            _selectedParametersInfoList = LoadSelectedParameters();

            if (_selectedParametersInfoList != null)
            {
                selectedParameters = new List<string>(_selectedParametersInfoList.Select(x => x.Name));
            }
            else
            {
                _selectedParametersInfoList = DefaultColumnsInitialization(_selectedParametersInfoList);
                SaveSelectedParameters(_selectedParametersInfoList);
                selectedParameters = new List<string>(_selectedParametersInfoList.Select(x => x.Name));
            }

            AddSpecialColumns();

            bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);
            
            if (selectedElementsFromCurrentGridView != null && selectedElementsFromCurrentGridView.Count > 0)
            {
                bidBrowser.FilterRows(
                    (a => selectedElementsFromCurrentGridView.Contains((ElementInfoCS)((DataRow)a)["AGAElementHid"])));
            }
            #endregion refresh
        }

        /// <summary>
        /// Rebuilds the table from bidBrowser.ElementsDictionary, where each key is a main element
        /// and its value holds further elements. The tree is then recreated, and, if asked, the
        /// previously selected node is reselected. With an empty dictionary, the grid and tree are
        /// cleared instead.
        /// </summary>
        public void RegenerateTree(bool reselectTreeNode = false)
        {
            if (bidBrowser.ElementsDictionary != null && bidBrowser.ElementsDictionary.Count > 0)
            {
                #region recreate
                allParameters = new Dictionary<string, ParameterInfo>();
                hiddenColumns = new HashSet<string>();
                commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
                ElementsToDataTable elementsToDataTable = new ElementsToDataTable(false);

                // These are the fields allElements and selectedElements, both replaced here;
                // InitData reads the separate field _allElements.
                allElements = new List<ElementInfoCS>();
                selectedElements = new HashSet<ElementInfoCS>();
                foreach (var pair in bidBrowser.ElementsDictionary)
                {
                    try
                    {
                        // Elements without a category are skipped. Exceptions for one pair are
                        // ignored and the loop moves on to the next pair.
                        if (pair.Key != null && pair.Key.Category != null && pair.Key.Category.Id != null)
                        {
                            ElementInfoCS mainElementInfo = new ElementInfoCS(pair.Key, true);
                            selectedElements.Add(mainElementInfo);
                            allElements.Add(mainElementInfo);

                            if (pair.Value != null && pair.Value.Count > 0)
                            {
                                foreach (var slave in pair.Value)
                                {
                                    try
                                    {
                                        if (slave != null && slave.Category != null && slave.Category.Id != null)
                                        {
                                            bool isValid = true;
                                            // Reading Id is a probe: a related element whose Id
                                            // access throws is left out of the table.
                                            try
                                            {
                                                ElementId id = slave.Id;
                                            }
                                            catch (Exception ex)
                                            {
                                                isValid = false;
                                            }

                                            if (isValid)
                                            {
                                                ElementInfoCS elementInfo = new ElementInfoCS(slave, true);
                                                selectedElements.Add(elementInfo);
                                                allElements.Add(elementInfo);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // The selected node's index path is captured before the tree is cleared. After the
                // reversal, the first entry is matched against root-level nodes and the rest are
                // passed to ReselectTreeViewNode starting at position 1. For example, [2, 0, 3]
                // expands and selects root node 2, then continues with [0, 3].
                TreeNode selectedNode = bidBrowser.TreeView.SelectedNode;

                List<int> nodesIndexes = new List<int>();
                if (selectedNode != null)
                {
                    nodesIndexes = new List<int>();
                    FindAllParentNodes(selectedNode, ref nodesIndexes);
                    try
                    {
                        nodesIndexes.Reverse(0, nodesIndexes.Count);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                DataTable newTable = elementsToDataTable.BuildTable(allElements, hiddenColumns, ref allParameters, ref commonParameters, _allDocuments, false, true, ref this.groupingParameters);
                // The old table and tree are kept when the rebuild yields null or no rows.
                if (newTable != null && newTable.Rows.Count > 0)
                {
                    // Layout is suspended while the rows and nodes are cleared and bidBrowser.Init
                    // repopulates them, then resumed.
                    bidBrowser.dataGridView.SuspendLayout();
                    bidBrowser.treeView.SuspendLayout();

                    _dataTable = newTable;
                    bidBrowser._treeRows.Clear();
                    bidBrowser.TreeView.Nodes.Clear();

                    bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);

                    bidBrowser.dataGridView.ResumeLayout();
                    bidBrowser.treeView.ResumeLayout();

                    try
                    {
                        if (reselectTreeNode)
                        {
                            if (selectedNode != null && nodesIndexes != null && nodesIndexes.Count > 0)
                            {
                                foreach (TreeNode node in bidBrowser.treeView.Nodes)
                                {
                                    if (nodesIndexes[0] == node.Index)
                                    {
                                        node.Expand();
                                        bidBrowser.treeView.SelectedNode = node;
                                        if (nodesIndexes.Count > 1 && node.Nodes != null && node.Nodes.Count > 0)
                                        {
                                            ReselectTreeViewNode(node, 1, nodesIndexes);
                                        }

                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                #endregion recreate
            }
            else
            {
                // The grid and tree are cleared only when a host form is found, and the message is
                // then shown.
                Form parentForm = this.Parent.FindForm();
                if (parentForm != null)
                {
                    bidBrowser.dataGridView.DataSource = null;
                    bidBrowser.TreeView.Nodes.Clear();
                    MessageBox.Show(Ac.Mui.Localization.GetString("messageNoInterference"), Ac.Mui.Localization.GetString("commandInterferenceCheck"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }
    }
}
