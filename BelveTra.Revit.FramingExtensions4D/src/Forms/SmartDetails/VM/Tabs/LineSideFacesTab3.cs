using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;
using System.Runtime.InteropServices;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// Represents a tab for managing line-based side face details in the Smart Details interface.
    /// This tab is used to configure and display information related to side faces relative to a line in 2D views.
    /// </summary>
    public class LineSideFacesTab3 : MouseMoveChangeImageTabBase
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
        /// Sets the tag, title and picture for the third line side face tab; the base class is
        /// expected to use these when the tab is shown.
        /// </summary>
        public LineSideFacesTab3()
        {
            // The tag is a fixed string set by hand, so it must stay unique across the tabs and
            // must not be derived from the class name.
            TAG = "LineSideFacesTab3";
            // The fallback text is used when no localized value is found, and the priority number
            // is appended after localization, so every language shows " 3".
            DisplayName = (Localization.GetString("labelDetailPriority", "Detail Priority") + " 3");

            // The pack URI points at an embedded resource of this assembly, and only the file name
            // is localized, so each language variant must sit in the same Tabs folder.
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
