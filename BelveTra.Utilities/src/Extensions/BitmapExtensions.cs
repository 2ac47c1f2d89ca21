/*
 * Converts a GDI+ Bitmap into a WPF BitmapSource by way of a GDI bitmap handle.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace BelveTra.Utilities.Extensions
{
    public static class BitmapExtensions
    {
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(System.IntPtr hObject);

        public static BitmapSource ToSource(this Bitmap image)
        {
            System.IntPtr hBitmap = image.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, System.IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The handle from GetHbitmap is a GDI object that is released with DeleteObject.
                // The finally frees it whether the conversion returns or throws.
                DeleteObject(hBitmap);
            }
        }
    }
}
