/*
 * A one-time migration for plate types whose limits came from the old combined sloped/non-sloped
 * settings. It moves them to the separate sloped and non-sloped default blocks. Each static
 * Migrate checks a migrated flag in ToolsSettings, runs the per-type step for top stud, top cover,
 * bottom stud and bottom pad in that order, then sets the flag so later calls skip the work. For a
 * limited type, the block on the side that is not allowed has its beam count nullified, and the
 * type is marked as not symmetrical. Errors inside the per-type steps are caught, so one failing
 * type does not stop the others.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate
{
    public class SeparateSlopedNonSlopedPlatesMigrate
    {
        /// <summary>
        /// The blocks that get nullified; for a live frame this is the frame's DefaultFrameInfo.
        /// </summary>
        private readonly DefaultFrameInfo _frameConfiguration;
        /// <summary>
        /// Null when a stored configuration is migrated rather than a live frame; this decides how
        /// the plate limits are built.
        /// </summary>
        private readonly TotalFrame _frame;
        public SeparateSlopedNonSlopedPlatesMigrate(DefaultFrameInfo frameConfiguration, TotalFrame frame)
        {
            _frame = frame;
            _frameConfiguration = frameConfiguration;
        }


        /// <summary>
        /// Migrates a live frame; a null frame is ignored.
        /// </summary>
        public static void Migrate(TotalFrame frame)
        {
            if (frame != null)
            {
                if (!frame.CommonWallFrameInfo.ToolsSettings.ObsoleteSlopedNonSlopedPlateSettingsMigrated)
                {
                    SeparateSlopedNonSlopedPlatesMigrate migrator = new SeparateSlopedNonSlopedPlatesMigrate(frame.DefaultFrameInfo, frame);
                    migrator.Migrate(StudType.TopStud);
                    migrator.Migrate(StudType.TopCover);
                    migrator.Migrate(StudType.BottomStud);
                    migrator.Migrate(StudType.BottomPad);
                    // Set even if a plate type failed, since each type's errors are caught inside
                    // Migrate(StudType).
                    frame.CommonWallFrameInfo.ToolsSettings.ObsoleteSlopedNonSlopedPlateSettingsMigrated = true;
                }
            }
        }

        /// <summary>
        /// Migrates a stored configuration, reading and writing the flag on its DefaultWallFrame
        /// tool settings.
        /// </summary>
        public static void Migrate(FrameConfigurationInfo frameConfiguration)
        {
            if (frameConfiguration != null)
            {
                if (!frameConfiguration.DefaultWallFrame.ToolsSettings.ObsoleteSlopedNonSlopedPlateSettingsMigrated)
                {
                    // No frame is passed, so the limits come from the configuration's own tool
                    // settings.
                    SeparateSlopedNonSlopedPlatesMigrate migrator = new SeparateSlopedNonSlopedPlatesMigrate(frameConfiguration, null);
                    migrator.Migrate(StudType.TopStud);
                    migrator.Migrate(StudType.TopCover);
                    migrator.Migrate(StudType.BottomStud);
                    migrator.Migrate(StudType.BottomPad);
                    frameConfiguration.DefaultWallFrame.ToolsSettings.ObsoleteSlopedNonSlopedPlateSettingsMigrated = true;
                }
            }
        }
        /// <summary>
        /// Handles one plate type; any exception, including one from building the limits, is caught
        /// and the type is left unchanged.
        /// </summary>
        public void Migrate(StudType plateType)
        {
            try
            {
                HorizontalVerticalPlateLimits hvPlateLimits;

                if (_frame != null)
                {
                    hvPlateLimits = HorizontalVerticalPlateLimits.Create(_frame, plateType);
                }
                else
                {
                    hvPlateLimits = HorizontalVerticalPlateLimits.Create(_frameConfiguration?.DefaultWallFrame.ToolsSettings, plateType, null);
                }



                // Only limits that come from the old settings lead to a change. Sloped-only is
                // tested first, so if both flags are set only the non-sloped block is cleared.
                if (hvPlateLimits.IsLimitedByObsoleteSlopedNonSlopedSettings())
                {
                    if (hvPlateLimits.AllowOnlyOnSloped) NullifyNonSloped(plateType);
                    else if (hvPlateLimits.AllowOnlyOnHorizontal) NullifySloped(plateType);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Clears the sloped block for the type; a missing block or inner Block is skipped by the
        /// null checks.
        /// </summary>
        private void NullifySloped(StudType plateType)
        {
            try
            {
                var block = PlateSegmentSeparateBlock.GetDefaultBlock(_frameConfiguration, plateType, true);
                block?.Block?.NullifyBeamCount();
                // Runs even when no block was found, so the type is marked as not symmetrical in
                // every case.
                PlatesDifferentBlocksHelper.SetPlatesSymmetrical(_frameConfiguration, plateType, false);

            }
            catch
            {

            }
        }

        /// <summary>
        /// Clears the non-sloped block for the type, the mirror of NullifySloped.
        /// </summary>
        private void NullifyNonSloped(StudType plateType)
        {

            try
            {
                var block = PlateSegmentSeparateBlock.GetDefaultBlock(_frameConfiguration, plateType, false);

                block?.Block?.NullifyBeamCount();
                PlatesDifferentBlocksHelper.SetPlatesSymmetrical(_frameConfiguration, plateType, false);
            }
            catch
            {

            }
        }
    }
}
