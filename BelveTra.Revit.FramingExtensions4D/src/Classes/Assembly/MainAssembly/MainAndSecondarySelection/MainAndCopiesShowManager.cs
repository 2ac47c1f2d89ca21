/*
 * Shows one modeless assemblies window over Revit and ties its lifetime to Revit application
 * events. ShowFloatingMenu builds the window, passes EnqueueTask with ModelessDomainName to
 * TaskExecutor, and subscribes to Idling, view activation and document closing events. Actions
 * from the window reach Revit through the static task queue: EnqueueTask adds them under a lock,
 * and while the window is open each Idling tick runs at most one of them. After the window closes,
 * the next Idling tick runs every remaining action, clears fSA and removes all the handlers.
 * Activating a view of another document or closing a document makes the handlers notify or close
 * the window.
 */
using BelveTra.CommonControls.Models.Commands;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.Common.UI;

using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly.MainAndSecondarySelection
{
    /// <summary>
    /// Менеджер отображения окна основной и вторичного набора сборок.
    /// </summary>
    public class MainAndCopiesShowManager
    {
        /// <summary>
        /// Список активных окон. Позволяет выполнить проверку, открыт ли в данный момент диалоговое окно.
        /// </summary>
        public static List<System.Windows.Window> ActiveWindows = new List<System.Windows.Window>();

        /// <summary>
        /// Имя без Appdomain репозитория.
        /// </summary>
        public static string ModelessDomainName = "9276CF2A-7A02-4B05-AA72-7362A36BFEFE";

        /// <summary>
        /// The window currently shown. It is static, so all manager instances share it, and the
        /// Idling handler sets it to null once the window has closed.
        /// </summary>
        public static WindowShowAssemblies fSA;
        /// <summary>
        /// Set to true when a window is created. The Idling handler shows the window only while
        /// this is true and the window is collapsed or hidden.
        /// </summary>
        protected bool CanShowForm;

        /// <summary>
        /// Exposes the same queue object that EnqueueTask and ProceedTasks lock on, so assigning a
        /// new queue changes which object they lock.
        /// </summary>
        public static Queue<Action> Tasks { get => _tasks; set => _tasks = value; }

        /// <summary>
        /// Can be called from any thread. The lock on the queue keeps additions from interleaving
        /// with ProceedTasks dequeuing and running actions.
        /// </summary>
        public static void EnqueueTask(Action task)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(task);
            }
        }

        /// <summary>
        /// Starts as true so the first ShowFloatingMenu call can open a window. It is false while a
        /// window is open and is set back to true by fSA_Closed.
        /// </summary>
        protected bool Closed = true;

        private readonly System.Windows.Media.Imaging.BitmapImage _icon;

        public MainAndCopiesShowManager()
        { }

        public MainAndCopiesShowManager(System.Windows.Media.Imaging.BitmapImage icon)
        {
            _icon = icon;
        }

        /// <summary>
        /// Проверяет, открыто ли окно с указанным заголовком.
        /// </summary>
        /// <param name="caption">Заголовок окна для проверки состояния.</param>
        /// <returns>True - открыто, False - закрыто.</returns>
        public bool IsWindowAlreadyOpened(string caption)
        {
            try
            {
                // Windows stay in the list after they close, so only visible matches count. If the
                // lookup returns null, the call to Any throws and the catch makes the result
                // false.
                var windows = ActiveWindows?.FindAll(x => x?.Title == caption);

                if (windows.Any(w => w.IsVisible)) 
                    return true;
                else
                    return false;

            }
            catch { }

            return false;
        }

        /// <summary>
        /// Показать новую "плавающую" форму
        /// </summary>
        public void ShowFloatingMenu(UIApplication uiApp, ActionCommandProvider commandProvider, string caption, double width = 400)
        {
            try
            {
                // Two guards apply here: Closed is tracked per manager instance, and the title
                // check covers every window ever added to the static list.
                if (Closed)
                {
                    if (IsWindowAlreadyOpened(caption) == false)
                    {
                        TaskExecutor.SetModellesTaskExecutor(EnqueueTask, ModelessDomainName);
                        fSA = new WindowShowAssemblies(uiApp, commandProvider, _icon);
                        // Line breaks become spaces, so a caption of "Main" + NewLine + "Copies"
                        // becomes the title "Main Copies".
                        fSA.Title = caption.Replace(Environment.NewLine, " ");
                        fSA.ModelessDomainName = ModelessDomainName;
                        fSA.Closed += fSA_Closed;
                        fSA.Width = width;
                        // Every handler subscribed here is removed again by revitApp_Idling once
                        // Closed is true.
                        uiApp.Idling += revitApp_Idling;
                        uiApp.ViewActivated += revitApp_ViewActivated;
                        uiApp.ViewActivating += revitApp_ViewActivating;
                        uiApp.Application.DocumentClosing += Application_DocumentClosing;
                        uiApp.Application.DocumentClosed += Application_DocumentClosed;
                        // The window is not shown here. The first Idling tick that finds it
                        // collapsed or hidden sets its Revit owner and shows it.
                        Closed = false;
                        CanShowForm = true;

                        ModlessWindowDocumentChangingHelper h = new ModlessWindowDocumentChangingHelper(fSA, uiApp);
                        ActiveWindows.Add(fSA);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only sets the flag. Draining the queue and unsubscribing the handlers wait for the next
        /// Idling tick.
        /// </summary>
        private void fSA_Closed(object sender, EventArgs e)
        {
            Closed = true;
        }

        protected void revitApp_Idling(object sender, IdlingEventArgs e)
        {
            if (Closed)
            {
                var revitApp = (UIApplication)sender;

                // The queue is drained before fSA is cleared and the handlers are removed, so
                // actions queued before the close still run.
                ProceedTasks(true);
                fSA = null;
                revitApp.Idling -= revitApp_Idling;
                revitApp.ViewActivated -= revitApp_ViewActivated;
                revitApp.ViewActivating -= revitApp_ViewActivating;
                revitApp.Application.DocumentClosing -= Application_DocumentClosing;
                revitApp.Application.DocumentClosed -= Application_DocumentClosed;
            }
            else
            {
                if (fSA != null)
                {
                    if (CanShowForm && (fSA.Visibility == System.Windows.Visibility.Collapsed || fSA.Visibility == System.Windows.Visibility.Hidden))
                    {
                        // The owner is set before Show so the window opens attached to the Revit
                        // main window.
                        RevitOwnerWindowHandler.SetOwner(fSA);

                        fSA.Show();
                    }

                    // At most one action runs per idle tick. For example, three queued actions
                    // take three ticks.
                    ProceedTasks();
                }
            }
        }

        private static System.Collections.Generic.Queue<Action> _tasks = new System.Collections.Generic.Queue<Action>();

        /// <summary>
        /// The lock is held while each action runs. If an action throws, the single catch ends the
        /// whole call: the failed action is already dequeued, and in runAll mode any later actions
        /// stay in the queue.
        /// </summary>
        void ProceedTasks(bool runAll = false)
        {
            try
            {
                if (runAll)
                {
                    lock (_tasks)
                    {
                        while (_tasks.Count > 0)
                        {
                            var task = _tasks.Dequeue();
                            task();
                        }
                    }
                }
                else
                {
                    lock (_tasks)
                    {
                        if (_tasks.Count > 0)
                        {
                            var task = _tasks.Dequeue();
                            task();
                        }
                    }
                }
            }
            catch { }
        }

        private void revitApp_ViewActivating(object sender, ViewActivatingEventArgs e)
        {
            try
            {
                var newView = e.NewActiveView;
                var currentView = e.CurrentActiveView;
                if (newView != null && currentView != null)
                {
                    // Documents are compared by hash code, so switching between views of the same
                    // document leaves the window alone.
                    int newViewHashCode = newView.Document.GetHashCode();
                    int currentViewHashCode = currentView.Document.GetHashCode();
                    if (newViewHashCode != currentViewHashCode)
                    {
                        try
                        {
                            if (fSA != null) fSA.DocumentIsAboutToChange(true);
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                try
                {
                    if (fSA != null) fSA.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Closes the window once a view of a different document has become active. If reading the
        /// event data fails, it also closes the window.
        /// </summary>
        private void revitApp_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            try
            {
                var previousView = e.PreviousActiveView;
                var currentView = e.CurrentActiveView;
                if (previousView != null && currentView != null)
                {
                    int newViewHashCode = previousView.Document.GetHashCode();
                    int currentViewHashCode = currentView.Document.GetHashCode();
                    if (newViewHashCode != currentViewHashCode)
                    {
                        try
                        {
                            if (fSA != null) fSA.Close();
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                try
                {
                    if (fSA != null) fSA.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Calls DocumentIsAboutToChange before Close so the window is notified ahead of its
        /// closing.
        /// </summary>
        private void Application_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            try
            {
                if (fSA != null)
                {
                    fSA.DocumentIsAboutToChange(true);
                    fSA.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Closes the window if the reference is still set after a document has closed.
        /// </summary>
        private void Application_DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            try
            {
                if (fSA != null) fSA.Close();
            }
            catch { }
        }
    }
}
