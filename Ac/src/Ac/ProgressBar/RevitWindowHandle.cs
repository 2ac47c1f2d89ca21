/*
 * Wraps the current process's main window handle as a Windows Forms IWin32Window, so it can be
 * passed as the parent to Progress.Show or set as the owner of a WPF window.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Ac.ProgressBar
{
    public class RevitWindowHandle : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;

        public RevitWindowHandle()
        {
            // Read once at construction; IntPtr.Zero if the process has no main window.
            _hwnd = Process.GetCurrentProcess().MainWindowHandle;
        }

        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }

        public static void SetOwner(System.Windows.Window w)
        {
            // Failures are ignored, and the window is then left without an owner.
            try
            {
                var wp = new WindowInteropHelper(w);
                wp.Owner = new RevitWindowHandle().Handle;
            }
            catch
            {
            }
        }
    }
}
