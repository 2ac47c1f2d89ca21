/*
 * Opens the Modify2 element browser form, either modeless or modal, after copying this runner's
 * public settings onto a new MODIFY2_TEST. The public entry points build a multi-configuration
 * controller with a sort/filter controller and mark it to start from the selection whenever Revit
 * has one. They then pass control to a private worker of the same name. On the modeless path, the
 * form is shown from the Idling handler, which also registers the ModifyModlessTriger updater.
 * That handler runs one queued task on each call, and once the form is hidden and no further show
 * is pending it detaches itself and unregisters the updater. The modal path registers the updater,
 * shows the form with ShowDialog and unregisters it in a finally block.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.BID.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Enums;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using Ac.Mui;
using Autodesk.Revit.DB.Mechanical;
using Ac.Products;
using System.Drawing;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers.ModifyModlessFormControls
{
    public class Runner
    {
        /// <summary>
        /// When false, a selection that spans several categories is refused, the form's
        /// pick-categories button is disabled and the browser allows single selection only.
        /// </summary>
        public bool enableMultipleCategories = false;

        /// <summary>
        /// When true, the public entry points install a SchedulableFieldColorController that calls
        /// OnSchedulableFieldColorCheckBoxChanged, and the worker widens the form by 75 pixels.
        /// </summary>
        public bool CheckForScheduleColumns = false;

        public Enums.Modify2LoadOptions LoadOptions = Enums.Modify2LoadOptions.Undefined;

        /// <summary>
        /// Copied to the form only when non-null, so leaving it null keeps the form's own defaults;
        /// FormDefaultGrouping works the same way.
        /// </summary>
        public List<ParameterInfo> FormDefaultParameters = null;

        public Dictionary<string, List<string>> FormDefaultGrouping = null;

        /// <summary>
        /// Assigned to both the form and its element browser; the browser assignment is wrapped in
        /// try because that control may fail to accept it.
        /// </summary>
        public Func<Element, bool> FilterElementFunction = null;

        public Action<ElementInfoCS> CollectAdditionalInfoForElement = null;

        /// <summary>
        /// When true, the progress display is hidden before any selection check or form creation.
        /// </summary>
        public bool HideProgress = true;

        public bool IncludeSharedParametersCreationMenuItem = true;

        /// <summary>
        /// Called in the modal path only, after all form setup and just before ShowDialog, so
        /// callers can make final changes to the form.
        /// </summary>
        public Action<MODIFY2_TEST> BeforeShowModal;

        /// <summary>
        /// Set by the public entry points from their onlySelected argument and passed to
        /// ShowDialogModless. ModifyElementsModlessBIMView does not set it, so that path uses
        /// whatever value is already stored.
        /// </summary>
        public bool OnlySelected = false;

        public Runner(UIApplication uiApp, string transactionName)
        {
            this.uiApp = uiApp;
            this.transactionName = transactionName;
        }

        /// <summary>
        /// Limits the form to one built-in category and hides several browser buttons after the
        /// form is built. It calls the private worker directly, so the caller's controllerMC is
        /// used instead of a new one.
        /// </summary>
        public Result ModifyElementsModlessBIMView
        (
            MultiConfigurationController2 controllerMC
            , ElementInfoControlerModify2 menuController
            , string libraryPath
            , BuiltInCategory builtinCat
            , bool hideDeleteChangeCalculateMenuItems
        )
        {
            var sortFilterController = new SortFilterController2("BID_MEMC02\\_SFS");
            controllerMC.SortFilterController = sortFilterController;
            // FromSelection is turned on whenever at least one element is selected; with an empty
            // selection it keeps its default.
            if (uiApp.ActiveUIDocument.Selection.GetElementIds().Count > 0)
            {
                sortFilterController.FromSelection = true;
            }


            // Stored as the int value of the BuiltInCategory, which is the format CategoryIds
            // expects.
            HashSet<int> idsCats = new HashSet<int>();
            idsCats.Add((int)builtinCat);

            Result res = ModifyElementsModless
            (
                controllerMC: controllerMC
                , menuController: menuController
                , libraryPath: libraryPath
                , categoryIds: idsCats
            );

            try
            {
                // These changes run after the worker returns. If the worker cancelled early, or a
                // control is missing, the empty catch drops the failure and res is still returned.
                modifyFormBimTreeModless.elementBrowser.BidBrowser.buttonDrawTable.Visible = false;

                modifyFormBimTreeModless.elementBrowser.bidBrowser.ConfigureGroupingButton.AutoSize = false;
                // The grouping button is removed from view by shrinking it to zero size with
                // AutoSize off, instead of setting Visible.
                modifyFormBimTreeModless.elementBrowser.bidBrowser.ConfigureGroupingButton.Size = new System.Drawing.Size(0, 0);

                modifyFormBimTreeModless.elementBrowser.bidBrowser.GenericButton.Visible = false;
                modifyFormBimTreeModless.elementBrowser.bidBrowser.GenericButton1.Visible = false;
            }
            catch { }

            // Menu items are hidden in a separate try, so a failure above does not stop this step.
            if (hideDeleteChangeCalculateMenuItems)
            {
                try
                {
                    modifyFormBimTreeModless.elementBrowser.bidBrowser.menuItemDeleteRows.Visible = false;
                    modifyFormBimTreeModless.elementBrowser.bidBrowser.menuItemChangeValue.Visible = false;
                    modifyFormBimTreeModless.elementBrowser.miCalculateValue.Visible = false;
                }
                catch { }
            }

            return res;
        }


        /// <summary>
        /// Modeless entry point. With nothing selected and onlySelected true, it shows a message
        /// and returns Cancelled before any form or Idling subscription is created.
        /// </summary>
        public Result ModifyElementsModless
        (
            ElementInfoControlerModify2 menuController = null
            , string libraryPath = ""
            , HashSet<int> categoryIds = null
            , bool onlySelected = false
        )
        {
            // The library path is written into the menu controller only when both are supplied; an
            // empty path leaves the controller's current location unchanged.
            if (menuController != null && !string.IsNullOrEmpty(libraryPath))
            {
                menuController.LibraryLocation = libraryPath;
            }

            Modless_MulticonfigurationController controllerMC = new Modless_MulticonfigurationController("BID_MEMC02");
            if (CheckForScheduleColumns)
            {
                // The color controller's RefreshControls becomes the multi-configuration
                // controller's refresh callback, so refreshing the configuration updates the
                // checkbox state that drives schedule cell coloring.
                SchedulableFieldColorController schedulableFieldColorController = new SchedulableFieldColorController(OnSchedulableFieldColorCheckBoxChanged);
                controllerMC._refreshControls = schedulableFieldColorController.RefreshControls;
            }
            var sortFilterController = new SortFilterController2("BID_MEMC02\\_SFS");
            controllerMC.SortFilterController = sortFilterController;
            if (uiApp.ActiveUIDocument.Selection.GetElementIds().Count > 0)
            {
                sortFilterController.FromSelection = true;
            }
            else if (onlySelected)
            {
                BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage("messagePleaseSelectOneElement", MessageBoxIcon.Information);
                return Result.Cancelled;
            }

            // Stored on the instance because the private worker reads the field, not a parameter.
            OnlySelected = onlySelected;
            return ModifyElementsModless(controllerMC, menuController, libraryPath, categoryIds);
        }

        /// <summary>
        /// The form currently open from this runner. Each worker call replaces it, and the Idling
        /// handler sets it to null on teardown.
        /// </summary>
        public MODIFY2_TEST modifyFormBimTreeModless;

        public UIApplication uiApp;

        private string transactionName;

        /// <summary>
        /// Any handlers attached here are added to the browser's CellFormatting each time a form is
        /// built.
        /// </summary>
        public event DataGridViewCellFormattingEventHandler CellFormatting;

        /// <summary>
        /// Builds and configures a new form and subscribes to Idling, then returns Cancelled
        /// whatever happens. The form's later life, including showing it, the updater and the
        /// queued tasks, is driven from revitApp_Idling.
        /// </summary>
        private Result ModifyElementsModless
        (
            MultiConfigurationController2 controllerMC = null
            , ElementInfoControlerModify2 menuController = null
            , string libraryPath = ""
            , HashSet<int> categoryIds = null
        )
        {
            if (HideProgress) ProgressUtilities.Hide();
            if (!enableMultipleCategories)
            {
                // For example, with one wall and one door selected and enableMultipleCategories
                // false, a warning appears and no form is created.
                if (SelectionUtils.IsMultipleCategoriesSelected(uiApp.ActiveUIDocument))
                {
                    MessageBoxUtilities.ShowMessage("messageBoxMultipleCategoriesSelected", MessageBoxIcon.Warning);
                    return Result.Cancelled;
                }
            }

            modifyFormBimTreeModless = new MODIFY2_TEST();
            modifyFormBimTreeModless.SetLoadOptions(LoadOptions);
            modifyFormBimTreeModless.CheckForScheduleColumns = CheckForScheduleColumns;
            modifyFormBimTreeModless.CategoryIds = categoryIds;
            modifyFormBimTreeModless.FilterElementFunction = FilterElementFunction;
            if (FormDefaultParameters != null)
            {
                modifyFormBimTreeModless.FormDefaultParameters = FormDefaultParameters;
            }

            if (FormDefaultGrouping != null)
            {
                modifyFormBimTreeModless.FormDefaultGrouping = FormDefaultGrouping;
            }

            try
            {
                modifyFormBimTreeModless.elementBrowser.FilterElementFunction = FilterElementFunction;
            }
            catch { }

            modifyFormBimTreeModless.CollectAdditionalInfoForElement = CollectAdditionalInfoForElement;
            try
            {
                modifyFormBimTreeModless.elementBrowser.CollectAdditionalInfoForElement = CollectAdditionalInfoForElement;
            }
            catch { }

            try
            {
                if (CellFormatting != null)
                {
                    modifyFormBimTreeModless.elementBrowser.CellFormatting += CellFormatting;
                }
            }
            catch { }

            if (CheckForScheduleColumns)
            {
                // Only the width grows, by 75 pixels; the height stays as designed.
                modifyFormBimTreeModless.Size = new System.Drawing.Size(modifyFormBimTreeModless.Size.Width + 75, modifyFormBimTreeModless.Size.Height);
            }
            modifyFormBimTreeModless.BidLibraryLocation = libraryPath;
            try
            {
                modifyFormBimTreeModless.elementBrowser.BidLibraryLocation = libraryPath;
            }
            catch { }

            // Without a menu controller, a new Modify2BidCntroller is used for this form.
            if (menuController == null)
            {
                Modify2BidCntroller localController = new Modify2BidCntroller();
                modifyFormBimTreeModless.FormController = localController;
            }
            else
            {
                modifyFormBimTreeModless.FormController = menuController;
            }

            if (controllerMC != null)
            {
                modifyFormBimTreeModless.FormMultiConfigurationController = controllerMC;
            }
            if (!enableMultipleCategories)
            {
                // Keeps the category fixed in single-category mode.
                modifyFormBimTreeModless.DissablePickCategoriesButton(true);
            }
            modifyFormBimTreeModless.Text = transactionName;
            modifyFormBimTreeModless.elementBrowser.MultiSelect = enableMultipleCategories;
            modifyFormBimTreeModless.elementBrowser.useCreateTableBySelectedParameters = true;
            modifyFormBimTreeModless.elementBrowser.IncludeSharedParametersCreationMenuItem = IncludeSharedParametersCreationMenuItem;

            // The form is configured to minimize when the view is adjusted; that button is renamed
            // to Refresh below.
            modifyFormBimTreeModless.MinimizeFormOnAdjustView = true;
            // The bool result becomes CanShowForm, which decides on the first idle whether the
            // form is shown or torn down.
            bool dlgResultModless = modifyFormBimTreeModless.ShowDialogModless(uiApp, "", OnlySelected);
            try
            {
                modifyFormBimTreeModless.buttonAdjustView.Visible = true;
                modifyFormBimTreeModless.buttonAdjustView.Text = Localization.GetString("globalCaptionRefresh");
                modifyFormBimTreeModless.buttonOK.Visible = false;
                // OK is hidden and Cancel takes over its caption, so the one remaining closing
                // button reads as OK.
                modifyFormBimTreeModless.buttonCancel.Text = modifyFormBimTreeModless.buttonOK.Text;

                // Columns 1 and 2 of the button layout are set to AutoSize so they size to their
                // contents after the button changes.
                modifyFormBimTreeModless.tableLayoutPanel1.ColumnStyles[2] =
                    new ColumnStyle(SizeType.AutoSize);
                modifyFormBimTreeModless.tableLayoutPanel1.ColumnStyles[1] =
                    new ColumnStyle(SizeType.AutoSize);

                modifyFormBimTreeModless.elementBrowser.bidBrowser.initTransaction4Modless = true;
            }
            catch (Exception) { }

            revitApp = uiApp;
            // Revit raises Idling only after the command returns, so CanShowForm is already set
            // when the handler first runs.
            revitApp.Idling += revitApp_Idling;
            if (dlgResultModless)
            {
                CanShowForm = true;
            }
            else
            {
                CanShowForm = false;
            }

            return Result.Cancelled;
        }

        private UIApplication revitApp;
        private bool CanShowForm;

        /// <summary>
        /// Registers the updater for the open form and chooses its trigger scope in order: the
        /// browser's selected categories if any exist, then the form's CategoryIds, then null for
        /// both. Any exception is swallowed.
        /// </summary>
        private void RegisterUpdaterForModifyManyModlessForm()
        {
            if (uiApp != null)
            {
                try
                {
                    ModifyModlessTriger mainUpdater = new ModifyModlessTriger(uiApp.ActiveAddInId);
                    mainUpdater._document = uiApp.ActiveUIDocument.Document;
                    mainUpdater._uiApp = uiApp;
                    // The form field is passed by ref so the updater keeps a reference to this
                    // runner's current form.
                    mainUpdater.SetModifyForm(ref modifyFormBimTreeModless);

                    if (
                        modifyFormBimTreeModless != null 
                        && modifyFormBimTreeModless.elementBrowser.selectedCategories != null
                        && modifyFormBimTreeModless.elementBrowser.selectedCategories.Count > 0
                        )
                    {
                        mainUpdater.RegisterUpdater
                        (
                            updater: mainUpdater
                            , categories: modifyFormBimTreeModless.elementBrowser.selectedCategories.Values.ToList()
                            , categoryIds: null
                        );
                    }
                    else if (modifyFormBimTreeModless != null)
                    {
                        mainUpdater.RegisterUpdater
                        (
                            updater: mainUpdater
                            , categories: null
                            , categoryIds: modifyFormBimTreeModless.CategoryIds
                        );
                    }
                    else
                    {
                        mainUpdater.RegisterUpdater
                        (
                            updater: mainUpdater
                            , categories: null
                            , categoryIds: null
                        );
                    }

                }
                catch { }
            }
        }

        /// <summary>
        /// Modal entry point. It follows the same steps as the modeless one, including the cancel
        /// for an empty selection when onlySelected is true, and then shows the form as a blocking
        /// dialog.
        /// </summary>
        public Result ModifyElementsModal
        (
            ElementInfoControlerModify2 menuController
            , string libraryPath = ""
            , HashSet<int> categoryIds = null
            , bool onlySelected = false
        )
        {
            if (menuController != null && !string.IsNullOrEmpty(libraryPath))
            {
                menuController.LibraryLocation = libraryPath;
            }

            Modless_MulticonfigurationController controllerMC = new Modless_MulticonfigurationController("BID_MEMC02");
            if (CheckForScheduleColumns)
            {
                SchedulableFieldColorController schedulableFieldColorController = new SchedulableFieldColorController(OnSchedulableFieldColorCheckBoxChanged);
                controllerMC._refreshControls = schedulableFieldColorController.RefreshControls;
            }
            var sortFilterController = new SortFilterController2("BID_MEMC02\\_SFS");
            controllerMC.SortFilterController = sortFilterController;
            if (uiApp.ActiveUIDocument.Selection.GetElementIds().Count > 0)
            {
                sortFilterController.FromSelection = true;
            }
            else if (onlySelected)
            {
                BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage("messagePleaseSelectOneElement", MessageBoxIcon.Information);
                return Result.Cancelled;
            }

            OnlySelected = onlySelected;
            return ModifyElementsModal(controllerMC, menuController, libraryPath, categoryIds);
        }

        /// <summary>
        /// Builds the form with the same setup as the modeless worker, then blocks on ShowDialog.
        /// It returns Succeeded only when the dialog closes with OK.
        /// </summary>
        private Result ModifyElementsModal
        (
            MultiConfigurationController2 controllerMC = null
            , ElementInfoControlerModify2 menuController = null
            , string libraryPath = ""
            , HashSet<int> categoryIds = null
        )
        {
            if (HideProgress) ProgressUtilities.Hide();
            if (!enableMultipleCategories)
            {
                if (SelectionUtils.IsMultipleCategoriesSelected(uiApp.ActiveUIDocument))
                {
                    MessageBoxUtilities.ShowMessage("messageBoxMultipleCategoriesSelected", MessageBoxIcon.Warning);
                    return Result.Cancelled;
                }
            }

            modifyFormBimTreeModless = new MODIFY2_TEST();
            modifyFormBimTreeModless.SetLoadOptions(LoadOptions);
            modifyFormBimTreeModless.CheckForScheduleColumns = CheckForScheduleColumns;
            modifyFormBimTreeModless.CategoryIds = categoryIds;
            modifyFormBimTreeModless.FilterElementFunction = FilterElementFunction;
            if (FormDefaultParameters != null)
            {
                modifyFormBimTreeModless.FormDefaultParameters = FormDefaultParameters;
            }

            if (FormDefaultGrouping != null)
            {
                modifyFormBimTreeModless.FormDefaultGrouping = FormDefaultGrouping;
            }

            try
            {
                modifyFormBimTreeModless.elementBrowser.FilterElementFunction = FilterElementFunction;
            }
            catch { }

            modifyFormBimTreeModless.CollectAdditionalInfoForElement = CollectAdditionalInfoForElement;
            try
            {
                modifyFormBimTreeModless.elementBrowser.CollectAdditionalInfoForElement = CollectAdditionalInfoForElement;
            }
            catch { }

            try
            {
                if (CellFormatting != null)
                {
                    modifyFormBimTreeModless.elementBrowser.CellFormatting += CellFormatting;
                }
            }
            catch { }

            if (CheckForScheduleColumns)
            {
                modifyFormBimTreeModless.Size = new System.Drawing.Size(modifyFormBimTreeModless.Size.Width + 75, modifyFormBimTreeModless.Size.Height);
            }
            modifyFormBimTreeModless.BidLibraryLocation = libraryPath;
            try
            {
                modifyFormBimTreeModless.elementBrowser.BidLibraryLocation = libraryPath;
            }
            catch { }

            if (menuController == null)
            {
                Modify2BidCntroller localController = new Modify2BidCntroller();
                modifyFormBimTreeModless.FormController = localController;
            }
            else
            {
                modifyFormBimTreeModless.FormController = menuController;
            }

            if (controllerMC != null)
            {
                modifyFormBimTreeModless.FormMultiConfigurationController = controllerMC;
            }
            if (!enableMultipleCategories)
            {
                modifyFormBimTreeModless.DissablePickCategoriesButton(true);
            }
            modifyFormBimTreeModless.Text = transactionName;
            modifyFormBimTreeModless.elementBrowser.MultiSelect = enableMultipleCategories;
            modifyFormBimTreeModless.elementBrowser.useCreateTableBySelectedParameters = true;
            modifyFormBimTreeModless.elementBrowser.IncludeSharedParametersCreationMenuItem = IncludeSharedParametersCreationMenuItem;

            modifyFormBimTreeModless.MinimizeFormOnAdjustView = true;
            bool dlgResultModless = modifyFormBimTreeModless.ShowDialogModless(uiApp, "", OnlySelected);
            try
            {
                modifyFormBimTreeModless.buttonAdjustView.Visible = true;
                modifyFormBimTreeModless.buttonAdjustView.Text = Localization.GetString("globalCaptionRefresh");
                modifyFormBimTreeModless.buttonOK.Visible = false;
                modifyFormBimTreeModless.buttonCancel.Text = modifyFormBimTreeModless.buttonOK.Text;

                modifyFormBimTreeModless.tableLayoutPanel1.ColumnStyles[2] =
                    new ColumnStyle(SizeType.AutoSize);
                modifyFormBimTreeModless.tableLayoutPanel1.ColumnStyles[1] =
                    new ColumnStyle(SizeType.AutoSize);

                modifyFormBimTreeModless.elementBrowser.bidBrowser.initTransaction4Modless = true;
            }
            catch (Exception) { }


            if (BeforeShowModal != null)
            {
                BeforeShowModal(modifyFormBimTreeModless);
            };


            // Registered before ShowDialog, so model changes made while the dialog is open reach
            // the updater.
            RegisterUpdaterForModifyManyModlessForm();

            try
            {
                // FormWrapper is passed as the dialog owner.
                DialogResult dlgResult = modifyFormBimTreeModless.ShowDialog(new FormWrapper());

                if (dlgResult == DialogResult.OK)
                {
                    return Result.Succeeded;
                }
                else
                {
                    return Result.Cancelled;
                }
            }
            catch
            {
                // Any exception from the dialog is reported as Cancelled; the finally block still
                // runs.
                return Result.Cancelled;
            }
            finally
            {
                // Runs on every exit from the try, whether OK, cancel or exception, so the updater
                // does not outlive the dialog.
                ModifyModlessTriger.UnregisterUpdater(uiApp.ActiveAddInId);
            }
        }

        /// <summary>
        /// Static and shared by every Runner, so any runner's Idling handler may run tasks that
        /// another runner enqueued.
        /// </summary>
        public static Queue<Action> Tasks
        {
            get { return _tasks; }
            set { _tasks = value; }
        }

        private static Queue<Action> _tasks = new Queue<Action>();

        /// <summary>
        /// Locks the same queue object that the Idling handler locks before it dequeues.
        /// </summary>
        public static void EnqueueTask(Action task)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(task);
            }
        }

        /// <summary>
        /// Adds or removes the browser's schedule formatting handler. Removal works with a new
        /// delegate because delegates compare equal when their target and method match. The grid is
        /// then refreshed so the change in coloring shows at once.
        /// </summary>
        public void OnSchedulableFieldColorCheckBoxChanged(bool isChecked)
        {
            try
            {
                if (isChecked)
                {
                    modifyFormBimTreeModless.elementBrowser.CellFormatting += new DataGridViewCellFormattingEventHandler
                    (
                        modifyFormBimTreeModless.elementBrowser.DataGridView_CellFormattingSchedule
                    );
                }
                else
                {
                    modifyFormBimTreeModless.elementBrowser.CellFormatting -= new DataGridViewCellFormattingEventHandler
                    (
                        modifyFormBimTreeModless.elementBrowser.DataGridView_CellFormattingSchedule
                    );
                }
                modifyFormBimTreeModless.elementBrowser.bidBrowser.DataGridView.Refresh();
            }
            catch { }
        }

        /// <summary>
        /// Does nothing once the form field is null, which happens after teardown.
        /// </summary>
        private void revitApp_Idling(object sender, IdlingEventArgs e)
        {
            if (modifyFormBimTreeModless != null)
            {
                if (!modifyFormBimTreeModless.Visible)
                {
                    // On the first idle after a successful ShowDialogModless, the flag is cleared
                    // before the form is shown. Later, when the user hides or closes the form,
                    // Visible becomes false and the else branch tears everything down.
                    if (CanShowForm)
                    {
                        CanShowForm = false;
                        modifyFormBimTreeModless.Show(new FormWrapper());
                        RegisterUpdaterForModifyManyModlessForm();
                    }
                    else
                    {
                        // Teardown: drops the form, unsubscribes this handler and unregisters the
                        // updater. After this the handler does nothing more.
                        modifyFormBimTreeModless = null;
                        revitApp.Idling -= revitApp_Idling;
                        if (uiApp != null)
                        {
                            try
                            {
                                ModifyModlessTriger.UnregisterUpdater(uiApp.ActiveAddInId);
                            }
                            catch { }
                        }
                    }
                }
                #region if form visible                
                // This runs on every call while the form field is set, including the call that
                // just tore down, and processes the queue in Revit's idle context.
                try
                {
                    lock (_tasks)
                    {
                        if (_tasks.Count > 0)
                        {
                            // Only one task runs per idle call, so three queued tasks need three
                            // idle events. A task that throws has already been dequeued, and the
                            // catch drops it.
                            Action task = _tasks.Dequeue();
                            task.Invoke();
                        }
                    }

                }
                catch
                {
                }
                #endregion
            }
        }
    }


}
