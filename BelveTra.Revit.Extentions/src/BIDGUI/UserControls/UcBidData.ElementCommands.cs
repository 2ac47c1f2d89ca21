/*
 * Context-menu commands for the bid-data grid that change the Revit elements selected in it:
 * copying a host mark, writing swing direction, orientation or hand/flip state into a text
 * parameter, swapping element types (with or without parameter mapping), renaming types from a
 * naming configuration, and changing the type within a family. Each public _Click handler passes
 * its matching task to TaskExecutor.ExecuteTaskModalOrModless under ModelessDomainName. The tasks
 * share one pattern. ExecuteUpdater is switched off, the selection is read from dataGridView, and
 * the work runs between StartTransaction and EndTransaction. On success they call
 * EndTransaction(false) and then a light refresh of only the touched rows, or a full refresh after
 * renaming. Every task swallows exceptions, always calls EndTransaction(true) in finally, and
 * turns ExecuteUpdater back on at the end.
 */
using Ac.Mui;
using Ac.ProgressBar;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TaskExecutor = BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Repository;
using BelveTra.Revit.Extentions.BIDGUI.Utils;
using BelveTra.Revit.Extentions.BIDGUI.Forms;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Common.Controls.SwingDirection;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.BIDGUI.Forms.NamingConfiguration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    public partial class UcBidData : UserControl
    {
        #region Event Handlers

        /// <summary>
        /// Writes the host element's mark into a text parameter.
        /// CopyHostElementMarkGetDataFromDataGridREFACTORED reads the grid and fills in the
        /// category, the target parameter name and the element list through its out and ref
        /// arguments. Its return value decides whether anything else runs. The element list is then
        /// widened by the fallback rules below, CopyHostElementMarkCommand.CopyHostElementMark does
        /// the writing, and the grid is refreshed for those elements and that one column.
        /// </summary>
        public void menuItemCopyHostElementMark_ClickTask(object sender, EventArgs e)
        {
            // ExecuteUpdater stays false for the whole command and is set back on the last line.
            // That line sits outside the try, and the catch swallows every exception, so the flag
            // is restored even when the body throws.
            ExecuteUpdater = false;
            string valueWrittenTo = null;
            List<Element> elementsForSetting = null;
            DataGridView dgvBidsWindow = dataGridView;
            bool AssumedSameKindForAllSelected = false;
            Category elementSelectedCategory = null;
            // The grid is passed by ref together with the current project document.
            // StorageType.String is the storage type handed to the helper for the parameter it
            // chooses.
            bool procceedSelection = CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(
                out AssumedSameKindForAllSelected, ref elementSelectedCategory, ref valueWrittenTo,
                ref elementsForSetting,
                ref dgvBidsWindow, DocumentHolder.CurrentProjectDocument, StorageType.String);
            if (procceedSelection)
            {
                try
                {
                    // The transaction is opened before InstaceTextParametersGetter runs, so
                    // anything that call does to the document falls inside the same transaction,
                    // which is named with the localized menu caption.
                    StartTransaction(Localization.GetString("menuItemCopyHostElementMark"));
                    // When the helper sets AssumedSameKindForAllSelected, the target parameter
                    // name is taken from InstaceTextParametersGetter for the selected category
                    // with a text spec. This replaces whatever name the helper wrote into
                    // valueWrittenTo.
                    if (AssumedSameKindForAllSelected)
                        valueWrittenTo = InstaceTextParametersGetter.GetParameter(
                            DocumentHolder.CurrentProjectDocument, elementSelectedCategory, "", SpecTypeId.String.Text,
                            "");
                    // A null, empty or whitespace parameter name skips all writing. The finally
                    // block still runs EndTransaction(true).
                    if (!string.IsNullOrWhiteSpace(valueWrittenTo))
                    {
                        // An empty but non-null list with a known category falls back to the
                        // grid's selected elements of that category, found by the category's
                        // integer id.
                        if (elementsForSetting != null && elementsForSetting.Count == 0 && elementSelectedCategory != null)
                        {
                            elementsForSetting =
                                BidDataUtils.GetSelectedElementsOfCategory(dataGridView,
                                    elementSelectedCategory.Id.IntegerValue);
                        }
                        // If there is only one selected element we should take all elements of the category
                        if (elementsForSetting != null && elementsForSetting.Count == 1 && elementSelectedCategory != null)
                        {
                            // A single element widens to every element BidDataHolder holds for the
                            // category. For example, one selected door row means the mark is
                            // written to all doors in the bid data. The category null check keeps
                            // this from running when no category was found.
                            elementsForSetting =
                                BidDataHolder.GetAllElementsAsElementsForCategory(elementSelectedCategory.Id
                                    .IntegerValue);
                        }

                        if (elementsForSetting != null && elementsForSetting.Count > 0)
                        {
                            // The progress display is shown only once there are elements to
                            // process. It is hidden after the try/finally, so it is hidden on
                            // every path, including when procceedSelection is false.
                            ProgressUtilities.ShowByCode("globalCaptionProceedingData");

                            // Only a true result from CopyHostElementMark leads to
                            // EndTransaction(false) and the refresh. On false, the only end call
                            // is EndTransaction(true) in finally.
                            if (CopyHostElementMarkCommand.CopyHostElementMark(valueWrittenTo, elementsForSetting))
                            {
                                EndTransaction(false);
                                // AddToSelectedAndAllParametersIfNotExist reports whether the
                                // parameter name was newly added to the grid's parameter sets.
                                // RefreshDataLIGHT gets that flag with a one-item list holding the
                                // written parameter, so only these elements and this column are
                                // refreshed.
                                bool newParameterAddedToSelectedAndAll = AddToSelectedAndAllParametersIfNotExist(valueWrittenTo, elementsForSetting);
                                RefreshDataLIGHT(elementsForSetting, new List<string> { valueWrittenTo }, newParameterAddedToSelectedAndAll);
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Runs on every path that reached the try, including after a successful
                    // EndTransaction(false). EndTransaction therefore has to accept being called
                    // again once the transaction has already ended.
                    EndTransaction(true);
                }
            }

            ProgressUtilities.Hide(true);
            ExecuteUpdater = true;
        }

        /// <summary>
        /// Dispatch wrapper: the task runs through TaskExecutor.ExecuteTaskModalOrModless in the
        /// ModelessDomainName domain instead of directly on the click. Every other _Click handler
        /// in this file follows the same shape.
        /// </summary>
        public void menuItemSetSwingDirection_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemSetSwingDirection_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Same selection, widening and transaction flow as the host-mark task, but the value is
        /// written by SwingDirection.Write. This task shows no progress display and does not call
        /// ProgressUtilities.Hide.
        /// </summary>
        public void menuItemSetSwingDirection_ClickTask(object sender, EventArgs e)
        {
            ExecuteUpdater = false;

            string valueWrittenTo = null;
            List<Element> elementsForSetting = null;
            DataGridView dgvBidsWindow = dataGridView;
            bool AssumedSameKindForAllSelected = false;
            Category elementSelectedCategory = null;
            bool procceedSelection = CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(
                out AssumedSameKindForAllSelected, ref elementSelectedCategory, ref valueWrittenTo,
                ref elementsForSetting,
                ref dgvBidsWindow, DocumentHolder.CurrentProjectDocument, StorageType.String);

            if (procceedSelection)
            {
                try
                {
                    StartTransaction(Localization.GetString("menuItemSetSwingDirection"));
                    if (AssumedSameKindForAllSelected)
                        valueWrittenTo = InstaceTextParametersGetter.GetParameter(
                            DocumentHolder.CurrentProjectDocument, elementSelectedCategory, "", SpecTypeId.String.Text,
                            "");
                    if (!string.IsNullOrWhiteSpace(valueWrittenTo))
                    {
                        // An empty list falls back to the grid's selected elements of the chosen
                        // category. A single element is then widened to the whole category, as in
                        // the host-mark task.
                        if (elementsForSetting != null && elementsForSetting.Count == 0)
                        {
                            elementsForSetting =
                                BidDataUtils.GetSelectedElementsOfCategory(dataGridView,
                                    elementSelectedCategory.Id.IntegerValue);
                        }
                        // If there is only one selected element we should take all elements of the category
                        if (elementsForSetting != null && elementsForSetting.Count == 1)
                        {
                            elementsForSetting =
                                BidDataHolder.GetAllElementsAsElementsForCategory(elementSelectedCategory.Id
                                    .IntegerValue);
                        }

                        if (elementsForSetting != null && elementsForSetting.Count > 0)
                        {
                            // Called with null captions and all flags false, unlike the hand/flip
                            // task, which passes captions and true flags. The list goes by ref, so
                            // the refresh below uses whatever list SwingDirection.Write leaves
                            // behind.
                            if (SwingDirection.Write(DocumentHolder.CurrentProjectDocument,
                                elementSelectedCategory, valueWrittenTo, ref elementsForSetting,
                                null, null, false, null, false))
                            {
                                // Reached only when SwingDirection.Write returns true. Otherwise
                                // the transaction is ended only by the finally block and the grid
                                // is not refreshed.
                                EndTransaction(false);
                                bool newParameterAddedToSelectedAndAll = AddToSelectedAndAllParametersIfNotExist(valueWrittenTo, elementsForSetting);
                                RefreshDataLIGHT(elementsForSetting, new List<string> { valueWrittenTo }, newParameterAddedToSelectedAndAll);
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    EndTransaction(true);
                }
            }
            ExecuteUpdater = true;
        }

        public void menuItemCalculateOrientation_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateOrientation_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Stores each element's orientation into the chosen text parameter through
        /// OrientationServices.SaveElementOrientation. Unlike the two tasks above, there is no
        /// fallback for an empty list; only a single element is widened to its whole category.
        /// </summary>
        public void menuItemCalculateOrientation_ClickTask(object sender, EventArgs e)
        {
            ExecuteUpdater = false;

            string valueWrittenTo = null;
            List<Element> elementsForSetting = null;
            DataGridView dgvBidsWindow = dataGridView;
            bool AssumedSameKindForAllSelected = false;
            Category elementSelectedCategory = null;
            bool procceedSelection = CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(
                out AssumedSameKindForAllSelected, ref elementSelectedCategory, ref valueWrittenTo,
                ref elementsForSetting,
                ref dgvBidsWindow, DocumentHolder.CurrentProjectDocument, StorageType.String);

            if (procceedSelection)
            {
                try
                {
                    StartTransaction(Localization.GetString("menuItemCalculateOrientation"));
                    if (AssumedSameKindForAllSelected)
                        valueWrittenTo = InstaceTextParametersGetter.GetParameter(
                            DocumentHolder.CurrentProjectDocument, elementSelectedCategory, "", SpecTypeId.String.Text,
                            "");
                    // An empty parameter name skips the calculation; progress is still hidden and
                    // the updater is restored after the finally.
                    if (!string.IsNullOrWhiteSpace(valueWrittenTo))
                    {
                        // If there is only one selected element we should take all elements of the category
                        if (elementsForSetting != null && elementsForSetting.Count == 1)
                        {
                            elementsForSetting =
                                BidDataHolder.GetAllElementsAsElementsForCategory(elementSelectedCategory.Id
                                    .IntegerValue);
                        }
                        if (elementsForSetting != null && elementsForSetting.Count > 0)
                        {
                            ProgressUtilities.ShowByCode("globalCaptionProceedingData");

                            // Collects only the elements whose orientation was actually saved. For
                            // example, five elements where two calls return false leave three in
                            // this list, and only those three are refreshed and used to add the
                            // parameter.
                            List<Element> elsWithCalculatedValues = new List<Element>();
                            foreach (Element el in elementsForSetting)
                            {
                                if (OrientationServices.SaveElementOrientation(el, valueWrittenTo))
                                    elsWithCalculatedValues.Add(el);
                            }
                            // With no successful element, EndTransaction(false) and the refresh
                            // are skipped entirely.
                            if (elsWithCalculatedValues != null && elsWithCalculatedValues.Count > 0)
                            {
                                EndTransaction(false);
                                bool newParameterAddedToSelectedAndAll = AddToSelectedAndAllParametersIfNotExist(valueWrittenTo, elsWithCalculatedValues);
                                RefreshDataLIGHT(elsWithCalculatedValues, new List<string> { valueWrittenTo }, newParameterAddedToSelectedAndAll);
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    EndTransaction(true);
                }
            }
            ProgressUtilities.Hide(true);
            ExecuteUpdater = true;
        }

        public void menuItemWriteHandFlipOrientation_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemWriteHandFlipOrientation_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Writes a flipped/mirrored state through SwingDirection.Write, passing the localized "not
        /// flipped/mirrored" and "flipped/mirrored" captions, true for both flags, and the sender's
        /// string form. The selection and widening rules are the same as in the orientation task,
        /// with no empty-list fallback.
        /// </summary>
        public void menuItemWriteHandFlipOrientation_ClickTask(object sender, EventArgs e)
        {
            ExecuteUpdater = false;
            string valueWrittenTo = null;
            List<Element> elementsForSetting = null;
            DataGridView dgvBidsWindow = dataGridView;
            bool AssumedSameKindForAllSelected = false;
            Category elementSelectedCategory = null;
            bool procceedSelection = CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(
                out AssumedSameKindForAllSelected, ref elementSelectedCategory, ref valueWrittenTo,
                ref elementsForSetting,
                ref dgvBidsWindow, DocumentHolder.CurrentProjectDocument, StorageType.String);

            if (procceedSelection)
            {
                try
                {
                    StartTransaction(Localization.GetString("menuItemWriteHandFlipOrientation"));
                    if (AssumedSameKindForAllSelected)
                        valueWrittenTo = InstaceTextParametersGetter.GetParameter(
                            DocumentHolder.CurrentProjectDocument, elementSelectedCategory, "", SpecTypeId.String.Text,
                            "");
                    if (!string.IsNullOrWhiteSpace(valueWrittenTo))
                    {
                        // If there is only one selected element we should take all elements of the category
                        if (elementsForSetting != null && elementsForSetting.Count == 1)
                        {
                            elementsForSetting =
                                BidDataHolder.GetAllElementsAsElementsForCategory(elementSelectedCategory.Id
                                    .IntegerValue);
                        }
                        if (elementsForSetting != null && elementsForSetting.Count > 0)
                        {
                            // Compared with the swing-direction call, only the captions, the two
                            // boolean flags and the sender text differ. The element list is again
                            // passed by ref and reused for the refresh.
                            if (SwingDirection.Write(DocumentHolder.CurrentProjectDocument,
                                elementSelectedCategory, valueWrittenTo, ref elementsForSetting,
                                Localization.GetString("globalCaptionNotFlippedMirrored"),
                                Localization.GetString("globalCaptionFlippedMirrored"), true, sender.ToString(), true))
                            {
                                EndTransaction(false);
                                bool newParameterAddedToSelectedAndAll = AddToSelectedAndAllParametersIfNotExist(valueWrittenTo, elementsForSetting);
                                RefreshDataLIGHT(elementsForSetting, new List<string> { valueWrittenTo }, newParameterAddedToSelectedAndAll);
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    EndTransaction(true);
                }
            }
            ExecuteUpdater = true;
        }

        public void menuItemReplaceType_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemReplaceType_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Swaps the type of the selected elements for one picked in CategoryBrowserForm. The
        /// values of the columns currently selected in the grid are carried across the swap: each
        /// is saved before ChangeTypeId and restored by name afterwards.
        /// </summary>
        public void menuItemReplaceType_ClickTask(object sender, EventArgs e)
        {
            ExecuteUpdater = false;
            try
            {
                List<Element> elementsForProcessing = BidDataUtils.GetSelectedElements(dataGridView);
                if (elementsForProcessing != null && elementsForProcessing.Count > 0)
                {
                    // The selected column names are read before any dialog opens, so the grid's
                    // column selection at the moment of the command decides which parameter values
                    // are preserved.
                    List<string> headersSelected = DgvUtils.GetSelectedColumnsNames(dataGridView);
                    // The whole command stops here when CheckIfChangeTypeIsAvailable rejects the
                    // selection; no dialog is shown and no transaction is started.
                    if (ElementInfoUtils.CheckIfChangeTypeIsAvailable(elementsForProcessing))
                    {
                        var f = new CategoryBrowserForm(null);
                        f.ShowKeepOldDimensionsCheckBox(false);
                        f.buttonEditFamilySetVisible(false);
                        f.buttonCloseVisible(true);
                        f.buttonOkVisible(true);
                        // The browser is scoped to the category of the first selected element and
                        // also receives the full selection.
                        f.InitializeForTypeChange(DocumentHolder.UiApp, elementsForProcessing[0].Category.Id, elementsForProcessing);
                        f.Text = Localization.GetString("menuItemReplaceElement");
                        DialogResult res = f.ShowDialog();
                        if (res == DialogResult.OK)
                        {
                            // The transaction starts only after the user confirms with OK, so
                            // cancelling never opens one. It is named with the sender's string
                            // form.
                            StartTransaction(sender.ToString());
                            if (f.SelectedElementId != null)
                            {
                                // The progress display is shown only if it is not already visible,
                                // so an existing progress window is reused.
                                if (!Progress.IsShown)
                                {
                                    ProgressUtilities.Show(Localization.GetString("globalCaptionProceedingData"), true);
                                }
                                List<ParameterInformation> piSavedByParameterId = null;
                                bool typeIsChanged = false;
                                foreach (Element el in elementsForProcessing)
                                {
                                    // Elements whose type is not valid for the picked id, or that
                                    // already use it, are skipped. For example, three selected
                                    // elements where one already has the target type leave two
                                    // changed.
                                    if (el.IsValidType(f.SelectedElementId) && ((FamilyInstance)el).Symbol.Id != f.SelectedElementId)
                                    {
                                        // Parameter values are read from the instance while it
                                        // still has its old type and written back by name after
                                        // ChangeTypeId, so the chosen columns keep their values
                                        // across the swap.
                                        piSavedByParameterId = ParameterInformation.SaveParameters((FamilyInstance)el, headersSelected);
                                        el.ChangeTypeId(f.SelectedElementId);
                                        ParameterInformation.RestoreParameterByName((FamilyInstance)el, piSavedByParameterId);
                                        typeIsChanged = true;
                                    }
                                }
                                // If every element was skipped, typeIsChanged stays false, so
                                // neither EndTransaction(false) nor the refresh runs.
                                if (typeIsChanged)
                                {
                                    EndTransaction(false);
                                    // Refreshes only the processed elements, updating their info
                                    // and saved parameters so the grid shows the new type.
                                    RefreshDataLightByUpdatingInfoAndSavedParameters(elementsForProcessing);
                                    ProgressUtilities.Hide(true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                EndTransaction(true);
            }

            ProgressUtilities.Hide(true);
            ExecuteUpdater = true;
        }

        public void menuItemReplaceElementWithMapping_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemReplaceElementWithMapping_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Swaps types like the command above, but the user maps parameters from the current
        /// elements to the new symbol's parameters in SelectParametersAndMappingForm. Invalid
        /// elements are reported before anything is changed.
        /// </summary>
        public void menuItemReplaceElementWithMapping_ClickTask(object sender, EventArgs e)
        {
            ExecuteUpdater = false;
            try
            {
                List<Element> elementsForProcessing = BidDataUtils.GetSelectedElements(dataGridView);
                if (elementsForProcessing != null && elementsForProcessing.Count > 0)
                {
                    List<Element> invalidElementsForChange = new List<Element>();
                    // Returns the elements whose type can be changed and adds the rest to
                    // invalidElementsForChange through the ref argument.
                    List<Element> elsToChangeType = ElementInfoUtils.CheckIfChangeTypeIsAvailable(elementsForProcessing, ref invalidElementsForChange);
                    if (!CollectionUtils.IsNullOrEmptyIList(invalidElementsForChange))
                    {
                        // If every selected element is invalid, only an information message
                        // appears. If some are invalid, a yes/no prompt decides whether the logger
                        // report listing them is shown.
                        if (invalidElementsForChange.Count == elementsForProcessing.Count)
                        {
                            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageSelectedElementsAreNotValidForTypeChange"), MessageBoxIcon.Information);
                        }
                        else
                        {
                            if (MessageBoxUtilities.ShowMessageYesNo(Localization.GetString("messageInvalidElementsForElementChangeFound"), MessageBoxIcon.Information) == DialogResult.Yes)
                            {
                                FormLoggerReportForInvalidTypeChangeElements(invalidElementsForChange);
                            }
                        }
                    }
                    // elsToChangeType only decides whether the browser opens. The dialog and the
                    // change loop still work on the full selection, and each element is filtered
                    // by IsValidType.
                    if (!CollectionUtils.IsNullOrEmptyIList(elsToChangeType))
                    {
                        var f = new CategoryBrowserForm(null);
                        f.ShowKeepOldDimensionsCheckBox(false);
                        f.buttonEditFamilySetVisible(false);
                        f.buttonCloseVisible(true);
                        f.buttonOkVisible(true);
                        f.InitializeForTypeChange(DocumentHolder.UiApp, elementsForProcessing[0].Category.Id, elementsForProcessing);
                        f.Text = Localization.GetString("menuItemReplaceElement");
                        DialogResult res = f.ShowDialog();
                        if (res == DialogResult.OK)
                        {
                            if (f.SelectedElementId != null)
                            {
                                // Parameters are gathered from the selected elements and from the
                                // picked symbol, each with the boolean switches shown. If the
                                // picked id is not a FamilySymbol, or the symbol yields no
                                // parameters, nothing is changed.
                                List<ParameterInfo> selParamsExisting = ParameterInfo.ExtractParametersFromElements(elementsForProcessing, true);
                                FamilySymbol familySymbol = ElementUtils.CollectorUtils.GetElement(DocumentHolder.CurrentProjectDocument, f.SelectedElementId) as FamilySymbol;
                                if (familySymbol != null)
                                {
                                    List<ParameterInfo> selParamsNew = ParameterInfo.ExtractParametersFromSymbol(DocumentHolder.CurrentProjectDocument, familySymbol, true, true);
                                    if (!CollectionUtils.IsNullOrEmptyIList(selParamsNew))
                                    {
                                        // The mapping form is disposed by the using block. A
                                        // DgvUtils instance keyed on the Description field is
                                        // attached to the available-parameters grid's KeyPress, so
                                        // key presses on that grid are handled by
                                        // DataGridView_SetCurrentCell.
                                        using (SelectParametersAndMappingForm formSel = new SelectParametersAndMappingForm(selParamsExisting, selParamsNew))
                                        {
                                            formSel.Text = Localization.GetString("buttonSelectParameters");
                                            DgvUtils dgvUtils = new DgvUtils();
                                            dgvUtils.KeyFieldName = "Description";
                                            formSel.dgAvailable.KeyPress += dgvUtils.DataGridView_SetCurrentCell;
                                            formSel.ShowDialog();
                                            // The form's DialogResult is checked after ShowDialog
                                            // returns. The transaction and progress display start
                                            // only when the result is OK.
                                            if (formSel.DialogResult == DialogResult.OK)
                                            {
                                                List<ParameterInfo> selectedParameters = formSel.SelectedParameters;
                                                StartTransaction(sender.ToString());
                                                if (!Progress.IsShown)
                                                {
                                                    ProgressUtilities.Show(Localization.GetString("globalCaptionProceedingData"), true);
                                                }
                                                bool typeIsChanged = false;
                                                foreach (Element el in elementsForProcessing)
                                                {
                                                    if (el.IsValidType(f.SelectedElementId) && ((FamilyInstance)el).Symbol.Id != f.SelectedElementId)
                                                    {
                                                        // Each element's values for the mapped parameters
                                                        // are saved before the swap. They are restored only
                                                        // when something was saved, so an element with no
                                                        // matching parameters just changes type.
                                                        List<ParameterInfo> piSavedByParameterId = ParameterInfo.SaveParameters(el, selectedParameters);
                                                        el.ChangeTypeId(f.SelectedElementId);
                                                        if (!CollectionUtils.IsNullOrEmptyIList(piSavedByParameterId))
                                                            ParameterInfo.RestoreParameters(el, piSavedByParameterId);
                                                        typeIsChanged = true;
                                                    }
                                                }
                                                if (typeIsChanged)
                                                {
                                                    // Reached only if at least one element changed type;
                                                    // otherwise the finally's EndTransaction(true) alone
                                                    // ends the transaction.
                                                    EndTransaction(false);
                                                    RefreshDataLightByUpdatingInfoAndSavedParameters(elementsForProcessing);
                                                    ProgressUtilities.Hide(true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                EndTransaction(true);
            }

            ProgressUtilities.Hide(true);
            ExecuteUpdater = true;
        }

        /// <summary>
        /// Builds a list of elements whose type cannot be changed and shows it in the shared
        /// logger. Each element gets a localized message formatted with its name and id. Null
        /// elements and elements with an invalid id are left out.
        /// </summary>
        public void FormLoggerReportForInvalidTypeChangeElements(List<Element> invalidElementsForChange)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(invalidElementsForChange))
                {
                    List<ElementAndMessage> elAndMsg = new List<ElementAndMessage>();
                    foreach (Element el in invalidElementsForChange)
                    {
                        // Each element is read inside its own try, so an element that throws while
                        // its name or id is read is dropped without losing the others.
                        try
                        {
                            if (el != null && el.Id != ElementId.InvalidElementId)
                            {
                                elAndMsg.Add(new ElementAndMessage(string.Format(Localization.GetString("messageElementIsInvalidForTypeChange"), el.Name, el.Id), el));
                            }
                        }
                        catch { }
                    }
                    // The logger is written and shown only if at least one message was built, so
                    // an all-skipped list opens no window.
                    if (!CollectionUtils.IsNullOrEmptyIList(elAndMsg))
                    {
                        Common.Logger.WriteLines(elAndMsg);
                        Common.Logger.Show(Localization.GetString("labelInvalidChangeTypeElementsReport"), true);
                    }
                }
            }
            catch { }
        }

        public void menuItemRenameTypeNameByConfiguration_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemRenameTypeNameByConfiguration_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Renames the element types of the selection. Each new name is built from the values of
        /// parameters the user picks in FormNamingConfiguration, with a prefix and postfix for
        /// each. Each type is renamed once, and names that repeat within a category and family get
        /// a counter appended.
        /// </summary>
        public void menuItemRenameTypeNameByConfiguration_ClickTask(object sender, EventArgs e)
        {
            ExecuteUpdater = false;
            try
            {
                List<Element> elementsForProcessing = BidDataUtils.GetSelectedElements(dataGridView);
                if (!CollectionUtils.IsNullOrEmptyIList(elementsForProcessing))
                {
                    // Only parameters common to all selected elements are offered. If there are
                    // none, an information message is shown instead.
                    List<ParameterInfo> parametersToBeDisplayed = ParameterInfo.ExtractCommonParametersFromElements(elementsForProcessing);
                    if (!CollectionUtils.IsNullOrEmptyIList(parametersToBeDisplayed))
                    {
                        List<ParameterInfoRename> paramRename = new List<ParameterInfoRename>();
                        foreach (ParameterInfo pi in parametersToBeDisplayed)
                        {
                            // Each offered parameter is wrapped with two empty strings; the naming
                            // form fills in the prefix and postfix used below.
                            paramRename.Add(new ParameterInfoRename("", "", pi));
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(paramRename))
                        {
                            // The configuration file depends on the categories held by
                            // BidDataHolder (see GetTypeNamingConfigFileNameByCategories).
                            // ApplicationData.GetFileName turns that name into the path given to
                            // the form.
                            string fileName = GetTypeNamingConfigFileNameByCategories();
                            FormNamingConfiguration frm =
                                new FormNamingConfiguration(ApplicationData.GetFileName(fileName));
                            frm.AllParameters = paramRename;
                            frm.InitializeData();
                            if (frm.ShowDialog() == DialogResult.OK)
                            {
                                if (frm.SelectedParametersForNumbering != null && frm.SelectedParametersForNumbering.Count > 0)
                                {
                                    List<ParameterInfoRename> selectedParams = frm.SelectedParametersForNumbering;
                                    // typeIds records types already handled, so several selected
                                    // instances of one type cause only one rename. dict counts how
                                    // many times each category, family and name combination has
                                    // been used.
                                    List<ElementId> typeIds = new List<ElementId>();
                                    var dict = new Dictionary<string, int>();
                                    StartTransaction(sender.ToString());
                                    ProgressUtilities.Show(Localization.GetString("globalCaptionProceedingData"), true);
                                    // The progress counter is sized to the element count and
                                    // advanced exactly once per element, including linked ones, so
                                    // it ends at the total.
                                    ProgressUtilities.InitCounter(elementsForProcessing.Count);
                                    bool renamedSomeType = false;
                                    foreach (Element el in elementsForProcessing)
                                    {
                                        // Elements from linked documents are skipped; their types
                                        // are not renamed.
                                        if (DocumentUtils.IsElementLinked(el, DocumentHolder.CurrentProjectDocument))
                                        {
                                            ProgressUtilities.IncrementProgressCounter();
                                            continue;
                                        }
                                        ElementId elTypeId = el.GetElementTypeId();
                                        if (elTypeId != ElementId.InvalidElementId)
                                        {
                                            // The first instance of a type met in the selection
                                            // decides that type's name, using that instance's
                                            // parameter values.
                                            if (!typeIds.Any(x => x == elTypeId))
                                            {
                                                string newName = string.Empty;
                                                foreach (var param in selectedParams)
                                                {
                                                    Parameter parForName = ParameterInfo.GetParameter(el, param.ParameterInfo);
                                                    if (parForName != null)
                                                    {
                                                        // Parameters missing on the element add nothing. For
                                                        // example, a Width of "900" with prefix "W" and a
                                                        // Height of "2100" with prefix "x" give
                                                        // "W9002100"... more exactly, "W900x2100". If every
                                                        // part is empty or whitespace, the type is left
                                                        // alone.
                                                        newName += param.Prefix + ParameterUtilsAc.GetParameterValueString(parForName) + param.Postfix;
                                                    }
                                                }
                                                if (!string.IsNullOrWhiteSpace(newName))
                                                {
                                                    try
                                                    {
                                                        ElementType elType = el.GetElementType();
                                                        if (elType != null)
                                                        {
                                                            // The key is built from the unsuffixed name, the
                                                            // category id and the family name, so counting is
                                                            // per family. For example, three types of one family
                                                            // that all produce "W900" are named "W900", "W900 1"
                                                            // and "W900 2".
                                                            string keyForCounter = (elType.Category != null ? elType.Category.Id.ToString() : "") + elType.GetFamilyName() + newName;
                                                            if (dict.ContainsKey(keyForCounter))
                                                                newName = newName + " " + dict[keyForCounter].ToString();
                                                            // The type id is recorded before the name is
                                                            // assigned. If the assignment throws, the type still
                                                            // counts as handled, and the counter is not advanced
                                                            // because the lines after it are skipped.
                                                            typeIds.Add(elTypeId);
                                                            elType.Name = newName;
                                                            renamedSomeType = true;

                                                            if (!dict.ContainsKey(keyForCounter))
                                                                dict.Add(keyForCounter, 1);
                                                            else
                                                                dict[keyForCounter] += 1;
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                        ProgressUtilities.IncrementProgressCounter();
                                    }
                                    if (renamedSomeType == true)
                                    {
                                        EndTransaction(false);
                                        // A full refresh is used rather than a light one, since a
                                        // renamed type can appear in rows outside the selection.
                                        RefreshAllDataByUpdatingInfoAndSavedParameters();
                                        ProgressUtilities.Hide(true);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBoxUtilities.ShowMessage1("messageNoCommonParametersInSelectedElements", MessageBoxIcon.Information);

                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                EndTransaction(true);
            }

            ProgressUtilities.Hide(true);
            ExecuteUpdater = true;
        }

        /// <summary>
        /// Chooses the naming configuration file name. When BidDataHolder holds exactly one
        /// non-null category, its name is used; for example, a category named "Doors" gives
        /// "TypeNamingConfiguration__Doors.xml". Zero categories, several categories or a null
        /// entry give the default file name.
        /// </summary>
        public string GetTypeNamingConfigFileNameByCategories()
        {
            string name = "TypeNamingConfiguration_Default.xml";
            if (BidDataHolder.Categories != null && BidDataHolder.Categories.Count == 1)
            {
                if (BidDataHolder.Categories[0] != null)
                    name = @"TypeNamingConfiguration__" + BidDataHolder.Categories[0].Name + ".xml";
            }
            return name;
        }

        public void menuItemChangeType_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemChangeType_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Changes the selected elements to another type of the same family. The type is picked
        /// from a single-selection list of that family's symbols, sorted by name.
        /// </summary>
        public void menuItemChangeType_ClickTask(object sender, EventArgs e)
        {
            ExecuteUpdater = false;
            try
            {
                List<Element> elementsForProcessing = BidDataUtils.GetSelectedElements(dataGridView);
                if (elementsForProcessing != null && elementsForProcessing.Count > 0)
                {
                    Family elementsFamliy = null;
                    // The out argument returns the family shared by the selection. A null family
                    // ends the command without a dialog.
                    if (ElementInfoUtils.CheckIfChangeTypeIsAvailable(elementsForProcessing, out elementsFamliy))
                    {
                        if (elementsFamliy != null)
                        {

                            // The table holds each symbol's name and id. The id column is only
                            // read back from the chosen row and has an empty header.
                            DataTable dtFamilyTypes = new DataTable();
                            dtFamilyTypes.Columns.Add("FamilySymbolName", typeof(String));
                            dtFamilyTypes.Columns.Add("FamilySymbolId", typeof(ElementId));
                            foreach (FamilySymbol fs in elementsFamliy.Symbols())
                            {
                                dtFamilyTypes.Rows.Add(fs.Name, fs.Id);
                            }
                            if (dtFamilyTypes.Rows != null && dtFamilyTypes.Rows.Count > 0)
                            {
                                // Sorting through DefaultView makes the form list the types
                                // alphabetically by name.
                                dtFamilyTypes.DefaultView.Sort = "FamilySymbolName";
                                var form = new FormShowData(dtFamilyTypes.DefaultView, "Change Family Type", DataGridViewSelectionMode.FullRowSelect, new bool[] { true, false }, new int[] { 300 }, new string[] { "Family Type", "" });
                                form.EnableDoubleClick();
                                // Multi-select is off, and the loop below breaks after the first
                                // row, so exactly one type id is used.
                                form.dataGrid.MultiSelect = false;
                                var res = form.ShowDialog();
                                if (res == DialogResult.OK)
                                {
                                    DataGridViewSelectedRowCollection selRows = form.dataGrid.SelectedRows;
                                    if (selRows != null && selRows.Count > 0)
                                    {
                                        ElementId selectedType = null;
                                        foreach (DataGridViewRow row in selRows)
                                        {
                                            selectedType = (ElementId)row.Cells["FamilySymbolId"].Value;
                                            break;
                                        }
                                        bool typeIsChanged = false;
                                        // The transaction starts only for a non-null, valid id.
                                        // Elements that are not FamilyInstance, or that already
                                        // use the picked symbol, are skipped.
                                        if (selectedType != null && selectedType != ElementId.InvalidElementId)
                                        {
                                            StartTransaction(sender.ToString());
                                            foreach (Element el in elementsForProcessing)
                                            {
                                                FamilyInstance oldFi = el as FamilyInstance;
                                                if (oldFi != null)
                                                {
                                                    if (oldFi.Symbol.Id != selectedType)
                                                    {
                                                        el.ChangeTypeId(selectedType);
                                                        typeIsChanged = true;
                                                    }
                                                }
                                            }
                                        }
                                        // If nothing changed, the refresh and
                                        // EndTransaction(false) are skipped, and the finally ends
                                        // the transaction.
                                        if (typeIsChanged)
                                        {
                                            EndTransaction(false);
                                            RefreshDataLightByUpdatingInfoAndSavedParameters(elementsForProcessing);
                                            ProgressUtilities.Hide(true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                EndTransaction(true);
            }

            ProgressUtilities.Hide(true);
            ExecuteUpdater = true;
        }

        /// <summary>
        /// Dispatches to menuItemReplaceNestedType_Click_Task through the same modeless task
        /// executor as the other menu commands.
        /// </summary>
        public void menuItemReplaceNestedType_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemReplaceNestedType_Click_Task(sender, e), ModelessDomainName);
        }

        #endregion
    }
}
