/*
 * Writes classification and bid-table values into Revit element parameters, creating text shared
 * parameters first where needed. The two CreateSharedParametersForCCSS overloads take their values
 * either from table rows bound to elements or from one grid row applied to every selected element.
 * Both follow the same sequence: collect the bindable categories of the elements, build one
 * definition per column, create the parameters, ask the user to confirm when new ones were
 * reported, write the string values inside a transaction and sub-transaction, then register the
 * columns and refresh the grid. Menu click handlers pass their work to
 * AppDomainBasedStatic.TaskExecutor, and the tasks open a classification picker through
 * InvokeClassificationForm. That method either writes the picked code into one parameter or, for
 * the non-flat pickers, creates and fills one shared parameter per chosen code using the same
 * create, confirm, write and refresh sequence.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.Extentions.UniformatClasificationReader;
using BelveTra.Revit.Extentions.UniformatClasificationReader.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.WPFStyles;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.CollectionExtensions;
using System;
using System.Data;
using System.Windows.Forms;
using BelveTra.Common.Excecutors;
using AppDomainBasedStatic = BelveTra.Common.Excecutors.AppDomainBasedStatic;
using SortMarkClasses = BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;

using System.Collections.Generic;
using BelveTra.Common;
using BelveTra.Revit.Extentions.BIDGUI.Utils;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    public partial class UcBidData : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Creates text shared parameters for the columns of the rows' data table and copies each
        /// row's cell values into the parameters of the element paired with that row. The table
        /// columns define the parameter names, the rows supply the values, and the elements'
        /// categories define the binding. A null or empty list only shows a warning. If no element
        /// has a bindable category, or the form looked up below is not open, the method does
        /// nothing.
        /// </summary>
        public void CreateSharedParametersForCCSS(List<ElementDataRow> elementDataRowList)
        {
            if (elementDataRowList != null &&
                elementDataRowList.Count > 0)
            {
                // Each category that allows bound parameters is collected once, so the new
                // parameters are bound only to categories actually present among the rows'
                // elements.
                CategorySet categorySet = new CategorySet();

                // Each element is checked inside its own try, so an element whose category throws
                // is skipped and the rest are still collected.
                foreach (ElementDataRow elementA in elementDataRowList)
                {
                    try
                    {
                        if (elementA != null &&
                            elementA.element != null &&
                            elementA.element.Category != null &&
                            elementA.element.Category.AllowsBoundParameters &&
                            !categorySet.Contains(elementA.element.Category))
                        {
                            categorySet.Insert(elementA.element.Category);
                        }
                    }
                    catch
                    {
                    }
                }

                // With an empty set there is nothing to bind to, so no parameter is created and no
                // message is shown.
                if (categorySet != null &&
                    categorySet.Size > 0)
                {
                    // The open form found under this fixed name is used only to read its Modal
                    // flag. If no such form is open, the whole write step is skipped without a
                    // message.
                    System.Windows.Forms.Form form =
                        FormUtilities.GetFormOpen("MODIFY2_TEST");

                    if (form != null)
                    {
                        Transaction transaction = null;

                        // A new Transaction is opened only when that form is modeless. Revit
                        // allows a SubTransaction only inside an open Transaction, so in the modal
                        // case one must already be open on the document.
                        if (!form.Modal)
                        {
                            transaction = new Transaction(BidDataHolder.DocumentHolder.CurrentProjectDocument);

                            transaction.Start(ConfigAppDomain.GetComponentDisplayName());
                        }

                        // The sub-transaction groups the parameter creation and the value writes,
                        // so the user's Cancel or any error below can undo both together.
                        SubTransaction subTransaction = new SubTransaction(BidDataHolder.DocumentHolder.CurrentProjectDocument);
                        subTransaction.Start();

                        try
                        {
                            // The dictionary is keyed by column name, so each column yields
                            // exactly one definition even if a name repeats.
                            Dictionary<string, SharedParameters.Definition> dictionary = new Dictionary<string, SharedParameters.Definition>();

                            // Only the first row's table is read for the column list, so all rows
                            // are expected to share that table's columns. A null first entry
                            // throws here, and the catch at the end of the method rolls back.
                            foreach (DataColumn dataColumn in elementDataRowList[0].dataRow.Table.Columns)
                            {
                                // The GUID and ID columns identify rows and are never turned into
                                // parameters.
                                if (!dataColumn.ColumnName.Equals(GlobalParameters.column_GUID) &&
                                    !dataColumn.ColumnName.Equals(GlobalParameters.column_ID))
                                {
                                    // The three CCS description columns get a definition whose
                                    // fifth argument is false; every other column gets true in
                                    // that place. Nothing else differs between the two kinds.
                                    if (dataColumn.ColumnName.Equals(GlobalParameters.column_CCSClassCodeAndDescription) ||
                                        dataColumn.ColumnName.Equals(GlobalParameters.column_CCSSubClassCodeAndDescription) ||
                                        dataColumn.ColumnName.Equals(GlobalParameters.column_CCSSpaceMainClassDescription))
                                    {
                                        dictionary[dataColumn.ColumnName] =
                                            new SharedParameters.Definition(dataColumn.ColumnName, SpecTypeId.String.Text, categorySet, GroupTypeId.Data, false, false);
                                    }
                                    else
                                    {
                                        dictionary[dataColumn.ColumnName] =
                                            new SharedParameters.Definition(dataColumn.ColumnName, SpecTypeId.String.Text, categorySet, GroupTypeId.Data, true, false);
                                    }
                                }
                            }

                            // All definitions are created in one call against the current project
                            // document, using the fixed file name string and the component display
                            // name as arguments.
                            SharedParameters.CreateSharedParametersNew(BidDataHolder.DocumentHolder.CurrentProjectDocument, "C_S_P.txt",
                                ConfigAppDomain.GetComponentDisplayName(), dictionary, false, true, false, false, false, false);

                            // SharedParameters reports its outcome through static properties,
                            // which are read right after the creation call. Only the created list
                            // is used, in the message text.
                            string createdParameters = SharedParameters.CreatedParameters;

                            string existingParameters = SharedParameters.ExistingParameters;

                            string messageString = string.Empty;

                            bool forceReport = false;

                            // When nothing is reported as created, the text becomes " - \n" and
                            // forceReport is set. For example, null plus " - \n" gives " - \n" and
                            // forceReport is true, which skips the confirmation dialog so the
                            // values are written without asking.
                            if (string.IsNullOrEmpty(createdParameters))
                            {
                                createdParameters += " - \n";

                                forceReport = true;
                            }

                            messageString += string.Format(Ac.Mui.Localization.GetString("messageSharedParametersCreatedNew"), createdParameters);

                            // This stays true unless the user answers anything other than OK in
                            // the dialog, and it decides between rolling back and writing the
                            // values.
                            bool interalResult = true;

                            if (!string.IsNullOrEmpty(messageString))
                            {
                                if (!forceReport)
                                {
                                    // The dialog appears only when at least one parameter was
                                    // reported as created. Cancel or closing the dialog counts as
                                    // a refusal.
                                    if (MessageBox.Show(messageString, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) != DialogResult.OK)
                                    {
                                        interalResult = false;
                                    }
                                }
                            }

                            if (!interalResult)
                            {
                                // On refusal the sub-transaction is undone first. The outer
                                // transaction is rolled back only when this method opened it, that
                                // is, when the form is modeless and the transaction is still
                                // started.
                                subTransaction.RollBack();

                                if (!form.Modal)
                                {
                                    if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                                    {
                                        transaction.RollBack();
                                    }
                                }

                                return;
                            }

                            // This collects the distinct column names that were written, so that
                            // RefreshDataLIGHT reloads only those columns.
                            List<string> list = new List<string>();

                            foreach (ElementDataRow elementDataRow in elementDataRowList)
                            {
                                // Every row writes all of its own non-ID columns, so each element
                                // receives exactly the values in its own data row.
                                foreach (DataColumn dataColumn in elementDataRow.dataRow.Table.Columns)
                                {
                                    if (!dataColumn.ColumnName.Equals(GlobalParameters.column_GUID) &&
                                    !dataColumn.ColumnName.Equals(GlobalParameters.column_ID))
                                    {
                                        try
                                        {

                                            // The name is recorded before the parameter lookup, so
                                            // a column is listed for refresh even when this
                                            // element lacks the parameter or the write fails.
                                            if (!list.Contains(dataColumn.ColumnName))
                                            {
                                                list.Add(dataColumn.ColumnName);
                                            }

                                            // The parameter is looked up by the column name. Only
                                            // string-storage parameters are written, so a
                                            // same-named parameter of another storage type is left
                                            // untouched.
                                            Parameter parameter = ParameterUtilsAc.GetParameter(elementDataRow.element, dataColumn.ColumnName);

                                            if (parameter != null &&
                                                parameter.StorageType == StorageType.String)
                                            {
                                                // A DBNull cell converts to an empty string, so a
                                                // missing value clears the parameter to "" instead
                                                // of leaving its old text.
                                                if (!string.IsNullOrEmpty(elementDataRow.dataRow[dataColumn].ToString()))
                                                {
                                                    parameter.Set(elementDataRow.dataRow[dataColumn].ToString());
                                                }
                                                else
                                                {
                                                    parameter.Set("");
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }

                            // The sub-transaction is committed before the outer one. The outer
                            // transaction is committed only if this method started it and it is
                            // still open.
                            subTransaction.Commit();

                            if (!form.Modal)
                            {
                                if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                                {
                                    transaction.Commit();
                                }
                            }

                            // The elements are gathered after the commit and with null rows
                            // skipped. They are used for column registration and for the grid
                            // refresh.
                            List<Element> rowElements = new List<Element>();

                            foreach (ElementDataRow elementDataRow in elementDataRowList)
                            {
                                if (elementDataRow != null &&
                                    elementDataRow.element != null)
                                {
                                    rowElements.Add(elementDataRow.element);
                                }
                            }



                            // Each non-ID column is registered in the grid's selected and
                            // all-parameter lists for these elements. A failure for one column
                            // does not stop the others.
                            foreach (DataColumn dataColumn in elementDataRowList[0].dataRow.Table.Columns)
                            {
                                if (!dataColumn.ColumnName.Equals(GlobalParameters.column_GUID) &&
                                    !dataColumn.ColumnName.Equals(GlobalParameters.column_ID))
                                {
                                    try
                                    {
                                        AddToSelectedAndAllParametersIfNotExist(dataColumn.ColumnName, rowElements);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }

                            try
                            {
                                // The grid reloads only the written columns for these elements.
                                // The false argument is passed here regardless of whether any
                                // column was newly added above.
                                RefreshDataLIGHT(rowElements, list, false);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        catch (Exception ex)
                        {
                            // The status checks keep the code from rolling back a sub-transaction
                            // or transaction that has already been committed or rolled back,
                            // because Revit refuses RollBack in those states.
                            if (subTransaction != null)
                            {
                                if (subTransaction.GetStatus() == TransactionStatus.Started)
                                {
                                    subTransaction.RollBack();
                                }
                            }

                            // The outer transaction is touched only in the modeless case, because
                            // in the modal case it was not opened here.
                            if (!form.Modal)
                            {
                                if (transaction != null)
                                {
                                    if (transaction.GetStatus() == TransactionStatus.Started)
                                    {
                                        transaction.RollBack();
                                    }
                                }
                            }
                        }

                        // Column widths are reset after both the success path and the error path.
                        // A user's Cancel returns before reaching this line.
                        DgvUtils.SetAutoColumnWidths(dataGridView, null, 25, false);
                    }
                }
            }
            else
            {
                // This branch is reached only when the row list is null or empty.
                MessageBox.Show(Ac.Mui.Localization.GetString("messageNoSelectedElementsInTable"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Applies the visible cells of one grid row to every element selected in the grid,
        /// creating text shared parameters for those columns first. The row supplies only names and
        /// values; the target elements come from the grid's selection, so for example three
        /// selected elements all receive the same row's values. Transactions go through the
        /// control's StartTransaction, StartSubTransaction and matching End calls rather than
        /// through local Transaction objects.
        /// </summary>
        public void CreateSharedParametersForCCSS(DataGridViewRow dataGridViewRow)
        {
            // The targets are the selected elements of the grid, not an element tied to
            // dataGridViewRow.
            List<Element> list = BidDataUtils.GetSelectedElements(dataGridView);

            if (list != null &&
                list.Count > 0)
            {
                // Categories are gathered exactly as in the overload above: distinct, bindable,
                // and skipping elements whose category access throws.
                CategorySet categorySet = new CategorySet();

                foreach (Element elementA in list)
                {
                    try
                    {
                        if (elementA != null &&
                            elementA.Category != null &&
                            elementA.Category.AllowsBoundParameters &&
                            !categorySet.Contains(elementA.Category))
                        {
                            categorySet.Insert(elementA.Category);
                        }
                    }
                    catch
                    {
                    }
                }


                if (categorySet != null &&
                    categorySet.Size > 0)
                {
                    // No open form is checked here, so the transaction and the sub-transaction are
                    // always started once a bindable category exists.
                    StartTransaction(ConfigAppDomain.GetComponentDisplayName());

                    StartSubTransaction();

                    try
                    {
                        Dictionary<string, SharedParameters.Definition> dictionary = new Dictionary<string, SharedParameters.Definition>();

                        foreach (DataGridViewCell dataGridViewCell in dataGridViewRow.Cells)
                        {
                            // Hidden columns and the ID column are skipped. Unlike the other
                            // overload, the GUID column is excluded only if it is hidden.
                            if (dataGridViewCell.OwningColumn.Visible &&
                                !dataGridViewCell.OwningColumn.Name.Equals(GlobalParameters.column_ID))
                            {
                                // The three CCS description columns get false as the fifth
                                // definition argument, and all other visible columns get true.
                                if (dataGridViewCell.OwningColumn.Name.Equals(GlobalParameters.column_CCSClassCodeAndDescription) ||
                                    dataGridViewCell.OwningColumn.Name.Equals(GlobalParameters.column_CCSSubClassCodeAndDescription) ||
                                    dataGridViewCell.OwningColumn.Name.Equals(GlobalParameters.column_CCSSpaceMainClassDescription))
                                {
                                    dictionary[dataGridViewCell.OwningColumn.Name] =
                                        new SharedParameters.Definition(dataGridViewCell.OwningColumn.Name, SpecTypeId.String.Text, categorySet, GroupTypeId.Data, false, false);
                                }
                                else
                                {
                                    dictionary[dataGridViewCell.OwningColumn.Name] =
                                        new SharedParameters.Definition(dataGridViewCell.OwningColumn.Name, SpecTypeId.String.Text, categorySet, GroupTypeId.Data, true, false);
                                }
                            }
                        }

                        // The shared parameters are created with the same arguments as in the
                        // other overload; only the dictionary differs.
                        SharedParameters.CreateSharedParametersNew(BidDataHolder.DocumentHolder.CurrentProjectDocument, "C_S_P.txt",
                            ConfigAppDomain.GetComponentDisplayName(), dictionary, false, true, false, false, false, false);

                        string createdParameters = SharedParameters.CreatedParameters;

                        string existingParameters = SharedParameters.ExistingParameters;

                        string messageString = string.Empty;

                        bool forceReport = false;

                        // As above, an empty created list suppresses the confirmation dialog and
                        // lets the write go ahead silently.
                        if (string.IsNullOrEmpty(createdParameters))
                        {
                            createdParameters += " - \n";

                            forceReport = true;
                        }

                        messageString += string.Format(Ac.Mui.Localization.GetString("messageSharedParametersCreatedNew"), createdParameters);

                        bool interalResult = true;

                        if (!string.IsNullOrEmpty(messageString))
                        {
                            if (!forceReport)
                            {
                                if (MessageBox.Show(messageString, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) != DialogResult.OK)
                                {
                                    interalResult = false;
                                }
                            }
                        }

                        // On refusal, both End calls receive true as the first argument, as on the
                        // error path, and nothing is written.
                        if (!interalResult)
                        {

                            EndSubTransaction(true, false);

                            EndTransaction(true, false);

                            return;
                        }


                        // This gathers the distinct visible column names once across all elements,
                        // for the refresh below.
                        List<string> columnsList = new List<string>();

                        // The loop runs elements outer and cells inner, so every selected element
                        // is written with every visible value of the same row.
                        foreach (Element element in list)
                        {
                            foreach (DataGridViewCell dataGridViewCell in dataGridViewRow.Cells)
                            {
                                if (dataGridViewCell.OwningColumn.Visible &&
                                !dataGridViewCell.OwningColumn.Name.Equals(GlobalParameters.column_ID))
                                {
                                    try
                                    {
                                        if (!columnsList.Contains(dataGridViewCell.OwningColumn.Name))
                                        {
                                            columnsList.Add(dataGridViewCell.OwningColumn.Name);
                                        }

                                        Parameter parameter = ParameterUtilsAc.GetParameter(element, dataGridViewCell.OwningColumn.Name);

                                        if (parameter != null &&
                                            parameter.StorageType == StorageType.String)
                                        {
                                            // A cell whose Value is null makes ToString throw. The
                                            // per-cell catch then skips that cell, and the
                                            // parameter keeps its previous value. An empty string
                                            // value clears the parameter.
                                            if (!string.IsNullOrEmpty(dataGridViewCell.Value.ToString()))
                                            {
                                                parameter.Set(dataGridViewCell.Value.ToString());
                                            }
                                            else
                                            {
                                                parameter.Set("");
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }

                        // After the writes both End calls receive false as the first argument, in
                        // contrast to the cancel and error paths.
                        EndSubTransaction(false, false);

                        EndTransaction(false, false);

                        // Each visible non-ID column is registered for the selected elements. This
                        // happens after the transactions are ended.
                        foreach (DataGridViewCell dataGridViewCell in dataGridViewRow.Cells)
                        {
                            if (dataGridViewCell.OwningColumn.Visible &&
                                        !dataGridViewCell.OwningColumn.Name.Equals(GlobalParameters.column_ID))
                            {
                                try
                                {
                                    AddToSelectedAndAllParametersIfNotExist(dataGridViewCell.OwningColumn.Name, list);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }

                        try
                        {
                            // The grid reloads only the written columns for the selected elements,
                            // again with false as the third argument.
                            RefreshDataLIGHT(list, columnsList, false);
                        }
                        catch (Exception)
                        {
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception in the creation or write steps ends both transactions with
                        // true as the first argument. The method then falls through to reset the
                        // column widths.
                        EndSubTransaction(true, false);

                        EndTransaction(true, false);
                    }

                    DgvUtils.SetAutoColumnWidths(dataGridView, null, 25, false);
                }
            }
            else
            {
                MessageBox.Show(Ac.Mui.Localization.GetString("messageNoSelectedElementsInTable"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        public void menuItemCunecoObjects_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The click only hands a lambda to the task executor together with ModelessDomainName; the
        /// work itself is in the matching Task method.
        /// </summary>
        public void menuItemOmniClassClassification_Click(Object sender, EventArgs e)
        {
            AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemOmniClassClassification_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Opens the OmniClass picker as non-flat, with its level title and createSharedParameters
        /// set, so the chosen codes become separate shared parameters.
        /// </summary>
        public void menuItemOmniClassClassification_ClickTask(Object sender, EventArgs e)
        {
            InvokeClassificationForm(GlobalParameters.File_omniClassClassification, Ac.Mui.Localization.GetString("menuItemOmniClassClassification"),
                false, Ac.Mui.Localization.GetString("globalCaptionOmniTitle"), true);
        }

        public void menuItemOmniClassClassificationFlat_Click(Object sender, EventArgs e)
        {
            AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemOmniClassClassificationFlat_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// The flat OmniClass picker uses the defaults: flat, no level title and no
        /// shared-parameter creation. The picked code is written into a single parameter.
        /// </summary>
        public void menuItemOmniClassClassificationFlat_ClickTask(Object sender, EventArgs e)
        {
            InvokeClassificationForm(GlobalParameters.File_omniClassClassification, Ac.Mui.Localization.GetString("menuItemOmniClassClassificationFlat"));
        }

        public void menuItemUniformatClassification_Click(Object sender, EventArgs e)
        {
            AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemUniformatClassification_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// This is the non-flat Uniformat counterpart of the OmniClass handler. It creates one
        /// shared parameter per chosen code.
        /// </summary>
        public void menuItemUniformatClassification_ClickTask(Object sender, EventArgs e)
        {
            InvokeClassificationForm(GlobalParameters.File_uniformatClassification, Ac.Mui.Localization.GetString("menuItemUniformatClassification"),
                false, Ac.Mui.Localization.GetString("globalCaptionUniTitle"), true);
        }

        public void menuItemUniformatClassificationFlat_Click(Object sender, EventArgs e)
        {
            AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemUniformatClassificationFlat_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// This is the flat Uniformat picker, which writes the picked code into a single parameter,
        /// as the flat OmniClass handler does.
        /// </summary>
        public void menuItemUniformatClassificationFlat_ClickTask(Object sender, EventArgs e)
        {
            InvokeClassificationForm(GlobalParameters.File_uniformatClassification, Ac.Mui.Localization.GetString("menuItemUniformatClassificationFlat"));
        }

        /// <summary>
        /// Shows the classification picker for fileName and applies the result to the elements.
        /// When createSharedParameters is false, the picked code is written into one string
        /// parameter chosen from the grid, or through the instance-parameter getter. When it is
        /// true, every code selected in the picker becomes its own text shared parameter on the
        /// selected elements. Exceptions that reach the outer catch are shown in a message box.
        /// </summary>
        public virtual void InvokeClassificationForm(string fileName, string formName, bool flat = true, string levelTitle = "", bool createSharedParameters = false)
        {
            try
            {

                // The current grid selection is read once here to decide the category filter. The
                // shared-parameter branch reads the selection again after the dialog closes.
                List<Autodesk.Revit.DB.Element> elementsSelected =

                BidDataUtils.GetSelectedElements(dataGridView);

                // This holds the distinct non-empty category names of the selected elements and is
                // used only to choose the picker's category filter.
                List<String> categoryNameList = new List<string>();

                if (elementsSelected != null)
                {
                    foreach (Element element in elementsSelected)
                    {
                        if (element != null &&
                            element.Category != null &&
                            !String.IsNullOrEmpty(element.Category.Name) &&
                            !categoryNameList.Contains(element.Category.Name))
                        {
                            categoryNameList.Add(element.Category.Name);
                        }
                    }
                }

                // The picker is built with the UI application, the library location and the
                // classification file name. The properties set below configure it before it is
                // shown.
                var form = new UniformatClassificationForm(BidDataHolder.DocumentHolder.UiApp, LibraryLocation, fileName);

                form.LevelTitleString = levelTitle;

                form.Text = formName;

                form.isFlat = flat;

                // Non-flat pickers get a code column named after the first word of the level
                // title. For example, a title "Alpha Beta" gives "Alpha " followed by
                // GlobalParameters.Column_Code.
                if (!flat)
                {
                    String levelTitleSplit = levelTitle;

                    // An empty levelTitle splits into a single empty string, so index 0 is always
                    // present and the column name then starts with a space.
                    string[] levelTitleSplitSplit = levelTitleSplit.Split(' ');

                    string levelTitleSplitFirst = levelTitleSplitSplit[0];

                    form.Column_Code = levelTitleSplitFirst + " " + GlobalParameters.Column_Code;
                }

                // The filter defaults to all categories and is narrowed only when exactly one
                // category is selected. Walls and doors selected together, for example, give two
                // names, so the filter stays on all categories.
                form.SelectedElementCategoryName = GlobalParameters.All_CategoryName;

                if (categoryNameList != null &&
                        categoryNameList.Count == 1)
                {
                    form.SelectedElementCategoryName = categoryNameList[0];
                }

                // Nothing is applied unless the dialog returns OK and the picker produced a
                // non-empty codeValue. This holds even for the shared-parameter branch, which
                // itself uses SelectedRowCodes.
                if (form.ShowDialog() ==
                    DialogResult.OK &&
                    !String.IsNullOrEmpty(form.codeValue))
                {
                    // In the single-parameter branch, the grid decides the target parameter name,
                    // the category and the elements.
                    if (!createSharedParameters)
                    {
                        string parameterName = null;

                        List<Element> list = null;

                        var selectTYpeElemetns = false;   

                        Category categoryTemp = null;

                        // A local copy of the grid field is passed by ref, so anything the call
                        // assigns to it replaces only this local and not the control's field.
                        DataGridView dataGridView = this.dataGridView;

                        // The call fills the type flag, category, parameter name and element list
                        // used below. Nothing is written unless it returns true.
                        if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out selectTYpeElemetns, ref categoryTemp, ref parameterName, ref list, ref dataGridView, BidDataHolder.DocumentHolder.CurrentProjectDocument, StorageType.String))
                        {
                            try
                            {
                                // The transaction is started before the parameter choice, so the
                                // finally block below ends it on every later path, including the
                                // early return.
                                StartTransaction(Ac.Mui.Localization.GetString("menuItemOmniClassClassification"));

                                if (selectTYpeElemetns)
                                {
                                    // When the flag is set, the grid's parameter name is replaced
                                    // by whatever the instance text-parameter getter returns for
                                    // categoryTemp.
                                    parameterName = SortMarkClasses.InstaceTextParametersGetter.GetParameter(BidDataHolder.DocumentHolder.CurrentProjectDocument, categoryTemp, "", SpecTypeId.String.Text, "", 0, 0, false, false);
                                   
                                }

                                if (String.IsNullOrWhiteSpace(parameterName))
                                {
                                    // A blank name leaves without writing anything. Because the
                                    // return is inside the try, the finally block still ends the
                                    // transaction.
                                    return;
                                }
                                else
                                {
                                    // An empty list is widened to every element of categoryTemp.
                                    if (list.Count == 0)
                                    {
                                        list =
                                            BidDataHolder.GetAllElementsAsElementsForCategory(categoryTemp.Id.IntegerValue);
                                    }

                                    // A single element is also widened to the whole category. For
                                    // example, one selected door leads to every door in
                                    // categoryTemp receiving the code.
                                    if (list.Count == 1)
                                    {

                                        list =
                                            BidDataHolder.GetAllElementsAsElementsForCategory(categoryTemp.Id.IntegerValue);
                                    }

                                    foreach (Element element in list)
                                    {
                                        try
                                        {
                                            Parameter parameter = ParameterUtilsAc.GetParameter(element, parameterName);

                                            // Only string-storage parameters with the chosen name
                                            // receive codeValue. Elements without such a
                                            // parameter, or whose write throws, are skipped
                                            // individually.
                                            if (parameter != null && parameter.StorageType == StorageType.String)
                                            {
                                                parameter.Set(form.codeValue);
                                            }

                                        }
                                        catch
                                        {

                                        }
                                    }

                                    // The returned flag tells the refresh whether the column has
                                    // just been added, so RefreshDataLIGHT receives it as its
                                    // third argument.
                                    var addedParameter = AddToSelectedAndAllParametersIfNotExist(parameterName, list);

                                    RefreshDataLIGHT(list, new List<string>() { parameterName }, addedParameter);
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                // The transaction is ended with false arguments whether the writes
                                // succeeded, threw or returned early. This also happens after the
                                // refresh above.
                                EndTransaction(false, false);
                            }
                        }
                    }
                    else
                    {
                        // The shared-parameter branch re-reads the grid selection, and only the
                        // elements selected at this point receive the codes.
                        List<Element> list = BidDataUtils.GetSelectedElements(dataGridView);

                        if (list != null &&
                            list.Count > 0)
                        {
                            // The binding categories are those of the selected elements that allow
                            // bound parameters, merged below with the categories the picker
                            // reports for its opened file.
                            CategorySet categorySet = new CategorySet();

                            foreach (Element elementA in list)
                            {
                                try
                                {
                                    if (elementA != null &&
                                        elementA.Category != null &&
                                        elementA.Category.AllowsBoundParameters &&
                                        !categorySet.Contains(elementA.Category))
                                    {
                                        categorySet.Insert(elementA.Category);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            if (form.OpenedFileCategories != null &&
                                form.OpenedFileCategories.Count > 0)
                            {
                                foreach (KeyValuePair<int, Category> keyValuePair in form.OpenedFileCategories)
                                {
                                    try
                                    {
                                        // The picker's categories are added only when they allow
                                        // bound parameters and are not already present. Failing
                                        // entries are skipped one by one.
                                        if (keyValuePair.Value != null &&
                                            keyValuePair.Value.Id != null &&
                                            keyValuePair.Value.AllowsBoundParameters &&
                                            !categorySet.Contains(keyValuePair.Value))
                                        {
                                            categorySet.Insert(keyValuePair.Value);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }

                            // Without bindable categories or without selected codes, nothing is
                            // created and no message is shown.
                            if (categorySet != null &&
                                categorySet.Size > 0 &&
                                form.SelectedRowCodes != null &&
                                form.SelectedRowCodes.Count > 0)
                            {


                                // This uses the same create, confirm, write and refresh sequence
                                // as the CCSS overloads, but each selected code key becomes the
                                // parameter name.
                                StartTransaction(ConfigAppDomain.GetComponentDisplayName());

                                StartSubTransaction();

                                try
                                {
                                    Dictionary<string, SharedParameters.Definition> dictionary = new Dictionary<string, SharedParameters.Definition>();

                                    foreach (KeyValuePair<string, string> keyValuePair in form.SelectedRowCodes)
                                    {
                                        // Every code key gets true as the fifth definition
                                        // argument. Nothing here uses the false variant that the
                                        // CCSS columns use.
                                        dictionary[keyValuePair.Key] =
                                            new SharedParameters.Definition(keyValuePair.Key, SpecTypeId.String.Text, categorySet, GroupTypeId.Data, true, false);
                                    }

                                    SharedParameters.CreateSharedParametersNew(BidDataHolder.DocumentHolder.CurrentProjectDocument, "C_S_P.txt",
                                        ConfigAppDomain.GetComponentDisplayName(), dictionary, false, true, false, false, false, false);

                                    string createdParameters = SharedParameters.CreatedParameters;

                                    string existingParameters = SharedParameters.ExistingParameters;

                                    string messageString = string.Empty;

                                    bool forceReport = false;

                                    // An empty created list skips the confirmation and lets the
                                    // values be written directly, as in the other methods.
                                    if (string.IsNullOrEmpty(createdParameters))
                                    {
                                        createdParameters += " - \n";

                                        forceReport = true;
                                    }

                                    messageString += string.Format(Ac.Mui.Localization.GetString("messageSharedParametersCreatedNew"), createdParameters);

                                    bool interalResult = true;

                                    if (!string.IsNullOrEmpty(messageString))
                                    {
                                        if (!forceReport)
                                        {
                                            if (MessageBox.Show(messageString, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) != DialogResult.OK)
                                            {
                                                interalResult = false;
                                            }
                                        }
                                    }

                                    // On refusal, both End calls receive true. The return leaves
                                    // the whole method, so the picker's result is discarded.
                                    if (!interalResult)
                                    {
                                        EndSubTransaction(true, false);

                                        EndTransaction(true, false);

                                        return;
                                    }

                                    List<string> columnsList = new List<string>();

                                    // Every selected element receives every selected code. The key
                                    // is the parameter name and the value is its text, with an
                                    // empty value clearing the parameter to "".
                                    foreach (Element element in list)
                                    {
                                        foreach (KeyValuePair<string, string> keyValuePair in form.SelectedRowCodes)
                                        {
                                            try
                                            {

                                                if (!columnsList.Contains(keyValuePair.Key))
                                                {
                                                    columnsList.Add(keyValuePair.Key);
                                                }

                                                Parameter parameter = ParameterUtilsAc.GetParameter(element, keyValuePair.Key);

                                                if (parameter != null &&
                                                    parameter.StorageType == StorageType.String)
                                                {
                                                    if (!string.IsNullOrEmpty(keyValuePair.Value))
                                                    {
                                                        parameter.Set(keyValuePair.Value);
                                                    }
                                                    else
                                                    {
                                                        parameter.Set("");
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }

                                    // The transactions are ended before any grid update, so the
                                    // refresh calls below run outside them.
                                    EndSubTransaction(false, false);

                                    EndTransaction(false, false);

                                    // Each code is registered and refreshed on its own, passing
                                    // that column's newly-added flag. A failure for one code does
                                    // not stop the rest.
                                    foreach (KeyValuePair<string, string> keyValuePair in form.SelectedRowCodes)
                                    {
                                        try
                                        {
                                            var addedNewParameter = AddToSelectedAndAllParametersIfNotExist(keyValuePair.Key, list);

                                            RefreshDataLIGHT(list,new List<string>() { keyValuePair.Key},addedNewParameter);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }

                                    // A final refresh reloads all written columns together with
                                    // false as the third argument.
                                    try
                                    {
                                        RefreshDataLIGHT(list, columnsList, false);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // Errors in creation or writing end both transactions with
                                    // true. The catch then returns normally, without a message.
                                    EndSubTransaction(true, false);

                                    EndTransaction(true, false);
                                }
                            }
                        }
                        else
                        {
                            // This is reached only in the shared-parameter branch, when the
                            // re-read selection is null or empty.
                            MessageBox.Show(Ac.Mui.Localization.GetString("messageNoSelectedElementsInTable"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This shows the message of any exception that no inner catch handled, such as a
                // failure while building or showing the picker.
                MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Like the other menu handlers, this only passes the matching Task method to the task
        /// executor with ModelessDomainName.
        /// </summary>
        public void menuItemCopyValueFromHost_Click(Object sender, EventArgs e)
        {
            AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCopyValueFromHost_ClickTask(sender, e), ModelessDomainName);
        }
    }




}
