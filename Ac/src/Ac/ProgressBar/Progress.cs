/*
 * Runs one progress window on its own background STA thread, with its own dispatcher loop, and
 * lets code on any thread drive it through static methods. The first Show starts that thread. The
 * thread builds the window around the shared view model, shows it and runs the dispatcher until
 * the window closes. Meanwhile the caller polls until the window is loaded and visible, or until
 * creation fails. Later updates are marshalled onto the window's dispatcher after an IsShown
 * check, and any exception is swallowed, so updates sent while no window is shown are dropped.
 * Hide(true) closes and drops the window so that the next Show builds a new one.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using Tallenex.ProgressBar;

namespace Ac.ProgressBar
{
    public class Progress
    {

        public delegate void DelegateShow();
        /// <summary>
        /// The title overloads write here rather than through the window, so the title is in place
        /// before the window exists; Hide(true) replaces it with a fresh instance.
        /// </summary>
        private static ProgressViewModel _progressVM = new ProgressViewModel("...");

        /// <summary>
        /// Assigned on the window's own thread inside CreateFormAsync, and set back to null by
        /// Hide(true).
        /// </summary>
        private static ProgressView _instance;

        /// <summary>
        /// Set by the window's stop event and cleared at the end of each Show(bool, window), so it
        /// reports a stop request for the current run only.
        /// </summary>
        private static bool _terminatedByUser = false;
        public static bool WasTerminatedByUser
        {
            get { return _terminatedByUser; }
            set { _terminatedByUser = value; }
        }


        /// <summary>
        /// Set by the window's Loaded event and cleared by its Closed event, both on the window's
        /// thread.
        /// </summary>
        static bool _isShown;

        public static bool IsShown
        {
            get
            {
                try
                {
                    // The local copy keeps the null check and the visibility read on the same
                    // window even if Hide(true) clears the field in between.
                    var instance = _instance;
                    if (instance != null && OnWindow(instance, () => instance.Visibility) == Visibility.Visible)
                    {
                        return _isShown;
                    }
                }
                catch { } // Object is already disposed
                return false;
            }
        }

        public static bool IsVisible => IsShown;


        public static void Show(string Title, bool reset)
        {
            _progressVM.Title = Title;
            Show(reset);
        }
        /// <summary>
        /// Shows the window for a run the user may stop: with executeCancel its cancel button too.
        /// The window is the same whether the caller asks for it modal (isModal) or not.
        /// </summary>
        public static void Show(string Title, bool executeCancel = false, bool reset = true, bool isModal = true)
        {
            Show(Title, reset);
            // This comes after the window is up because ShowCancelButton does nothing while
            // IsShown is false.
            if (executeCancel)
            {
                ShowCancelButton();
            }
        }

        public static void Show(string Title, bool reset, System.Windows.Forms.IWin32Window parentWindowHandl)
        {
            _progressVM.Title = Title;
            Show(reset, parentWindowHandl);
        }

        public static void Show(bool reset)
        {
            Show(reset, null);
        }

        public static void Show(bool reset, System.Windows.Forms.IWin32Window parentWindowHandl)
        {
            // _windowUnavailable is cleared so that an earlier failed creation does not end this
            // run's wait.
            if (_instance == null)
            {
                _windowUnavailable = false;
                var t = new Thread(() =>
                {
                    // Where WPF cannot make the window (the Mono test host), the run goes on
                    // without it: the wait below ends and every setter sees it not shown.
                    try { CreateFormAsync(parentWindowHandl); }
                    catch (Exception) { _windowUnavailable = true; }
                });
                // A background thread does not keep the process alive, and WPF windows need an STA
                // thread.
                t.IsBackground = true;
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
            else
            {
                // The reset is waited for, so the cancel button is back in its start state before
                // the window reappears; the show itself is only queued, and the loop below does
                // the waiting.
                OnWindow(() => _instance.InternalResetCancelButton());

                OnWindowAsync(() => _instance.Show());
            }

            // Polls every 100 ms until Loaded has fired and the window is visible, or until the
            // creation thread has set _windowUnavailable.
            while (!IsShown && !_windowUnavailable)
            {
                Thread.Sleep(100);
            }

            // These run after the wait, so IsShown is true and they take effect: marquee mode with
            // empty status and comment.
            if (reset)
            {
                ProgressMargue();
                SetStatus("");
                SetComment("");
            }

            _terminatedByUser = false;
        }

        /// <summary>
        /// Written by the creation thread when CreateFormAsync throws; read by the wait loop in
        /// Show.
        /// </summary>
        private static bool _windowUnavailable;

        /// <summary>
        /// Runs the action on the window's thread and waits for it. A method of its own, so that
        /// the callers, which call it only while the window is shown, need no WPF to run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnWindow(Action action) => _instance.Dispatcher.Invoke(action);

        /// <summary>
        /// Takes the view as an argument so IsShown can pass its local copy instead of reading the
        /// field again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T OnWindow<T>(ProgressView view, Func<T> read) => view.Dispatcher.Invoke(read);

        /// <summary>
        /// Queues the action and returns without waiting for it to run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnWindowAsync(Action action) => _instance.Dispatcher.BeginInvoke(action);

        public static void BringToFront()
        {
            if (IsShown)
            {
                try
                {
                    OnWindow(() => _instance.Activate());
                }
                catch { } // Object is already disposed
            }
        }
        /// <summary>
        /// Handlers are attached before Show so that Loaded is not missed; setting the owner may
        /// fail, and then the window is still shown, just without an owner.
        /// </summary>
        private static void CreateFormAsync(System.Windows.Forms.IWin32Window parentWindowHandl)
        {
            _instance = new ProgressView(_progressVM);
            _instance.EventTerminatedByUser += ProgressTerminatedByUser;
            // BeginInvokeShutdown only queues the shutdown, so the ProgressClosed handler added
            // below still runs first.
            _instance.Closed += (s, e) => _instance.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
            _instance.Loaded += (s, e) => ProgressLoaded();
            _instance.Closed += (s, e) => ProgressClosed();
            try
            {
                var w = new WindowInteropHelper(_instance);
                if (parentWindowHandl != null)
                {
                    w.Owner = parentWindowHandl.Handle;
                }
            }
            catch
            {
            }
            _instance.Show();
            // Blocks this thread in the window's message loop until the shutdown queued on Closed
            // runs; then the thread ends.
            Dispatcher.Run();
        }

        static void ProgressClosed()
        {
            // This runs before _isShown is cleared because HideCancelButton does nothing once
            // IsShown is false.
            HideCancelButton();
            _isShown = false;
        }

        static void ProgressLoaded()
        {
            _isShown = true;
        }

        private static void ProgressTerminatedByUser()
        {
            Progress._terminatedByUser = true;
        }

        /// <summary>
        /// Every setter below follows this pattern: it checks IsShown, waits on the window's
        /// thread, and drops the call without queuing it when no window is shown or the window has
        /// gone.
        /// </summary>
        public static void ProgressInit(int maximum)
        {
            if (IsShown)
            {
                try
                {
                    OnWindow(() => _instance.InternalProgressInit(maximum));
                }
                catch { } // Object is already disposed
            }
        }

        public static void ProgressNext()
        {
            if (IsShown)
            {
                try
                {
                    OnWindow(() => _instance.InternalProgressNext());
                }
                catch { } // Object is already disposed
            }
        }

        /// <summary>
        /// Sets the bar to an absolute value, where ProgressNext advances it by one step.
        /// </summary>
        public static void ProgressValue(int value)
        {
            if (IsShown)
            {
                try
                {
                    OnWindow(() => _instance.InternalProgressValue(value));
                }
                catch { } // Object is already disposed
            }
        }

        public static void ProgressMargue()
        {
            if (IsShown)
            {
                try
                {
                    OnWindow(() => _instance.InternalProgressMargue());
                }
                catch
                {
                } // Object is already disposed
            }
        }

        public static void SetStatus(string text)
        {
            if (IsShown)
            {
                try
                {
                    OnWindow(() => _instance.InternalProgressStatus(text));
                }
                catch { } // Object is already disposed
            }
        }

        /// <summary>
        /// Goes to the window, not to the view model, so a title set while no window is shown is
        /// lost.
        /// </summary>
        public static void SetTitle(string title)
        {
            if (IsShown)
            {
                try
                {
                    OnWindow(() => _instance.InternalProgressTitle(title));
                }
                catch { } // Object is already disposed

            }


        }

        public static void SetComment(string text)
        {
            if (IsShown)
            {
                try
                {
                    OnWindow(() => _instance.InternalProgressComment(text));
                }
                catch { } // Object is already disposed
            }
        }

        public static void ShowCancelButton()
        {
            if (IsShown)
            {
                try { OnWindow(() => _instance.InternalShowCancelButton()); }
                catch { } // Object is already disposed
            }
        }

        public static void HideCancelButton()
        {
            if (IsShown)
            {
                try { OnWindow(() => _instance.InternalHideCancelButton()); }
                catch { } // Object is already disposed
            }
        }

        /// <summary>
        /// Keeps the window and its thread, so a later Show reuses the same window.
        /// </summary>
        public static void Hide()
        {
            if (IsShown)
            {
                try
                {
                    OnWindow(() => _instance.InternalHide());
                }
                catch { } // Object is already disposed
            }
        }

        /// <summary>
        /// With destroy, the view model is replaced first so the next window starts clean, the
        /// window is told to close, and the reference is dropped so the next Show builds a new
        /// window on a new thread.
        /// </summary>
        public static void Hide(bool destroy)
        {
            if (_instance != null)
            {
                try
                {
                    if (destroy)
                    {
                        _progressVM = new ProgressViewModel("...");
                        OnWindow(() => _instance.InternalClose());
                        _instance = null;
                    }
                    else
                    {
                        Hide();
                    }
                }
                catch { } // Object is already disposed
            }
        }
        /// <summary>
        /// The window is shown only if it is not already shown, so an open window keeps its title
        /// and state; the count and the cancel button are applied either way.
        /// </summary>
        public static void Show(ProgressArgs args)
        {
            if (IsShown == false)
                Show(args.Title, args.Reset);

            if (args.SetCount)
            {
                ProgressInit(args.Count);
            }

            if (args.ShowCancel)
                ShowCancelButton();
        }
    }

}
