/*
 * Gathers the string keys under which split settings are stored and looked up, so writers and
 * readers share one spelling.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// Keys of the settings kept on splits and split members.
    /// </summary>
    public static class SettingsConstants
    {
        /// <summary>
        /// Each value equals its constant's name, so nameof of a constant gives the same key. A
        /// value changed here no longer matches a setting stored under the old string.
        /// </summary>
        public const string AutoPlateSplitWithFreeDistanceSplitPoint = "AutoPlateSplitWithFreeDistanceSplitPoint";
        public const string IndexOfNoggingsInNoggingManager = "IndexOfNoggingsInNoggingManager";
        public const string NoggingNumber = "NoggingNumber";
        public const string PlateNumber = "PlateNumber";
        public const string PlateRowNumber = "PlateRowNumber";
        public const string SettingsFromTJoinInstance = "SettingsFromTJoinInstance";
        public const string SplitBottom = "SplitBottom";
        public const string SplitFromFrameEndSettings = "SplitFromFrameEndSettings";
        public const string SplitIsFromLeftWallEnd = "SplitIsFromLeftWallEnd";
        public const string SplitReasonIsAutoPlateSplit = "SplitReasonIsAutoPlateSplit";
        public const string SplitReasonIsAutoPlateSplitWithFreeDistance = "SplitReasonIsAutoPlateSplitWithFreeDistance";
        public const string SplitReasonIsTJoinWithGap = "SplitReasonIsTJoinWithGap";
        public const string SplitTop = "SplitTop";
        /// <summary>
        /// The strings of SplitingStudUID and TJoinnerUID are the keys themselves, spelling
        /// included.
        /// </summary>
        public const string SplitingStudUID = "SplitingStudUID";
        public const string TJoinnerUID = "TJoinnerUID";
    }
}
