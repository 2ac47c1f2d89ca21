/*
 * Defines four tab view-models for the point end faces detail, all built on
 * MouseMoveChangeImageTabBase and differing only in what their constructors assign. Each
 * constructor sets TAG to its own class name. The second to fourth also set DisplayName to the
 * localized detail-priority label followed by their number. All four point TabInnerImage at the
 * same image inside this assembly's resources.
 */
using System;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class PointEndFacesTab : MouseMoveChangeImageTabBase
    {
        /// <summary>
        /// Binds the gdi32 DeleteObject function, which releases a GDI object by handle and returns
        /// false when the handle is not valid.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Unlike the numbered tabs below, this constructor leaves DisplayName unassigned.
        /// </summary>
        public PointEndFacesTab()
        {
            TAG = "PointEndFacesTab";
            // The pack URI addresses a resource compiled into this assembly. The image name goes
            // through GetLocalizedFileName first, and its result is appended after the Tabs folder
            // path.
            this.TabInnerImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\SmartDetails\\Resources\\Images\\Tabs\\" + Classes.Utils.LocalizedFileNameProvider.GetLocalizedFileName("PointEndFacesTree_Tab1_2D_X.png");           
        }
    }
    public class PointEndFacesTab2 : MouseMoveChangeImageTabBase
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        public PointEndFacesTab2()
        {
            TAG = "PointEndFacesTab2";
            // If the lookup returns "Detail Priority", the label reads "Detail Priority 2". The
            // number is appended outside the localized string, so it stays a plain digit in every
            // language.
            DisplayName= Ac.Mui.Localization.GetString("labelDetailPriority","Detail Priority") + " 2";
            this.TabInnerImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\SmartDetails\\Resources\\Images\\Tabs\\" + Classes.Utils.LocalizedFileNameProvider.GetLocalizedFileName("PointEndFacesTree_Tab1_2D_X.png");
        }
    }
    public class PointEndFacesTab3 : MouseMoveChangeImageTabBase
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        public PointEndFacesTab3()
        {
            TAG = "PointEndFacesTab3";
            DisplayName = Ac.Mui.Localization.GetString("labelDetailPriority", "Detail Priority") + " 3";
            this.TabInnerImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\SmartDetails\\Resources\\Images\\Tabs\\" + Classes.Utils.LocalizedFileNameProvider.GetLocalizedFileName("PointEndFacesTree_Tab1_2D_X.png");
        }
    }
    public class PointEndFacesTab4 : MouseMoveChangeImageTabBase
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        public PointEndFacesTab4()
        {
            TAG = "PointEndFacesTab4";
            DisplayName = Ac.Mui.Localization.GetString("labelDetailPriority", "Detail Priority") + " 4";
            // The image string is identical across all four tabs, so the tabs differ visibly only
            // by DisplayName.
            this.TabInnerImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\SmartDetails\\Resources\\Images\\Tabs\\" + Classes.Utils.LocalizedFileNameProvider.GetLocalizedFileName("PointEndFacesTree_Tab1_2D_X.png");
        }
    }
}
