using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;
using System.Runtime.InteropServices;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// Represents a tab for managing line-based top/bottom face details in the Smart Details interface.
    /// This tab is used to configure and display information related to top/bottom faces relative to a line in 2D views.
    /// </summary>
    public class LineTopBottomBasedTab2 : MouseMoveChangeImageTabBase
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
        /// Sets the tag, title and picture for the second line top/bottom face tab.
        /// </summary>
        public LineTopBottomBasedTab2()
        {
            // The tag must stay unique among the tabs, since tabs 2 to 4 are otherwise alike apart
            // from the number in their title.
            TAG = "LineTopBottomBasedTab2";
            // The digit is added after localization, so with the fallback text the title reads
            // "Detail Priority 2".
            DisplayName = (Localization.GetString("labelDetailPriority", "Detail Priority") + " 2");

            // All line top/bottom tabs share this one image; a per-priority picture needs its own
            // file name here.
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
