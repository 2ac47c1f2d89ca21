/*
 * Maps a FrameHostStructuralFilter value to a localized caption through FramingLocalizationUtils,
 * using one resource key per value.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    public static class FrameHostStructuralFilterUtils
    {
        /// <summary>
        /// Values other than the three checked return a fixed untranslated placeholder instead of
        /// throwing.
        /// </summary>
        public static string GetCaption(FrameHostStructuralFilter enu) =>
            enu == FrameHostStructuralFilter.Always ? FramingLocalizationUtils.GetString("globalCaptionAlways", "") :
            enu == FrameHostStructuralFilter.Structural ? FramingLocalizationUtils.GetString("globalCaptionStructural", "") :
            enu == FrameHostStructuralFilter.NonStructutral ? FramingLocalizationUtils.GetString("globalCaptionNonStructural", "") :
            "-- No Translation --";
    }
}
