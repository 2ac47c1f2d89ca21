using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class ProfileTopOffsetCalculator
    {
        /// <summary>
        /// From the top profile segment down to the underside of its top plates: the frame's top
        /// offset as applied below the segment (the offset the top plate insert line is pushed by)
        /// and the height of the segment's top plate joint, as the studs end under it; 0 without a
        /// segment.
        /// </summary>
        public static double GetTopOffset(TotalFrame frame, ProfileSegment topSegment)
        {
            if (frame == null || topSegment == null) return 0;
            return WallFramingManager.GetTopPlateAppliedOffset(topSegment, frame.GetTopOffset(true), frame.IsTopRotateBySlope(topSegment))
                + Framing.Update.TopBottomPlates.CreateUpdate.TopProfileInsertLineCalculator.GetBlockHeight(frame, GLOBAL_SETTINGS.DocumentStatic, topSegment);
        }
    }
}
