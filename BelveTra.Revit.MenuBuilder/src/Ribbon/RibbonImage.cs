/*
 * Holds the WPF images GetRibbonImages produces for a button's small and large slots; either may
 * stay null.
 */
using System.Windows.Media.Imaging;
using Bitmap = System.Drawing.Bitmap;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class RibbonImage
    {
        public Bitmap LargeBitmap { get; set; }
        public Bitmap SmallBitmap { get; set; }
        public BitmapImage LargeImageOutput { get; set; }
        public BitmapImage SmallImageOutput { get; set; }
    }
}
