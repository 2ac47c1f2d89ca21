/*
 * Shows the help window on top of other windows, with its own TooltipModlessViewModel. Once the
 * window handle exists, it hooks the native message loop and swallows the system Move command, so
 * the user cannot drag the window by its title bar or move it from the system menu.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace BelveTra.CommonControls.UI.ToolTipModlessWindow
{
    /// <summary>
    /// Interaction logic for TooltipModelessView.xaml
    /// </summary>
    public partial class TooltipModelessView : Window
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE = 0xF010;
        public TooltipModelessView()
        {
            InitializeComponent();
            DataContext = new TooltipModlessViewModel();

            Topmost = true;
            Activate();
            // The handle exists only after SourceInitialized, so the hook cannot be added any
            // earlier in the constructor.
            SourceInitialized += MainWindow_SourceInitialized;
        }
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this);
            var source = HwndSource.FromHwnd(hwnd.Handle);
            source.AddHook(WndProc);
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SYSCOMMAND:
                    // The low four bits carry system data. A title-bar drag sends 0xF012, which
                    // masks to SC_MOVE 0xF010.
                    int command = wParam.ToInt32() & 0xfff0;
                    if (command == SC_MOVE)
                    {
                        handled = true;
                    }

                    break;
                default:
                    break;
            }

            return IntPtr.Zero;
        }

    }
}
