/*
 * Second "Detail Priority" tab view model: it sets its tag, a numbered localized display name and
 * the same localized image resource used by the other copy tabs.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using Ac.Mui;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class LineTopBottomBasedCopyTab2 : MouseMoveChangeImageTabBase
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public LineTopBottomBasedCopyTab2()
        {
            TAG = "LineTopBottomBasedTab2";
            // Display name is the localized labelDetailPriority text followed by " 2".
            DisplayName = Localization.GetString("labelDetailPriority", "Detail Priority") + " 2";
            Bitmap image = null;
            // Image file name is localized before it is placed in the pack URI.
            TabInnerImage = $@"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\SmartDetails\Resources\Images\Tabs\{LocalizedFileNameProvider.GetLocalizedFileName("LineBasedTopBottomFacesTree_Tab1_2D_X.png")}";
        }
        public void RefreshTabImages(SmartDetailsConfiguration settings)
        {
            try
            {
            }
            catch
            {

            }
        }
    }
}
