using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class ProfileTopOffsetCalculator
    {
        /// <summary>
        /// The frame's top offset as applied below the top profile segment, the same offset the
        /// top plate insert line is pushed by; 0 without a segment.
        /// </summary>
        public static double GetTopOffset(TotalFrame frame, ProfileSegment topSegment)
        {
            if (frame == null || topSegment == null) return 0;
            return WallFramingManager.GetTopPlateAppliedOffset(topSegment, frame.GetTopOffset(true), frame.IsTopRotateBySlope(topSegment));
        }
    }
}
