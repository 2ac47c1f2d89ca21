/*
 * Defines four tab view-models for the point side faces detail, each derived from
 * MouseMoveChangeImageTabBase and configured only through its constructor. Every constructor
 * assigns TAG its own class name and sets TabInnerImage to one shared side-faces image, resolved
 * through the localized file name provider. Tabs 2 to 4 add a DisplayName built from the localized
 * detail-priority label and their index, which sets them apart in the tab strip.
 */
using System;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class PointSideFacesTab : MouseMoveChangeImageTabBase
    {
        /// <summary>
        /// Declares the gdi32 DeleteObject entry point for freeing a GDI object handle. A false
        /// result means the handle was invalid or could not be released.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// This first tab sets no DisplayName, unlike tabs 2 to 4.
        /// </summary>
        public PointSideFacesTab()
        {
            TAG = "PointSideFacesTab";
            // Combines the pack URI prefix for this assembly's Tabs image folder with the file
            // name that GetLocalizedFileName returns for the side-faces image.
            this.TabInnerImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\SmartDetails\\Resources\\Images\\Tabs\\" + Classes.Utils.LocalizedFileNameProvider.GetLocalizedFileName("PointSideFacesTree_Tab1_2D_X.png");           
        }
    }
    public class PointSideFacesTab2 : MouseMoveChangeImageTabBase
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        public PointSideFacesTab2()
        {
            TAG = "PointSideFacesTab2";
            // When the lookup yields "Detail Priority", this tab shows "Detail Priority 2". The
            // appended index is not part of the localized resource.
            DisplayName = Ac.Mui.Localization.GetString("labelDetailPriority", "Detail Priority") + " 2";
            this.TabInnerImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\SmartDetails\\Resources\\Images\\Tabs\\" + Classes.Utils.LocalizedFileNameProvider.GetLocalizedFileName("PointSideFacesTree_Tab1_2D_X.png");
        }
    }
    public class PointSideFacesTab3 : MouseMoveChangeImageTabBase
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        public PointSideFacesTab3()
        {
            TAG = "PointSideFacesTab3";
            DisplayName = Ac.Mui.Localization.GetString("labelDetailPriority", "Detail Priority") + " 3";
            this.TabInnerImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\SmartDetails\\Resources\\Images\\Tabs\\" + Classes.Utils.LocalizedFileNameProvider.GetLocalizedFileName("PointSideFacesTree_Tab1_2D_X.png");
        }
    }
    public class PointSideFacesTab4 : MouseMoveChangeImageTabBase
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        public PointSideFacesTab4()
        {
            TAG = "PointSideFacesTab4";
            DisplayName = Ac.Mui.Localization.GetString("labelDetailPriority", "Detail Priority") + " 4";
            // All four side-faces tabs request the same image name, so only the DisplayName suffix
            // distinguishes tabs 2 to 4.
            this.TabInnerImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\SmartDetails\\Resources\\Images\\Tabs\\" + Classes.Utils.LocalizedFileNameProvider.GetLocalizedFileName("PointSideFacesTree_Tab1_2D_X.png");
        }
    }
}
