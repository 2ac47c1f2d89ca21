/*
 * Queues actions and runs them from Revit's Idling event, giving code outside that event a way to
 * reach the UIApplication. Execute only enqueues; each Idling raise dequeues at most one task,
 * runs it, then reports success to its callback. Dispose detaches the handler, after which queued
 * tasks stay unrun.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Collections.Concurrent;

namespace BelveTra.Revit.FramingDimensioning.Common.Executors
{
    public class AsyncExecutor : IExecutor, IDisposable
    {
        /// <summary>
        /// Static, so tasks of all executor instances run one at a time.
        /// </summary>
        public static readonly object _lockObject = new object();

        public ConcurrentQueue<TaskItem> _tasks;
        public UIControlledApplication _uiControlledApp;
        public UIApplication _uiApp;

        private AsyncExecutor()
        {
            _tasks = new ConcurrentQueue<TaskItem>();
        }

        public AsyncExecutor(UIControlledApplication uiControlledApp) : this()
        {
            _uiControlledApp = uiControlledApp;
            _uiControlledApp.Idling += OnIdling;
        }

        public AsyncExecutor(UIApplication uiApp) : this()
        {
            _uiApp = uiApp;
            _uiApp.Idling += OnIdling;
        }

        public void Execute(Action<UIApplication> action)
        {
            Execute(action, (s) => { });
        }

        public void Execute(Action<UIApplication> action, Action<bool> callback)
        {
            _tasks.Enqueue(new TaskItem(action, callback));
        }

        public void Dispose()
        {
            if (_uiApp != null)
            {
                _uiApp.Idling -= OnIdling;
                _uiApp = null;
            }

            if (_uiControlledApp != null)
            {
                _uiControlledApp.Idling -= OnIdling;
                _uiControlledApp = null;
            }
        }

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            TaskItem task = null;
            bool successfull = true;
            try
            {
                lock (_lockObject)
                {
                    if (_tasks.Count == 0)
                    {
                        // Returning here skips the callback, which only runs once a task has been
                        // dequeued.
                        return;
                    }

                    if (!_tasks.TryDequeue(out task))
                    {
                        return;
                    }

                    // sender is cast to UIApplication for both constructor paths; a failed cast
                    // lands in the catch like any other exception.
                    task.Action((UIApplication)sender);
                }
            }
            catch (Exception)
            {
                // The exception is swallowed; the caller learns of it only through the false
                // passed to the callback.
                successfull = false;
            }
            task.Callback(successfull);
        }
    }

    public class TaskItem
    {
        public TaskItem(Action<UIApplication> action, Action<bool> callback)
        {
            Action = action;
            Callback = callback;
        }

        public Action<UIApplication> Action { get; set; }
        public Action<bool> Callback { get; set; }
    }


}
