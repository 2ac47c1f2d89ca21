/*
 * Builds the data table behind an element browser for Revit elements and wires the browser control
 * to it. InitElementBrowserAndBuiltTable either takes the caller's element list or has the user
 * choose categories, collects matching elements from every given document through ExtraxtElements,
 * and turns them into `_dataTable`. After that, InitBidBrowser hands the same table and the
 * selected parameter names to bidBrowser and creates the element manager `_bem`. The Init
 * overloads that take an element dictionary do both steps in one call for interference checks.
 * Init(string) attaches the buttons and grid event handlers, and every path shares the parameter
 * dictionaries, CategoryNames, `_dataTable` and `_bem` fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementExtentions;
using Ac.Mui;
using Ac.ProgressBar;
using static BelveTra.CollectionExtensions.ListExtensions;
using BelveTra.Revit.Extentions.BID;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.ElementUtils;
using BelveTra.Utilities.DataGridViewUtils;
using BelveTra.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Data;
using BelveTra.Common.UI;
using BelveTra.Revit.NetworkLicense;
using System.Xml;
using BelveTra.Global;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.MepUtils;
using BelveTra.Revit.Extentions.Common.Controls.Modify2;
using BelveTra.Revit.Extentions.Common.Enums;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Common.InterferenceCheck.WithTable;
using BelveTra.Revit.UnitUtilities;
using System.Xml.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class ElementBrowserModify2 : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Returns false when the category choice is cancelled, when no elements are collected, or
        /// when no table could be built. The caller's elements list is changed in place: it is
        /// cleared in Partial mode and then filled by extraction. If the list arrives non-empty
        /// outside Partial mode, no prompt is shown and the table is built straight from it.
        /// selectedCategory is set to the single chosen category's name, or to "Default" when
        /// several are chosen.
        /// </summary>
        public virtual bool InitElementBrowserAndBuiltTable(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, HashSet<int> categoryIds, bool temp, ref string selectedCategory, bool useModlessBem = false)
        {
            if(_selectedCategories == null)
            {
                _selectedCategories = new List<Category>();
            }
            _allElements = elements;
            _allDocuments = allDocuments;
            this.uiApp = uiApp;
            this.selectedElements = selectedElements;

            // Each call starts with fresh parameter dictionaries so columns from an earlier build
            // don't carry over. commonParameters is copied from allParameters while that is still
            // empty, so it also starts empty.
            allParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
            groupingParameters = new Dictionary<string, ParameterInfo>();
            // we don't need to check parameters in this method
            ElementsToDataTable elementsToDataTable = new ElementsToDataTable(false);

            // In Partial mode the caller's list is always emptied, so the elements are collected
            // again from the category and configuration dialog below.
            if (this.LoadOptions == Modify2LoadOptions.Partial)
            {
                elements.Clear();
            }

            // Collection only runs when no elements are available, which is always the case in
            // Partial mode.
            if (elements.Count == 0)
            {
                #region Get Elements
                // Binds the current controller to the browser now; it is bound again further down
                // because the controller may be replaced.
                bidBrowser._controler = this.controler;
                List<Category> categories = null;

                bool selected = false;

                string selectedConfiguration = null;
                SortFilterSerialization2 SortFilter = null;

                // Partial mode uses the category dialog with configuration tabs. A chosen saved
                // configuration supplies a sort/filter that ExtraxtElements later uses to drop
                // rows. The outer catch swallows any failure, and whatever selected and categories
                // hold at that moment is used below.
                if (LoadOptions == Modify2LoadOptions.Partial)
                {
                    try
                    {
                        ModifyElementsCategories modify = new ModifyElementsCategories(uiApp.ActiveUIDocument.Document);
                        modify.CategoryIds = categoryIds;
                        modify.MultiSelect = this.MultiSelect;

                        modify.FormMultiConfigurationController = GetFormMultiConfigurationController();

                        // Categories from a previous run are offered as the preselection in the
                        // dialog.
                        if (_selectedCategories != null && _selectedCategories.Count > 0)
                        {
                            modify.PreselectedCategories = _selectedCategories;
                        }

                        selected = modify.PromptSelectCategoryWithCategoryGroupingTabs();
                        categories = modify.SelectedCategories;

                        selectedConfiguration = modify.SavedConfiguration.SelectedValue.ToString();

                        // An empty configuration name resets the owning form's load options to
                        // Undefined, provided the form is a MODIFY2_TEST.
                        if (string.IsNullOrEmpty(selectedConfiguration))
                        {
                            var form = this.FindForm() as MODIFY2_TEST;
                            if (form != null)
                            {
                                form.SetLoadOptions(Modify2LoadOptions.Undefined);
                            }
                        }
                        else
                        {
                            // The configuration folder name is the controller's multi-category
                            // name, unless exactly one category was chosen, in which case that
                            // category's name is used. The sort/filter is then read from
                            // "<configuration>.xml" inside it.
                            var selectedConfigName = modify.FormMultiConfigurationController._multiCategoryName;
                            if (categories.Count == 1)
                            {
                                selectedConfigName = categories[0].Name;
                            }
                            modify.FormMultiConfigurationController.CopyConfigurationFiles(selectedConfigName, selectedConfiguration);
                            SortFilter = modify.FormMultiConfigurationController.SortFilterController.Deserialize(selectedConfigName, selectedConfiguration + ".xml");
                            try
                            {
                                modify.FormMultiConfigurationController.SortFilterController.FromSelection = false;
                            }
                            catch { }
                        }
                    }
                    catch { }
                    // The preselection has now been handed to the dialog, so the list is emptied
                    // and refilled below from the new choice.
                    _selectedCategories.Clear();
                }
                else
                {
                    // With exactly one category id there is no dialog. The id is cast to
                    // BuiltInCategory and looked up in the active document's categories.
                    if (categoryIds != null && categoryIds.Count == 1)
                    {
                        categories = new List<Category> { uiApp.ActiveUIDocument.Document.Settings.Categories[(BuiltInCategory)categoryIds.FirstOrDefault()] };
                        selected = true;
                    }
                    else
                    {
                        ModifyElementsCategories modify = new ModifyElementsCategories(uiApp.ActiveUIDocument.Document);
                        modify.CategoryIds = categoryIds;
                        modify.MultiSelect = this.MultiSelect;
                        selected = modify.PromptSelectCategoryWithCategoryGroupingTabs();
                        categories = modify.SelectedCategories;
                    }

                }
                #endregion

                // A false result here means the user made no choice, so the progress display is
                // hidden and the method returns false.
                if (selected)
                {
                    // set selects categories
                    if (categories.Count == 1)
                    {
                        Category category = categories.First();
                        selectedCategory = category.Name;
                        // add also to _selectedCategories                        
                        _selectedCategories.Add(category);
                    }
                    else
                    {
                        _selectedCategories = categories;
                        selectedCategory = "Default";
                    }

                    if (categories.Count > 0)
                    {
                        // selectedCategories is keyed by category name and grows across calls; a
                        // name that is already present is skipped.
                        if(selectedCategories == null)
                        {
                            selectedCategories = new Dictionary<string, Category>();
                        }

                        foreach(var c in categories)
                        {
                            try
                            {
                                if(!selectedCategories.ContainsKey(c.Name))
                                {
                                    selectedCategories.Add(c.Name, c);
                                }
                            }
                            catch { }
                        }

                        // The controller's files are named from the prefixes plus the category
                        // text, e.g. "Walls" gives groupingFilePreffix +
                        // selectedParametersFilePreffix + "Walls.xml" and
                        // selectedParametersFilePreffix + "Walls.xml". An existing
                        // ElementInfoControlerModify2 is re-initialised with these names; any
                        // other controller is replaced by a new one.
                        var temporaryControler = this.controler as ElementInfoControlerModify2;

                        if(temporaryControler == null)
                        {
                            this.controler = new ElementInfoControlerModify2(this.groupingFilePreffix + selectedParametersFilePreffix + selectedCategory + ".xml", 
                                selectedParametersFilePreffix + selectedCategory + ".xml",
                                null);
                        }
                        else
                        {
                            temporaryControler.Init(this.groupingFilePreffix + selectedParametersFilePreffix + selectedCategory + ".xml",
                                selectedParametersFilePreffix + selectedCategory + ".xml");
                        }

                        // update elements.
                        bidBrowser._controler = this.controler;

                        // ExtraxtElements appends to the caller's list, which is expected to be
                        // empty at this point.
                        this.ExtraxtElements(uiApp, ref elements, allDocuments, categories, SortFilter);
                        // When nothing matched, the user is told there is no data and no table is
                        // built.
                        if (elements == null || (elements != null && elements.Count == 0))
                        {
                            ProgressUtilities.Hide();
                            MessageBox.Show(Localization.GetString("messageNoDataToProcess"), AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                        else 
                        {
                            // The selected parameters are reloaded from the same file name given
                            // to the controller. Each collected element is then added to the
                            // caller's selectedElements set.
                            RefreshSelectedParameters(selectedParametersFilePreffix + selectedCategory + ".xml");

                            foreach (ElementInfoCS element in elements)
                            {
                                selectedElements.Add(element);
                            }
                        }
                        
                    }
                }
                else
                {
                    if (Progress.IsShown)
                    {
                        Progress.Hide();
                    }
                    return false;
                }

                ProgressUtilities.ShowProgress(false);
            }

            // Runs on both paths. When no saved column list loads, the default columns are saved
            // so the next load finds them.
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

            // CategoryNames receives the category of each element. Exactly one entry gives the
            // title suffix " - <name>", e.g. " - Walls", and clears the multiple flag. More than
            // one entry clears the suffix and sets the flag. Zero entries leave both values as
            // they were.
            for (int i = 0; i < elements.Count; i++)
            {
                CategoryNames.Add(elements[i].Category);
            }
            if (CategoryNames.Count == 1)
            {
                CategoryName = " - " + CategoryNames.ElementAt(0);
                _isMultipleCategories = false;
            }
            else if (CategoryNames.Count > 1)
            {
                CategoryName = "";
                _isMultipleCategories = true;
            }

            // see AGAElementHid in DataTable. The column contains ElementInfoCS object
            if(!useCreateTableBySelectedParameters)
            {
                // The builder fills allParameters, commonParameters and groupingParameters through
                // ref, and places each ElementInfoCS in the hidden AGAElementHid column.
                _dataTable = elementsToDataTable.BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, allDocuments, false, true, ref groupingParameters);
            }
            else
            {
                // This builder also receives the selected parameter list and an empty set in place
                // of the extra-exclusion argument.
                _dataTable = elementsToDataTable.BuildTableBySelectedParametersWithAllParametersExtraction(elements, _selectedParametersInfoList, hiddenColumns, new HashSet<string>(), ref allParameters, ref commonParameters, allDocuments, false, true, ref groupingParameters);
            }

            if(AdditionalSpecialColumns != null)
            {
                // Extra columns are added before the null check; the helper checks for a null
                // table itself.
                this.AddAdditionalSpectialColumnsForTable();
            }

            if (_dataTable == null)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Copies only the name and data type of each AdditionalSpecialColumns entry into
        /// `_dataTable`. A column whose name already exists is left untouched, so calling this
        /// again adds nothing new.
        /// </summary>
        private void AddAdditionalSpectialColumnsForTable()
        {
            if(_dataTable != null && _dataTable.Columns != null && AdditionalSpecialColumns != null && AdditionalSpecialColumns.Count > 0)
            {
                foreach(DataColumn c in this.AdditionalSpecialColumns)
                {
                    if (!_dataTable.Columns.Contains(c.ColumnName))
                    {
                        _dataTable.Columns.Add(c.ColumnName, c.DataType);
                    }
                }
            }
        }
        /// <summary>
        /// Must run after InitElementBrowserAndBuiltTable, because it passes on `_dataTable`,
        /// selectedParameters and the controller set there. `_bem` is created only once, on the
        /// first call.
        /// </summary>
        public void InitBidBrowser(List<Document> allDocuments, List<ElementInfoCS> elements, bool useModlessBem = false)
        {
            bidBrowser.Init(uiApp, _dataTable, selectedParameters, this.controler, elements, allDocuments);
            bidBrowser.AfterConfigure += new EventHandler(bidBrowser.FillMoreElementInfoIfNeeded);

            if (_bem == null)
            {
                // The modal case gets BidBrowserElementManagerModify2; the modeless case gets the
                // interference-check manager, which runs through the named modeless task executor.
                // Both locate rows through the AGAElementHid column.
                if (!useModlessBem)
                {
                    _bem = new BidBrowserElementManagerModify2(bidBrowser, "AGAElementHid", uiApp, pnDynamicSection);
                }
                else
                {
                    _bem = new InterFerenceCheck_BidBrowserElementManager(bidBrowser, "AGAElementHid", uiApp, pnDynamicSection, AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), TaskExecutor.GetModellesTaskExecutor("BelveTra.Revit.Extentions.Modeless_Task_Executor"));
                }
                _bem.GenerateElementSelectionFunction();
                try
                {
                    // Restores the dynamic section box checkbox from the session value; a failure
                    // is ignored.
                    _bem.CheckBoxDynamicSectionBox.Checked = dynamicCheckboxCheckedSessionVar;
                }
                catch { }
            }
        }
        /// <summary>
        /// Walks every chosen category in every document and collects elements that are not element
        /// types. Each element can be rejected by FilterElementFunction, is wrapped in an
        /// ElementInfoCS filled for the browser's selected groups, and can be extended by
        /// CollectAdditionalInfoForElement. Results are appended to elements; the list is never
        /// cleared here.
        /// </summary>
        public virtual void ExtraxtElements(UIApplication uiApp, ref List<ElementInfoCS> elements, List<Document> allDocuments, List<Category> selectedCats, SortFilterSerialization2 SortFilter)
        {
            var selectedparams = this.bidBrowser.GetSelectedGroups();

            foreach (Category category in selectedCats)
            {
                foreach (Document document in allDocuments)
                {
                    FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);
                    // The category id is rebuilt from its integer value so the same category can
                    // be queried in each document.
                    foreach (Element element in filteredElementCollector.OfCategoryId((new ElementId(category.Id.IntegerValue))).WhereElementIsNotElementType())
                    {
                        if (FilterElementFunction != null)
                        {
                            if (!FilterElementFunction(element))
                            {
                                continue;
                            }
                        }

                        ElementInfoCS elementInfoMod = new ElementInfoCS(element, false);
                        elementInfoMod.InitalizeFieldsByGroups(element, allDocuments, false, selectedparams);

                        
                        if (CollectAdditionalInfoForElement != null)
                        {
                            CollectAdditionalInfoForElement(elementInfoMod);
                        }

                        // Elements from any document whose path differs from the active document's
                        // are marked read-only.
                        if (uiApp.ActiveUIDocument.Document.PathName != document.PathName)
                        {
                            elementInfoMod.ReadOnly = true;
                        }

                        // The saved sort/filter is applied only when it has at least one row
                        // filter; otherwise every element that passed FilterElementFunction is
                        // kept.
                        if (SortFilter != null && SortFilter.RowFilter != null && SortFilter.RowFilter.Count > 0)
                        {
                            if (SortFilter.CheckElement(elementInfoMod))
                            {
                                elements.Add(elementInfoMod);
                            }
                        }
                        else elements.Add(elementInfoMod);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the owning form's configuration controller when that form is a MODIFY2_TEST.
        /// Returns null for any other form, when there is no form, or when an exception occurs.
        /// </summary>
        private MultiConfigurationController2 GetFormMultiConfigurationController()
        {
            try
            {
                var form = this.FindForm() as MODIFY2_TEST;
                if (form != null)
                {
                    return form.FormMultiConfigurationController;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
        /// <summary>
        /// Interference-check variant that works on the elements it is given and never prompts or
        /// collects. It always resets `_selectedCategories`, builds the table with BuildTable, and
        /// initialises bidBrowser with the element and space dictionaries and the run manager.
        /// Because of that last step, InitBidBrowser isn't needed after it. When `_bem` is first
        /// created it is always the interference-check manager.
        /// </summary>
        public virtual bool Init(UIApplication uiApp, Dictionary<Element, List<Element>> elementsDictionary, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, HashSet<int> categoryIds, bool temp, ref string selectedCategory, Dictionary<int, int> elementSpaceDictionary, BelveTra.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun.IInterferenceRun InterferenceRunManager)
        {
            _selectedCategories = new List<Category>();

            _allElements = elements;
            _allDocuments = allDocuments;
            this.uiApp = uiApp;
            this.selectedElements = selectedElements;

            allParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
            groupingParameters = new Dictionary<string, ParameterInfo>();
            // we don't need to check parameters in this method
            ElementsToDataTable elementsToDataTable = new ElementsToDataTable(false);
            // Column selection works the same way as in InitElementBrowserAndBuiltTable: it is
            // loaded, or defaults are created and saved.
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

            // Sets the title suffix and the multiple-category flag from the element categories,
            // exactly as the table-building method does.
            for (int i = 0; i < elements.Count; i++)
            {
                CategoryNames.Add(elements[i].Category);
            }
            if (CategoryNames.Count == 1)
            {
                CategoryName = " - " + CategoryNames.ElementAt(0);
                _isMultipleCategories = false;
            }
            else if (CategoryNames.Count > 1)
            {
                CategoryName = "";
                _isMultipleCategories = true;
            }

            // see AGAElementHid in DataTable. The column contains ElementInfoCS object
            _dataTable = elementsToDataTable.BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, allDocuments, false, true, ref groupingParameters);
            if (_dataTable == null)
            {
                return false;
            }

            // The browser is initialised only after a table exists, since a null table returns
            // false first.
            bidBrowser.Init(uiApp, _dataTable, selectedParameters, this.controler, elements, elementsDictionary, allDocuments, elementSpaceDictionary, InterferenceRunManager);
            bidBrowser.AfterConfigure += new EventHandler(bidBrowser.FillMoreElementInfoIfNeeded);

            if (_bem == null)
            {
                _bem = new InterFerenceCheck_BidBrowserElementManager(bidBrowser, "AGAElementHid", uiApp, pnDynamicSection, AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), TaskExecutor.GetModellesTaskExecutor("BelveTra.Revit.Extentions.Modeless_Task_Executor"));
                _bem.GenerateElementSelectionFunction();
            }

            return true;
        }
        /// <summary>
        /// Variant for interference results held in tables. After building, it removes rows that
        /// repeat an element's UniqueId. It then passes the relation and additional-info tables to
        /// the browser and uses InitIntersection with the active document instead of Init.
        /// </summary>
        public virtual bool Init(UIApplication uiApp, Dictionary<Element, List<Element>> elementsDictionary, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, HashSet<int> categoryIds, bool temp, ref string selectedCategory, Dictionary<int, int> elementSpaceDictionary, Common.InterferenceCheck.WithTable.IInterferenceRun InterferenceRunManager, DataTable ElementRelations, DataTable AditionalInfo)
        {
            _selectedCategories = new List<Category>();

            _allElements = elements;
            _allDocuments = allDocuments;
            this.uiApp = uiApp;
            this.selectedElements = selectedElements;

            allParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
            groupingParameters = new Dictionary<string, ParameterInfo>();
            // we don't need to check parameters in this method
            ElementsToDataTable elementsToDataTable = new ElementsToDataTable(false);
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

            for (int i = 0; i < elements.Count; i++)
            {
                CategoryNames.Add(elements[i].Category);
            }
            if (CategoryNames.Count == 1)
            {
                CategoryName = " - " + CategoryNames.ElementAt(0);
                _isMultipleCategories = false;
            }
            else if (CategoryNames.Count > 1)
            {
                CategoryName = "";
                _isMultipleCategories = true;
            }

            // see AGAElementHid in DataTable. The column contains ElementInfoCS object
            _dataTable = elementsToDataTable.BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, allDocuments, false, true, ref groupingParameters);
            if (_dataTable == null)
            {
                return false;
            }

            // Must follow the null check, because the helper adds a column to the table and reads
            // its rows.
            AddUniqueIDandRemoveDublicatedRows(ref this._dataTable);

            // The relation tables are assigned before InitIntersection so they are already in
            // place when the browser is initialised.
            bidBrowser.ElementRelations = ElementRelations;
            bidBrowser.AdditionalInfo = AditionalInfo;

            bidBrowser.InitIntersection(uiApp, _dataTable, selectedParameters, controler, uiApp.ActiveUIDocument.Document, null, elementsDictionary, elementSpaceDictionary, InterferenceRunManager, null);
            bidBrowser.AfterConfigure += new EventHandler(bidBrowser.FillMoreElementInfoIfNeeded);

            if (_bem == null)
            {
                _bem = new InterFerenceCheck_BidBrowserElementManager(bidBrowser, "AGAElementHid", uiApp, pnDynamicSection, AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), TaskExecutor.GetModellesTaskExecutor("BelveTra.Revit.Extentions.Modeless_Task_Executor"));
                _bem.GenerateElementSelectionFunction();
            }

            return true;
        }
        /// <summary>
        /// The table must not already contain a UNIQUE_ID column, because DataColumnCollection.Add
        /// throws on a duplicate name. The column stays in the table after duplicates are removed.
        /// </summary>
        public static void AddUniqueIDandRemoveDublicatedRows(ref DataTable dataTable)
        {
            dataTable.Columns.Add("UNIQUE_ID", typeof(string));

            foreach (DataRow InterferenceTableRow in dataTable.Rows)
            {
                try
                {
                    // Rows whose AGAElementHid value is missing, or is not an ElementInfoCS, keep
                    // DBNull in UNIQUE_ID. Casting that DBNull to string throws in the next loop,
                    // the exception is caught, and such rows are never removed.
                    ElementInfoCS elementInfo = (ElementInfoCS)InterferenceTableRow["AGAElementHid"];
                    if (elementInfo != null)
                    {
                        InterferenceTableRow["UNIQUE_ID"] = elementInfo.Element.UniqueId;
                    }
                }
                catch { }
            }
            // The first row seen for each UniqueId is kept and every later row with the same id is
            // queued. For example, rows A, B, A2 and A3, where the A rows share one id, leave A
            // and B.
            Dictionary<string, List<DataRow>> dataRowsOfInterferenceTableToRemove = new Dictionary<string, List<DataRow>>();

            HashSet<string> uniqueIDsOfInterferenceTable = new HashSet<string>();
            foreach (DataRow InterferenceTableRow in dataTable.Rows)
            {
                try
                {
                    string uniqueId = (string)InterferenceTableRow["UNIQUE_ID"];
                    if (!String.IsNullOrEmpty(uniqueId))
                    {
                        if (!uniqueIDsOfInterferenceTable.Contains(uniqueId))
                        {
                            uniqueIDsOfInterferenceTable.Add(uniqueId);
                        }
                        else
                        {
                            if (!dataRowsOfInterferenceTableToRemove.ContainsKey(uniqueId))
                            {
                                dataRowsOfInterferenceTableToRemove.Add(uniqueId, new List<DataRow>());
                            }
                            dataRowsOfInterferenceTableToRemove[uniqueId].Add(InterferenceTableRow);
                        }
                    }
                }
                catch { }
            }
            
            // Rows are removed only after the loop over Rows has finished, because removing them
            // during that foreach would break the enumeration.
            if (dataRowsOfInterferenceTableToRemove != null && dataRowsOfInterferenceTableToRemove.Count > 0)
            {
                foreach (var dublicates in dataRowsOfInterferenceTableToRemove)
                {
                    try
                    {
                        if (dublicates.Value != null && dublicates.Value.Count > 0)
                        {
                            foreach (DataRow rowToremove in dublicates.Value)
                            {
                                dataTable.Rows.Remove(rowToremove);
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Offers the categories from CategoryUtils.ChooseCategory, limited to categoryIds when
        /// that set is non-empty. Returns true when at least one category ends up in selectedCats.
        /// </summary>
        private bool PromptSelectCategory(out List<Category> selectedCats, bool multiSelect = false, HashSet<int> categoryIds = null)
        {

            selectedCats = new List<Category>();

            Dictionary<string, Category> dictionary = CategoryUtils.ChooseCategory(uiApp, null);
            // When categoryIds is given, only categories whose integer id is in the set are kept.
            // If none match, a message lists the wanted ids and nothing is offered.
            if (dictionary != null && dictionary.Count > 0 && categoryIds != null && categoryIds.Count > 0)
            {
                var foundCategories = new Dictionary<string, Category>();
                foreach (KeyValuePair<string, Category> keyValue in dictionary)
                {
                    if (keyValue.Value != null && keyValue.Value.Id != null && categoryIds.Contains(keyValue.Value.Id.IntegerValue))
                    {
                        foundCategories.Add(keyValue.Key, keyValue.Value);
                    }
                }
                if (foundCategories != null && foundCategories.Count > 0)
                {
                    dictionary.Clear();
                    dictionary = foundCategories;
                }
                else
                {
                    // Each id is written as its BuiltInCategory name on its own line, with the
                    // localized "and" text between entries. Two ids give " - X\n" + and-text + " -
                    // Y\n".
                    var categoriesStr = string.Empty;
                    bool first = true;
                    foreach (var catId in categoryIds)
                    {
                        var builtInCat = (BuiltInCategory)catId;
                        if (first != true)
                        {
                            categoriesStr += Localization.GetString("messageAnd");
                        }
                        first = false;
                        categoriesStr += " - " + builtInCat.ToString() + "\n";
                    }
                    MessageBox.Show(string.Format(Localization.GetString("messageMissingCategories"), categoriesStr), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    dictionary.Clear();
                }
            }

            if (dictionary != null && dictionary.Count > 0)
            {
                // The Category object sits in its own column so a selected grid row gives back the
                // category itself, while the name column is used for display and sorting.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("CategoryElement", typeof(Category));
                dataTable.Columns.Add("Category");

                foreach (var cat in dictionary)
                {
                    dataTable.Rows.Add(cat.Value, cat.Key);
                }

                dataTable.DefaultView.Sort = "Category";
                GC.Collect();

                string globalCaptionSelectedCategories = Localization.GetString("globalCaptionSelectCategories");
                string categoryForm = Localization.GetString("SelectCategoryForm");
                FormShowData form = new FormShowData(dataTable.DefaultView,
                    globalCaptionSelectedCategories, DataGridViewSelectionMode.FullRowSelect,
                    new bool[] { false, true }, new int[] { 10, 300 },
                    new string[] { "CategoryElement", categoryForm });


                form.EnableDoubleClick();
                form.dataGrid.MultiSelect = multiSelect;
                form.Width = 300;
                DialogResult dialogResult = form.ShowDialog(new RevitOwnerWindowHandler());
                Category selectedCat = null;
                if (dialogResult == DialogResult.OK)
                {
                    DataGridViewSelectedRowCollection rows = form.dataGrid.SelectedRows;
                    if (rows != null)
                    {
                        foreach (DataGridViewRow row in rows)
                        {
                            try
                            {
                                // In multi-select, a category is added only if no category with
                                // the same Id is already in the list. The multiple flag is set
                                // even when only one row was chosen.
                                if (multiSelect)
                                {
                                    selectedCat = row.Cells["CategoryElement"].Value as Category;
                                    if (!selectedCats.Any(x => x.Id == selectedCat.Id))
                                    {
                                        selectedCats.Add(row.Cells["CategoryElement"].Value as Category);
                                    }
                                    _isMultipleCategories = true;
                                }
                                else
                                {
                                    // In single-select, the first readable selected row is taken
                                    // and the method returns at once.
                                    selectedCat = row.Cells["CategoryElement"].Value as Category;
                                    selectedCats.Add(row.Cells["CategoryElement"].Value as Category);
                                    _isMultipleCategories = false;

                                    return true;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            // Reached in multi-select, or when the dialog was not confirmed or nothing was
            // offered; an empty list gives false.
            if (selectedCats.Count > 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Stores the parameter file name and creates a plain ElementInfoControler when none has
        /// been set. It then shows the parameter and category buttons and connects the browser and
        /// grid events to this control's handlers. The category button is optional, and any failure
        /// while setting it up is ignored.
        /// </summary>
        public virtual void Init(string specifiedParametersFileName)
        {
            _specifiedParametersFileName = specifiedParametersFileName;
            if (controler == null)
            {
                controler = new ElementInfoControler();
            }

            bidBrowser.GenericButton.Visible = true;
            bidBrowser.GenericButton.Text = Localization.GetString("globalCaptionSelectParameters");
            bidBrowser.GenericButton.Click += GenericButton_Click;

            try
            {
                if (bidBrowser.GenericButton1 != null)
                {
                    bidBrowser.GenericButton1.Visible = true;
                    bidBrowser.GenericButton1.Text = Localization.GetString("globalCaptionSelectCategories");
                    bidBrowser.GenericButton1.Click += GenericButton1_Click;
                }
            }
            catch { }

            bidBrowser.BeforeConfigure += bidBrowser_BeforeConfigure;
            bidBrowser.AfterConfigure += bidBrowser_AfterConfigure;
            bidBrowser.BeforeDelete += bidBrowser_BeforeDelete;
            bidBrowser.AfterDelete += bidBrowser_AfterDelete;
            bidBrowser.DataSourceChanged += DataGridView_DataSourceChanged;

            bidBrowser.TreeAfterSelect += bidBrowser_TreeAfterSelect;
            bidBrowser.RowDeleted += bidBrowser_RowDeleted;

            bidBrowser.DataGridView.CellValueChanged += DataGridView_CellValueChanged;
            bidBrowser.DataGridView.CellFormatting += DataGridView_CellFormatting;
            bidBrowser.DataGridView.CellBeginEdit += DataGridView_CellBeginEdit;
            bidBrowser.DataGridView.DataError += DataGridView_DataEror;


            InitalizeMenuItems();

            // Clicking a column header sorts through a DataGridSort instance that is held only by
            // this subscription.
            DataGridSort dataGridSort = new DataGridSort();
            bidBrowser.dataGridView.ColumnHeaderMouseClick += dataGridSort.SortHandlerForms;

            // The shared-parameter creation menu item is added only when
            // IncludeSharedParametersCreationMenuItem is set.
            if (IncludeSharedParametersCreationMenuItem)
            {
                InitializeCreateSharedParametersMenuItem();
            }
        }
    }
}
