/*
 * Creates the second-priority tab for line-based vertical side faces. The tag, display name and
 * inner image set here replace any values the base constructor assigned. The picture is the same
 * one used by the first vertical side-faces tab.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class LineVerticalSideFacesTab2 : MouseMoveChangeImageTabBase
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public LineVerticalSideFacesTab2() : base()
        {
            TAG = "LineVerticalSideFacesTab2";
            // The number is added outside the lookup, so "Detail Priority" yields "Detail Priority
            // 2" and only the prefix is localized.
            DisplayName = Ac.Mui.Localization.GetString("labelDetailPriority", "Detail Priority") + " 2";

            // This uses the same file name as the other vertical side-faces tabs, so it shows the
            // same picture.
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
