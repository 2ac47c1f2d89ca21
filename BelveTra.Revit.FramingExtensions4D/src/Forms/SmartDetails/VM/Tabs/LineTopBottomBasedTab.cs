using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System.Runtime.InteropServices;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// Represents a tab for managing line-based top/bottom face details in the Smart Details interface.
    /// This tab is used to configure and display information related to top/bottom faces relative to a line in 2D views.
    /// </summary>
    public class LineTopBottomBasedTab : MouseMoveChangeImageTabBase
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
        /// Sets the tag and the picture for the first line top/bottom face tab; DisplayName is left
        /// at whatever the base class gives.
        /// </summary>
        public LineTopBottomBasedTab()
        {
            // The tag is set by hand; keep it different from the numbered line top/bottom tabs,
            // which add a digit to it.
            TAG = "LineTopBottomBasedTab";

            // Uses the top/bottom image, not the side face image; only the file name passes
            // through localization, and the folder part of the URI is fixed.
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
