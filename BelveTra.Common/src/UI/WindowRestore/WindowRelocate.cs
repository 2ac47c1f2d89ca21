/*
 * Wraps the Win32 GetWindowRect and MoveWindow calls to read a window's top-left corner and to
 * move and resize it in one step.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BelveTra.Common.UI.WindowRestore
{
    /// <summary>
    /// Reads and sets a window's place on the screen by its handle (in screen pixels).
    /// </summary>
    public static class WindowRelocate
    {
        /// <summary>
        /// Sequential layout with four ints in this order matches the Win32 RECT structure that
        /// GetWindowRect fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out Rect rect);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        public static Point GetPlace(IntPtr handle)
        {
            GetWindowRect(handle, out var rect);
            return new Point(rect.Left, rect.Top);
        }

        public static void Relocate(IntPtr handle, Rectangle place)
        {
            // The true argument asks the window to repaint after it moves.
            MoveWindow(handle, place.X, place.Y, place.Width, place.Height, true);
        }
    }
}
