/*
 * Creates the first tab for line-based vertical side faces. The base constructor runs first, then
 * this constructor sets the tab's tag and inner image. It sets no display name, unlike its
 * numbered priority siblings.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class LineVerticalSideFacesTab : MouseMoveChangeImageTabBase
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public LineVerticalSideFacesTab() : base()
        {
            TAG = "LineVerticalSideFacesTab";

            // The vertical side-faces file name has no "Tree" part, unlike the end-face and
            // side-face images. It must exist under this resource folder in the assembly for the
            // pack URI to resolve.
            TabInnerImage = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\"
                 + @"Forms\SmartDetails\Resources\Images\Tabs\" + LocalizedFileNameProvider.GetLocalizedFileName("LineBasedVerticalSideFaces_Tab1_2D_X.png");
        }

        public void RefreshTabImages(SmartDetailsConfiguration settings)
        {
            try
            {

            }
            catch (Exception ex)
            { }
        }
    }
}
