using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class ProfileTopOffsetCalculator
    {
        /// <summary>
        /// From the top profile segment down to the centre line of its last connectable top plate:
        /// the frame's top offset as applied below the segment (the offset the top plate insert
        /// line is pushed by) and the height of the segment's top plate joint, less half that
        /// plate's flange (the stud's Top Flange, which the family cuts back by half), as the studs
        /// end there; 0 without a segment.
        /// </summary>
        public static double GetTopOffset(TotalFrame frame, ProfileSegment topSegment)
        {
            if (frame == null || topSegment == null) return 0;
            return WallFramingManager.GetTopPlateAppliedOffset(topSegment, frame.GetTopOffset(true), frame.IsTopRotateBySlope(topSegment))
                + Framing.Update.TopBottomPlates.CreateUpdate.TopProfileInsertLineCalculator.GetBlockHeight(frame, GLOBAL_SETTINGS.DocumentStatic, topSegment)
                - frame.GetLastConnectableElementFlangeTopPlate(topSegment, GLOBAL_SETTINGS.DocumentStatic) / 2;
        }
    }
}
