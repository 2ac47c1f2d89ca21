using System.Windows;

namespace BelveTra.Common.UI
{
    /// <summary>
    /// Opens a window with its top left corner at the mouse cursor.
    /// </summary>
    public static class WindowAtCursorInitializer
    {
        public static void Init(Window window)
        {
            var cursor = System.Windows.Forms.Cursor.Position;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = cursor.X;
            window.Top = cursor.Y;
        }
    }
}
