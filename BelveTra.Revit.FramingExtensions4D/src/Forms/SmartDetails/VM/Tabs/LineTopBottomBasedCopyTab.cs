/*
 * Tab view model that sets its tag and points its inner image at a packed resource whose file name
 * is first passed through LocalizedFileNameProvider.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using Ac.Mui;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class LineTopBottomBasedCopyTab : MouseMoveChangeImageTabBase
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public LineTopBottomBasedCopyTab()
        {
            // Tag string that identifies this tab among the tree's tabs.
            TAG = "LineTopBottomBasedCopyTab";
            Bitmap image = null;
            // Pack URI into this assembly's embedded resources.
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
