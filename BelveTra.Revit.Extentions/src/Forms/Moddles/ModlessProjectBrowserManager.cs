/*
 * Opens the project family browser as a modeless form and runs work handed in by other code on
 * Revit's Idling event, at most one queued action per event while the form lives.
 * ShowModlesProjecBrowser registers EnqueueTask as the named modeless executor, builds the form
 * and subscribes the handlers. The Idling handler shows the form while it is hidden and then runs
 * one task. Once the form is disposed, the handler clears the executor, drains the queue, removes
 * all handlers and passes the form name to the end callback. The queue is static, so all instances
 * share it, and document and view events keep the form's document list in step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System.Drawing;

using BelveTra.Revit.Extentions.Forms;

namespace BelveTra.Revit.Extentions.Forms.Moddles
{
    public class ModlessProjectBrowserManager
    {
        #region Fields

        Autodesk.Revit.UI.UIApplication _uiApp;
        MCategoryBrowserForm catBrowserForm;

        bool CanShowForm;
        UIApplication revitApp;

        /// <summary>
        /// Called once with the form name after the form is disposed and cleanup is done; a null
        /// value means no callback runs.
        /// </summary>
        private Action<string> _onModlessEnd = null;

        /// <summary>
        /// Static, so every manager shares this queue. EnqueueTask and ProceedTasks lock on this
        /// object to serialize access to it.
        /// </summary>
        private static Queue<Action> _tasks = new Queue<Action>();

        /// <summary>
        /// Copied into the form's catBrowser during ShowModlesProjecBrowser, so it must be set
        /// before that call. Later changes to this field do not reach the form.
        /// </summary>
        public bool GroupAnnotationSymbolsAsInRevit = false;
        #endregion

        #region Constructors

        public ModlessProjectBrowserManager(Autodesk.Revit.UI.UIApplication uiApp)
        {
            _uiApp = uiApp;
            revitApp = _uiApp;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The setter replaces the static queue, which also changes the object that EnqueueTask and
        /// ProceedTasks lock on. Tasks left in the old queue are no longer run by this class.
        /// </summary>
        public static Queue<Action> Tasks
        {
            get { return _tasks; }
            set { _tasks = value; }
        }

        /// <summary>
        /// Only queues the action. It runs later on an Idling event through ProceedTasks, so the
        /// caller gets no result or exception back.
        /// </summary>
        public static void EnqueueTask(Action task)
        {
            // Чтобы не было неприятных сюрпризов при многопоточном вызове метода.
            lock (_tasks)
            {
                _tasks.Enqueue(task);
            }
        }

        public void ShowModlesProjecBrowser(Action<string> onModlessStart = null, Action<string> onModlessEnd = null)
        {
            //устанавливаем обработчик очереди задач в потоке внешней программы
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.SetModellesTaskExecutor(EnqueueTask, "BelveTra.Revit.Extentions.Modeless_Task_Executor");

            _onModlessEnd = onModlessEnd;

            catBrowserForm = new MCategoryBrowserForm();
            catBrowserForm.EnableDragDropWithSymbolPlace = true;
            catBrowserForm.EnableMultiSelction();
            catBrowserForm.ShowKeepOldDimensionsCheckBox(false);
            catBrowserForm.ReplaceKeepOdlDimensionsWithDocumentCombobox();
            catBrowserForm.buttonEditFamilySetVisible(true);
            catBrowserForm.buttonCloseVisible(true);
            catBrowserForm.buttonOkVisible(false);
            catBrowserForm.catBrowser.GroupAnnotationSymbolsAsInRevit = GroupAnnotationSymbolsAsInRevit;

            HashSet<ElementId> categoryIdsHash = null;
            // categoryIdsHash starts as null and is passed by ref, so FillCategories can assign
            // the set that Initialize receives.
            MCategoryBrowserForm.FillCategories(_uiApp.ActiveUIDocument.Document, ref categoryIdsHash, null, null);


            catBrowserForm.Initialize(_uiApp, categoryIdsHash);
            catBrowserForm.Text = Ac.Mui.Localization.GetString("formProjectFamilyBrowser");
            // ShowFamilyBrowser looks for this name among open forms, and both callbacks receive
            // it.
            catBrowserForm.Name = "MCategoryBrowserFormElementType";

            // The form is shown from the Idling handler, not here. onModlessStart runs after
            // Idling is subscribed but before the document and view handlers are.
            revitApp.Idling += RevitApp_Idling;

            if (onModlessStart != null)
            {
                onModlessStart.Invoke("MCategoryBrowserFormElementType");
            }

            revitApp.ViewActivated += RevitApp_ViewActivated;
            revitApp.Application.DocumentClosing += Application_DocumentClosing;
            revitApp.Application.DocumentClosed += Application_DocumentClosed;
            revitApp.Application.DocumentSavedAs += Application_DocumentSavedAs;
            CanShowForm = true;
        }

        void Application_DocumentSavedAs(object sender, Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs e)
        {
            if (catBrowserForm != null && _uiApp.Application.Documents.Size == 0)
            {
                catBrowserForm.Close();
            }
            else
            {
                if (catBrowserForm != null)
                {
                    catBrowserForm.RenameDocumentInDTApplicationDocumentsTable(e.Document.Title, e.Document.GetHashCode());
                }
            }
        }

        void Application_DocumentClosed(object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
        {
            try
            {

                if (catBrowserForm != null && _uiApp.Application.Documents.Size == 0)
                {
                    catBrowserForm.Close();
                }
            }
            catch 
            { 
            }
        }

        void Application_DocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
        {
            try
            {

                if (catBrowserForm != null && _uiApp.Application.Documents.Size == 0)
                {
                    catBrowserForm.Close();
                }
                else
                {
                    int hash = e.Document.GetHashCode();

                    if (catBrowserForm != null)
                    {
                        catBrowserForm.RemoveDocumentFromComboBoxDocuments(e.Document.Title, hash);
                    }
                }
            }
            catch 
            { 
            }
        }

        void RevitApp_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            Autodesk.Revit.DB.View prevView = e.PreviousActiveView;
            Autodesk.Revit.DB.View currView = e.CurrentActiveView;

            if (prevView != null && currView != null)
            {
                int currHashCode = currView.Document.GetHashCode();

                if (catBrowserForm != null)
                {
                    try
                    {
                        catBrowserForm.AddNewDocumentToComboxDocuments(currView.Document.Title, currHashCode);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every Idling event while subscribed. IsDisposed is read before any null check;
        /// this works because the form is nulled only in the same step that unsubscribes this
        /// handler.
        /// </summary>
        void RevitApp_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            if (catBrowserForm.IsDisposed)
            {
                // sender is the UIApplication raising Idling. This handler is removed through
                // sender, and the others through revitApp.
                UIApplication app = (UIApplication)sender;

                // Tasks handed in from now on run at once, as with no browser open.
                BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.SetModellesTaskExecutor(null, "BelveTra.Revit.Extentions.Modeless_Task_Executor");

                //выполняем задачи, которые были в очереди
                while (_tasks.Count > 0)
                {
                    // Each ProceedTasks call removes one task even when that task throws, so every
                    // task queued before disposal gets exactly one run.
                    ProceedTasks();
                }

                catBrowserForm = null;

                app.Idling -= RevitApp_Idling;
                revitApp.ViewActivated -= RevitApp_ViewActivated;
                revitApp.Application.DocumentClosing -= Application_DocumentClosing;
                revitApp.Application.DocumentClosed -= Application_DocumentClosed;
                revitApp.Application.DocumentSavedAs -= Application_DocumentSavedAs;

                if (_onModlessEnd != null)
                {
                    _onModlessEnd.Invoke("MCategoryBrowserFormElementType");
                }

            }
            else
            {
                if (catBrowserForm != null)
                {
                    if (!catBrowserForm.Visible)
                    {
                        // CanShowForm is never cleared in this class, so the form is shown again
                        // on any Idling event that finds it hidden but not disposed.
                        if (CanShowForm)
                        {
                            catBrowserForm.Show(new BelveTra.Revit.Extentions.Utilities.FormWrapper());
                        }
                    }

                    // Runs at most one queued task per Idling event, whether or not the form was
                    // just shown.
                    ProceedTasks();
                }
            }
        }

        /// <summary>
        /// Dequeues and runs one task inside the lock. The task runs on the thread raising Idling,
        /// and EnqueueTask callers on other threads wait until it returns. An exception from the
        /// task is swallowed, and because the task was already removed it is not retried.
        /// </summary>
        private void ProceedTasks()
        {
            //выполняем задачи, которые были в очереди
            try
            {
                // Чтобы не было неприятных сюрпризов при многопоточном вызове метода.
                lock (_tasks)
                {
                    if (_tasks.Count > 0)
                    {
                        var task = _tasks.Dequeue();
                        task();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns Succeeded in every case, including when a browser is already open or when
        /// creating one throws, so the caller cannot tell whether a form was opened.
        /// </summary>
        public static Result ShowFamilyBrowser(UIApplication uiApp)
        {
            try
            {
                // Prevents a second browser from opening while this one, an MCategoryBrowserForm named
                // MCategoryBrowserFormElementType, is open.
                foreach (Form openForm in Application.OpenForms)
                {
                    if (openForm is MCategoryBrowserForm && openForm.Name.Equals("MCategoryBrowserFormElementType"))
                    {
                        return Result.Succeeded;
                    }
                }

                // A new manager is created for each opening. After this method returns, the
                // manager stays reachable only through its event subscriptions.
                ModlessProjectBrowserManager mCubManager = new ModlessProjectBrowserManager(uiApp);
                mCubManager.ShowModlesProjecBrowser();
            }
            catch
            {
            }

            return Result.Succeeded;
        }

        #endregion

    }
}
