/*
 * Creates the second-priority tab for line-based side faces. The base constructor runs first, then
 * this one sets its own tag, a numbered label and the side-faces image. It uses the same image as
 * the first side-faces tab.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class LineSideFacesTab2 : MouseMoveChangeImageTabBase
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public LineSideFacesTab2() : base()
        {
            TAG = "LineSideFacesTab2";
            // The literal " 2" is appended after the lookup, so a result of "Detail Priority"
            // becomes "Detail Priority 2" whatever the language.
            DisplayName = Ac.Mui.Localization.GetString("labelDetailPriority", "Detail Priority") + " 2";

            // The side-faces image name differs from the end-faces tabs, but the resource folder
            // inside this assembly is the same.
            TabInnerImage = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\"
                 + @"Forms\SmartDetails\Resources\Images\Tabs\" + LocalizedFileNameProvider.GetLocalizedFileName("LineBasedSideFacesTree_Tab1_2D_X.png");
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
