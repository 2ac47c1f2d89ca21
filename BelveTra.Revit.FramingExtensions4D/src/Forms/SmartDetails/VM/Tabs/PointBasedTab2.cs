using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;
using System.Runtime.InteropServices;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// Represents a tab for managing point-based top/bottom face details in the Smart Details interface.
    /// This tab is used to configure and display information related to top/bottom faces relative to a point in 2D views.
    /// </summary>
    public class PointBasedTab2 : MouseMoveChangeImageTabBase
    {
        #region P/Invoke
        /// <summary>
        /// Deletes a GDI object (such as a bitmap) from the system.
        /// </summary>
        /// <param name="hObject">Handle to the GDI object to be deleted.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(System.IntPtr hObject);
        #endregion

        /// <summary>
        /// Sets the tag, title and picture for the second point top/bottom face tab.
        /// </summary>
        public PointBasedTab2()
        {
            // The tag must stay unique among all the tabs, because these classes differ mainly in
            // their tag and title.
            TAG = "PointBasedTab2";
            // The priority number is added after the localized label, giving "Detail Priority 2"
            // with the fallback.
            DisplayName = (Localization.GetString("labelDetailPriority", "Detail Priority") + " 2");

            // All point top/bottom tabs share this image, resolved through the localized file name
            // provider.
            TabInnerImage = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\SmartDetails\Resources\Images\Tabs\" +
            LocalizedFileNameProvider.GetLocalizedFileName("PointTopBottomFacesTree_Tab1_2D_X.png");
        }

        /// <summary>
        /// Refreshes the tab images; this tab keeps its image unchanged.
        /// </summary>
        /// <param name="settings">The current smart details configuration.</param>
        public void RefreshTabImages(SmartDetailsConfiguration settings)
        {
        }
    }
}
