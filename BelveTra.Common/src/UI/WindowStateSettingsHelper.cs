using System.Windows;

namespace BelveTra.Common.UI
{
    /// <summary>
    /// Places windows on the screen.
    /// </summary>
    public static class WindowStateSettingsHelper
    {
        /// <summary>
        /// Centres the window on the mouse cursor, kept inside the working area of the cursor's
        /// screen (in screen pixels, as WinForms reports them).
        /// </summary>
        public static void SetFormLocationByMouse(Window window)
        {
            var mouse = System.Windows.Forms.Control.MousePosition;
            var area = System.Windows.Forms.Screen.FromPoint(mouse).WorkingArea;
            double width = double.IsNaN(window.ActualWidth) || window.ActualWidth == 0 ? window.Width : window.ActualWidth;
            double height = double.IsNaN(window.ActualHeight) || window.ActualHeight == 0 ? window.Height : window.ActualHeight;
            double left = mouse.X - width / 2;
            double top = mouse.Y - height / 2;
            window.Left = System.Math.Max(area.Left, System.Math.Min(left, area.Right - width));
            window.Top = System.Math.Max(area.Top, System.Math.Min(top, area.Bottom - height));
            window.WindowStartupLocation = WindowStartupLocation.Manual;
        }
    }
}
