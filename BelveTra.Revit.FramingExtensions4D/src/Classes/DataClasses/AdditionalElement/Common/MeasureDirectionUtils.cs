/*
 * Maps a measure direction to a yes-or-no test for frame-end measuring and to a localized caption,
 * where each caption key has an English fallback.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common
{
    public static class MeasureDirectionUtils
    {
        /// <summary>
        /// True when the element is measured from the frame's start or end rather than from a
        /// selected or inserted point.
        /// </summary>
        public static bool IsFromStartOrEnd(MeasureDirection measureDirection)
        {
            // FromSelected and FromSelectedExternal both give false.
            return measureDirection == MeasureDirection.FromStart || measureDirection == MeasureDirection.FromEnd;
        }

        public static string GetCaption(MeasureDirection measureDirection)
        {
            // Every value not named here gets the inserted-point caption, and that includes any
            // direction added to the enum later until it gets its own case.
            switch (measureDirection)
            {
                case MeasureDirection.FromStart: return FramingLocalizationUtils.GetString("globalCaptionFromStart", "From start");
                case MeasureDirection.FromEnd: return FramingLocalizationUtils.GetString("globalCaptionFromEnd", "From end");
                case MeasureDirection.FromSelected: return FramingLocalizationUtils.GetString("globalCaptionFromSelected", "From selected");
                case MeasureDirection.FromSelectedExternal: return FramingLocalizationUtils.GetString("globalCaptionFromSelectedExternal", "From selected external");
                default: return FramingLocalizationUtils.GetString("globalCaptionFromInsertedPoint", "From inserted point");
            }
        }
    }
}
