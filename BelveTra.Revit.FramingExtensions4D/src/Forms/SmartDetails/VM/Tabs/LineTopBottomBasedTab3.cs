using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;
using System.Runtime.InteropServices;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// Represents a tab for managing line-based top/bottom face details in the Smart Details interface.
    /// This tab is used to configure and display information related to top/bottom faces relative to a line in 2D views.
    /// </summary>
    public class LineTopBottomBasedTab3 : MouseMoveChangeImageTabBase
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
        /// Sets the tag, title and picture for the third line top/bottom face tab.
        /// </summary>
        public LineTopBottomBasedTab3()
        {
            // A hand-written tag; it has to match the class name only where other code compares
            // it, and it must never be the same as another tab's tag.
            TAG = "LineTopBottomBasedTab3";
            // The priority digit goes outside the localized string, so "Detail Priority 3" keeps
            // the same number in every language.
            DisplayName = (Localization.GetString("labelDetailPriority", "Detail Priority") + " 3");

            // This is the same image as the other line top/bottom tabs, so the localized name is
            // resolved inside the shared resource folder.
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
