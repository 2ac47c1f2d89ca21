/*
 * Asks the user to pick one or more Revit categories in a modal grid dialog and returns them,
 * either through the static PromptSelectCategory or through an instance that has been configured
 * first. For the instance prompts, the caller sets fields such as MultiSelect, CategoryIds,
 * PreselectedCategories and FormMultiConfigurationController, then calls PromptSelectCategory,
 * PropmtToSelectCategory or PromptSelectCategoryWithCategoryGroupingTabs and reads the result from
 * SelectedCategories. Categories come from CategoryUtils as name-to-category dictionaries and can
 * be narrowed to the ids in CategoryIds. The narrowed dictionaries are copied into DataTables with
 * a hidden category object column, a checkbox column and a name column. The grid event handlers
 * keep the checkboxes consistent with single or multi selection, support keyboard toggling and
 * first-letter search, and reload the saved configuration combo box for the current row's
 * category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;

using BelveTra.Common.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.BID
{
    /// <summary>
    /// Holds the settings and the working state for one prompt, so one instance should drive one
    /// dialog at a time: _selectedRows, SavedConfiguration and SelectedCategories are overwritten
    /// while a dialog runs, and _foundCategoriesIds keeps growing across calls.
    /// </summary>
    public class ModifyElementsCategories
    {
        /// <summary>
        /// Snapshot of the grid rows selected at the last mouse-up, consumed by
        /// dataGrid_CurrentCellDirtyStateChanged to spread one checkbox click over the whole
        /// selection; it is set to null once used.
        /// </summary>
        private List<DataGridViewRow> _selectedRows = null;
        /// <summary>
        /// Result of the instance prompts; each prompt replaces it with a new empty list before
        /// showing the dialog, so it holds only the last dialog's choice.
        /// </summary>
        public List<Category> SelectedCategories = null;
        /// <summary>
        /// When set, a saved configuration combo box is added to the dialog and refreshed for the
        /// category of the current row; when null, all configuration handling is skipped.
        /// </summary>
        public BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers.MultiConfigurationController2 FormMultiConfigurationController = null;
        /// <summary>
        /// Combo box created inside each instance prompt when a configuration controller is
        /// present; ProceedFormMultiConfigurationController fills and selects it.
        /// </summary>
        public ComboBox SavedConfiguration = null;
        /// <summary>
        /// In single mode the checkbox column behaves like radio buttons (SetMultiSelection clears
        /// every row before ticking one), and only the first ticked row is returned.
        /// </summary>
        public bool MultiSelect = false;
        /// <summary>
        /// Categories to show as already chosen; SetFormData matches them by name, SelectRow
        /// matches a single one by id, and the instance prompts compare the result with them by id.
        /// </summary>
        public List<Category> PreselectedCategories = null;
        /// <summary>
        /// Dialog width used only by PropmtToSelectCategory; it is replaced by 475 when a
        /// configuration combo box is added.
        /// </summary>
        public int FormWidth = 300;
        /// <summary>
        /// categories required for specific application's tool
        /// </summary>
        public HashSet<int> CategoryIds = null;
        // [  This construction is only for multi function] found categories - used if categories IDs are in parameter above, if not found all add of them their ids to this variable to display message to user that some IDs are not found
        protected HashSet<int> _foundCategoriesIds = null;
        /// <summary>
        /// Passed unchanged to CategoryUtils when categories are collected.
        /// </summary>
        public List<int> excludedCategoryIds = null;

        /// <summary>
        /// // [  This construction is only for multi function] enter new caption instead of generated from settings for program
        /// </summary>
        public string WindowCaption = null;

        /// <summary>
        /// Define will be used only those categories which are also present in model categories and is maed to not arise likes category not defined
        /// </summary>
        public bool retrieveCategoriesWichOnlyAllowParameterBinding = false;

        /// <summary>
        /// Passed to CategoryUtils.GetGroupedAvailableCategories in the tabbed prompt only.
        /// </summary>
        public bool DoNotCheckForElementsInModel = false;

        /// <summary>
        /// Column names shared by every table built here and by every grid lookup; CategoryElement
        /// holds the Category object, Selection the checkbox state and Category the display name
        /// taken from the dictionary key.
        /// </summary>
        public static string CategoryElement_FieldName = "CategoryElement";
        public static string Selection_FieldName = "Selection";
        public static string Category_FieldName = "Category";

        /// <summary>
        /// Handed to CategoryUtils.ChooseCategory by the instance PromptSelectCategory only.
        /// </summary>
        public CancelEventHandler CheckElementCategory = null;

        private static Dictionary<int, string> _modelCategoryIds = null;

        /// <summary>
        /// Document used to collect categories and to look up labels for missing category ids.
        /// </summary>
        protected Document _document = null;
        public ModifyElementsCategories(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Sets the document, the allowed category ids and the preselection in one step; all other
        /// settings keep their field defaults.
        /// </summary>
        public ModifyElementsCategories (Document document, HashSet<int> catsIds, List<Category> selectedCategories)
        {
            _document = document;
            CategoryIds = catsIds;
            PreselectedCategories = selectedCategories;
        }

        /// <summary>
        /// this is only the static prompt it can be used for quick form for specific BID area
        /// </summary>
        /// <returns></returns>
        public static bool PromptSelectCategory(Document document, out List<Category> selectedCats,
            bool multiSelect = false, HashSet<int> categoryIds = null, List<int> excludedCategoryIds = null, string caption = null)
        {
            // Initialised first so the out parameter is an empty list, never null, on every return
            // path.
            selectedCats = new List<Category>();

            // No callback is passed here, unlike the instance PromptSelectCategory, so only the
            // exclusion list shapes the result.
            Dictionary<string, Category> cats = CategoryUtils.ChooseCategory(
                document, excludedCategoryIds, null);

            // check if there are shared parameters
            if (cats != null && cats.Count > 0 && categoryIds != null && categoryIds.Count > 0)
            {
                // Receives only the categories whose integer id is in categoryIds; the name key is
                // kept so the grid still shows the same text.
                Dictionary<string, Category> catNotSharedParams = new Dictionary<string, Category>();

                foreach (var kv in cats)
                {
                    if (kv.Value != null && kv.Value.Id != null && categoryIds.Contains(kv.Value.Id.IntegerValue))
                        catNotSharedParams.Add(kv.Key, kv.Value);
                }

                // If at least one category matched, the filtered dictionary replaces the full one;
                // cats.Clear() empties the dictionary returned by ChooseCategory before the
                // reference is switched.
                if (catNotSharedParams != null && catNotSharedParams.Count > 0)
                {
                    cats.Clear();
                    cats = catNotSharedParams;
                }
                else
                {
                    // msg information nofity all categories
                    string catNoParams = string.Empty;
                    // Every requested id is listed, not only the absent ones, because in this
                    // branch none of them was found; each int is cast to BuiltInCategory to get
                    // its label.
                    foreach (var kv in categoryIds)
                    {
                        BuiltInCategory bic = (BuiltInCategory)kv;
                        string catName = BelveTra.Revit.Extentions.Utilities.Utilities.GetLabelFor(document, bic);
                        catNoParams += " - " + catName + "\n";
                    }
                    MessageBox.Show(string.Format(Ac.Mui.Localization.GetString("messageMissingCategories"), catNoParams),
                        Ac.Mui.Localization.GetString("messageBoxCaptionMessage"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Emptying cats skips the dialog below, so the method returns false after the
                    // message.
                    cats.Clear();
                }
            }

            if (cats != null && cats.Count > 0)
            {
                // This table has no Selection column, so the choice is read from the grid's
                // selected rows instead of from checkboxes.
                DataTable tableCats = new DataTable();
                tableCats.Columns.Add(CategoryElement_FieldName, typeof(Category));
                tableCats.Columns.Add(Category_FieldName);

                foreach (var kv in cats)
                    tableCats.Rows.Add(kv.Value, kv.Key);
                // Sorting by the display name orders the rows alphabetically in the dialog.
                tableCats.DefaultView.Sort = Category_FieldName;

                System.GC.Collect();

                string formCaption = Ac.Mui.Localization.GetString("globalCaptionSelectCategories");
                if (caption != null)
                    formCaption = caption;

                string protocolCaption = Ac.Mui.Localization.GetString("globalCaptionCategory");

                // check if progress was shown before form - there may be additional controls as progress bar
                bool isShown = Ac.ProgressBar.Progress.IsShown;

                Ac.ProgressBar.Progress.Hide();

                // The flag array hides the first column (the Category object) and shows the name;
                // widths and header texts follow the same column order.
                BelveTra.Revit.Extentions.Common.Forms.FormShowData f = new BelveTra.Revit.Extentions.Common.Forms.FormShowData(
                                                    tableCats.DefaultView, formCaption, DataGridViewSelectionMode.FullRowSelect,
                                                    new bool[] { false, true }, new int[] { 10, 300 },
                                                    new string[] { "CategoryElement", protocolCaption });
                f.EnableDoubleClick();

                f.dataGrid.MultiSelect = multiSelect;
                f.Width = 300;

                // In single mode the caption is replaced only when the caller passed none, and the
                // form's message label is hidden.
                if (!multiSelect)
                {
                    if (caption == null)
                        f.Text = Ac.Mui.Localization.GetString("SelectCategoryFormSingle");
                    f._msg.Visible = false;
                }

                DialogResult result = f.ShowDialog(new RevitOwnerWindowHandler());

                // reactivate progress from before
                if (isShown)
                    Ac.ProgressBar.Progress.Show(false);

                Category selectedCat = null;

                // Any other dialog result leaves selectedCats empty, so the method returns false.
                if (result == DialogResult.OK)
                {
                    DataGridViewSelectedRowCollection dgrvc = f.dataGrid.SelectedRows;
                    if (dgrvc != null)
                        foreach (DataGridViewRow dgvr in dgrvc)
                        {
                            try
                            {
                                // In multi mode duplicates are skipped by comparing Category ids,
                                // so the same category selected twice is returned once.
                                if (multiSelect)
                                {
                                    selectedCat = dgvr.Cells[CategoryElement_FieldName].Value as Category;

                                    if (!selectedCats.Any(x => x.Id == selectedCat.Id))
                                        selectedCats.Add(selectedCat);
                                }
                                else
                                {
                                    // In single mode the first selected row ends the method with
                                    // true; later selected rows are ignored.
                                    selectedCat = dgvr.Cells[CategoryElement_FieldName].Value as Category;
                                    selectedCats.Add(selectedCat);
                                    return true;
                                }
                            }
                            catch { }
                        }
                }
            }

            // True when at least one category was collected; a cancelled dialog, an empty model or
            // a filter with no match gives false.
            if (selectedCats.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Runs after the form is shown when PreselectedCategories is set: ticks matching rows,
        /// moves ticked rows to the top and refreshes the configuration combo box for the current
        /// row.
        /// </summary>
        protected void SetFormData(object sender, EventArgs e)
        {
            try
            {
                BelveTra.Revit.Extentions.Common.Forms.FormShowData fSD = sender as BelveTra.Revit.Extentions.Common.Forms.FormShowData;
                if (fSD != null)
                {
                    foreach (DataGridViewRow dgvr in fSD.dataGrid.Rows)
                    {
                        Category cat = dgvr.Cells[CategoryElement_FieldName].Value as Category;
                        if (cat != null)
                        {
                            bool selexted = false;
                            // Matching is by Name, so a preselected category ticks every row whose
                            // name is equal, whatever its id.
                            foreach (Category selCat in PreselectedCategories)
                            {
                                if (selCat.Name == cat.Name)
                                {
                                    selexted = true;
                                    break;
                                }
                            }

                            if (selexted)
                                dgvr.Cells[Selection_FieldName].Value = true;
                            else
                                dgvr.Cells[Selection_FieldName].Value = false;
                        }
                    }

                    // refresh order 
                    DataView dw = fSD.dataGrid.DataSource as DataView;
                    if (dw != null)
                    {
                        // Ticked rows first, then alphabetical: for example preselected Walls
                        // among Doors, Floors and Walls gives Walls, Doors, Floors.
                        dw.Sort = Selection_FieldName + " DESC, " + Category_FieldName + " ASC";
                        // The sorted view is copied row by row into an empty clone whose own sort
                        // is cleared, so the new table stores the rows in the sorted order and the
                        // grid keeps it even when values change later.
                        DataTable tbl = dw.Table.Clone();
                        tbl.DefaultView.Sort = "";
                        foreach (DataRowView row in dw)
                        {
                            DataRow tblRow = tbl.NewRow();
                            foreach (DataColumn column in tbl.Columns)
                            {
                                tblRow[column.ColumnName] = row[column.ColumnName];
                            }

                            tbl.Rows.Add(tblRow);
                        }
                        // Setting the data source to null first makes the grid rebind from scratch
                        // to the new view.
                        fSD.dataGrid.DataSource = null;
                        fSD.dataGrid.DataSource = tbl.DefaultView;

                        // Column headers, visibility and read-only flags are applied again after
                        // rebinding, and the configuration combo box is forced to reload for the
                        // new current row.
                        SetFormFields(ref fSD);
                        ProceedFormMultiConfigurationController(fSD.dataGrid, true);
                    }
                }
            }
            catch (Exception e2)
            { }
        }

        /// <summary>
        /// Prepares the three columns: the Category object column is hidden, only the Selection
        /// checkbox can be edited, and the name column fills the remaining width.
        /// </summary>
        protected void SetFormFields(ref BelveTra.Revit.Extentions.Common.Forms.FormShowData f)
        {
            // The statistics handler clears the form's message text each time the form raises its
            // statistics event.
            f.SetStatisticsEvent += new EventHandler(f_SetStatisticsEvent);

            f.dataGrid.Columns[CategoryElement_FieldName].Visible = false;
            f.dataGrid.Columns[CategoryElement_FieldName].HeaderText = "";
            f.dataGrid.Columns[Selection_FieldName].HeaderText = "";
            f.dataGrid.Columns[Category_FieldName].HeaderText = Ac.Mui.Localization.GetString("globalCaptionCategory");
            f.dataGrid.Columns[Category_FieldName].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            //2017-10-26 make it false it will be making columns active for editing after pressing Enter key for reset value in filter
            f.dataGrid.ReadOnly = false;

            // The grid is editable as a whole, but each column is set read-only here and only
            // Selection is opened again; dataGrid_KeyPress depends on the name column being
            // read-only to run its letter search.
            f.dataGrid.Columns[CategoryElement_FieldName].Visible = false;
            foreach (DataGridViewColumn dc in f.dataGrid.Columns)
            {
                dc.ReadOnly = true;
            }

            f.dataGrid.Columns[Selection_FieldName].ReadOnly = false;

            f.dataGrid.Columns[Selection_FieldName].Width = 50;

            // Full-row selection lets a click on the name select the whole row, which
            // SetSelectedRows then records.
            f.dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            f.dataGrid.Columns[Selection_FieldName].SortMode = DataGridViewColumnSortMode.Automatic;
        }

        /// <summary>
        /// Records the rows selected when the mouse button is released, before a checkbox click can
        /// change the value.
        /// </summary>
        protected void dataGrid_MouseUp(object sender, MouseEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            if (dgv != null)
            {
                SetSelectedRows(dgv);
            }
        }

        /// <summary>
        /// Replaces the snapshot with the rows currently selected; an empty selection gives an
        /// empty list, which the dirty-state handler ignores.
        /// </summary>
        private void SetSelectedRows(DataGridView dgv)
        {
            try
            {
                _selectedRows = new List<DataGridViewRow>();
                foreach (DataGridViewRow dgvr in dgv.SelectedRows)
                    _selectedRows.Add(dgvr);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Called when a checkbox is clicked: with several rows selected and the click on one of
        /// them, every selected row gets the same new value; in every case the edit is committed at
        /// once.
        /// </summary>
        protected void dataGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            if (dgv != null)
            {
                if (_selectedRows != null && _selectedRows.Count > 1)
                {
                    // [2021-08-04]  if it was more than 1 row the selection will not work because CommitEdit it occures
                    //for all selected rows changed after:  CurrentCellDirtyStateChanged - so if the new calue is set ones
                    //again it will apply for all - we have to work around it
                    // check if change occured in Selection column
                    if (dgv.CurrentCell.OwningColumn.Name == Selection_FieldName)
                    {
                        // The click counts only when its row was part of the recorded selection; a
                        // click on another row changes only that row.
                        int nowRowIndex = dgv.CurrentCell.RowIndex;
                        bool currentRowWasSelected = false;
                        foreach (DataGridViewRow selectedRow in _selectedRows)
                            if (selectedRow.Index == nowRowIndex)
                            {
                                currentRowWasSelected = true;
                                break;
                            }

                        if (currentRowWasSelected)
                        {
                            // check did value change
                            bool newValue = !((bool)dgv.Rows[nowRowIndex].Cells[Selection_FieldName].Value);

                            // Value still holds the state before the click because the edit is not
                            // committed yet, so its negation is the new state; for example three
                            // selected unticked rows all become ticked.
                            foreach (DataGridViewRow selectedRow in _selectedRows)
                                selectedRow.Cells[Selection_FieldName].Value = newValue;

                            // Clearing the snapshot stops the same group change from being applied
                            // again on the next dirty-state event.
                            _selectedRows = null;
                        }
                    }
                }

                // Committing here makes the checkbox value reach the row immediately instead of
                // when the cell loses focus.
                dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Empties the form's message label each time the form raises its statistics event.
        /// </summary>
        private void f_SetStatisticsEvent(object sender, EventArgs e)
        {
            BelveTra.Revit.Extentions.Common.Forms.FormShowData f = sender as BelveTra.Revit.Extentions.Common.Forms.FormShowData;
            if (f != null)
            {
                f._msg.Text = "";
            }
        }

        /// <summary>
        /// Attached only in single mode; every selection change ticks the current row and unticks
        /// all others.
        /// </summary>
        protected void dataGrid_SelectionChanged(object sender, EventArgs e)
        {
            SetMultiSelection(sender, true);
        }

        /// <summary>
        /// Reloads the saved configuration combo box for the category of the current row, or of the
        /// first row when no cell is current; it runs only after the form is loaded unless
        /// forceConfigurations is true, and any exception is swallowed.
        /// </summary>
        protected void ProceedFormMultiConfigurationController(object sender, bool forceConfigurations = false)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;
                if (dgv != null)
                {
                    if (FormMultiConfigurationController != null)
                    {
                        BelveTra.Revit.Extentions.Common.Forms.FormShowData fSD = dgv.FindForm() as BelveTra.Revit.Extentions.Common.Forms.FormShowData;
                        if (fSD != null)
                        {
                            // Before _isLoded is set, only forced calls from the prompt setup,
                            // SetFormData and SelectRow reach the controller.
                            if (fSD._isLoded || forceConfigurations)
                            {
                                Category cat = null;
                                if (dgv.CurrentCell == null)
                                    cat = dgv.Rows[0].Cells[CategoryElement_FieldName].Value as Category;
                                else
                                    cat = dgv.CurrentCell.OwningRow.Cells[CategoryElement_FieldName].Value as Category;

                                // The controller fills SavedConfiguration for this category;
                                // everything below works on what it put in the combo box.
                                FormMultiConfigurationController.SetSavedConfiguration(SavedConfiguration, cat);

                                // add default value when configuration have not been found;  [  2023-04-25  ] change with repository
                                DataView dv = SavedConfiguration.DataSource as DataView;
                                if (dv != null)
                                {
                                    if (dv.Count > 0)
                                    {
                                        // The first row's Files value is replaced by a localized
                                        // caption and the change is accepted, then that first
                                        // entry is selected as the default.
                                        dv[0]["Files"] = Ac.Mui.Localization.GetString("globalCaptionGetAllData");
                                        dv.Table.AcceptChanges();

                                        SavedConfiguration.SelectedIndex = 0;

                                        // find unlimited configurations if exist in selected combobox
                                        ElementFilterSelected savedGrouping = ApplicationData.DeserializeXml(typeof(ElementFilterSelected),
                                            "grouping_" + FormMultiConfigurationController.FilePrefix + cat.Name + ".xml") as ElementFilterSelected;
                                        // The saved grouping file name is built from the prefix
                                        // and category name, for example prefix bid_ and category
                                        // Walls give grouping_bid_Walls.xml; the combo item whose
                                        // display text equals its ConfigurationName replaces the
                                        // default selection.
                                        for (int index = 0; index < SavedConfiguration.Items.Count; index++)
                                        {
                                            DataRowView drw = SavedConfiguration.Items[index] as DataRowView;
                                            if (drw[SavedConfiguration.DisplayMember].ToString() == savedGrouping.ConfigurationName)
                                            {
                                                SavedConfiguration.SelectedIndex = index;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// In single mode, unticks every row and, when setNewValue is true, ticks the current row;
        /// in both modes it then refreshes the configuration combo box. Nothing happens before the
        /// form is loaded.
        /// </summary>
        private void SetMultiSelection(object sender, bool setNewValue)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;
                if (dgv != null)
                {
                    BelveTra.Revit.Extentions.Common.Forms.FormShowData fSD = dgv.FindForm() as BelveTra.Revit.Extentions.Common.Forms.FormShowData;
                    if (fSD != null)
                    {
                        if (fSD._isLoded)
                        {
                            // In multi mode the checkboxes are left as they are, so this method
                            // only refreshes the configuration.
                            if (!MultiSelect)
                            {
                                foreach (DataGridViewRow dgvr in dgv.Rows)
                                    dgvr.Cells[Selection_FieldName].Value = false;
                                if (setNewValue)
                                    dgv.CurrentCell.OwningRow.Cells[Selection_FieldName].Value = true;
                            }

                            ProceedFormMultiConfigurationController(sender);
                        }
                    }
                }
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// used to prompt user to select one categroy grouped in tabs for model categories, annotation and analitycal model
        /// </summary>
        /// <returns></returns>
        public virtual bool PromptSelectCategoryWithCategoryGroupingTabs(Tuple<string, DataTable> additionalTable = null)
        {
            // progressWasShown is set only when this method opened the progress display itself, so
            // the last lines do not hide one the caller opened.
            bool progressWasShown = false;
            bool fromAdditionalTable = false;

            if (!ProgressUtilities.IsShown())
            {
                ProgressUtilities.ShowProgress(Ac.Mui.Localization.GetString("messageReadingProject"), true, false);
                progressWasShown = true;
            }

            SelectedCategories = new List<Category>();
            Dictionary<string, Category> cats = new Dictionary<string, Category>();
            Dictionary<string, Category> analiticalCats = new Dictionary<string, Category>();
            Dictionary<string, Category> annotationCats = new Dictionary<string, Category>();

            // The three dictionaries are filled by reference with model, annotation and analytical
            // categories, each keyed by display name.
            CategoryUtils.GetGroupedAvailableCategories(_document,
                excludedCategoryIds, ref cats, ref annotationCats, ref analiticalCats,
                retrieveCategoriesWichOnlyAllowParameterBinding, DoNotCheckForElementsInModel);

            if ((cats != null && cats.Count > 0) || (analiticalCats != null && analiticalCats.Count > 0) || (annotationCats != null && annotationCats.Count > 0))
            {
                List<int> missingCategoriesIds = new List<int>();
                // Each group is narrowed to CategoryIds in turn, and missingCategoriesIds and
                // _foundCategoriesIds are shared across the three calls: for CategoryIds {A, B}
                // with A among the model categories and nothing in the annotation group, A is
                // recorded as found and only B ends up missing.
                if (cats != null && CategoryIds != null && CategoryIds.Count > 0)
                    cats = CheckAndFilterCategoriesWithGivenCategoryList(cats, ref missingCategoriesIds);
                if (analiticalCats != null && CategoryIds != null && CategoryIds.Count > 0)
                    analiticalCats = CheckAndFilterCategoriesWithGivenCategoryList(analiticalCats, ref missingCategoriesIds);
                if (annotationCats != null && CategoryIds != null && CategoryIds.Count > 0)
                    annotationCats = CheckAndFilterCategoriesWithGivenCategoryList(annotationCats, ref missingCategoriesIds);

                // [  This construction is only for multi function]  
                if (CategoryIds != null && CategoryIds.Count > 0 && (_foundCategoriesIds == null || (_foundCategoriesIds != null && _foundCategoriesIds.Count == 0)))
                {
                    // The message is shown only when no requested id was found in any group; in
                    // that case the method returns false without showing the dialog.
                    if (missingCategoriesIds != null && missingCategoriesIds.Count > 0)
                    {
                        string catMissing = string.Empty;
                        foreach (var x in missingCategoriesIds)
                        {
                            BuiltInCategory bic = (BuiltInCategory)x;
                            string catName = BelveTra.Revit.Extentions.Utilities.Utilities.GetLabelFor(_document, bic);
                            catMissing += " - " + catName + "\n";
                        }

                        if (!string.IsNullOrWhiteSpace(catMissing))
                        {
                            ProgressUtilities.Hide();
                            MessageBox.Show(string.Format(Ac.Mui.Localization.GetString("messageMissingCategories"), catMissing),
                               Ac.Mui.Localization.GetString("messageBoxCaptionMessage"),
                               MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return false;
                        }
                    }
                }

                // After filtering, one or more groups can be empty; if all are, the else branch
                // hides progress and returns false.
                if ((cats != null && cats.Count > 0) || (analiticalCats != null && analiticalCats.Count > 0) || (annotationCats != null && annotationCats.Count > 0))
                {
                    DataTable tableCats = null;
                    DataTable tableAnaliticalCats = null;
                    DataTable tableAnnotationCats = null;
                    DataTable tableAdditional = null;

                    Dictionary<string, DataTable> tabels = new Dictionary<string, DataTable>();

                    // Each non-empty group becomes one tab whose table has the object column, an
                    // unticked Selection column and the name, sorted by name; empty groups get no
                    // tab.
                    if (cats != null && cats.Count > 0)
                    {
                        tableCats = new DataTable();
                        tableCats.Columns.Add(CategoryElement_FieldName, typeof(Category));
                        tableCats.Columns.Add(Selection_FieldName, typeof(bool));
                        tableCats.Columns.Add(Category_FieldName);

                        foreach (var kv in cats)
                            tableCats.Rows.Add(kv.Value, false, kv.Key);
                        tableCats.DefaultView.Sort = Category_FieldName;

                        tabels.Add(Ac.Mui.Localization.GetString("tabPageModelCategories"), tableCats);
                    }

                    if (annotationCats != null && annotationCats.Count > 0)
                    {
                        tableAnnotationCats = new DataTable();
                        tableAnnotationCats.Columns.Add(CategoryElement_FieldName, typeof(Category));
                        tableAnnotationCats.Columns.Add(Selection_FieldName, typeof(bool));
                        tableAnnotationCats.Columns.Add(Category_FieldName);

                        foreach (var kv in annotationCats)
                            tableAnnotationCats.Rows.Add(kv.Value, false, kv.Key);

                        tableAnnotationCats.DefaultView.Sort = Category_FieldName;

                        tabels.Add(Ac.Mui.Localization.GetString("tabPageAnnotationCategories"), tableAnnotationCats);
                    }

                    if (analiticalCats != null && analiticalCats.Count > 0)
                    {
                        tableAnaliticalCats = new DataTable();
                        tableAnaliticalCats.Columns.Add(CategoryElement_FieldName, typeof(Category));
                        tableAnaliticalCats.Columns.Add(Selection_FieldName, typeof(bool));
                        tableAnaliticalCats.Columns.Add(Category_FieldName);

                        foreach (var kv in analiticalCats)
                            tableAnaliticalCats.Rows.Add(kv.Value, false, kv.Key);

                        tableAnaliticalCats.DefaultView.Sort = Category_FieldName;

                        tabels.Add(Ac.Mui.Localization.GetString("tabPageAnalyticalModelCategories"), tableAnaliticalCats);
                    }

                    // The caller's extra table is added as one more tab under its own caption and
                    // widens the form to 600, unless the configuration combo box later sets 475.
                    if (additionalTable != null)
                    {
                        fromAdditionalTable = true;
                        tabels.Add(additionalTable.Item1, additionalTable.Item2);
                    }

                    // Caption priority: WindowCaption if set, otherwise the single-select text in
                    // single mode, otherwise the general multi-select text.
                    string caption = Ac.Mui.Localization.GetString("SelectCategoryForm");
                    if (WindowCaption != null)
                        caption = WindowCaption;
                    else if (!MultiSelect)
                        caption = Ac.Mui.Localization.GetString("SelectCategoryFormSingle");

                    string protocolCaption = Ac.Mui.Localization.GetString("globalCaptionCategory");

                    // check if progress was shown before form - there may be additional controls as progress bar
                    bool showHideProgress = ProgressUtilities.IsShown();

                    // Three columns: the object column is hidden and the checkbox and name columns
                    // are shown, with widths 10, 50 and 300.
                    BelveTra.Revit.Extentions.Common.Forms.FormShowData f = new BelveTra.Revit.Extentions.Common.Forms.FormShowData(
                                                        tabels, caption, DataGridViewSelectionMode.FullRowSelect,
                                                        new bool[] { false, true, true }, new int[] { 10, 50, 300 },
                                                        new string[] { CategoryElement_FieldName, " ", protocolCaption },
                                                        fromAdditionalTable);

                    f.dataGrid.MultiSelect = MultiSelect;

                    // SetFormData runs after the form is shown, so preselected rows are ticked and
                    // moved to the top of the visible grid.
                    if (PreselectedCategories != null)
                        f.ShowDataAfterShown += new EventHandler(SetFormData);

                    // These two handlers together turn a checkbox click on one of several selected
                    // rows into a change on all of them.
                    f.dataGrid.CurrentCellDirtyStateChanged += new EventHandler(dataGrid_CurrentCellDirtyStateChanged);
                    //2021-12-03
                    f.dataGrid.MouseUp += new MouseEventHandler(dataGrid_MouseUp);

                    f.Width = 400;
                    if (additionalTable != null)
                        f.Width = 600;

                    // In single mode the message label is hidden and the SelectionChanged handler
                    // keeps exactly one row ticked.
                    if (!MultiSelect)
                    {
                        if (WindowCaption == null)
                            f.Text = Ac.Mui.Localization.GetString("SelectCategoryFormSingle");
                        f._msg.Visible = false;
                        f.dataGrid.SelectionChanged += new EventHandler(dataGrid_SelectionChanged);
                    }

                    SetFormFields(ref f);

                    #region Events KEYDOWN KEYPRESS
                    // attach KEYPRESS event
                    // added additional behavior as dataGrid_KeyPress and dataGrid_KeyDowns for multiselect options
                    try
                    {
                        // make sure event will not be called twice
                        f.dataGrid.KeyPress -= new KeyPressEventHandler(f.dataGrid_KeyPress);
                        // The form's own KeyPress handler is removed and this class's handlers are
                        // removed before being added, so each key is handled once and only by
                        // dataGrid_KeyPress and dataGrid_KeyDown.
                        f.dataGrid.PreviewKeyDown -= new PreviewKeyDownEventHandler(dataGrid_KeyDown);
                    }
                    catch { }

                    try
                    {
                        // make sure event will not be called twice
                        f.dataGrid.KeyPress += new KeyPressEventHandler(dataGrid_KeyPress);
                        f.dataGrid.PreviewKeyDown += new PreviewKeyDownEventHandler(dataGrid_KeyDown);
                    }
                    catch { }
                    #endregion

                    //2020-12-09
                    if (FormMultiConfigurationController != null)
                    {
                        // The combo box is created fresh for each dialog and placed in column 1,
                        // row 0 of the form's layout panel.
                        SavedConfiguration = new ComboBox();
                        SavedConfiguration.Dock = DockStyle.Fill;
                        SavedConfiguration.FormattingEnabled = true;
                        SavedConfiguration.Location = new System.Drawing.Point(0, 0);
                        SavedConfiguration.Name = "comboBoxSavedConfiguration";
                        SavedConfiguration.Size = new System.Drawing.Size(300, 23);
                        SavedConfiguration.TabIndex = 0;
                        SavedConfiguration.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left); ;
                        SavedConfiguration.DropDownStyle = ComboBoxStyle.DropDownList;

                        f.tableLayoutPanelContainer.Controls.Add(SavedConfiguration, 1, 0);

                        // With a preselection the first configuration load is left to SelectRow or
                        // SetFormData instead of being forced here.
                        f.Width = 475;

                        // 2020-12-10 only if there is not selected category
                        if (PreselectedCategories == null)
                            ProceedFormMultiConfigurationController(f.dataGrid, true);
                    }

                    // 2021-02-26  do this now after setting all properties aand events cause after programatically selecting cell no events worked
                    if (PreselectedCategories != null && PreselectedCategories.Count == 1)
                        SelectRow(f, PreselectedCategories);

                    // SelectRow, applied just above only when exactly one category is preselected,
                    // runs after every handler is attached so that its current-cell change is seen
                    // by them; progress is then hidden before the modal dialog opens.
                    ProgressUtilities.Hide();

                    // showHideProgress holds the progress state read before the form was built,
                    // and it is restored after the dialog closes.
                    DialogResult result = f.ShowDialog(new RevitOwnerWindowHandler());

                    // reactivate progress from before
                    if (showHideProgress)
                        ProgressUtilities.ShowProgress(false);

                    Category selectedCat = null;

                    if (result == DialogResult.OK)
                    {
                        // In multi mode the ticked rows are read from the tables of every tab in
                        // _groupedTabels, so choices on tabs other than the visible one are
                        // returned too.
                        if (MultiSelect)
                        {
                            // work arround
                            foreach (var kv in f._groupedTabels)
                            {
                                if (kv.Value != null)
                                {
                                    foreach (DataRow dgvr in kv.Value.Rows)
                                    {
                                        try
                                        {
                                            // check if category is selected
                                            if ((bool)dgvr[Selection_FieldName])
                                                SelectedCategories.Add((Category)dgvr[CategoryElement_FieldName]);
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In single mode only the grid currently shown is scanned, and the
                            // first ticked row is returned at once with true.
                            List<DataGridViewRow> allGridRows = DgvUtils.GetDataGridViewRows(f.dataGrid);
                            IEnumerable<DataGridViewRow> whREsults = allGridRows.Select(item => new
                            {
                                item,
                                val = (bool)item.Cells[Selection_FieldName].Value
                            }).Where(a => a.val).Select(a => a.item);

                            if (whREsults != null)
                            {
                                try
                                {
                                    foreach (DataGridViewRow dgvr in whREsults)
                                    {
                                        selectedCat = dgvr.Cells[CategoryElement_FieldName].Value as Category;
                                        SelectedCategories.Add(selectedCat);
                                        return true;
                                    }
                                }
                                catch { }
                            }
                        }
                    }

                    // 2021-02-18 because form always return this dialog result even data weren't changed - if preselcted categories are passed check if something changed
                    if (PreselectedCategories != null && PreselectedCategories.Count > 0 &&
                        SelectedCategories != null && SelectedCategories.Count > 0 && SelectedCategories.Count == PreselectedCategories.Count)
                    {
                        // When the result has the same count as the preselection and each selected
                        // id is among the preselected ids, the dialog counts as unchanged:
                        // preselected Walls and Doors, with the same two ticked, returns false.
                        bool areEqual = true;
                        foreach (var c in SelectedCategories)
                        {
                            if (!PreselectedCategories.Any(cP => cP.Id.IntegerValue == c.Id.IntegerValue))
                            {
                                areEqual = false;
                                break;
                            }
                        }

                        if (areEqual)                        
                        {
                            BelveTra.Revit.Extentions.Utilities.ProgressUtilities.Hide();
                            return false;
                        }
                    }

                    if (SelectedCategories != null && SelectedCategories.Count > 0)
                    {
                        // True means the user chose at least one category that differs from the
                        // preselection.
                        BelveTra.Revit.Extentions.Utilities.ProgressUtilities.Hide();
                        return true;
                    }
                }
                else
                {
                    // All groups were emptied by the CategoryIds filter, so there is nothing to
                    // show.
                    BelveTra.Revit.Extentions.Utilities.ProgressUtilities.Hide();
                    return false;
                }
            }
            // Reached after a cancelled dialog, an empty selection or a model with no categories
            // at all.
            if (progressWasShown)
                BelveTra.Revit.Extentions.Utilities.ProgressUtilities.Hide();

            return false;
        }

        //2021-02-26  set row in the form by previous selected
        protected void SelectRow(FormShowData selectCategoryForm, List<Category> preselectedCategories)
        {
            // Selects the row whose category id equals the only preselected category, makes its
            // name cell current and loads that category's configuration; more than one or no
            // preselected category does nothing.
            try
            {
                if (selectCategoryForm != null && preselectedCategories != null && preselectedCategories.Count == 1)
                {
                    foreach (DataGridViewRow dgvr in selectCategoryForm.dataGrid.Rows)
                    {
                        Category cat = dgvr.Cells[CategoryElement_FieldName].Value as Category;
                        if (cat != null && cat.Id == preselectedCategories[0].Id)
                        {
                            dgvr.Selected = true;
                            // The name cell is used because the object column is hidden and cannot
                            // hold the current cell.
                            selectCategoryForm.dataGrid.CurrentCell = dgvr.Cells[Category_FieldName];
                            ProceedFormMultiConfigurationController(selectCategoryForm.dataGrid, true);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Collects categories through CategoryUtils with the exclusion list, the element check
        /// callback and CategoryIds, narrows them to CategoryIds with a message when none match,
        /// and shows the single-table dialog.
        /// </summary>
        public bool PromptSelectCategory()
        {
            Dictionary<string, Category> cats = CategoryUtils.ChooseCategory(
                _document, excludedCategoryIds, CheckElementCategory, CategoryIds);

            if (cats != null && CategoryIds != null && CategoryIds.Count > 0)
            {
                // check if there are shared parameters
                string missingCategories = string.Empty; ;
                // The missing-categories text is not used after this call; when nothing matches,
                // the user sees it in the message box and the returned empty dictionary makes the
                // prompt return false.
                cats = CheckAndFilterCategoriesWithGivenCategoryList(cats, ref missingCategories, true);
            }

            return PropmtToSelectCategory(cats);
        }

        /// <summary>
        /// Shows a dialog with one table of the given categories and fills SelectedCategories from
        /// the ticked rows; returns false for null or empty input, a cancelled dialog or no ticked
        /// row.
        /// </summary>
        public bool PropmtToSelectCategory(Dictionary<string, Category> categories)
        {
            SelectedCategories = new List<Category>();

            if (categories != null && categories.Count > 0)
            {
                DataTable tableCats = new DataTable();
                tableCats.Columns.Add(CategoryElement_FieldName, typeof(Category));
                tableCats.Columns.Add(Selection_FieldName, typeof(bool));
                tableCats.Columns.Add(Category_FieldName);

                foreach (var kv in categories)
                    tableCats.Rows.Add(kv.Value, false, kv.Key);
                // Same table layout as the tabbed prompt: object, unticked Selection, name, sorted
                // by name.
                tableCats.DefaultView.Sort = Category_FieldName;

                System.GC.Collect();

                string caption = Ac.Mui.Localization.GetString("globalCaptionSelectCategories");
                if (WindowCaption != null)
                    caption = WindowCaption;
                else if (!MultiSelect)
                    caption = Ac.Mui.Localization.GetString("SelectCategoryFormSingle");

                string protocolCaption = Ac.Mui.Localization.GetString("globalCaptionCategory");

                // check if progress was shown before form - there may be additional controls as progress bar
                bool isShown = Ac.ProgressBar.Progress.IsShown;

                Ac.ProgressBar.Progress.Hide();

                // A single DataView is passed, so this form has no tabs and no additional table.
                BelveTra.Revit.Extentions.Common.Forms.FormShowData f = new BelveTra.Revit.Extentions.Common.Forms.FormShowData(
                                                    tableCats.DefaultView, caption, DataGridViewSelectionMode.FullRowSelect,
                                                    new bool[] { false, true, true }, new int[] { 10, 50, 300 },
                                                    new string[] { CategoryElement_FieldName, " ", protocolCaption });

                f.dataGrid.MultiSelect = MultiSelect;

                // Preselected categories are ticked and moved up after the form is shown; unlike
                // the tabbed prompt there is no SelectRow step.
                if (PreselectedCategories != null)
                    f.ShowDataAfterShown += new EventHandler(SetFormData);

                f.dataGrid.CurrentCellDirtyStateChanged += new EventHandler(dataGrid_CurrentCellDirtyStateChanged);
                //2021-12-03
                f.dataGrid.MouseUp += new MouseEventHandler(dataGrid_MouseUp);

                // The width can be set per caller through FormWidth, and the configuration combo
                // box below overrides it with 475.
                f.Width = FormWidth;

                if (!MultiSelect)
                {
                    if (WindowCaption == null)
                        f.Text = Ac.Mui.Localization.GetString("SelectCategoryFormSingle");

                    f._msg.Visible = false;
                    f.dataGrid.SelectionChanged += new EventHandler(dataGrid_SelectionChanged);
                }

                SetFormFields(ref f);

                #region Events KEYDOWN KEYPRESS
                // attach KEYPRESS event
                // added additional behavior as dataGrid_KeyPress and dataGrid_KeyDowns for multiselect options
                try
                {
                    // make sure event will not be called twice
                    f.dataGrid.KeyPress -= new KeyPressEventHandler(f.dataGrid_KeyPress);
                    f.dataGrid.PreviewKeyDown -= new PreviewKeyDownEventHandler(dataGrid_KeyDown);
                }
                catch { }

                try
                {
                    // make sure event will not be called twice
                    f.dataGrid.KeyPress += new KeyPressEventHandler(dataGrid_KeyPress);
                    f.dataGrid.PreviewKeyDown += new PreviewKeyDownEventHandler(dataGrid_KeyDown);
                }
                catch { }
                #endregion

                //2020-12-09
                if (FormMultiConfigurationController != null)
                {
                    SavedConfiguration = new ComboBox();
                    SavedConfiguration.Dock = DockStyle.Fill;
                    SavedConfiguration.FormattingEnabled = true;
                    SavedConfiguration.Location = new System.Drawing.Point(0, 0);
                    SavedConfiguration.Name = "comboBoxSavedConfiguration";
                    SavedConfiguration.Size = new System.Drawing.Size(300, 23);
                    SavedConfiguration.TabIndex = 0;
                    SavedConfiguration.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left); ;
                    SavedConfiguration.DropDownStyle = ComboBoxStyle.DropDownList;
                    
                    f.tableLayoutPanelContainer.Controls.Add(SavedConfiguration, 1, 0);

                    f.Width = 475;

                    // 2020-12-10 only if there is not selected category
                    if (PreselectedCategories == null)
                        ProceedFormMultiConfigurationController(f.dataGrid, true);
                }

                DialogResult result = f.ShowDialog(new RevitOwnerWindowHandler());

                // reactivate progress from before
                if (isShown)
                    Ac.ProgressBar.Progress.Show(false);

                Category selectedCat = null;

                if (result == DialogResult.OK)
                {
                    // The ticked rows are read from the grid rows, so only rows the grid holds are
                    // considered.
                    List<DataGridViewRow> allGridRows = DgvUtils.GetDataGridViewRows(f.dataGrid);
                    IEnumerable<DataGridViewRow> whREsults = allGridRows.Select(item => new
                    {
                        item,
                        val = (bool)item.Cells[Selection_FieldName].Value
                    }).Where(a => a.val).Select(a => a.item);

                    if (whREsults != null)
                        foreach (DataGridViewRow dgvr in whREsults)
                        {
                            try
                            {
                                if (MultiSelect)
                                {
                                    selectedCat = dgvr.Cells[CategoryElement_FieldName].Value as Category;

                                    // In multi mode duplicates are skipped by comparing ids,
                                    // keeping the first row for each category.
                                    if (!SelectedCategories.Any(x => x.Id == selectedCat.Id))
                                        SelectedCategories.Add(selectedCat);
                                }
                                else
                                {
                                    // In single mode the first ticked row in grid order is the
                                    // result.
                                    selectedCat = dgvr.Cells[CategoryElement_FieldName].Value as Category;
                                    SelectedCategories.Add(selectedCat);
                                    return true;
                                }
                            }
                            catch { }
                        }
                }
            }

            // No comparison with PreselectedCategories is made here, so confirming an unchanged
            // preselection still returns true.
            if (SelectedCategories.Count > 0)
            {
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// intention is to reduce category by given category list and notify user if something is missing
        /// </summary>
        /// <param name="categories"></param>
        /// <returns></returns>
        protected Dictionary<string, Category> CheckAndFilterCategoriesWithGivenCategoryList(Dictionary<string, Category> categories,
            ref string missingCategories, bool showMessage = true)
        {
            // Keeps only categories whose integer id is in CategoryIds; without CategoryIds or
            // with no categories the input comes back untouched, and when nothing matches it lists
            // every requested category, optionally shows the message and returns an empty
            // dictionary.
            if (categories != null && categories.Count > 0 && CategoryIds != null && CategoryIds.Count > 0)
            {
                Dictionary<string, Category> catNotSharedParams = new Dictionary<string, Category>();

                foreach (var kv in categories)
                {
                    if (kv.Value != null && kv.Value.Id != null && CategoryIds.Contains(kv.Value.Id.IntegerValue))
                        catNotSharedParams.Add(kv.Key, kv.Value);
                }

                if (catNotSharedParams != null && catNotSharedParams.Count > 0)
                {
                    // The caller's dictionary is emptied in both branches, so callers must use the
                    // returned dictionary and not the one they passed in.
                    categories.Clear();
                    categories = catNotSharedParams;
                }
                else
                {
                    // msg information nofity all categories
                    missingCategories = string.Empty;
                    // Each requested id is cast to BuiltInCategory to get a label, giving one line
                    // per id such as " - Walls".
                    foreach (var kv in CategoryIds)
                    {
                        BuiltInCategory bic = (BuiltInCategory)kv;
                        string catName = BelveTra.Revit.Extentions.Utilities.Utilities.GetLabelFor(_document, bic);
                        missingCategories += " - " + catName + "\n";
                    }
                    // The text is always written to missingCategories; showMessage only decides
                    // whether it is also displayed.
                    if (showMessage)
                        MessageBox.Show(string.Format(Ac.Mui.Localization.GetString("messageMissingCategories"), missingCategories),
                            Ac.Mui.Localization.GetString("messageBoxCaptionMessage"),
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    categories.Clear();
                }
            }
            return categories;
        }

        /// <summary>
        /// 2020-12-09
        /// this  method was moved so is usefull in all functionalities which list gets catergories from model - missing categories from list
        /// intention is to reduce category by given category list and notify user if something is missing
        /// </summary>
        /// <param name="categories"></param>
        /// <returns></returns>
        protected Dictionary<string, Category> CheckAndFilterCategoriesWithGivenCategoryList(Dictionary<string, Category> categories, ref List<int> missingCategoriesIds)
        {
            // Same filtering as the string variant, but the missing ids go back through
            // missingCategoriesIds, matches are recorded in _foundCategoriesIds, and no message is
            // shown; the caller decides about reporting.
            if (categories != null && categories.Count > 0 && CategoryIds != null && CategoryIds.Count > 0)
            {
                Dictionary<string, Category> catNotSharedParams = new Dictionary<string, Category>();

                foreach (var kv in categories)
                {
                    if (kv.Value != null && kv.Value.Id != null && CategoryIds.Contains(kv.Value.Id.IntegerValue))
                    {
                        catNotSharedParams.Add(kv.Key, kv.Value);

                        // _foundCategoriesIds is created on the first match and is never cleared
                        // here, so ids found in earlier groups or earlier calls stay recorded.
                        if (_foundCategoriesIds == null)
                            _foundCategoriesIds = new HashSet<int>();

                        if (!_foundCategoriesIds.Contains(kv.Value.Id.IntegerValue))
                            _foundCategoriesIds.Add(kv.Value.Id.IntegerValue);

                        // An id reported missing by an earlier group is withdrawn once a later
                        // group contains it.
                        if (missingCategoriesIds != null && missingCategoriesIds.Contains(kv.Value.Id.IntegerValue))
                            missingCategoriesIds.Remove(kv.Value.Id.IntegerValue);
                    }
                }

                if (catNotSharedParams != null && catNotSharedParams.Count > 0)
                {
                    categories.Clear();
                    categories = catNotSharedParams;
                }
                else
                {
                    // The list is created if the caller passed null, so the missing ids are
                    // returned through the ref parameter.
                    if (missingCategoriesIds == null)
                        missingCategoriesIds = new List<int>();

                    // msg information nofity all categories
                    foreach (var kv in CategoryIds)
                    {
                        // Ids already found in another group are not reported as missing when this
                        // group has none of them.
                        if (_foundCategoriesIds != null && _foundCategoriesIds.Contains(kv))
                            continue;

                        if (!missingCategoriesIds.Contains(kv))
                            missingCategoriesIds.Add(kv);
                    }

                    // The group is emptied, and the emptied dictionary is returned, so the caller
                    // builds no tab for it.
                    categories.Clear();
                }
            }
            return categories;
        }

        /// <summary>
        /// Ctrl+A ticks every row and Ctrl+Z unticks every row of the current grid, in single mode
        /// as well.
        /// </summary>
        protected void dataGrid_KeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.A && e.Control)
                SetAllDataGridSelection(sender, true);
            else if (e.KeyCode == Keys.Z && e.Control)
                SetAllDataGridSelection(sender, false);
        }

        /// <summary>
        /// Space toggles the current row's checkbox; printable keys move to the next visible row
        /// whose name starts with that character.
        /// </summary>
        protected void dataGrid_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;

                if (e.KeyChar == ' ')
                {
                    // In single mode this clears every tick first, so the toggle below always
                    // ticks the current row; in multi mode it only refreshes the configuration,
                    // and the toggle flips the current value.
                    SetMultiSelection(sender, false);

                    try
                    {
                        dgv.CurrentRow.Cells[Selection_FieldName].Value = !((bool)dgv.CurrentRow.Cells[Selection_FieldName].Value);
                    }
                    catch { }
                }
                // Characters below code 48 in ASCII, which include space, Enter and Backspace,
                // stop here; digits and letters go on to the search.
                if (e.KeyChar < 48) return;

                // one char pressed (if it is a letter we can search)
                DataGridViewColumn c = dgv.Columns[Category_FieldName];
                string sortedColumn = c.Name;

                // The search runs only while the name column is read-only, which SetFormFields
                // arranges; an editable column would receive the typed text instead.
                if (c.ReadOnly)
                {
                    char chKeyChar = e.KeyChar.ToString().ToUpper()[0];

                    // The search starts after the row of the first selected cell, compares
                    // upper-cased first letters and skips hidden rows.
                    int idx = dgv.SelectedCells[0].RowIndex;
                    int maxRows = dgv.RowCount;

                    // For rows Doors, Floors, Furniture, Walls with Floors selected, pressing f
                    // moves to Furniture; pressing f again finds nothing below, so the wrap-around
                    // loop returns to Floors.
                    for (int i = idx + 1; i < maxRows; i++)
                    {
                        if (!dgv.Rows[i].Visible)
                            continue;

                        // check byy row only one character
                        string catName = dgv.Rows[i].Cells[sortedColumn].Value.ToString().ToUpper();
                        char ch = catName[0];
                        if (ch == chKeyChar)
                        {
                            dgv.CurrentCell = dgv.Rows[i].Cells[sortedColumn];
                            // Passing !MultiSelect ticks the found row in single mode; in multi
                            // mode the ticks stay as they are and only the configuration is
                            // refreshed.
                            SetMultiSelection(sender, !MultiSelect);
                            return;
                        }
                    }

                    // The second pass searches from the top, so it also finds the starting row
                    // itself when no other row matches.
                    for (int i = 0; i < maxRows; i++)
                    {
                        if (!dgv.Rows[i].Visible)
                            continue;

                        // check byy row only one character
                        string catName = dgv.Rows[i].Cells[sortedColumn].Value.ToString().ToUpper();
                        char ch = catName[0];
                        if (ch == chKeyChar)
                        {
                            dgv.CurrentCell = dgv.Rows[i].Cells[sortedColumn];
                            SetMultiSelection(sender, !MultiSelect);
                            return;
                        }
                    }
                }
            }
            catch (Exception e2)
            {
            }
        }

        /// <summary>
        /// Sets every row's checkbox to setNewValue, but only once the form reports it is loaded;
        /// each row is first set to false and then set to true when ticking.
        /// </summary>
        private void SetAllDataGridSelection(object sender, bool setNewValue)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;
                if (dgv != null)
                {
                    BelveTra.Revit.Extentions.Common.Forms.FormShowData fSD = dgv.FindForm() as BelveTra.Revit.Extentions.Common.Forms.FormShowData;
                    if (fSD != null)
                    {
                        if (fSD._isLoded)
                        {
                            foreach (DataGridViewRow dgvr in dgv.Rows)
                            {
                                dgvr.Cells[Selection_FieldName].Value = false;
                                if (setNewValue)
                                    dgvr.Cells[Selection_FieldName].Value = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            { }
        }
    }
}
