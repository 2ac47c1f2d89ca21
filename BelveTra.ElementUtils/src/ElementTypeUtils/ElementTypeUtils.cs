/*
 * Converts a Revit element type's preview bitmap into a frozen WPF ImageSource of the requested
 * size. The System.Drawing thumbnail becomes a GDI bitmap handle, which is wrapped as a
 * BitmapSource and then released through the imported DeleteObject whether or not the wrap
 * succeeds. Any failure is swallowed and leaves the result null.
 */
using System;
using Autodesk.Revit.DB;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace BelveTra.ElementUtils.ElementTypeUtils
{
    public static class ElementTypeUtils
    {
        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap allocates, which managed code does not
        /// release on its own.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static ImageSource GetPreviewImage(this ElementType elementType, System.Drawing.Size size)
        {
            ImageSource imageSource = null;
            try
            {
                // A null element type gives a null thumbnail, which using tolerates, so the method
                // returns null.
                using (var thumbnail = elementType?.GetPreviewImage(size))
                {
                    if (thumbnail != null)
                    {
                        var hbitmap = thumbnail.GetHbitmap();
                        try
                        {
                            imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size.Width, size.Height));
                            // Freezing makes the image immutable so it can be used from threads
                            // other than the one that built it.
                            imageSource.Freeze();
                        }
                        finally
                        {
                            try
                            {
                                DeleteObject(hbitmap);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return imageSource;

        }
    }
}
