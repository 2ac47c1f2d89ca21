/*
 * Lets a user classify Revit elements shown in a grid and writes the result into text parameters
 * on those elements. Each menu click hands its work to TaskExecutor, which calls
 * InvokeClassificationForm with a classification file, a caption and a mode. In one mode the
 * picked code goes into a single parameter chosen from the browser grid. In the other, shared text
 * parameters are created for the picked rows, bound to the selected elements' categories and then
 * filled. Every shared-parameter path opens a Transaction only when the form found under
 * "MODIFY2_TEST" is modeless, wraps the edits in a SubTransaction, asks before creating new
 * parameters and then refreshes the element browser.
 */
using Ac.Mui;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    public partial class Modify2CommonCommandsCntroller : ElementInfoControlerModify2, BelveTra.Revit.Extentions.Common.Interfaces.IModifyElementsController2
    {
        #region CreateSharedParametersForCCSS

        /// <param name="elementDataRowList"></param>
        private void CreateSharedParametersForCCSS(List<UniformatClasificationReader.ElementDataRow> elementDataRowList)
        {
            // Each list item pairs one Revit element with a DataRow from a shared classification
            // table. The table's columns, minus the GUID and ID columns, become the parameter
            // names. A null or empty list skips all the work and only shows the no-selection
            // message in the else branch at the end.
            if (elementDataRowList != null && elementDataRowList.Count > 0)
            {
                // Collects the distinct categories of the listed elements that allow bound
                // parameters. The new shared parameters are bound to exactly this set, so only
                // elements of these categories get the new bindings.
                CategorySet selectedCategorySet = new CategorySet();
                #region [+] Define CategorySet
                foreach (UniformatClasificationReader.ElementDataRow elementDataRow in elementDataRowList)
                {
                    try
                    {
                        // Skips null rows, null elements and categories without bound-parameter
                        // support. The Contains check keeps each category once. An exception from
                        // one element is swallowed, so the remaining elements are still checked.
                        if (elementDataRow != null && elementDataRow.element != null && elementDataRow.element.Category != null && elementDataRow.element.Category.AllowsBoundParameters && !selectedCategorySet.Contains(elementDataRow.element.Category)) { selectedCategorySet.Insert(elementDataRow.element.Category); }
                    }
                    catch { }
                }
                #endregion
                // When no category qualifies, the method ends here with no transaction, no prompt
                // and no message.
                if (selectedCategorySet != null && selectedCategorySet.Size > 0)
                {
                    // The transaction mode depends on the form registered under this key. If no
                    // such form is open, the method returns before touching the document.
                    System.Windows.Forms.Form sharedParameterParentForm = FormUtilities.GetFormOpen("MODIFY2_TEST");
                    if (sharedParameterParentForm == null) { return; }

                    #region Transaccion
                    Autodesk.Revit.DB.Transaction transactionSharedParameters = null;
                    // Only a modeless parent form gets a Transaction opened here, named with the
                    // component display name. For a modal form none is started in this method, so
                    // the SubTransaction below relies on a Transaction already open on the
                    // document, because Revit only lets a SubTransaction start inside one.
                    if (!sharedParameterParentForm.Modal)
                    {
                        transactionSharedParameters = new Transaction(_document);
                        transactionSharedParameters.Start(BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName());
                    }

                    // The SubTransaction brackets both parameter creation and value writing, so a
                    // user cancel or an exception undoes them as one unit. Every exit path below
                    // commits it or rolls it back before the outer Transaction.
                    Autodesk.Revit.DB.SubTransaction _subTransactionHMD = new Autodesk.Revit.DB.SubTransaction(_document);
                    _subTransactionHMD.Start();
                    #endregion

                    try
                    {
                        #region [+] Create Shared Parameters
                        // Maps each parameter name to its definition. Because the indexer assigns
                        // rather than calls Add, a repeated column name replaces the earlier entry
                        // instead of throwing.
                        Dictionary<string, Revit.Extentions.Utilities.SharedParameters.Definition> _dictDefinitionsToCreate = new Dictionary<string, Extentions.Utilities.SharedParameters.Definition>();


                        // Column names are read from the table of the first row only, so every row
                        // is expected to belong to that same table.
                        foreach (System.Data.DataColumn dataColumn in elementDataRowList[0].dataRow.Table.Columns)
                        {
                            // The GUID and ID columns are identifiers of the classification table
                            // and never become parameters.
                            if (!dataColumn.ColumnName.Equals(UniformatClasificationReader.GlobalParameters.column_GUID)
                                && !dataColumn.ColumnName.Equals(UniformatClasificationReader.GlobalParameters.column_ID))
                            {
                                // The three CCS class, subclass and space-description columns pass
                                // false as the fifth Definition argument, and every other column
                                // passes true. The remaining arguments are the same for all of
                                // them: text spec, the collected category set, the Data group and
                                // a final false.
                                if (dataColumn.ColumnName.Equals(UniformatClasificationReader.GlobalParameters.column_CCSClassCodeAndDescription)
                                    || dataColumn.ColumnName.Equals(UniformatClasificationReader.GlobalParameters.column_CCSSubClassCodeAndDescription)
                                    || dataColumn.ColumnName.Equals(UniformatClasificationReader.GlobalParameters.column_CCSSpaceMainClassDescription))
                                {
                                    _dictDefinitionsToCreate[dataColumn.ColumnName] = new BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition(
                                                                                   dataColumn.ColumnName,
                                                                                   SpecTypeId.String.Text,
                                                                                   selectedCategorySet,
                                                                                   GroupTypeId.Data,
                                                                                   false,
                                                                                   false
                                                                                   );
                                }
                                else
                                {
                                    _dictDefinitionsToCreate[dataColumn.ColumnName] = new BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition(
                                                                                   dataColumn.ColumnName,
                                                                                   SpecTypeId.String.Text,
                                                                                   selectedCategorySet,
                                                                                   GroupTypeId.Data,
                                                                                   true,
                                                                                   false
                                                                                   );
                                }

                            }
                        }

                        // Creates and binds the collected definitions in the active document,
                        // passing a fixed file name and the component display name. The names it
                        // actually created are then read back from static properties of the same
                        // helper.
                        BelveTra.Revit.Extentions.Utilities.SharedParameters.CreateSharedParametersNew(_uiApp.ActiveUIDocument.Document, "C_S_P.txt", BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(),
                            _dictDefinitionsToCreate
                            , false, true, false, false, false, false);

                        // CreatedParameters and ExistingParameters are static state left by the
                        // call above, so they have to be read immediately after it.
                        string createdParameters = BelveTra.Revit.Extentions.Utilities.SharedParameters.CreatedParameters;
                        string existingParameters = BelveTra.Revit.Extentions.Utilities.SharedParameters.ExistingParameters;

                        string messageShared = string.Empty;

                        bool isNothingToCreate = false;

                        // An empty result means no new parameter was created. For example, an
                        // empty CreatedParameters becomes " - \n" and isNothingToCreate turns
                        // true. That skips the confirmation below, continueStatus stays true, and
                        // the existing parameters are filled without asking.
                        if (string.IsNullOrEmpty(createdParameters))
                        {
                            createdParameters += " - \n";
                            isNothingToCreate = true;
                        }

                        // The localized template gets the created names as its single format
                        // argument.
                        messageShared += string.Format(Localization.GetString("messageSharedParametersCreatedNew"), createdParameters);

                        bool continueStatus = true;
                        // The OK/Cancel prompt appears only when new parameters were created. Any
                        // answer other than OK cancels the whole operation, including the
                        // parameter creation.
                        if (!string.IsNullOrEmpty(messageShared) && !isNothingToCreate)
                        {
                            if (System.Windows.Forms.MessageBox.Show(messageShared, BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) != System.Windows.Forms.DialogResult.OK)
                            {
                                continueStatus = false;
                            }
                        }
                        // Cancel order is the SubTransaction first, then the outer Transaction,
                        // but only if this method started it and it is still Started. This return
                        // also skips the column-width update at the end of the method.
                        if (!continueStatus)
                        {
                            _subTransactionHMD.RollBack();
                            if (!sharedParameterParentForm.Modal &&
                                transactionSharedParameters != null && transactionSharedParameters.GetStatus() == TransactionStatus.Started) { transactionSharedParameters.RollBack(); }
                            return;

                        }

                        #endregion


                        #region [+] Set values
                        // Holds the distinct column names visited by the write loop, in first-seen
                        // order. The list is later passed to RefreshDataLIGHT.
                        List<string> addedCollumnNames = new List<string>();


                        // Each element receives the values of its own DataRow, one parameter per
                        // non-identifier column.
                        foreach (UniformatClasificationReader.ElementDataRow elementDataRow in elementDataRowList)
                        {
                            foreach (System.Data.DataColumn dataColumn in elementDataRow.dataRow.Table.Columns)
                            {
                                if (!dataColumn.ColumnName.Equals(UniformatClasificationReader.GlobalParameters.column_GUID)
                                    && !dataColumn.ColumnName.Equals(UniformatClasificationReader.GlobalParameters.column_ID))
                                {
                                    try
                                    {
                                        // The name is recorded before the parameter lookup, so a
                                        // column counts as added even when this element has no
                                        // such parameter or the write throws.
                                        if (!addedCollumnNames.Contains(dataColumn.ColumnName))
                                        {
                                            addedCollumnNames.Add(dataColumn.ColumnName);
                                        }

                                        // Only string-stored parameters are written. A missing
                                        // parameter or another storage type leaves that element
                                        // unchanged for this column.
                                        Parameter parameter = ParameterUtilsAc.GetParameter(elementDataRow.element, dataColumn.ColumnName);
                                        if (parameter != null && parameter.StorageType == StorageType.String)
                                        {
                                            // A DBNull cell converts to an empty string, so a
                                            // blank table cell clears the parameter to "" rather
                                            // than keeping its old value.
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
                                    catch { }
                                }
                            }
                        }

                        // Same order as the rollback: the SubTransaction is committed first, then
                        // the outer Transaction it belongs to, once the values are written.
                        _subTransactionHMD.Commit();
                        if (!sharedParameterParentForm.Modal &&
                            transactionSharedParameters != null && transactionSharedParameters.GetStatus() == TransactionStatus.Started) {transactionSharedParameters.Commit();}

                        #endregion

                        #region [+] User experience methods
                        // The document edits are committed by this point. The remaining steps only
                        // update the element browser, and each one is guarded, so a UI failure
                        // does not undo the written values.
                        List<Element> elementsSelected = new List<Element>();

                        foreach (UniformatClasificationReader.ElementDataRow elementDataRow in elementDataRowList)
                        {
                            if (elementDataRow != null && elementDataRow.element != null)
                            {
                                elementsSelected.Add(elementDataRow.element);
                            }
                        }


                        // Each non-identifier column is added to the browser's parameter list for
                        // the selected elements and marked as selected. A failure on one column is
                        // ignored and the loop goes on to the next.
                        foreach (System.Data.DataColumn dataColumn in elementDataRowList[0].dataRow.Table.Columns)
                        {
                            if (!dataColumn.ColumnName.Equals(UniformatClasificationReader.GlobalParameters.column_GUID)
                                    && !dataColumn.ColumnName.Equals(UniformatClasificationReader.GlobalParameters.column_ID))
                            {
                                try
                                {
                                    _elementBrowser.AddToAllParametersIfNeeded(dataColumn.ColumnName, elementsSelected);
                                    _elementBrowser.AddToSelectedParameters(dataColumn.ColumnName);
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        }

                        try
                        {
                            // Reloads the browser for the names collected during the write loop,
                            // using the same argument pattern as the other shared-parameter paths
                            // in this class.
                            _elementBrowser.RefreshDataLIGHT("", addedCollumnNames, false, true, false);
                        }
                        catch (Exception ex)
                        {

                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Any exception raised before the commits undoes the SubTransaction and
                        // this method's own Transaction. Each is rolled back only while still
                        // Started, so once committed they are left alone. The exception is not
                        // reported to the user.
                        if (_subTransactionHMD != null && _subTransactionHMD.GetStatus() == TransactionStatus.Started) { _subTransactionHMD.RollBack(); }
                        if (!sharedParameterParentForm.Modal &&
                            transactionSharedParameters != null && transactionSharedParameters.GetStatus() == TransactionStatus.Started) {transactionSharedParameters.RollBack();}
                    }



                    // Column widths are recalculated after both success and a caught exception,
                    // but not after a cancel, because that path returns earlier.
                    BelveTra.Utilities.DgvUtils.SetAutoColumnWidths(this._elementBrowser.bidBrowser.dataGridView, null, 25, false);
                }
            }
            else
            {
                // Shown only when the row list is null or empty. A list whose elements have no
                // eligible category ends silently at the size check above instead.
                System.Windows.Forms.MessageBox.Show(Localization.GetString("messageNoSelectedElementsInTable"), BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }


        /// <param name="dataGridViewRow"></param>
        private void CreateSharedParametersForCCSS(System.Windows.Forms.DataGridViewRow dataGridViewRow)
        {

            // Works like the list overload, but the values come from one grid row and are applied
            // to every element currently selected in the element browser. All selected elements
            // therefore receive the same classification values.
            var elementsSelected = _elementBrowser.GetSelectedElements();
            if (elementsSelected != null && elementsSelected.Count > 0)
            {
                CategorySet selectedCategorySet = new CategorySet();
                #region [+] Define CategorySet
                foreach (Element elementSelected in elementsSelected)
                {
                    try
                    {
                        // The same eligibility rules as the list overload: non-null element and
                        // category, bound-parameter support, and no duplicates.
                        if (elementSelected != null && elementSelected.Category != null && elementSelected.Category.AllowsBoundParameters && !selectedCategorySet.Contains(elementSelected.Category)) { selectedCategorySet.Insert(elementSelected.Category); }
                    }
                    catch { }
                }
                #endregion
                if (selectedCategorySet != null && selectedCategorySet.Size > 0)
                {
                    // Same transaction scheme as the list overload: a lookup of the "MODIFY2_TEST"
                    // form, a Transaction of its own only when that form is modeless, then a
                    // SubTransaction around creation and writes.
                    System.Windows.Forms.Form sharedParameterParentForm = FormUtilities.GetFormOpen("MODIFY2_TEST");
                    if (sharedParameterParentForm == null) { return; }

                    #region Transaccion
                    Autodesk.Revit.DB.Transaction transactionSharedParameters = null;
                    if (!sharedParameterParentForm.Modal)
                    {
                        transactionSharedParameters = new Transaction(_document);
                        transactionSharedParameters.Start(BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName());
                    }

                    Autodesk.Revit.DB.SubTransaction _subTransactionHMD = new Autodesk.Revit.DB.SubTransaction(_document);
                    _subTransactionHMD.Start();
                    #endregion

                    try
                    {
                        #region [+] Create Shared Parameters
                        Dictionary<string, BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition> _dictDefinitionsToCreate = new Dictionary<string, Extentions.Utilities.SharedParameters.Definition>();


                        // Parameter names come from the row's visible columns except the ID
                        // column, so hidden columns are never created or written. The GUID column
                        // is not excluded by name here, so it takes part when it is visible.
                        foreach (DataGridViewCell dataGridViewCell in dataGridViewRow.Cells)
                        {
                            if (dataGridViewCell.OwningColumn.Visible &&
                                !dataGridViewCell.OwningColumn.Name.Equals(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_ID))
                            {
                                if (dataGridViewCell.OwningColumn.Name.Equals(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_CCSClassCodeAndDescription)
                                    || dataGridViewCell.OwningColumn.Name.Equals(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_CCSSubClassCodeAndDescription)
                                    || dataGridViewCell.OwningColumn.Name.Equals(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_CCSSpaceMainClassDescription))
                                {

                                    // As in the list overload, these three CCS columns pass false
                                    // as the fifth Definition argument, while all other columns
                                    // pass true.
                                    _dictDefinitionsToCreate[dataGridViewCell.OwningColumn.Name] = new BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition(
                                                                                   dataGridViewCell.OwningColumn.Name,
                                                                                   SpecTypeId.String.Text,
                                                                                   selectedCategorySet,
                                                                                   GroupTypeId.Data,
                                                                                   false,
                                                                                   false
                                                                                   );
                                }
                                else
                                {
                                    _dictDefinitionsToCreate[dataGridViewCell.OwningColumn.Name] = new BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition(
                                                                                   dataGridViewCell.OwningColumn.Name,
                                                                                   SpecTypeId.String.Text,
                                                                                   selectedCategorySet,
                                                                                   GroupTypeId.Data,
                                                                                   true,
                                                                                   false
                                                                                   );
                                }

                            }
                        }

                        // Same creation call as in the list overload. Its static CreatedParameters
                        // and ExistingParameters results are read right after it.
                        BelveTra.Revit.Extentions.Utilities.SharedParameters.CreateSharedParametersNew(_uiApp.ActiveUIDocument.Document, "C_S_P.txt", BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(),
                            _dictDefinitionsToCreate
                            , false, true, false, false, false, false);

                        string createdParameters = BelveTra.Revit.Extentions.Utilities.SharedParameters.CreatedParameters;
                        string existingParameters = BelveTra.Revit.Extentions.Utilities.SharedParameters.ExistingParameters;

                        string messageShared = string.Empty;

                        bool isNothingToCreate = false;

                        // No created names gives a dash in the message and skips the prompt, so
                        // values are written straight away.
                        if (string.IsNullOrEmpty(createdParameters))
                        {
                            createdParameters += " - \n";
                            isNothingToCreate = true;
                        }

                        messageShared += string.Format(Localization.GetString("messageSharedParametersCreatedNew"), createdParameters);

                        bool continueStatus = true;
                        if (!string.IsNullOrEmpty(messageShared) && !isNothingToCreate)
                        {
                            // Anything but OK on this prompt cancels both the creation and the
                            // writes.
                            if (System.Windows.Forms.MessageBox.Show(messageShared, BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) != System.Windows.Forms.DialogResult.OK)
                            {
                                continueStatus = false;
                            }
                        }
                        if (!continueStatus)
                        {
                            // Rolls back the SubTransaction first, then this method's own
                            // Transaction if it is still Started. Returning here also skips the
                            // width update.
                            _subTransactionHMD.RollBack();
                            if (!sharedParameterParentForm.Modal &&
                                transactionSharedParameters != null && transactionSharedParameters.GetStatus() == TransactionStatus.Started) { transactionSharedParameters.RollBack(); }
                            return;

                        }

                        #endregion


                        #region [+] Set values
                        // The outer loop runs over elements and the inner loop over cells. For
                        // example, 3 selected elements and 4 eligible columns make 12 write
                        // attempts, while addedCollumnNames ends up with 4 names.
                        List<string> addedCollumnNames = new List<string>();
                        foreach (Element elementSelected in elementsSelected)
                        {
                            foreach (DataGridViewCell dataGridViewCell in dataGridViewRow.Cells)
                            {
                                if (dataGridViewCell.OwningColumn.Visible &&
                                    !dataGridViewCell.OwningColumn.Name.Equals(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_ID))
                                {
                                    try
                                    {
                                        if (!addedCollumnNames.Contains(dataGridViewCell.OwningColumn.Name))
                                        {
                                            addedCollumnNames.Add(dataGridViewCell.OwningColumn.Name);
                                        }

                                        Parameter parameter = ParameterUtilsAc.GetParameter(elementSelected, dataGridViewCell.OwningColumn.Name);
                                        if (parameter != null && parameter.StorageType == StorageType.String)
                                        {
                                            // A null cell Value makes ToString throw inside the
                                            // try, so that cell is skipped for the element and its
                                            // parameter keeps its previous value. An empty string
                                            // clears the parameter.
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
                                    catch { }
                                }
                            }
                        }

                        // Commit order mirrors the cancel path: the SubTransaction first, then the
                        // Transaction this method opened for a modeless form.
                        _subTransactionHMD.Commit();
                        if (!sharedParameterParentForm.Modal &&
                            transactionSharedParameters != null && transactionSharedParameters.GetStatus() == TransactionStatus.Started) { transactionSharedParameters.Commit(); }
                        #endregion

                        #region [+] User experience methods
                        // Browser updates happen after the commit and are guarded per column, so a
                        // failure here does not affect the document.
                        foreach (DataGridViewCell dataGridViewCell in dataGridViewRow.Cells)
                        {
                            if (dataGridViewCell.OwningColumn.Visible &&
                                !dataGridViewCell.OwningColumn.Name.Equals(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_ID))
                            {
                                try
                                {
                                    _elementBrowser.AddToAllParametersIfNeeded(dataGridViewCell.OwningColumn.Name, elementsSelected);
                                    _elementBrowser.AddToSelectedParameters(dataGridViewCell.OwningColumn.Name);

                                }
                                catch (Exception ex)
                                {

                                }

                            }

                        }

                        try
                        {

                            // Refreshes the browser for every visible column that was processed,
                            // whether or not a write succeeded.
                            _elementBrowser.RefreshDataLIGHT("", addedCollumnNames, false, true, false);
                        }
                        catch (Exception ex)
                        {

                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Undoes whatever is still Started when an exception escapes the block
                        // above. The exception is swallowed, and the width update below still
                        // runs.
                        if (_subTransactionHMD != null && _subTransactionHMD.GetStatus() == TransactionStatus.Started) { _subTransactionHMD.RollBack(); }
                        if (!sharedParameterParentForm.Modal &&
                            transactionSharedParameters != null && transactionSharedParameters.GetStatus() == TransactionStatus.Started) { transactionSharedParameters.RollBack(); }
                    }
                    // Runs after success or a caught exception, but not after the user cancels.
                    BelveTra.Utilities.DgvUtils.SetAutoColumnWidths(this._elementBrowser.bidBrowser.dataGridView, null, 25, false);
                }
            }
            else
            {
                // Shown only when the browser has no selected elements.
                System.Windows.Forms.MessageBox.Show(Localization.GetString("messageNoSelectedElementsInTable"), BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        #endregion

        #region Menu Items

        #region OmniClassClassification
        /// <summary>
        /// The click handler only hands work to TaskExecutor.ExecuteTaskModalOrModless, which runs
        /// the matching ClickTask. All four handlers pass an empty string as the second argument.
        /// </summary>
        private void menuItemOmniClassClassification_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => this.menuItemOmniClassClassification_ClickTask(sender, e), "");
        }
        private void menuItemOmniClassClassification_ClickTask(object sender, EventArgs e)
        {
            // Hierarchical variant: flat is false, the level title comes from a localized caption,
            // and createSharedParameters is true, so the picked rows become shared parameters.
            this.InvokeClassificationForm(UniformatClasificationReader.GlobalParameters.File_omniClassClassification,
                Localization.GetString("menuItemOmniClassClassification"), false, Localization.GetString("globalCaptionOmniTitle"), true);
        }
        #endregion

        #region OmniClassClassificationFlat
        private void menuItemOmniClassClassificationFlat_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => this.menuItemOmniClassClassificationFlat_ClickTask(sender, e), "");
        }
        private void menuItemOmniClassClassificationFlat_ClickTask(object sender, EventArgs e)
        {
            // Flat variant: it relies on the defaults (flat true, empty level title, no shared
            // parameters), so the single picked code is written into one chosen parameter.
            this.InvokeClassificationForm(UniformatClasificationReader.GlobalParameters.File_omniClassClassification,
                Localization.GetString("menuItemOmniClassClassificationFlat"));
        }
        #endregion

        #region UniformatClassification
        private void menuItemUniformatClassification_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => this.menuItemUniformatClassification_ClickTask(sender, e), "");
        }
        private void menuItemUniformatClassification_ClickTask(object sender, EventArgs e)
        {
            // Same hierarchical mode as the OmniClass handler, but with the Uniformat file and
            // caption.
            this.InvokeClassificationForm(UniformatClasificationReader.GlobalParameters.File_uniformatClassification,
                Localization.GetString("menuItemUniformatClassification"), false, Localization.GetString("globalCaptionUniTitle"), true);
        }
        #endregion

        #region UniformatClassificationFlat
        private void menuItemUniformatClassificationFlat_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => this.menuItemUniformatClassificationFlat_ClickTask(sender, e), "");
        }
        private void menuItemUniformatClassificationFlat_ClickTask(object sender, EventArgs e)
        {
            // Flat Uniformat variant, also relying on the default arguments.
            this.InvokeClassificationForm(UniformatClasificationReader.GlobalParameters.File_uniformatClassification,
                Localization.GetString("menuItemUniformatClassificationFlat"));
        }
        #endregion

        #region [+] InvokeForms
        /// <summary>
        /// Opens the classification picker for the given file and applies its result in one of two
        /// ways, chosen by createSharedParameters. Exceptions that escape both branches are shown
        /// to the user by the outer catch.
        /// </summary>
        private void InvokeClassificationForm(string fileName, string formName, bool flat = true, string levelTitle = "", bool createSharedParameters = false)
        {
            try
            {

                // Gathers the distinct non-empty category names of the browser selection. Exactly
                // one name preselects that category in the form; zero or several names fall back
                // to the all-categories entry.
                var elementsSelected = _elementBrowser.GetSelectedElements();

                List<string> _selectedElementCategoryNames = new List<string>();
                if (elementsSelected != null)
                {
                    foreach (var elementSelected in elementsSelected)
                    {
                        if (elementSelected != null && elementSelected.Category != null && !string.IsNullOrEmpty(elementSelected.Category.Name) && !_selectedElementCategoryNames.Contains(elementSelected.Category.Name))
                        {
                            _selectedElementCategoryNames.Add(elementSelected.Category.Name);
                        }
                    }
                }

                BelveTra.Revit.Extentions.UniformatClasificationReader.Forms.UniformatClassificationForm uniformatClassificationForm = new BelveTra.Revit.Extentions.UniformatClasificationReader.Forms.UniformatClassificationForm(
                                                                                        _uiApp,
                                                                                        _elementBrowser.BidLibraryLocation,
                                                                                        fileName);

                uniformatClassificationForm.LevelTitleString = levelTitle;
                uniformatClassificationForm.Text = formName;

                uniformatClassificationForm.isFlat = flat;

                // For the hierarchical form, the code column header is the first space-separated
                // word of the level title followed by a space and Column_Code. For example, a
                // title "L3 Classes" gives "L3 " plus Column_Code. An empty title splits into one
                // empty word, so the header starts with the space.
                if (!flat)
                {
                    string[] levelTitleArr = levelTitle.Split(' ');
                    string levelCode = levelTitleArr[0];
                    uniformatClassificationForm.Column_Code = levelCode + " " + BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.Column_Code;
                }
                uniformatClassificationForm.SelectedElementCategoryName = BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.All_CategoryName;
                if (_selectedElementCategoryNames != null && _selectedElementCategoryNames.Count == 1) { uniformatClassificationForm.SelectedElementCategoryName = _selectedElementCategoryNames[0]; }

                // Nothing is applied when the dialog closes without OK or when codeValue is empty.
                if (uniformatClassificationForm.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(uniformatClassificationForm.codeValue))
                {
                    // Single-parameter path: CopyHostElementMarkGetDataFromDataGridREFACTORED
                    // reads the target parameter, the working category and the element list from
                    // the browser grid. Work continues only when it returns true.
                    if (!createSharedParameters)
                    {
                        string parameterNameTo = null;
                        List<Element> elementsToSelect = null;
                        System.Windows.Forms.DataGridView eleemntInormationGrid = _elementBrowser.bidBrowser.DataGridView;

                        bool existsSharedParameterGUID = false;

                        Category workingCategory = null;
                        if (BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(
                                       out existsSharedParameterGUID,
                        ref workingCategory,
                        ref parameterNameTo,
                        ref elementsToSelect,
                        ref eleemntInormationGrid,
                        _uiApp.ActiveUIDocument.Document,
                         StorageType.String
                        ))
                        {
                            #region !!!!

                            try
                            {
                                // The modeless transaction is opened before any write. The finally
                                // block always calls CommitModelessTransaction(false), including
                                // after the early return and after a swallowed exception.
                                this.StartTransactionForModeless(Localization.GetString("menuItemOmniClassClassification"));
                                #region [+] Shared Parameters

                                // When the grid reported a shared-parameter GUID, the target name
                                // is taken from InstaceTextParametersGetter for the working
                                // category as a text parameter, replacing the name read from the
                                // grid.
                                if (existsSharedParameterGUID)
                                {
                                    parameterNameTo = BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.InstaceTextParametersGetter.GetParameter(_uiApp.ActiveUIDocument.Document, workingCategory, string.Empty, SpecTypeId.String.Text, string.Empty, 0, 0, false, false);
                                }
                                #endregion

                                // A blank target name stops the work here. The finally block still
                                // calls CommitModelessTransaction.
                                if (string.IsNullOrWhiteSpace(parameterNameTo))
                                {
                                    return;
                                }

                                //Получаем элементы, которые выделил пользователь через НАШЕ окошко инфввыгрузки
                                if (elementsToSelect.Count == 0)
                                {
                                    elementsToSelect = _elementBrowser.GetSelectedElementsCategory(workingCategory.Id.IntegerValue);
                                }

                                // A list holding exactly one element is replaced by every element
                                // of the working category in the browser. For example, one
                                // selected wall row means the code is written to all walls listed.
                                if (elementsToSelect.Count == 1)
                                {
                                    elementsToSelect = _elementBrowser.GetAllElementsAsElementsForCategory(workingCategory.Id.IntegerValue);
                                }

                                // Every element gets the same codeValue. Elements without a string
                                // parameter of that name are skipped, and per-element errors are
                                // ignored.
                                foreach (var element in elementsToSelect)
                                {
                                    try
                                    {
                                        Parameter parameter = ParameterUtilsAc.GetParameter(element, parameterNameTo);
                                        if (parameter != null && parameter.StorageType == StorageType.String)
                                        {
                                            parameter.Set(uniformatClassificationForm.codeValue);
                                        }
                                    }
                                    catch { }

                                }


                                // The target parameter is registered in the browser's parameter
                                // lists for these elements before the refresh updates its column.
                                _elementBrowser.AddToAllParametersIfNeeded(parameterNameTo, elementsToSelect);

                                _elementBrowser.AddToSelectedParameters(parameterNameTo);


                                //Обновить само окошко информации на основе выбора - если выбирали парметр, ишем по колонкам и обновляем значение
                                _elementBrowser.RefreshDataLIGHT(parameterNameTo, null, true, true, false);
                            }
                            catch
                            {
                            }
                            finally
                            {
                                CommitModelessTransaction(false);
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Shared-parameter path: the selection is read again after the dialog
                        // closes. Its eligible categories are then joined with the categories the
                        // form reports for the opened file, so the new parameters are bound to
                        // both.
                        var elementsSelected2 = _elementBrowser.GetSelectedElements();
                        if (elementsSelected2 != null && elementsSelected2.Count > 0)
                        {
                            CategorySet selectedCategorySet = new CategorySet();
                            #region [+] Define CategorySet
                            foreach (Element elementSelected in elementsSelected2)
                            {
                                try
                                {
                                    if (elementSelected != null && elementSelected.Category != null && elementSelected.Category.AllowsBoundParameters && !selectedCategorySet.Contains(elementSelected.Category)) { selectedCategorySet.Insert(elementSelected.Category); }
                                }
                                catch { }
                            }


                            if (uniformatClassificationForm.OpenedFileCategories != null && uniformatClassificationForm.OpenedFileCategories.Count > 0)
                            {
                                foreach (KeyValuePair<int, Category> workingCategory in uniformatClassificationForm.OpenedFileCategories)
                                {
                                    try
                                    {
                                        // A category from the form is added only if it has an Id,
                                        // allows bound parameters and is not already in the set.
                                        // Errors on one entry are ignored.
                                        if (workingCategory.Value != null && workingCategory.Value.Id != null && workingCategory.Value.AllowsBoundParameters && !selectedCategorySet.Contains(workingCategory.Value)) { selectedCategorySet.Insert(workingCategory.Value); }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                            }


                            #endregion
                            // Work goes ahead only with at least one category and at least one
                            // picked row. Otherwise the method ends silently, without the
                            // no-selection message.
                            if (selectedCategorySet != null && selectedCategorySet.Size > 0 && uniformatClassificationForm.SelectedRowCodes != null && uniformatClassificationForm.SelectedRowCodes.Count > 0)
                            {
                                // Same transaction scheme as the CreateSharedParametersForCCSS
                                // overloads: an own Transaction only for a modeless "MODIFY2_TEST"
                                // form, then a SubTransaction.
                                System.Windows.Forms.Form sharedParameterParentForm = FormUtilities.GetFormOpen("MODIFY2_TEST");
                                if (sharedParameterParentForm == null) { return; }

                                #region Transaccion
                                Autodesk.Revit.DB.Transaction transactionSharedParameters = null;
                                if (!sharedParameterParentForm.Modal)
                                {
                                    transactionSharedParameters = new Transaction(_document);
                                    transactionSharedParameters.Start(BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName());
                                }

                                Autodesk.Revit.DB.SubTransaction _subTransactionHMD = new Autodesk.Revit.DB.SubTransaction(_document);
                                _subTransactionHMD.Start();
                                #endregion

                                try
                                {
                                    #region [+] Create Shared Parameters
                                    Dictionary<string, Revit.Extentions.Utilities.SharedParameters.Definition> _dictDefinitionsToCreate = new Dictionary<string, Extentions.Utilities.SharedParameters.Definition>();


                                    // Each picked row's key becomes a text parameter name, all
                                    // with true as the fifth Definition argument. A repeated key
                                    // replaces its earlier entry.
                                    foreach (KeyValuePair<string, string> selectedRowCode in uniformatClassificationForm.SelectedRowCodes)
                                    {
                                        _dictDefinitionsToCreate[selectedRowCode.Key] = new BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition(
                                                                                   selectedRowCode.Key,
                                                                                   SpecTypeId.String.Text,
                                                                                   selectedCategorySet,
                                                                                   GroupTypeId.Data,
                                                                                   true,
                                                                                   false
                                                                                   );
                                    }

                                    BelveTra.Revit.Extentions.Utilities.SharedParameters.CreateSharedParametersNew(_uiApp.ActiveUIDocument.Document, "C_S_P.txt", BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(),
                                        _dictDefinitionsToCreate
                                        , false, true, false, false, false, false);

                                    string createdParameters = BelveTra.Revit.Extentions.Utilities.SharedParameters.CreatedParameters;
                                    string existingParameters = BelveTra.Revit.Extentions.Utilities.SharedParameters.ExistingParameters;

                                    string messageShared = string.Empty;

                                    bool isNothingToCreate = false;

                                    // No created names means the prompt is skipped and the
                                    // existing parameters are filled directly.
                                    if (string.IsNullOrEmpty(createdParameters))
                                    {
                                        createdParameters += " - \n";
                                        isNothingToCreate = true;
                                    }

                                    messageShared += string.Format(Localization.GetString("messageSharedParametersCreatedNew"), createdParameters);

                                    bool continueStatus = true;
                                    if (!string.IsNullOrEmpty(messageShared) && !isNothingToCreate)
                                    {
                                        // Anything but OK undoes the creation through the rollback
                                        // below.
                                        if (System.Windows.Forms.MessageBox.Show(messageShared, BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) != System.Windows.Forms.DialogResult.OK)
                                        {
                                            continueStatus = false;
                                        }
                                    }
                                    // Rolls back the SubTransaction first, then the method's own
                                    // Transaction if it is still Started, and leaves without
                                    // refreshing the browser.
                                    if (!continueStatus)
                                    {
                                        _subTransactionHMD.RollBack();
                                        if (!sharedParameterParentForm.Modal &&
                                            transactionSharedParameters != null && transactionSharedParameters.GetStatus() == TransactionStatus.Started) { transactionSharedParameters.RollBack(); }

                                        return;

                                    }

                                    #endregion


                                    #region [+] Set values

                                    // Names of all picked rows, gathered while writing, for the
                                    // browser refresh after the commit.
                                    List<string> resultAddedParameterNames = new List<string>();




                                    // Every selected element receives every picked row. The key is
                                    // the parameter name and the value is the text written, with a
                                    // null or empty value written as "". Only string-stored
                                    // parameters are set.
                                    foreach (Element elementSelected in elementsSelected2)
                                    {
                                        foreach (KeyValuePair<string, string> selectedRowCode in uniformatClassificationForm.SelectedRowCodes)
                                        {
                                            try
                                            {
                                                if (!resultAddedParameterNames.Contains(selectedRowCode.Key))
                                                {
                                                    resultAddedParameterNames.Add(selectedRowCode.Key);
                                                }

                                                Parameter parameter = ParameterUtilsAc.GetParameter(elementSelected, selectedRowCode.Key);
                                                if (parameter != null && parameter.StorageType == StorageType.String)
                                                {
                                                    if (!string.IsNullOrEmpty(selectedRowCode.Value))
                                                    {
                                                        parameter.Set(selectedRowCode.Value);
                                                    }
                                                    else
                                                    {
                                                        parameter.Set("");
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }

                                    // Commits the SubTransaction, then the outer Transaction if
                                    // this method opened it for a modeless form.
                                    _subTransactionHMD.Commit();
                                    if (!sharedParameterParentForm.Modal &&
                                        transactionSharedParameters != null && transactionSharedParameters.GetStatus() == TransactionStatus.Started) { transactionSharedParameters.Commit(); }
                                    #endregion

                                    #region [+] User experience methods
                                    #region !!!!
                                    // Adds each picked row's parameter to the browser for the
                                    // selected elements and marks it as selected. A failure on one
                                    // name is skipped.
                                    foreach (KeyValuePair<string, string> selectedRowCode in uniformatClassificationForm.SelectedRowCodes)
                                    {
                                        try
                                        {
                                            _elementBrowser.AddToAllParametersIfNeeded(selectedRowCode.Key, elementsSelected2);
                                            _elementBrowser.AddToSelectedParameters(selectedRowCode.Key);

                                        }
                                        catch (Exception ex)
                                        {

                                        }

                                    }
                                    #endregion

                                    try
                                    {
                                        _elementBrowser.RefreshDataLIGHT("", resultAddedParameterNames, false, true, false);
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    // Rolls back only what is still Started. The exception is
                                    // handled here, so it never reaches the outer message box.
                                    if (_subTransactionHMD != null && _subTransactionHMD.GetStatus() == TransactionStatus.Started) { _subTransactionHMD.RollBack(); }
                                    if (!sharedParameterParentForm.Modal &&
                                        transactionSharedParameters != null && transactionSharedParameters.GetStatus() == TransactionStatus.Started) { transactionSharedParameters.RollBack(); }
                                }
                            }
                        }
                        else
                        {
                            // Shown when the selection read after the dialog is null or empty.
                            System.Windows.Forms.MessageBox.Show(Localization.GetString("messageNoSelectedElementsInTable"), BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from building or showing the form, or from the single-parameter
                // path's setup, end here and show their message text.
                System.Windows.Forms.MessageBox.Show(ex.Message, BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

        }
        #endregion
        #endregion



        #region [+] Menu construct methods
        /// <summary>
        /// Moves the copy-value item so it sits directly after menuItemBefore, and only when the
        /// item is already in the menu. Removing it first makes IndexOf see the final positions.
        /// For example, with items [A, Copy, B] and menuItemBefore B, removal leaves [A, B], ind is
        /// 1, and ind + 1 equals Count 2, so Copy is appended, giving [A, B, Copy].
        /// </summary>
        protected void AddCopyValueItemAfterItem(System.Windows.Forms.ToolStripMenuItem menuItemBefore)
        {
            if (this.GridContextMenu.Items.Contains(_elementBrowser.menuItemCopyValue))
            {
                this.GridContextMenu.Items.Remove(_elementBrowser.menuItemCopyValue);

                // If menuItemBefore is not in the menu, IndexOf returns -1 and ind + 1 is 0. The
                // item is then inserted first, or appended if the menu is now empty.
                int ind = this.GridContextMenu.Items.IndexOf(menuItemBefore);
                if (ind + 1 == this.GridContextMenu.Items.Count)
                {
                    this.GridContextMenu.Items.Add(_elementBrowser.menuItemCopyValue);
                }
                else
                {
                    this.GridContextMenu.Items.Insert(ind + 1, _elementBrowser.menuItemCopyValue);
                }
            }
        }

        /// <summary>
        /// Same repositioning as AddCopyValueItemAfterItem, applied to the calculate-value item of
        /// the element browser.
        /// </summary>
        protected void AddCalculateValueItemAfterItem(System.Windows.Forms.ToolStripMenuItem menuItemBefore)
        {
            if (this.GridContextMenu.Items.Contains(this._elementBrowser.miCalculateValue))
            {
                this.GridContextMenu.Items.Remove(this._elementBrowser.miCalculateValue);

                // The index is taken after removal, so an anchor that sat below the moved item is
                // found one position higher.
                int ind = this.GridContextMenu.Items.IndexOf(menuItemBefore);
                if (ind + 1 == this.GridContextMenu.Items.Count)
                {
                    this.GridContextMenu.Items.Add(this._elementBrowser.miCalculateValue);
                }
                else
                {
                    this.GridContextMenu.Items.Insert(ind + 1, this._elementBrowser.miCalculateValue);
                }
            }
        }


        /// <summary>
        /// Places menuItemToAdd right after menuItemAddAfter, only when the anchor is present.
        /// Unlike the two methods above, it does not remove menuItemToAdd first. For example, with
        /// items [A, B] and anchor A, ind is 0 and ind + 1 is 1, which is less than Count 2, so the
        /// new item goes to index 1, giving [A, New, B].
        /// </summary>
        protected void AddMenuItemAfterItem(ToolStripMenuItem menuItemToAdd, System.Windows.Forms.ToolStripMenuItem menuItemAddAfter)
        {
            if (this.GridContextMenu.Items.Contains(menuItemAddAfter))
            {

                int ind = this.GridContextMenu.Items.IndexOf(menuItemAddAfter);
                // When the anchor is the last item, ind + 1 equals Count and the new item is
                // appended at the end.
                if (ind + 1 == this.GridContextMenu.Items.Count)
                {
                    this.GridContextMenu.Items.Add(menuItemToAdd);
                }
                else
                {
                    this.GridContextMenu.Items.Insert(ind + 1, menuItemToAdd);
                }
            }
        }
        #endregion
    }
}
