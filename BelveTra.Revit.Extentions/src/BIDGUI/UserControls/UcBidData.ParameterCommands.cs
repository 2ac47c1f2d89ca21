using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.Extentions.BID;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormMultiConfiguration;
using BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder;
using BelveTra.Revit.Extentions.BIDGUI.Utils;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.DataReader;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Common.Normatives;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.UniformatClasificationReader;
using BelveTra.Revit.Extentions.UniformatClasificationReader.Forms;
using BelveTra.Revit.UnitUtilities.HelperUtilities;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EU = BelveTra.ElementUtils.ParameterUtilsAc;
using MU = BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities;
using Lang = Ac.Mui.Localization;
using OrientationForm = BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.OrientationForm;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    public partial class UcBidData : UserControl
    {
        #region Modify2MenuCommands
        /// <summary>
        /// Called directly rather than through TaskExecutor. It keeps ExecuteUpdater cleared around
        /// the nested-type replacement and picks the transaction name from the sender. When
        /// ReplaceNestedType reports success, it ends the transaction with false and reloads every
        /// row. Otherwise it ends with true and leaves the grid alone.
        /// </summary>
        public void menuItemReplaceNestedType_Click_Task(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;

            // When the sender's text contains "datagrid" (for example, a call raised from the grid
            // itself), the localized command caption becomes the transaction name; otherwise the
            // sender's own text, usually the menu item caption, is used.
            StartTransaction(sender.ToString().ToLower().Contains("datagrid") ? Lang.GetString("menuItemReplaceNestedType") : sender.ToString());
            if (ReplaceNestedTypeCommand.ReplaceNestedType(DocumentHolder.UiApp, this.dataGridView))
            {
                EndTransaction(false, false);
                RefreshAllDataByUpdatingInfoAndSavedParameters();
            }
            else
            {
                EndTransaction(true, false);
            }

            this.ExecuteUpdater = true;
        }

        public void menuItemCalculateOrientationConf_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateOrientationConf_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Writes a computed orientation into a string parameter on the selected elements.
        /// CopyHostElementMarkGetDataFromDataGridREFACTORED fills the type flag, category,
        /// parameter name and element list through its ref/out arguments and returns false to
        /// cancel. Nothing is opened or changed in that case, and only ExecuteUpdater is reset.
        /// </summary>
        public void menuItemCalculateOrientationConf_ClickTask(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;

            string paramAsString = null;
            List<Element> selectedElements = null;
            DataGridView CopyHostElementMarkDataGridView = this.dataGridView;
            bool CopyHostElementMarkTypeSelected = false;
            Category CopyHostElementMarkCategories = null;

            // StorageType.String restricts the helper to text parameters, because the orientation
            // result is written as a string.
            if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(
                out CopyHostElementMarkTypeSelected,
                ref CopyHostElementMarkCategories,
                ref paramAsString,
                ref selectedElements,
                ref CopyHostElementMarkDataGridView,
                DocumentHolder.CurrentProjectDocument,
                StorageType.String))
            {
                try
                {
                    StartTransaction(sender.ToString());

                    // When the helper reports a type-level selection, the parameter name it gave
                    // is replaced by one the user picks from instance text parameters of that
                    // category. The name can come back blank, which skips the rest.
                    if (CopyHostElementMarkTypeSelected)
                    {
                        paramAsString = InstaceTextParametersGetter.GetParameter(DocumentHolder.CurrentProjectDocument, CopyHostElementMarkCategories,
                            "",
                            SpecTypeId.String.Text, "", 0, 0, false, false);
                    }

                    if (!string.IsNullOrWhiteSpace(paramAsString))
                    {
                        // A single selected row is widened to every element of the same category
                        // held by BidDataHolder. One selected element therefore updates the whole
                        // category, while two or more update only the selection.
                        if (selectedElements.Count == 1)
                        {
                            selectedElements = this.BidDataHolder.GetAllElementsAsElementsForCategory(CopyHostElementMarkCategories.Id.IntegerValue);
                        }
                        if (selectedElements != null && selectedElements.Count > 0)
                        {
                            // Loads the stored orientation settings and binds them as the dialog's
                            // DataContext, so edits in the dialog land directly in this config
                            // object.
                            OrientationForm.CalculateOrientationConfig calculateOrientationConfig = OrientationForm.CalculateOrientationConfig.GetConfiguration();

                            CalculateOrientationForm calculateOrientationForm = new CalculateOrientationForm();
                            calculateOrientationForm.Title = Lang.GetString("menuItemCalculateOrientationConf");
                            calculateOrientationForm.DataContext = calculateOrientationConfig;

                            // ShowDialog returns a nullable bool, and .Value is read without a
                            // null check; only an explicit true proceeds.
                            if (calculateOrientationForm.ShowDialog().Value)
                            {
                                List<Element> updatedElements = new List<Element>();
                                foreach (Element element in selectedElements)
                                {
                                    // Only elements for which CalculateElementOrientation returns
                                    // true are collected. These are the only rows refreshed
                                    // afterwards, so an element the service skips keeps its old
                                    // grid value.
                                    if (OrientationServices.CalculateElementOrientation(element, calculateOrientationConfig, paramAsString))
                                    {
                                        updatedElements.Add(element);
                                    }
                                }

                                if (updatedElements != null && updatedElements.Count > 0)
                                {
                                    // The transaction is ended before the parameter is added to
                                    // the grid's lists and the rows are refreshed, so the refresh
                                    // reads committed values.
                                    EndTransaction(false, false);
                                    // includePar, as returned for this parameter, decides how
                                    // RefreshDataLIGHT treats the column for the updated elements.
                                    bool includePar = AddToSelectedAndAllParametersIfNotExist(paramAsString, updatedElements);
                                    RefreshDataLIGHT(updatedElements, new List<string> { paramAsString }, includePar);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Runs on every path once a transaction was started, including after the
                    // successful end above.
                    EndTransaction(true, false);
                }
            }

            this.ExecuteUpdater = true;
        }

        public void menuItemDrawAreaBoundaries_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemDrawAreaBoundaries_Click_Task(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Draws area boundary curves for the selected grid rows through AreaManager. The
        /// transaction is ended with false only when DrawAreaBoundaryCurves returns
        /// Result.Succeeded. The finally block always makes the closing EndTransaction(true, false)
        /// call and resets ExecuteUpdater, even when nothing was selected and no transaction was
        /// started.
        /// </summary>
        public void menuItemDrawAreaBoundaries_Click_Task(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;

            try
            {
                // The AreaManager is created before the selection check, so a document problem at
                // construction is caught before any transaction exists.
                AreaManager areaManager = new AreaManager(DocumentHolder.CurrentProjectDocument);

                List<Element> selectedElements = BidDataUtils.GetSelectedElements(this.dataGridView);
                if (selectedElements != null && selectedElements.Count > 0)
                {
                    StartTransaction(sender.ToString());

                    Result res = areaManager.DrawAreaBoundaryCurves(selectedElements);
                    if (res == Result.Succeeded)
                    {
                        EndTransaction(false, false);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                EndTransaction(true, false);

                this.ExecuteUpdater = true;
            }
        }

        public void menuItemCreateSchedule_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCreateSchedule_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Creates or updates a Revit schedule that mirrors the current grid configuration. It
        /// needs a selection, a schedule category from BidDataHolder.Categories, and a saved
        /// configuration name. The active configuration UID links the schedule to that
        /// configuration, so a later run finds the same view and updates it instead of creating
        /// another.
        /// </summary>
        public void menuItemCreateSchedule_ClickTask(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;

            List<Element> selectedElements = BidDataUtils.GetSelectedElements(this.dataGridView);
            if (selectedElements != null && selectedElements.Count > 0)
            {
                // GetCategoryIdForSchedule may return null or InvalidElementId, for example when
                // no single category fits. Either result ends the method without a message.
                ElementId categoryId = ScheduleUtils.GetCategoryIdForSchedule(this.BidDataHolder.Categories);

                if (categoryId != null && categoryId != ElementId.InvalidElementId)
                {
                    // Selected parameters are loaded from FormContentController only when none are
                    // held yet, so a list the user has already built is not overwritten.
                    if (this.BidDataHolder.SelectedParameters.Count == 0)
                    {
                        this.BidDataHolder.SelectedParameters = this.FormContentController.LoadSelectedParameters();
                    }

                    // The schedule fields are gathered from the group fields, the grouping
                    // parameter infos and the selected parameters, with AllParameters passed
                    // along. The resulting ElementIds become the schedule columns.
                    List<ElementId> parameterIds = ParameterInfo.GetFieldsParametrIds(
                        this._groupFields,
                        BidDataBidGroupingConstants.GetBidGroupingParameterInfos(true),
                        this.BidDataHolder.SelectedParameters,
                        this.BidDataHolder.AllParameters);

                    // The tree node the user is on becomes a row filter. SetRowFilter fills
                    // rowFilterPartsKVP, and that list is turned into key/value pairs that
                    // GetElementsAndPars matches against parameters.
                    TreeNode selectedNode = this.treeView.SelectedNode;
                    List<BidBrowserTreeViewTag> rowFilterPartsKVP = new List<BidBrowserTreeViewTag>();
                    this.FilterAndSortControl.SetRowFilter(selectedNode, ref rowFilterPartsKVP);
                    List<KeyValue> kvp4RowFilter = DataSetUtilities.GetKeyValueList4RowFilter(rowFilterPartsKVP);

                    List<ElementAndParameter> r1p4r = new List<ElementAndParameter>();
                    GetElementsAndPars(selectedElements, kvp4RowFilter, r1p4r);

                    // The UID and the name are each read in their own try block, so a failure
                    // reading the UID does not stop the name from being read, and each falls back
                    // to an empty string.
                    string confUID = "";
                    try
                    {
                        if (FormMultiConfigurationController != null)
                        {
                            confUID = FormMultiConfigurationController.GetActiveConfigurationUID();
                        }
                    }
                    catch { }

                    string scheduleName = "";
                    try
                    {
                        if (FormMultiConfigurationController != null)
                        {
                            scheduleName = FormMultiConfigurationController.GetActiveConfigurationName();
                        }
                    }
                    catch { }

                    // Without a saved configuration name there is nothing to title or link the
                    // schedule to. A warning is shown, and ExecuteUpdater is restored by hand
                    // because this return skips the reset at the end.
                    if (string.IsNullOrWhiteSpace(scheduleName))
                    {
                        MU.ShowMessage1(Lang.GetString("messageNoScheduleSavedConf"), MessageBoxIcon.Warning);

                        this.ExecuteUpdater = true;
                        return;
                    }

                    ViewSchedule viewExisting = null;
                    if (!string.IsNullOrWhiteSpace(scheduleName))
                    {
                        // The schedule is looked up by the UID stored in its extended data, not by
                        // its name, so renaming the view in Revit does not break the link.
                        viewExisting = ScheduleInfoDataPersistance.GetScheduleByExtendedDataScheduleInfo(DocumentHolder.CurrentProjectDocument, confUID);
                    }

                    ScheduleManager scheduleManager = new ScheduleManager();

                    try
                    {
                        if (viewExisting == null)
                        {
                            // CreateShedule is called before this method opens any transaction.
                            // IsModeless is passed along, and the last argument is null.
                            ViewSchedule view = scheduleManager.CreateShedule(DocumentHolder.CurrentProjectDocument, categoryId, parameterIds, r1p4r, scheduleName, IsModeless, null);

                            if (!string.IsNullOrWhiteSpace(scheduleName))
                            {
                                // A configuration that has no UID yet gets a fresh GUID here, for
                                // example on the first schedule made from a newly saved
                                // configuration.
                                if (string.IsNullOrWhiteSpace(confUID))
                                {
                                    confUID = Guid.NewGuid().ToString();
                                }

                                // The UID is written back to the active configuration and
                                // persisted on the new view in one transaction. Both must happen
                                // together, or the next run would not find this schedule by UID.
                                if (view != null && !string.IsNullOrWhiteSpace(confUID))
                                {
                                    StartTransaction(Lang.GetString("menuItemCreateUpdateSchedule"));

                                    this.FormMultiConfigurationController.SetConfigurationUID(confUID);

                                    ScheduleInfo scheduleInfo = new ScheduleInfo(confUID);
                                    scheduleInfo.PersistOn(view);

                                    // The document is regenerated and the active view refreshed
                                    // before the transaction ends, so the new or updated schedule
                                    // is shown at once.
                                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(DocumentHolder.CurrentProjectDocument);
                                    EndTransaction(false, false);
                                }
                            }
                        }
                        else
                        {
                            // An existing schedule is updated in place with the current fields and
                            // filter pairs inside a single transaction.
                            StartTransaction(Lang.GetString("menuItemCreateUpdateSchedule"));
                            scheduleManager.UpdateSchedule(DocumentHolder.CurrentProjectDocument, categoryId, parameterIds, r1p4r, viewExisting, null);

                            DocumentRefreshUtils.RegenerateWithRefreshActiveView(DocumentHolder.CurrentProjectDocument);
                            EndTransaction(false, false);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Runs on every path, including after a successful end in either branch.
                        EndTransaction(true, false);
                    }
                }
            }

            this.ExecuteUpdater = true;
        }
        
        /// <summary>
        /// Turns each key/value pair of the tree row filter into at most one ElementAndParameter
        /// entry in elAndPar. Grouping parameter infos are tried first and selected parameters
        /// second, and a match counts only for a built-in parameter that some selected element
        /// carries. Every entry uses the first selected element, whichever element matched. For
        /// example, two filter keys, one naming a grouping parameter and the other naming nothing
        /// known, give one entry.
        /// </summary>
        private void GetElementsAndPars(List<Element> selectedElements, List<KeyValue> kvps, List<ElementAndParameter> elAndPar)
        {
            foreach (KeyValue kvp in kvps)
            {
                // added stops the search for this key once an entry exists, and it also decides
                // whether the selected parameters are searched at all.
                bool added = false;

                foreach (ParameterInfo pi in BidDataBidGroupingConstants.GetBidGroupingParameterInfos(true))
                {
                    if (kvp.Key == ParameterInfo.GetParameterInfoName(pi))
                    {
                        foreach (Element e in selectedElements)
                        {
                            if (e != null)
                            {
                                // Only built-in parameter infos are considered; a non-built-in
                                // grouping parameter whose name matches adds nothing.
                                if (pi.IsBuiltinParameter)
                                {
                                    Parameter par = ParameterUtilsAc.GetParameter(e, (BuiltInParameter)pi.ParameterId);

                                    // When the element itself has no such parameter, its type
                                    // element is tried, so type-level grouping values still
                                    // produce a filter entry.
                                    if (par == null)
                                    {
                                        par = ParameterUtilsAc.GetParameter(ElementInfoUtils.GetObjectTypeAsElement(e), (BuiltInParameter)pi.ParameterId);
                                    }

                                    if (par != null)
                                    {
                                        added = true;
                                        elAndPar.Add(new ElementAndParameter(selectedElements.First(), new ElementId(pi.ParameterId), false));
                                        break;
                                    }
                                }
                            }
                        }

                        if (added)
                        {
                            break;
                        }
                    }
                }

                // Reached only when no grouping parameter matched the key; selected parameters are
                // then searched, with instance or type lookup done in one call.
                if (!added)
                {
                    foreach (ParameterInfo pi in this.BidDataHolder.SelectedParameters)
                    {
                        if (ParameterInfo.GetParameterInfoName(pi)== kvp.Key)
                        {
                            foreach (Element e in selectedElements)
                            {
                                if (e != null)
                                {
                                    if (pi.IsBuiltinParameter)
                                    {
                                        Parameter par = ParameterUtilsAc.GetParameter_InstanceOrType(e, (BuiltInParameter)pi.ParameterId);
                                        if (par != null)
                                        {
                                            added = true;
                                            elAndPar.Add(new ElementAndParameter(selectedElements.First(), new ElementId(pi.ParameterId), false));
                                            break;
                                        }
                                    }
                                }
                            }
                            // The search stops at the first selected parameter whose name matches
                            // the key, whether or not an entry was added, so a later parameter
                            // with the same name is never tried.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds parameters to the selected elements, which must all belong to at most one category.
        /// With LibraryLocation set, NormativeData manages them inside a transaction and a
        /// sub-transaction; otherwise GeneralParameterCreatorForm is shown modally. Both paths
        /// reload all grid data after success.
        /// </summary>
        public void menuItemShowGeneralParameterCreationForm_Click(object sender, EventArgs e)
        {
            List<Element> selectedElements = BidDataUtils.GetSelectedElements(this.dataGridView);
            if (selectedElements != null && selectedElements.Count > 0)
            {
                // Collects distinct category ids, skipping null elements and elements without a
                // valid category, so any selection from two categories counts as mixed.
                HashSet<int> categoryIdSet = new HashSet<int>();
                foreach (Element element in selectedElements)
                {
                    if (element != null)
                    {
                        if (element.Category != null && element.Category.Id != null && element.Category.Id != ElementId.InvalidElementId)
                        {
                            if (!categoryIdSet.Contains(element.Category.Id.IntegerValue))
                            {
                                categoryIdSet.Add(element.Category.Id.IntegerValue);
                            }
                        }
                    }
                }

                if (categoryIdSet.Count > 1)
                {
                    System.Windows.Forms.MessageBox.Show(
                        Lang.GetString("messagePleaseSelectOnlyOneCartegory"),
                        Lang.GetString("messageBoxCaptionMessage"),
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Information);
                }
                else
                if (!string.IsNullOrWhiteSpace(LibraryLocation))
                {
                    // A sub-transaction is opened inside the main one, and every exit of this
                    // branch ends the inner one before the outer one.
                    StartTransaction(sender.ToString());
                    StartSubTransaction();
                    try
                    {
                        NormativeData normativeData = new NormativeData(DocumentHolder.UiApp, this.LibraryLocation, null);
                        // The one category id becomes the normative category. If no selected
                        // element had a valid category, the set is empty and ElementAt(0) throws,
                        // which the catch below handles with the failure-path ends.
                        normativeData.CategoryId = categoryIdSet.ElementAt(0);
                        normativeData.Elements = selectedElements;

                        string captionNdData = Lang.GetString("menuItemShowGeneralParameterCreationForm");
                        // "PV_M_" and the localized caption are passed to ManageData as given;
                        // only Result.Succeeded keeps the changes.
                        var res = normativeData.ManageData("PV_M_", captionNdData);
                        if (res == Result.Succeeded)
                        {
                            // The document is regenerated both before and after the grid reload.
                            // The reload therefore reads the new parameters, and the document is
                            // current again before both transactions end with false.
                            DocumentRefreshUtils.RegenerateDocument(DocumentHolder.CurrentProjectDocument);
                            RefreshAllDataByUpdatingInfoAndSavedParameters();

                            DocumentRefreshUtils.RegenerateDocument(DocumentHolder.CurrentProjectDocument);
                            EndSubTransaction(false, false);
                            EndTransaction(false, false);
                        }
                        else { EndSubTransaction(true, false); EndTransaction(true, false); }
                    }
                    catch { EndSubTransaction(true, false); EndTransaction(true, false); }
                }
                else
                {
                    GeneralParameterCreatorForm generalParameterCreatorForm = new GeneralParameterCreatorForm(
                    DocumentHolder.UiApp, Lang.GetString("commandCreateParametes"), selectedElements, true);
                    if (generalParameterCreatorForm.ShowDialog() == DialogResult.OK)
                    {
                        RefreshAllDataByUpdatingInfoAndSavedParameters();
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(
                    Lang.GetString("messagePleaseSelectOneDataRow"),
                    Lang.GetString("messageBoxCaptionMessage"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
            }
        }
        #endregion

        #region SharedParameters

        /// <summary>
        /// The three empty virtual handlers below do nothing in this class; a subclass may override
        /// them.
        /// </summary>
        public virtual void menuItemCreateInfinityParameters_Click(object sender, EventArgs e)
        {
        }

        public virtual void menuItemChangeInfiniBIMParameterValue_Click(object sender, EventArgs e)
        {
        }

        public virtual void menuItemConvertInfiniBimParameterToShared_Click(object sender, EventArgs e)
        {
        }

        public virtual void menuItemCreateSharedParameters_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCreateSharedParameters_Click_Task(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Creates one shared parameter, defined in FormAddSharedParameter, and binds it to every
        /// category of the selected elements that allows binding. The user sees what already
        /// existed and what was newly created, and the whole grid is refreshed for the new column.
        /// With no selection, or no bindable category, no dialog is shown.
        /// </summary>
        public virtual void menuItemCreateSharedParameters_Click_Task(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;

            List<Element> selectedElements = BidDataUtils.GetSelectedElements(this.dataGridView);
            if (selectedElements != null && selectedElements.Count > 0)
            {
                List<Category> list_catBounded = CategoryUtils.ExtractAvailableCategoriesFromElements(selectedElements);
                list_catBounded = CategoryUtils.FilterOutCategoriesWHichDoNotAllowBounding(list_catBounded);

                if (list_catBounded != null && list_catBounded.Count > 0)
                {
                    try
                    {
                        // Unit-grouped parameter types and the document's existing shared
                        // parameters are passed to the dialog, which uses them to offer types and
                        // check names.
                        var unitTypeIds_withSpec = UnitTypeEnumerator.GetGroupedParameterTypesByUnitGroup(DocumentHolder.CurrentProjectDocument);

                        Dictionary<string, SharedParameterInfo> existingSharedParInfo = SharedParameterInfo.GetExistingSharedParameters(DocumentHolder.CurrentProjectDocument, false);

                        FormAddSharedParameter frmAdd = new FormAddSharedParameter(DocumentHolder.CurrentProjectDocument, existingSharedParInfo, unitTypeIds_withSpec);

                        if (frmAdd.ShowDialog() == DialogResult.OK && frmAdd.ParameterForCreation != null)
                        {
                            StartTransaction(sender.ToString());

                            // Defaults are the program's general shared parameter file and a group
                            // named after the component. These are used unless the dialog's
                            // settings name a non-general file that exists together with a group.
                            string sharedParFile = SharedParameters.tools4RevitSharedFile;
                            string sharedGroup = ConfigAppDomain.GetComponentDisplayName();
                            bool notifyUser = true;

                            bool useDataFromMultiFavorites = false;
                            try
                            {
                                if (frmAdd.Settings != null &&
                                    !frmAdd.Settings.UseGeneral &&
                                    !string.IsNullOrWhiteSpace(frmAdd.Settings.File) &&
                                    !string.IsNullOrWhiteSpace(frmAdd.Settings.Group) &&
                                    System.IO.File.Exists(frmAdd.Settings.File))
                                {
                                    sharedParFile = frmAdd.Settings.File;
                                    sharedGroup = frmAdd.Settings.Group;
                                    // With a custom file chosen, user notification is turned off
                                    // and useDataFromMultiFavorites is passed as true to the
                                    // creation call.
                                    notifyUser = false;
                                    useDataFromMultiFavorites = true;
                                }
                            }
                            catch { }

                            Dictionary<string, SharedParameters.Definition> parsDefs = new Dictionary<string, SharedParameters.Definition>();

                            CategorySet catSet = new CategorySet();
                            foreach (var cat in list_catBounded)
                            {
                                catSet.Insert(cat);
                            }

                            // The trailing true and the negated Instance flag go to the Definition
                            // as given, so an instance parameter from the dialog is passed as
                            // false in the last position.
                            var definition1 = new SharedParameters.Definition(
                                frmAdd.ParameterForCreation.Name,
                                frmAdd.ParameterForCreation.ParameterType,
                                catSet,
                                frmAdd.ParameterForCreation.ParameterGroup,
                                true,
                                !frmAdd.ParameterForCreation.Instance);


                            // parsDefs is keyed by parameter name. Only this one definition is
                            // added, so the creation call handles a single parameter.
                            parsDefs[frmAdd.ParameterForCreation.Name] = definition1;

                            SharedParameters.CreateSharedParametersNew(DocumentHolder.CurrentProjectDocument, sharedParFile, sharedGroup, parsDefs, false, notifyUser, useDataFromMultiFavorites, true, false, false);
                            
                            // The storage type is worked out from all loaded elements after
                            // creation, so the refresh below can handle the new column with that
                            // storage type.
                            frmAdd.ParameterForCreation.StorageType = ParameterInfo.GetStorageType(
                                this.BidDataHolder.AllElements, 
                                frmAdd.ParameterForCreation);

                            // SharedParameters reports its results through these two static
                            // strings, which the creation call fills; the report is built from
                            // them only when at least one is non-blank.
                            string createdParameters = SharedParameters.CreatedParameters;
                            string existingParameters = SharedParameters.ExistingParameters;

                            if (!string.IsNullOrWhiteSpace(createdParameters) || !string.IsNullOrWhiteSpace(existingParameters))
                            {
                                string messageToShow = string.Empty;

                                // An empty list is replaced by " - \n" so each line of the message
                                // still shows a placeholder. For example, a newly created
                                // parameter gives the existing line " - " and the created line
                                // with its name.
                                if (string.IsNullOrEmpty(existingParameters))
                                {
                                    existingParameters += " - \n";
                                }
                                messageToShow += string.Format(Lang.GetString("messageSharedParametersExist"), existingParameters);

                                messageToShow += "\n";

                                if (string.IsNullOrEmpty(createdParameters))
                                {
                                    createdParameters += " - \n";
                                }
                                messageToShow += string.Format(Lang.GetString("messageSharedParametersCreatedNew"), createdParameters);

                                if (!string.IsNullOrEmpty(messageToShow))
                                {
                                    System.Windows.Forms.MessageBox.Show(
                                        messageToShow,
                                        ConfigAppDomain.GetComponentDisplayName(),
                                        System.Windows.Forms.MessageBoxButtons.OK,
                                        System.Windows.Forms.MessageBoxIcon.Information);
                                }


                                // The transaction ends before the new parameter is added to the
                                // grid lists, and every loaded element is refreshed because the
                                // parameter was bound to whole categories.
                                EndTransaction(false, false);
                                bool includePar = AddToSelectedAndAllParametersIfNotExist(frmAdd.ParameterForCreation);
                                RefreshDataLIGHT(this.BidDataHolder.AllElementsAsElements, new List<string> { frmAdd.ParameterForCreation.Name }, includePar);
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
            }

            this.ExecuteUpdater = true;
        }

        public void menuItemWriteCurrentDate_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemWriteCurrentDate_ClickTask(sender, e), ModelessDomainName);
        }

        /// <summary>
        /// Writes today's date as text into a string parameter on the selected elements. The
        /// parameter and the elements are chosen through the same data-grid helper and
        /// type-selection prompt as the orientation command, but here a single selected element is
        /// not widened to its category.
        /// </summary>
        public void menuItemWriteCurrentDate_ClickTask(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;

            string paramAsString = null;
            List<Element> selectedElements = null;
            DataGridView CopyHostElementMarkDataGridView = this.dataGridView;
            bool CopyHostElementMarkTypeSelected = false;
            Category CopyHostElementMarkCategories = null;

            if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(
                out CopyHostElementMarkTypeSelected,
                ref CopyHostElementMarkCategories,
                ref paramAsString,
                ref selectedElements,
                ref CopyHostElementMarkDataGridView,
                DocumentHolder.CurrentProjectDocument,
                StorageType.String))
            {
                try
                {
                    StartTransaction(Lang.GetString("menuItemWriteCurrentDate"));

                    if (CopyHostElementMarkTypeSelected)
                    {
                        paramAsString = InstaceTextParametersGetter.GetParameter(DocumentHolder.CurrentProjectDocument, CopyHostElementMarkCategories,
                            "",
                            SpecTypeId.String.Text, "", 0, 0, false, false);
                    }

                    if (!string.IsNullOrWhiteSpace(paramAsString))
                    {
                        if (!selectedElements.IsNullOrEmptyIList())
                        {
                            // The date is formatted once, with the current short date format, so
                            // every element gets the same string in the same run.
                            string dateAsString = RegionUtils.GetDateInCurrentShortDateFormate(DateTime.Now);

                            List<Element> updatedElements = new List<Element>();
                            foreach (Element element in selectedElements)
                            {
                                // Elements whose value could not be set are left out of
                                // updatedElements, and so out of the refresh.
                                if (ParameterUtilsAc.SetParameterValue(element, paramAsString, dateAsString))
                                {
                                    updatedElements.Add(element);
                                }
                            }

                            if (!updatedElements.IsNullOrEmptyIList())
                            {
                                EndTransaction(false, false);
                                bool includePar = AddToSelectedAndAllParametersIfNotExist(paramAsString, updatedElements);
                                RefreshDataLIGHT(updatedElements, new List<string> { paramAsString }, includePar);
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

            this.ExecuteUpdater = true;
        }

        #endregion

        #region CCS
        /// <summary>
        /// Applies CCS space classifications read from the web to the selected spatial elements.
        /// Each element's class-code parameter is looked up in the downloaded table, and every
        /// element with a matching row is handed to CreateSharedParametersForCCSS. Elements that
        /// are not SpatialElements, have a blank code, or have no matching row are skipped.
        /// </summary>
        public void menuItemCunecoUpdateCCSClassifications_Click(object sender, EventArgs e)
        {
            List<Element> selectedElements = BidDataUtils.GetSelectedElements(this.dataGridView);
            if (selectedElements != null)
            {
                FormCCSSpaceFunctionClassification cCSSpaceFunctionClassification = new FormCCSSpaceFunctionClassification(
                    this.BidDataHolder.DocumentHolder.UiApp,
                    this.LibraryLocation,
                    GlobalParameters.File_CCSSpaceFunctionClassification);

                // InitBidBrowser is cleared before the download, and the form is used only as a
                // data source here and never shown.
                cCSSpaceFunctionClassification.InitBidBrowser = false;
                cCSSpaceFunctionClassification.RetrieveDataFromWeb();

                // An empty download or a failed download with no entries ends the command without
                // a message.
                if (cCSSpaceFunctionClassification.UniformatEntries != null && cCSSpaceFunctionClassification.UniformatEntries.Count > 0)
                {
                    DataTable dataTable = cCSSpaceFunctionClassification.FormDataTableFromEntries(cCSSpaceFunctionClassification.UniformatEntries);

                    List<string> columnsWithGUIDsToDelete = new List<string>();

                    List<ElementDataRow> sel = new List<ElementDataRow>();
                    foreach (Element element in selectedElements)
                    {
                        if (element != null && element is SpatialElement)
                        {
                            Parameter par = ParameterUtilsAc.GetParameter(element, GlobalParameters.column_CCSSpaceClassCode);
                            // The code must be a non-empty string after trimming; the trimmed
                            // value is used for the lookup.
                            if (par != null && par.StorageType == StorageType.String && par.HasValue && !string.IsNullOrEmpty(par.AsString().Trim()))
                            {
                                // Single quotes are doubled for the DataTable filter syntax, so a
                                // code such as A'1 becomes [column] = 'A''1'.
                                string rowFilter = string.Format("[{0}] = '{1}'", GlobalParameters.column_CCSSpaceClassCode, par.AsString().Trim().Replace("'", "''"));
                                DataRow[] dataRows = dataTable.Select(rowFilter);
                                if (dataRows != null && dataRows.Count() > 0)
                                {
                                    // Only the first matching row is used when the table holds
                                    // several for one code.
                                    sel.Add(new ElementDataRow(element, dataRows[0]));
                                }
                            }
                        }
                    }

                    if (sel != null && sel.Count > 0)
                    {
                        CreateSharedParametersForCCSS(sel);
                    }
                }
            }
        }

        /// <summary>
        /// This Cuneco entry and the plain entry below open the same dialog; only the web flag
        /// differs, true here and false below.
        /// </summary>
        public void menuItemCunecoCCSSpaceFunctionClassification_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => InvokeCCSSpaceFunctionClassification(true), ModelessDomainName);
        }

        public void menuItemCCSSpaceFunctionClassification_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => InvokeCCSSpaceFunctionClassification(false), ModelessDomainName);
        }

        /// <summary>
        /// Shows the CCS classification dialog, with its data source set by fromWeb. Parameters are
        /// created only when the dialog returns OK with a selected row, and that row is passed on
        /// to CreateSharedParametersForCCSS.
        /// </summary>
        public void InvokeCCSSpaceFunctionClassification(bool fromWeb)
        {
            FormCCSSpaceFunctionClassification cCSSpaceFunctionClassification = new FormCCSSpaceFunctionClassification(
                this.BidDataHolder.DocumentHolder.UiApp,
                this.LibraryLocation,
                GlobalParameters.File_CCSSpaceFunctionClassification);
            cCSSpaceFunctionClassification.FromWeb = fromWeb;

            var dr = cCSSpaceFunctionClassification.ShowDialog();
            if (dr == DialogResult.OK && cCSSpaceFunctionClassification.selectedRow != null)
            {
                CreateSharedParametersForCCSS(cCSSpaceFunctionClassification.selectedRow);
            }
        }
        #endregion
    }
}
