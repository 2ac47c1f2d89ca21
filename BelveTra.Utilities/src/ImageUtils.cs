using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelveTra.Utilities
{
    /// <summary>
    /// WinForms images for WPF windows.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// Through PNG, so transparency is kept; the image is read fully before the stream closes.
        /// </summary>
        public static ImageSource BitmapToImageSource(Bitmap bitmap)
        {
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                memory.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = memory;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
