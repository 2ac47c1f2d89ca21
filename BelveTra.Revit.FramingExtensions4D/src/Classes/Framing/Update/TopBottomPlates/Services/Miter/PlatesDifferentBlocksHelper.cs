/*
 * Decides, per plate type, whether a frame's sloped and level plate layouts are configured as
 * symmetrical, and reads or writes that flag on the default frame configuration. The TotalFrame
 * overload passes its DefaultFrameInfo, or null, on to the configuration overload. When layouts
 * are not symmetrical, the segment checks look up that segment's own plate setting block and ask
 * its definition whether it holds zero beams or is non-center.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter
{
    public static class PlatesDifferentBlocksHelper
    {
        /// <summary>
        /// Only applies when sloped and level layouts differ; a null segment or a symmetrical
        /// setting gives false.
        /// </summary>
        public static bool IsSegmentWithUnSymmetricEmptyBlock(TotalFrame frame,
            ProfileSegment plateSegment, StudType plateType)
        {
            // A null frame is not a problem here, because the symmetry test reads it through a
            // null-conditional and returns false.
            if (!IsPlatesSymmetrical(frame, plateType) && plateSegment != null) 
            {
                // True only when the segment's own block definition reports a total beam count of
                // zero.
                return PlateSegmentSeparateBlock.GetSegmentPlateSetting(plateSegment, frame, plateType)
                        .Block.Definition.GetTotalBeamCount() == 0;
            }
            return false;
        }

        /// <summary>
        /// Same gate as IsSegmentWithUnSymmetricEmptyBlock: symmetrical layouts or a null segment
        /// give false, and otherwise the segment's block definition decides.
        /// </summary>
        public static bool IsSegmentNonCenter(TotalFrame frame,
            ProfileSegment plateSegment, StudType plateType)
        {
            if (!IsPlatesSymmetrical(frame, plateType) && plateSegment != null)
            {
                return PlateSegmentSeparateBlock.GetSegmentPlateSetting(plateSegment, frame, plateType)
                        .Block.Definition.IsNonCenter();
            }
            return false;
        }

        /// <summary>
        /// Extension form; a null frame yields a null configuration and so returns false.
        /// </summary>
        public static bool IsPlatesSymmetrical(this TotalFrame frame, StudType plateType)
        {
            return IsPlatesSymmetrical(frame?.DefaultFrameInfo, plateType);
        }

        /// <summary>
        /// A null configuration or an unlisted plate type counts as not symmetrical. Bottom pads
        /// share the bottom plate flag, so setting one changes the other.
        /// </summary>
        public static bool IsPlatesSymmetrical(DefaultFrameInfo frameConfiguration, StudType plateType)
        {
            if (frameConfiguration != null)
            {
                switch (plateType)
                {
                    case StudType.TopStud:
                        return frameConfiguration.SlopedAndNonSlopedTopPlateAreSymmetrical;
                    case StudType.BottomStud:
                        return frameConfiguration.SlopedAndNonSlopedBottomPlateAreSymmetrical;
                    case StudType.TopCover:
                        // Top covers keep a flag of their own, unlike bottom pads.
                        return frameConfiguration.SlopedAndNonSlopedTopCoversAreSymmetrical;
                    case StudType.BottomPad:
                        return frameConfiguration.SlopedAndNonSlopedBottomPlateAreSymmetrical;
                }
            }
            // Reached both for a null configuration and for any plate type without a case above.
            return false;
        }

        /// <summary>
        /// Unlisted plate types and a null configuration are ignored without error.
        /// </summary>
        public static void SetPlatesSymmetrical(DefaultFrameInfo frameConfiguration,
            StudType plateType, bool value)
        {
            if (frameConfiguration != null)
            {
                switch (plateType)
                {
                    case StudType.TopStud:
                        // Each case writes only the flag that the matching case in
                        // IsPlatesSymmetrical reads, so a later read returns this value.
                        frameConfiguration.SlopedAndNonSlopedTopPlateAreSymmetrical = value;
                        break;
                    case StudType.BottomStud:
                        frameConfiguration.SlopedAndNonSlopedBottomPlateAreSymmetrical = value;
                        break;
                    case StudType.TopCover:
                        frameConfiguration.SlopedAndNonSlopedTopCoversAreSymmetrical = value;
                        break;
                    case StudType.BottomPad:
                        frameConfiguration.SlopedAndNonSlopedBottomPlateAreSymmetrical = value;
                        break;
                }
            }
        }
    }
}
