using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// Brings a frame's current bottom profile model in line with the one its host now needs.
    /// </summary>
    public static class BottomProfileModelUtils
    {
        /// <summary>
        /// The whole bottom is rebuilt when a side now needs another number of segments.
        /// </summary>
        public static bool RecreateAllBottom(BottomProfileModel current, BottomProfileModel needed)
        {
            return (current?.LeftSegmentGroup?.Segments?.Count ?? 0) != (needed?.LeftSegmentGroup?.Segments?.Count ?? 0) ||
                   (current?.RightSegmentGroup?.Segments?.Count ?? 0) != (needed?.RightSegmentGroup?.Segments?.Count ?? 0);
        }

        /// <summary>
        /// The current model takes the needed profile nodes when nodes may change or the bottom is
        /// rebuilt; its segments are synced with the needed ones afterwards (PlateSegmentSyncWithNeeded).
        /// </summary>
        public static void UpdateBottomProfileFromNeeded(BottomProfileModel current, BottomProfileModel needed, bool canChangeProfileNodes, bool recreateAll)
        {
            if (current == null || needed == null)
            {
                return;
            }
            if (canChangeProfileNodes || recreateAll)
            {
                current.ProfileNodes = needed.ProfileNodes;
            }
        }

        /// <summary>
        /// The segments of the model keep no inner offset of their own: plates are laid on their
        /// insert lines (BottomProfileInsertLineCalculator) with the frame's offsets when placed.
        /// </summary>
        public static void UpdateTopBottomInnerOffset(BottomProfileModel model, WallFramingManager frameManager, XYZ leftToRight)
        {
        }
    }
}
