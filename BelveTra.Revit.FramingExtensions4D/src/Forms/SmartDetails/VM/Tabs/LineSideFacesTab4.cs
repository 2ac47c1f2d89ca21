using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;
using System.Runtime.InteropServices;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// Represents a tab for managing line-based side face details in the Smart Details interface.
    /// This tab is used to configure and display information related to side faces relative to a line in 2D views.
    /// </summary>
    public class LineSideFacesTab4 : MouseMoveChangeImageTabBase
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
        /// Sets the tag, title and picture for the fourth line side face tab; it uses the same
        /// picture as tab 3.
        /// </summary>
        public LineSideFacesTab4()
        {
            // The tag must differ from the other tabs' tags, because it is the only value here
            // that tells this tab apart from tab 3.
            TAG = "LineSideFacesTab4";
            // The priority number is added after the localized label, so translations never carry
            // the digit; this gives "Detail Priority 4" with the fallback text.
            DisplayName = (Localization.GetString("labelDetailPriority", "Detail Priority") + " 4");

            // The same base image name as tab 3, so the two tabs look the same unless the
            // localized file name provider maps them differently.
            TabInnerImage = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\SmartDetails\Resources\Images\Tabs\" +
            LocalizedFileNameProvider.GetLocalizedFileName("LineBasedSideFacesTree_Tab1_2D_X.png");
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
