/*
 * Builds and maintains the element grid of a Revit element browser control. InitTypes takes the
 * supplied elements, or, when none are supplied, collects every non-type element of the first
 * requested category from all given documents; it then loads or creates the saved column
 * selection, builds a DataTable and hands it to the embedded grid browser. Later calls keep the
 * main table and the grid's bound table in step by adding rows for new elements, removing rows by
 * element id, or updating values in place. RefreshAllDataFromSortFilter re-extracts elements
 * through a saved sort/filter configuration. Most of these methods read fields that InitTypes
 * assigns, such as _allDocuments, uiApp, _dataTable, _selectedCategories and controler.
 */
namespace BelveTra.Revit.Extentions.Common.Controls
{
    #region Namespaces
    using Ac.Mui;
    using Ac.ProgressBar;
    using BelveTra.ElementExtentions;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::BelveTra.CommonControls;
    using global::BelveTra.Global;
    using global::BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
    using global::BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
    using global::BelveTra.Revit.NetworkLicense;
    using global::BelveTra.Revit.WPFStyles;
    using global::BelveTra.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    #endregion

    public partial class ElementBrowserModify2 : UserControl
    {
        #region Vars
        /// <summary>
        /// Read once from the shared style values when the class is first used, and shared by every
        /// instance of the control.
        /// </summary>
        public static System.Drawing.Color notSchedulableFieldColor = global::BelveTra.Revit.WPFStyles.GlobalColorValues.GetNotSchedulableFieldColor();

        /// <summary>
        /// Static, so one value is shared by all instances of the control rather than set per
        /// browser.
        /// </summary>
        public static bool AllowMultiCategory = true;

        /// <summary>
        /// Static flag that starts false and keeps its value for as long as the loaded assembly
        /// does, across every instance of the control.
        /// </summary>
        public static bool dynamicCheckboxCheckedSessionVar = false;
        #endregion

        #region Categories

        /// <summary>
        /// Prepares the control and its grid, and returns false only when the table builder returns
        /// null. When the list is empty, the collected elements are added to the caller's own list,
        /// so the caller sees them afterwards.
        /// </summary>
        internal bool InitTypes(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<int> categoryIds)
        {
            // Reset on every call. SetSelectedCategories fills this list only when it is null, so
            // after InitTypes it leaves the list as set here.
            _selectedCategories = new List<Category>();

            _allElements = elements;
            _allDocuments = allDocuments;
            this.uiApp = uiApp;

            selectedElements = new HashSet<ElementInfoCS>();
            allParameters = new Dictionary<string, ParameterInfo>();

            hiddenColumns = new HashSet<string>();

            // Copied from allParameters, which was just created empty, so this dictionary also
            // starts empty; both are filled by BuildTable further down.
            commonParameters = new Dictionary<string, ParameterInfo>(allParameters);

            groupingParameters = new Dictionary<string, ParameterInfo>();

            ElementsToDataTableSpecific etd = new ElementsToDataTableSpecific(false);

            // No elements were supplied, so the control gathers them itself from the requested
            // category.
            if (elements.Count == 0)
            {
                // Gives the browser the current controller before it may be replaced or
                // re-initialised below, and it is assigned again after that.
                bidBrowser._controler = controler;

                if (Progress.IsShown)
                {
                    // The progress window is hidden during collection and shown again once the
                    // elements are gathered.
                    Progress.Hide();
                }

                string categoryCaption = string.Empty;

                // Only the first id in categoryIds is used, cast to BuiltInCategory and looked up
                // in the active document's category settings.
                List<Category> cats = new List<Category>()
                {
                    uiApp.ActiveUIDocument.Document.Settings.Categories[(BuiltInCategory)categoryIds.FirstOrDefault()]
                };

                if (cats.Count == 1)
                {
                    Category category = cats.First();
                    categoryCaption = category.Name;
                    _selectedCategories.Add(category);
                }

                if (cats.Count > 0)
                {
                    if ((controler as ElementInfoControlerModify2) == null)
                    {
                        // The file names are derived from the caption. For a category named
                        // "Walls", the grouping file is groupingFilePreffix +
                        // selectedParametersFilePreffix + "Walls.xml" and the column file is
                        // selectedParametersFilePreffix + "Walls.xml". A controller of another
                        // type, or none at all, is replaced by a new one; an existing one is
                        // re-initialised with the same names.
                        controler = new ElementInfoControlerModify2(groupingFilePreffix + selectedParametersFilePreffix + categoryCaption + ".xml",
                            selectedParametersFilePreffix + categoryCaption + ".xml");
                    }
                    else
                    {
                        (controler as ElementInfoControlerModify2).Init(groupingFilePreffix + selectedParametersFilePreffix + categoryCaption + ".xml",
                            selectedParametersFilePreffix + categoryCaption + ".xml");
                    }


                    bidBrowser._controler = controler;

                    // The saved grouping is read once, before the loops, so every collected
                    // element is initialised with the same groups.
                    ElementFieldGroups deserializedGroupBy = bidBrowser.GetSelectedGroups();
                    foreach (Category category in cats)
                    {
                        foreach (var document in allDocuments)
                        {
                            FilteredElementCollector fec = new FilteredElementCollector(document);

                            // Collects only instances of the category in this document.
                            // WhereElementIsNotElementType excludes the family and element types.
                            var t = fec.OfCategoryId(category.Id).WhereElementIsNotElementType();

                            foreach (Element item in t)
                            {
                                ElementInfoCS elementExacatlyInfo = new ElementInfoCS(item, false);

                                elementExacatlyInfo.InitalizeFieldsByGroups(item, allDocuments, false, deserializedGroupBy);


                                // Elements from a document whose path differs from the active
                                // document's path are marked read-only, so only elements of the
                                // active model remain editable.
                                if (uiApp.ActiveUIDocument.Document.PathName != document.PathName)
                                {
                                    elementExacatlyInfo.ReadOnly = true;
                                }

                                elements.Add(elementExacatlyInfo);
                            }
                        }
                    }

                    //1 category
                    RefreshSelectedParameters(selectedParametersFilePreffix + categoryCaption + ".xml");


                    // Every collected element also starts out in the selected set. When elements
                    // are supplied by the caller, this set stays empty.
                    foreach (ElementInfoCS item in elements)
                    {
                        selectedElements.Add(item);
                    }
                }
                Progress.Show(false);
            }

            //1. Load 

            _selectedParametersInfoList = LoadSelectedParameters();
            // A stored column selection takes priority. Otherwise the default columns are built
            // and saved at once, so the next load finds a stored selection.
            if (_selectedParametersInfoList != null)
            {
                selectedParameters = new List<string>(_selectedParametersInfoList.Select(x => x.Name));
            }
            else //3. Initial deffail data
            {
                _selectedParametersInfoList = DefaultColumnsInitialization(_selectedParametersInfoList);

                //SAVE
                SaveSelectedParameters(_selectedParametersInfoList);

                selectedParameters = new List<string>(_selectedParametersInfoList.Select(x => x.Name));
            }

            // Runs after selectedParameters is set, so the special columns are added on top of the
            // loaded or default selection.
            AddSpecialColumns();

            for (var i = 0; i < elements.Count; i++)
            {
                CategoryNames.Add(elements[i].Category);
            }

            // With exactly one category name the caption becomes, for example, " - Walls". With
            // several names it is cleared and the multi-category flag is set. With none, both keep
            // their previous values.
            if (CategoryNames.Count == 1)
            {
                this.CategoryName = " - " + CategoryNames.ElementAt(0);
                _isMultipleCategories = false;
            }
            else if (CategoryNames.Count > 1)
            {
                this.CategoryName = "";
                _isMultipleCategories = true;
            }

            HashSet<string> names = new HashSet<string>();
            names.Add(Localization.GetString("globalCaptionSelected"));

            // The table starts with a string column GAPDISTANCE. BuildTable receives this table
            // and its result replaces it.
            _dataTable = new DataTable();
            _dataTable.Columns.Add("GAPDISTANCE", typeof(string));
            _dataTable = etd.BuildTable(elements, hiddenColumns, allParameters, commonParameters, allDocuments, _dataTable, names);

            // When no table could be built, the browser is left uninitialised and the caller gets
            // false.
            if (_dataTable == null)
            {
                return false;
            }
            bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler, elements, allDocuments);

            // After the browser is configured, it fills extra element information through its own
            // handler.
            bidBrowser.AfterConfigure += bidBrowser.FillMoreElementInfoIfNeeded;

            // The element manager is created only once per control and is reused on later calls.
            // It is bound to the hidden column AGAElementHid, which holds each row's
            // ElementInfoCS, and to pnDynamicSection.
            if (_bem == null)
            {
                _bem = new BidBrowserElementManagerModify2(bidBrowser, "AGAElementHid", uiApp, pnDynamicSection);
                _bem.GenerateElementSelectionFunction();
            }

            return true;
        }

        /// <summary>
        /// Добавление новых строчек при измнении элемента
        /// </summary>
        /// <param name="newDataTable"></param>
        public void AddNewDataRowsToGrid(DataTable newDataTable)
        {
            // Rows go into the table the grid is bound to, not into _dataTable. Only rows that
            // pass the browser's current row filter are copied. Any failure is caught and the
            // method returns without a message.
            try
            {
                DataTable tempTable = bidBrowser.dataGridView.DataSource as DataTable;
                // When the grid is not bound to a DataTable, nothing is added.
                if (tempTable != null)
                {
                    if (tempTable.Columns != null)
                    {
                        foreach (DataRow row in newDataTable.Rows)
                        {
                            bool check = bidBrowser.CheckRowFilter(row);
                            if (check)
                            {
                                DataRow dataRow = tempTable.NewRow();
                                foreach (DataColumn dataColumn in tempTable.Columns)
                                {
                                    try
                                    {
                                        // Values are copied by column name. A grid column missing
                                        // from the new row makes this assignment throw, and the
                                        // catch leaves that cell at its default.
                                        dataRow[dataColumn.ColumnName] = row[dataColumn.ColumnName];
                                    }
                                    catch { }
                                }
                                tempTable.Rows.Add(dataRow);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Удаление строчек из DataTable
        /// </summary>
        /// <param name="elementIdsForRemove"></param>
        public void RemoveDataRowsFromGrid(HashSet<int> elementIdsForRemove)
        {
            // For each id, the bound table is scanned and the first row whose AGAElementHid cell
            // holds an ElementInfoCS with that Id is removed. A null bound table throws here and
            // is caught, so nothing is removed.
            try
            {
                DataTable tempTable = bidBrowser.dataGridView.DataSource as DataTable;
                foreach (int elementId in elementIdsForRemove)
                {
                    foreach (DataRow dataRow in tempTable.Rows)
                    {
                        try
                        {
                            ElementInfoCS obj = dataRow["AGAElementHid"] as ElementInfoCS;
                            if (obj != null)
                            {
                                int tempElementId = obj.Id;
                                if (elementId == tempElementId)
                                {
                                    tempTable.Rows.Remove(dataRow);
                                    // Leaving the loop right after Remove is required, because
                                    // continuing to enumerate Rows after the collection changed
                                    // would throw; it also means only one row is removed per id.
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Истина, если элемент выбран в пользовательском фильтре
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool Check(Element element)
        {
            // Returns true only for a non-type element that has a category whose integer id is a
            // key of the categories of the loaded elements. Every other case returns false,
            // including an exception.
            try
            {
                if (element is ElementType)
                {
                    return false;
                }

                if (element == null)
                {
                    return false;
                }

                if (element.Category == null)
                {
                    return false;
                }

                int tempElemCategoryID = element.Category.Id.IntegerValue;

                // The dictionary is rebuilt on each call. Its keys are compared with the element's
                // category id as integers.
                Dictionary<int, Category> allVisibleCategories = GetAllElementsCategories();

                bool elementCategoryPresent = false;
                foreach (KeyValuePair<int, Category> item in allVisibleCategories)
                {
                    //прошла проверка на категорию(если необходимо)
                    if (tempElemCategoryID == item.Key)
                    {
                        elementCategoryPresent = true;
                        break;
                    }
                }

                if (!elementCategoryPresent)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns a category only when the loaded elements span exactly one. With zero or several
        /// categories, or on an exception, it returns null.
        /// </summary>
        public Category GetSingleCategory()
        {
            try
            {
                Dictionary<int, Category> categories = GetAllElementsCategories();

                if (categories.Count == 1)
                {
                    KeyValuePair<int, Category> category = categories.FirstOrDefault();
                    return category.Value;
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Adds a row for the element to the main table unless a row with the same UniqueId already
        /// exists there, so duplicate calls add nothing. The grid's bound table is not touched
        /// here.
        /// </summary>
        internal void MAIN_DATATABLE_Add(Element e)
        {
            DataRow existsRow = bidBrowser.GetDataRowUniqueID(_dataTable, e.UniqueId);
            if (existsRow == null)
            {
                // This local dictionary hides the field of the same name. It is filled only for
                // this one element by GetParameterNamesAndValuesTEMP.
                Dictionary<string, Parameter> allParameters = new Dictionary<string, Parameter>();
                ElementInfoCS element = new ElementInfoCS(e, true);

                // Created on first use so the parameter reader always receives a set.
                if (this.HiddenParameters == null)
                {
                    this.HiddenParameters = new HashSet<string>();
                }
                HashSet<string> allColumns = ElementsToDataTable.GetParameterNamesAndValuesTEMP(this.HiddenParameters, allParameters, element);


                DataRow dataRow = this._dataTable.NewRow();

                ElementsToDataTable.NewMethodOpeningsRow(true, allParameters, element, allColumns, dataRow);

                // Storing UniqueId is what lets the lookup at the start of this method find this
                // row on a later call.
                dataRow["UNIQUE_ID"] = e.UniqueId;
                try
                {
                    // The table may lack this column, and then the catch leaves the row without
                    // it.
                    dataRow["IS_VIRTUAL_ROW"] = false;
                }
                catch { }


                this._dataTable.Rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Выбор элементов из спецификации или выбранных элементов, по вырианту
        /// </summary>
        /// <param name="allGridDataIf1CellSetected"></param>
        /// <returns></returns>
        public List<ElementInfoCS> GetSelectedElementInfoCSList(bool allGridDataIf1CellSetected)
        {
            // With false, returns the selected elements. With true, it returns every grid row's
            // element when no row is selected, and the selected elements otherwise. On an
            // exception it returns null.
            try
            {
                if (!allGridDataIf1CellSetected)
                {
                    return GetSelectedElementInfoCSList();
                }
                else
                {
                    if (bidBrowser.dataGridView.SelectedRows == null || bidBrowser.dataGridView.SelectedRows.Count == 0)
                    {
                        return GetGridViewElementInfos();
                    }
                    else
                    {
                        if (bidBrowser.dataGridView.SelectedRows.Count > 0)
                        {
                            return GetSelectedElementInfoCSList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        /// <summary>
        /// Walks the grid rows in their current order and collects each ElementInfoCS whose Element
        /// is not null. Cells holding DBNull are skipped, a cell of another type throws a cast
        /// error that is caught per row, and the result is empty when the column is absent.
        /// </summary>
        public List<ElementInfoCS> GetGridViewElementInfos()
        {
            List<ElementInfoCS> result = new List<ElementInfoCS>();
            foreach (DataGridViewRow dgRow in bidBrowser.dataGridView.Rows)
            {
                try
                {
                    if (bidBrowser.dataGridView.Columns.Contains("AGAElementHid"))
                    {
                        // The comparison with false gives the same result as a plain DBNull test,
                        // so empty cells fall into this empty branch.
                        if (dgRow.Cells["AGAElementHid"].Value is DBNull != false)
                        {
                        }
                        else
                        {
                            ElementInfoCS ei = (ElementInfoCS)dgRow.Cells["AGAElementHid"].Value;
                            if (ei.Element != null)
                            {
                                result.Add(ei);
                            }
                        }
                    }
                }
                catch { }
            }
            return result;
        }

        /// <summary>
        /// Fills _selectedCategories only when it is still null, so a list already set by InitTypes
        /// is never replaced. Ids are cast to BuiltInCategory and looked up in the first document's
        /// settings, and an id whose lookup throws is skipped.
        /// </summary>
        public void SetSelectedCategories(List<Document> allDocuments, HashSet<ElementId> categories)
        {
            try
            {
                if (allDocuments != null && allDocuments.Count > 0)
                {
                    if (categories != null && categories.Count > 0)
                    {
                        if (_selectedCategories == null)
                        {
                            Document doc = allDocuments[0];
                            _selectedCategories = new List<Category>();
                            foreach (ElementId item in categories)
                            {
                                try
                                {
                                    Category cat = doc.Settings.Categories[(BuiltInCategory)item.IntegerValue];
                                    _selectedCategories.Add(cat);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Полная перейнициализация без поиска элементов и перестроения
        /// </summary>
        public virtual void RefreshConfiguration()
        {
            // Reloads the stored column selection and rebuilds the browser columns on the existing
            // _dataTable without collecting elements again. Unlike InitTypes, it creates no
            // default selection here.
            _selectedParametersInfoList = LoadSelectedParameters();
            RefreshParameterInfoForSharedParameters(_selectedParametersInfoList);

            selectedParameters = new List<string>(_selectedParametersInfoList.Select(x => x.Name));

            AddSpecialColumns();

            // Uses the four-argument Init, so the browser keeps the elements and documents it was
            // given before.
            bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);
        }

        /// <summary>
        /// 2017.02.10 Повторная проверка и инициализация ID параметров для общих параметров
        /// </summary>
        /// <param name="selectedParametersInfoList"></param>
        private void RefreshParameterInfoForSharedParameters(List<ParameterInfo> selectedParametersInfoList)
        {
            // For each index that is below both list counts, the selected parameter is swapped for
            // the entry from allParameters with the same display name, where both are shared and
            // have the same GUID. The swap happens only when the found entry's ParameterId is not
            // -1. Errors are ignored, per entry and overall.
            try
            {
                List<ParameterInfo> allValues = this.allParameters.Values.ToList();
                if (this.allParameters != null)
                {
                    for (int i = 0; i < allValues.Count; i++)
                    {
                        try
                        {
                            if (i < selectedParametersInfoList.Count)
                            {
                                ParameterInfo pi = selectedParametersInfoList[i];
                                if (pi != null)
                                {
                                    ParameterInfo item = allValues.Find(x => ParameterInfo.GetParameterInfoName(x) == pi.Name && x.IsShared && pi.IsShared && x.SharedGUID == pi.SharedGUID);
                                    if (item != null && item.ParameterId != -1)
                                    {
                                        selectedParametersInfoList[i] = item;
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// истина, если в режиме построения таблицы в категорию элемента входит в выбранные категории
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool IsElementInSelectedCategories(Element element)
        {
            // Compares the element's category id with each selected category as integers. A
            // missing category or list throws, the exception is caught and the method returns
            // false.
            try
            {
                int tempElemCategoryID = element.Category.Id.IntegerValue;

                foreach (Category item in _selectedCategories)
                {
                    if (item.Id.IntegerValue == tempElemCategoryID)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Writes the element's new values into both the main table and the grid's bound table,
        /// using the same update method for each. The flag useCreateTableBySelectedParameters
        /// chooses between the full update and the one limited to the selected parameter list.
        /// </summary>
        public void UpdateData(Element el)
        {
            try
            {
                if (!useCreateTableBySelectedParameters)
                {
                    ElementsToDataTable.UpdateData(el, ref _dataTable, CollectAdditionalInfoForElement);
                }
                else
                {
                    ElementsToDataTable.UpdateDataBySelectedParametersList(el, _selectedParametersInfoList, ref _dataTable, CollectAdditionalInfoForElement);
                }



                DataTable tempTable = bidBrowser.dataGridView.DataSource as DataTable;

                HashSet<string> readOnlyColumnNames = new HashSet<string>();
                // Read-only columns would reject the update, so on the bound table they are
                // unlocked and their names recorded. The main table's columns are not unlocked
                // here.
                foreach (DataColumn column in tempTable.Columns)
                {
                    if (column.ReadOnly)
                    {
                        column.ReadOnly = false;
                        readOnlyColumnNames.Add(column.ColumnName);
                    }
                }

                if (!useCreateTableBySelectedParameters)
                {
                    ElementsToDataTable.UpdateData(el, ref tempTable, CollectAdditionalInfoForElement);
                }
                else
                {
                    ElementsToDataTable.UpdateDataBySelectedParametersList(el, _selectedParametersInfoList, ref tempTable, CollectAdditionalInfoForElement);
                }


                // Restores read-only on exactly the columns unlocked above, so the grid's edit
                // rules are unchanged after the update.
                foreach (string colname in readOnlyColumnNames)
                {
                    tempTable.Columns[colname].ReadOnly = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Re-extracts all elements with the active filter's saved sort/filter configuration, then
        /// replaces the element list, refreshes the data and rebuilds the configuration, in that
        /// order.
        /// </summary>
        public void RefreshAllDataFromSortFilter()
        {
            try
            {
                // The shared multi-category name is the default. With exactly one selected
                // category, its name is used instead, so the configuration is read from that
                // category's folder.
                string categoryName = FormMultiConfigurationController._multiCategoryName;
                if (this._selectedCategories.Count == 1)
                {
                    categoryName = this._selectedCategories[0].Name;
                }

                DataSerializations.ElementFilter filter;
                ElementFilterSelected filterSelected;

                this.controler.GetFilter(out filter, out filterSelected);
                // The file name is the selected filter's ConfigurationName plus ".xml"; for a
                // configuration "Main" this is "Main.xml".
                SortFilterSerialization2 deserialize = FormMultiConfigurationController.SortFilterController.Deserialize(categoryName, filterSelected.ConfigurationName + ".xml");

                List<ElementInfoCS> elements = new List<ElementInfoCS>();
                this.ExtraxtElements(uiApp, ref elements, this._allDocuments, _selectedCategories, deserialize);


                SetAllElememts(elements);


                RefreshAllData(false);

                RefreshConfiguration();
            }
            catch (Exception ex)
            {
            }
        }


        public List<DataGridViewColumn> GetVisibleColumns()
        {
            return bidBrowser.dataGridView.GetVisibleColumns();
        }

        /// <summary>
        /// Returns the names of the visible columns sorted with the default string comparer, not in
        /// their display order.
        /// </summary>
        public List<string> GetVisibleColumnsNames()
        {
            var visibleColumns = GetVisibleColumns();
            List<string> result = visibleColumns.Select(item => new
            {
                item,
                cn = item.Name
            })
            .OrderBy(a => a.cn)           
            .Select(a => a.cn)
            .ToList();
            return result;
        }

        public BidBrowserModify2 GetBidBrowser()
        {
            return bidBrowser;
        }

        #endregion

        /// <summary>
        /// The designer's component container is disposed only when the call comes from Dispose(),
        /// not from a finalizer, and the base control is always disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.bidBrowser = new BelveTra.Revit.Extentions.Common.Controls.BidBrowserModify2();
            this.bidBrowser.SortTreeView = true;
            this.pnDynamicSection123 = new System.Windows.Forms.Panel();
            this.labelElementGrouping = new System.Windows.Forms.Label();
            this.tlpTop = new System.Windows.Forms.TableLayoutPanel();
            this.labelNumberOfRows = new System.Windows.Forms.Label();
            this.labelNumberOfRowsValue = new System.Windows.Forms.Label();
            this.pnDynamicSection = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1.SuspendLayout();
            this.pnDynamicSection123.SuspendLayout();
            this.tlpTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.bidBrowser, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.pnDynamicSection123, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(730, 308);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // bidBrowser
            // 
            this.bidBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bidBrowser.AutoSize = true;
            this.bidBrowser.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.bidBrowser.DataTable = null;
            this.bidBrowser.Location = new System.Drawing.Point(0, 25);
            this.bidBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.bidBrowser.Name = "bidBrowser";
            this.bidBrowser.Size = new System.Drawing.Size(730, 283);
            this.bidBrowser.TabIndex = 0;
            // 
            // pnDynamicSection123
            // 
            this.pnDynamicSection123.Controls.Add(this.labelElementGrouping);
            this.pnDynamicSection123.Controls.Add(this.tlpTop);
            this.pnDynamicSection123.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnDynamicSection123.Location = new System.Drawing.Point(0, 0);
            this.pnDynamicSection123.Margin = new System.Windows.Forms.Padding(0);
            this.pnDynamicSection123.MinimumSize = new System.Drawing.Size(10, 10);
            this.pnDynamicSection123.Name = "pnDynamicSection123";
            this.pnDynamicSection123.Size = new System.Drawing.Size(730, 25);
            this.pnDynamicSection123.TabIndex = 1;
            // 
            // labelElementGrouping
            // 
            this.labelElementGrouping.AutoSize = true;
            this.labelElementGrouping.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelElementGrouping.Location = new System.Drawing.Point(0, 0);
            this.labelElementGrouping.Name = "labelElementGrouping";
            this.labelElementGrouping.Size = new System.Drawing.Size(79, 13);
            this.labelElementGrouping.TabIndex = 8;
            this.labelElementGrouping.Text = "aaaaaaaaaaaa";
            this.labelElementGrouping.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tlpTop
            // 
            this.tlpTop.AutoSize = true;
            this.tlpTop.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tlpTop.ColumnCount = 3;
            this.tlpTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpTop.Controls.Add(this.pnDynamicSection, 0, 0);
            this.tlpTop.Controls.Add(this.labelNumberOfRows, 1, 0);
            this.tlpTop.Controls.Add(this.labelNumberOfRowsValue, 2, 0);
            this.tlpTop.Location = new System.Drawing.Point(183, 0);
            this.tlpTop.Name = "tlpTop";
            this.tlpTop.RowCount = 1;
            this.tlpTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpTop.Size = new System.Drawing.Size(135, 13);
            this.tlpTop.TabIndex = 7;
            // 
            // labelNumberOfRows
            // 
            this.labelNumberOfRows.AutoSize = true;
            this.labelNumberOfRows.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelNumberOfRows.Location = new System.Drawing.Point(3, 0);
            this.labelNumberOfRows.Name = "labelNumberOfRows";
            this.labelNumberOfRows.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelNumberOfRows.Size = new System.Drawing.Size(96, 13);
            this.labelNumberOfRows.TabIndex = 6;
            this.labelNumberOfRows.Text = "Number of Rows";
            this.labelNumberOfRows.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelNumberOfRowsValue
            // 
            this.labelNumberOfRowsValue.AutoSize = true;
            this.labelNumberOfRowsValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelNumberOfRowsValue.Location = new System.Drawing.Point(105, 0);
            this.labelNumberOfRowsValue.Name = "labelNumberOfRowsValue";
            this.labelNumberOfRowsValue.Size = new System.Drawing.Size(27, 13);
            this.labelNumberOfRowsValue.TabIndex = 6;
            this.labelNumberOfRowsValue.Text = "N/A";
            this.labelNumberOfRowsValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnDynamicSection
            // 
            this.pnDynamicSection.AutoSize = true;
            this.pnDynamicSection.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnDynamicSection.Location = new System.Drawing.Point(0, 0);
            this.pnDynamicSection.Margin = new System.Windows.Forms.Padding(0);
            this.pnDynamicSection.Name = "pnDynamicSection";
            this.pnDynamicSection.Size = new System.Drawing.Size(0, 0);
            this.pnDynamicSection.TabIndex = 7;
            // 
            // ElementBrowserModify2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ElementBrowserModify2";
            this.Size = new System.Drawing.Size(10, 10);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.pnDynamicSection123.ResumeLayout(false);
            this.pnDynamicSection123.PerformLayout();
            this.tlpTop.ResumeLayout(false);
            this.tlpTop.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
