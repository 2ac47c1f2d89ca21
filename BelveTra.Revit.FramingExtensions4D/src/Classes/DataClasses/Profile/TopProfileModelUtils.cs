using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// The top counterpart of BottomProfileModelUtils.
    /// </summary>
    public static class TopProfileModelUtils
    {
        /// <summary>
        /// As for the bottom: the segments keep no inner offset of their own, plates are laid on
        /// their insert lines with the frame's offsets when placed, so the model is left as it is.
        /// </summary>
        public static void UpdateTopBottomInnerOffset(TopProfileModel model, WallFramingManager frameManager, XYZ leftToRight)
        {
        }
    }
}
