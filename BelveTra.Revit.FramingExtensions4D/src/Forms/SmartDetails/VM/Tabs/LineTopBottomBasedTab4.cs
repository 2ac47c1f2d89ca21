using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;
using System.Runtime.InteropServices;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// Represents a tab for managing line-based top/bottom face details in the Smart Details interface.
    /// This tab is used to configure and display information related to top/bottom faces relative to a line in 2D views.
    /// </summary>
    public class LineTopBottomBasedTab4 : MouseMoveChangeImageTabBase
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
        /// Sets the tag, title and picture for the fourth line top/bottom face tab.
        /// </summary>
        public LineTopBottomBasedTab4()
        {
            // The tag is unique to this tab; a copy-paste here would give two tabs the same tag.
            TAG = "LineTopBottomBasedTab4";
            // The digit is appended after localization; the fallback gives "Detail Priority 4"
            // when the key is missing.
            DisplayName = (Localization.GetString("labelDetailPriority", "Detail Priority") + " 4");

            // Shares the line top/bottom image, and only the file name part is localized.
            TabInnerImage = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\SmartDetails\Resources\Images\Tabs\" +
            LocalizedFileNameProvider.GetLocalizedFileName("LineBasedTopBottomFacesTree_Tab1_2D_X.png");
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
