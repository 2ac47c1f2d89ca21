/*
 * Builds a bid-data form over the active Revit document's elements and shows it either as a modal
 * dialog or as a modeless window driven by Revit's Idling event. InitBidDataForm must run first:
 * it creates the form, copies this manager's settings into the form's control and data holder,
 * collects elements and builds the table and tree. ShowBidData then either blocks on the dialog or
 * wires the Idling handler, which shows the form on the next idle, registers an updater and runs
 * queued tasks one per idle event. A static task queue is shared by every manager instance and
 * drained under a lock.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Global;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers.ModifyModlessFormControls;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormMultiConfiguration;
using BelveTra.Revit.Extentions.BIDGUI.UpdateTriggers;
using BelveTra.Revit.Extentions.BIDGUI.CommandsController;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Utilities;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.UnitUtilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Forms;


namespace BelveTra.Revit.Extentions.BIDGUI.Forms
{
    public class BidDataShowManger
    {
        private UIApplication revitApp;
        public FormBidData formBidData;

        /// <summary>
        /// When false, InitBidDataForm refuses to open if the current selection spans several
        /// categories; the value is also copied to the control.
        /// </summary>
        public  bool AllowMultiCategory = true;
        public  bool CheckForScheduleColumns = true;
        public  bool IncludeFormulaRecalculate = true;
        public  bool CategoryMultiSelect = true;
        public  Action<ElementInfoCS> CollectAdditionalInfoForElement = null;
        public BidDataCommandsController PredefinedCommandsController = null;
        public List<string> HiddenColumns { get; set; }
        public List<ParameterInfo> FormDefaultParameters { get; set; }
        public Dictionary<string, List<string>> FormDefaultGrouping { get; set; }
        public Func<Element, bool> FilterElementFunction { get; set; }

        public Func<ElementSet, ElementSet> FilterElementsForDelete {get; set;}
        public HashSet<int> PredefinedCategories { get; set;}

        /// <summary>
        /// Set only by the modeless path of ShowBidData; the Idling handler shows the form only
        /// while this is true and the form is not yet visible.
        /// </summary>
        protected bool CanShowForm;
        protected DocumentContainer _docHolder;
        /// <summary>
        /// Static, so tasks queued from anywhere are run by whichever manager's Idling handler
        /// fires next, one task per event.
        /// </summary>
        static private Queue<Action> _tasks = new Queue<Action>();
        static public Queue<Action> Tasks
        {
            get
            {
                return _tasks;
            }
            set
            {
                _tasks = value;
            }
        }

        /// <summary>
        /// Locks the queue object so enqueuing cannot interleave with ProceedTasks dequeuing and
        /// running a task.
        /// </summary>
        static public void EnqueueTask(Action task)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(task);
            }
        }


        public BidDataShowManger(UIApplication uiApp)
        {
            _docHolder = new DocumentContainer(uiApp);
        }

        public FormDialogType FormDialogType = FormDialogType.ModlessForm;

        /// <summary>
        /// Expects formBidData to have been created by InitBidDataForm. The modal path returns
        /// Succeeded only when the dialog closes with OK; the modeless path leaves the result
        /// Cancelled because the form is shown later by revitApp_Idling. Any exception is swallowed
        /// and the current result is returned.
        /// </summary>
        public virtual Autodesk.Revit.UI.Result ShowBidData()
        { 
            var res = Autodesk.Revit.UI.Result.Cancelled;
            try { 
                if (FormDialogType == FormDialogType.Modal)
                {
                    formBidData.bidData.OKClick += new EventHandler(formBidData.bidData_OKClick);
                    if (formBidData.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        res = Autodesk.Revit.UI.Result.Succeeded;
                    }
                }
                else if (FormDialogType == FormDialogType.ModlessForm)
                {
                    // If a form with that name is already open it is brought to front and nothing
                    // else is wired, so this form is never shown.
                    if (!BelveTra.Utilities.FormUtilities.CheckIfFormIsAlreadyOpenAndBringToFron("FormBimData"))
                    {
                        formBidData.bidData.ButtonCancel.Text = Ac.Mui.Localization.GetString("buttonClose");
                        formBidData.bidData.ButtonOK.Text = Ac.Mui.Localization.GetString("globalCaptionRefresh");
                        formBidData.bidData.ButtonOK.Click += new EventHandler(formBidData.bidData_RefreshClick);

                        formBidData.FormClosing += new FormClosingEventHandler(formBidData_FormClosing);
                   
                        // The form is not shown here; it appears on the next Idling event, where
                        // Revit API calls are allowed.
                        _docHolder.UiApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(revitApp_Idling);
                        CanShowForm = true;
                    }
                }
            }
            catch { }
            return res;
        }

        /// <summary>
        /// Returns false, and leaves the form unshown, when multiple categories are selected while
        /// disallowed or when collection yields no data or is cancelled. Otherwise the form is
        /// fully populated and ready for ShowBidData.
        /// </summary>
        public virtual bool InitBidDataForm(string libraryLocation, bool onlySelected)
        {
            formBidData = new FormBidData();
            if (!AllowMultiCategory)
            {
                if (SelectionUtils.IsMultipleCategoriesSelected(_docHolder.ActiveUiDocument))
                {
                    MessageBoxUtilities.ShowMessage("messageBoxMultipleCategoriesSelected", System.Windows.Forms.MessageBoxIcon.Warning);

                    return false;
                }
            }

            formBidData.bidData.performColoring = false;
            // Settings are copied before the configuration controller is made and before elements
            // are collected, so collection sees the filters and categories.
            AssignMainDataForBidDataControl(libraryLocation);
            formBidData.bidData.BidDataHolder.WorkOnlyWithSelectedElements = onlySelected;
            formBidData.bidData.WorkOnlyWithSelectedElements = onlySelected;
            // Runs before ClearSelection below, because the sort filter records whether the
            // selection was non-empty at this point.
            AssignMultiConfigurationController();

            if (!CollectElementsForBid())
                return false;

            formBidData.bidData.SetFormNameByCategories();
            if (PredefinedCommandsController != null)
            {
                PredefinedCommandsController.BidData = formBidData.bidData;
            }
            formBidData.bidData.InitializeCommandsManager(PredefinedCommandsController);
            // Cleared only after elements are extracted, since extraction may rely on the
            // selection when onlySelected is true.
            SelectionUtils.ClearSelection(_docHolder.ActiveUiDocument);
            formBidData.bidData.InitializeContentControllers(CheckForScheduleColumns, IncludeFormulaRecalculate, true, "", "", "");

            if (CheckForScheduleColumns)
            {
                // Schedulable fields are extracted before BuildTable so the table can include
                // them.
                formBidData.bidData.BidDataHolder.ExtractSchedulableFields();
            }
            if (ProgressUtilities.IsShown())
            {
                ProgressUtilities.SetStatusByMLCode("messageReadingElements");
            }
            formBidData.bidData.BidDataHolder.BuildTable(false, false);

            if (formBidData.bidData.FormMultiConfigurationController != null)
            {
                // The rows filter is fetched before UpdateTree and the sort filter applied after
                // it, so the tree reflects the saved configuration.
                formBidData.bidData.FormMultiConfigurationController.GetRowsFilterForCurrentConfiguration();
            }
            formBidData.bidData.UpdateTree();
            if (formBidData.bidData.FormMultiConfigurationController != null)
            {
                formBidData.bidData.FormMultiConfigurationController.SetSortFilter();
            }
            formBidData.bidData.InitializeDynamicSectionBox("", true);
            return true;
        }

        /// <summary>
        /// Maps the extraction result to a bool: NoData shows a warning and fails, UserCancel fails
        /// silently, and any other result succeeds.
        /// </summary>
        protected bool CollectElementsForBid()
        {
            var collectElementsResult = formBidData.bidData.ExtractDataFromModel(false);

            if (collectElementsResult == ElementsExtractResult.NoData)
            {
                MessageBoxUtilities.ShowMessage("messageNoDataToProcess", System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            else if (collectElementsResult == ElementsExtractResult.UserCancel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on every Revit idle cycle while subscribed. Once the form is disposed it runs one
        /// last queued task, drops the form, unsubscribes itself and unregisters the updater,
        /// ignoring errors from that. While the form lives it shows it once on the first idle after
        /// ShowBidData, registers the updater at that moment, and runs one queued task each cycle.
        /// </summary>
        protected void revitApp_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            if (formBidData.IsDisposed)
            {
                var u = (UIApplication)sender;                
                ProceedTasks();
                formBidData = null;
                // Unsubscribing here stops later idle events from reaching the disposed-form
                // branch again.
                u.Idling -= revitApp_Idling;
                if (_docHolder.UiApp != null)
                {
                    try
                    {
                        ModifyModlessTriger.UnregisterUpdater(_docHolder.UiApp.Application.ActiveAddInId);
                    }
                    catch
                    {

                    }
                }
            }
            else if (formBidData != null)
            {
                if (!formBidData.Visible)
                {
                    if (CanShowForm)
                    {
                        formBidData.Show(new BelveTra.Revit.Extentions.Utilities.FormWrapper());
                        RegisterUpdaterForManageBidDataModlessForm();
                    }
                }

                ProceedTasks();
            }

        }

        /// <summary>
        /// Runs at most one task per call, so a backlog drains over several idle events. The task
        /// is dequeued before it runs, so a task that throws is dropped and its exception
        /// swallowed. The lock is held while the task runs, so other threads calling EnqueueTask
        /// wait until it finishes.
        /// </summary>
        private void ProceedTasks()
        {
            try
            {
                lock (_tasks)
                {
                    if (_tasks.Count > 0)
                    {
                        var task = _tasks.Dequeue();
                        task.Invoke();
                    }
                }
            }
            catch
            {
            
            
            }
        }

        /// <summary>
        /// Creates an updater bound to the current project document and this form, then registers
        /// it on the form's collected categories when any exist, else on the holder's predefined
        /// categories, else on neither. Failures are ignored, leaving the form without live
        /// updates.
        /// </summary>
        private void RegisterUpdaterForManageBidDataModlessForm()
        {
            if (_docHolder.UiApp != null)
            {
                try
                {
                    var modifyModlessTriger = new BidDataFormModlessTriger(_docHolder.UiApp.Application.ActiveAddInId);
                    
                    modifyModlessTriger._document = _docHolder.CurrentProjectDocument;
                    modifyModlessTriger._uiApp = _docHolder.UiApp;
                    // Passed by ref, so the trigger is given the field itself.
                    modifyModlessTriger.SetModifyForm(ref formBidData);
                    if (formBidData != null && formBidData.bidData.BidDataHolder.Categories != null && formBidData.bidData.BidDataHolder.Categories.Count>0)
                    {
                        modifyModlessTriger.RegisterUpdater(modifyModlessTriger, formBidData.bidData.BidDataHolder.Categories
                            , null);
                    }
                    else if (formBidData != null)
                    {
                        modifyModlessTriger.RegisterUpdater(modifyModlessTriger, null
                            , formBidData.bidData.BidDataHolder.PredefinedCategories);
                    }
                    else
                    {
                        modifyModlessTriger.RegisterUpdater(modifyModlessTriger, null, null);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Closing this form also closes the form named FormElementsBidInsert.
        /// </summary>
        protected void formBidData_FormClosing(object sender, FormClosingEventArgs e)
        {
            BelveTra.Utilities.FormUtilities.CloseForm("FormElementsBidInsert");
        }

        /// <summary>
        /// The modeless and modal paths get different controller classes under the same storage
        /// key; the sort filter controller uses a sub-key beneath it and is attached to whichever
        /// controller was assigned.
        /// </summary>
        private void AssignMultiConfigurationController()
        {
            if (FormDialogType == FormDialogType.ModlessForm)
            {
                formBidData.bidData.FormMultiConfigurationController = new MulticonfigurationController_Modless("MultiConfigurations");
            }
            else if (FormDialogType == FormDialogType.Modal)
            {
                formBidData.bidData.FormMultiConfigurationController = new MultiConfigurationController("MultiConfigurations");
            }

            var sortFilterController=new SortFilterController("MultiConfigurations\\SortingFilters");
            sortFilterController.FromSelection = !SelectionUtils.IsSelectionEmpy(_docHolder.ActiveUiDocument);
            formBidData.bidData.FormMultiConfigurationController.SortFilterController = sortFilterController;
            
        }

        /// <summary>
        /// Copies the manager's public settings onto the control and its data holder; the holder is
        /// given the same document holder as the control.
        /// </summary>
        protected void AssignMainDataForBidDataControl(string libraryLocation)
        {
            formBidData.bidData.LibraryLocation = libraryLocation;
            formBidData.bidData.AllowMultiCategory = AllowMultiCategory;
            formBidData.bidData.DocumentHolder = _docHolder;
            formBidData.bidData.BidDataHolder.HiddenColumns = HiddenColumns;
            formBidData.bidData.BidDataHolder.DocumentHolder = formBidData.bidData.DocumentHolder;
            formBidData.bidData.BidDataHolder.PredefinedCategories = PredefinedCategories;
            formBidData.bidData.BidDataHolder.CollectAdditionalInfoForElement = CollectAdditionalInfoForElement;
            formBidData.bidData.BidDataHolder.FilterElementFunction = FilterElementFunction;
            formBidData.bidData.BidDataHolder.FilterElementsForDelete=FilterElementsForDelete;
            formBidData.bidData.BidDataHolder.FormDefaultGrouping = FormDefaultGrouping;
            formBidData.bidData.BidDataHolder.FormDefaultParameters = FormDefaultParameters;
        }

    }
}
