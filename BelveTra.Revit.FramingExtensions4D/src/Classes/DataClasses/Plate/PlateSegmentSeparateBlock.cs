/*
 * Finds the PlateSettings block that applies to a plate segment of a frame. GetSegmentPlateSetting
 * first looks for a block stored on the segment under a fixed key. If none is stored, it falls
 * back to the frame's DefaultFrameInfo and picks the sloped or non-sloped block for the plate
 * type. A segment is sloped when its curve direction is not parallel, in either sense, to the
 * frame's left-to-right vector. The default lookup returns null for a null configuration or an
 * unhandled plate type.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate
{
    public static class PlateSegmentSeparateBlock
    {
        /// <summary>
        /// Key under which a per-segment block is stored in the segment's serialized settings.
        /// </summary>
        private static string PlateSegmentInstanceBlock = "PlateSegmentInstanceBlock";

        public static PlateSettings GetSegmentPlateSetting(this ProfileSegment segment, TotalFrame frame, StudType plateType)
        {
            if (segment != null)
            {
                // A stored block wins over any default, whatever the segment's slope.
                if (segment.GetSerializedSetting(PlateSegmentInstanceBlock, out PlateSettings block)) return block;

                return GetDefaultBlock(frame, plateType, IsSloped(segment, frame));
            }

            // Without a segment there is no direction to test, so the non-sloped default is used.
            return GetDefaultBlock(frame, plateType);

        }

        private static bool IsSloped(ProfileSegment segment, TotalFrame frame)
        {
            XYZ segmentV = segment?.ProfileCurve?.GetVector();

            // Parallel in either direction counts as horizontal, so a curve running right to left
            // is still non-sloped.
            if (segmentV != null) return !(VectorUtils.IsVectorsEqualAnySide(segmentV, frame?.CommonWallFrameInfo?.FrameV?.LeftToRight));

            // A segment without a curve or vector is treated as non-sloped.
            return false;
        }

        #region Plate Blocks

        private static PlateSettings GetDefaultBlock(TotalFrame frame, StudType plateType) => GetDefaultBlock(frame, plateType, false);

        private static PlateSettings GetDefaultBlock(TotalFrame frame, StudType plateType, bool isSloped) => GetDefaultBlock(frame?.DefaultFrameInfo, plateType, isSloped);

        public static PlateSettings GetDefaultBlock(DefaultFrameInfo frameConfiguration, StudType plateType, bool isSloped)
        {
            switch (plateType)
            {
                case StudType.BottomStud:
                    if (isSloped) return frameConfiguration?.SlopedBottomPlateSettings;
                    return frameConfiguration?.BottomPlateSettings;

                case StudType.TopStud:
                    if (isSloped) return frameConfiguration?.SlopedTopPlateSettings;
                    return frameConfiguration?.TopPlateSettings;

                case StudType.TopCover:

                    if (isSloped) return frameConfiguration?.SlopedTopCoverSettings;
                    return frameConfiguration?.TopCoverSettings;

                case StudType.BottomPad:
                    if (isSloped) return frameConfiguration?.SlopedBottomPadSettings;
                    return frameConfiguration?.BottomPadSettings;

                // Any other stud type falls through to null.
                default:
                    break;
            }

            return null;
        }

        #endregion



        #region Block access by plate type

        /// <summary>
        /// Returns the non-sloped default for the stud type; no slope test is made here.
        /// </summary>
        public static PlateSettings GetTopPlateRotateBySlope(TotalFrame frame, StudType studType)
        {
            return GetDefaultBlock(frame, studType);
        }
        #endregion
    }
}
