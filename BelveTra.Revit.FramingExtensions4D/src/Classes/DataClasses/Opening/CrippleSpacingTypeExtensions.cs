using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    public static class CrippleSpacingTypeExtensions
    {
        /// <summary>
        /// Caption of a cripple spacing type for the rule combo box (the localized "from start" /
        /// "from end" / "center" captions also used for measure directions and nogging measuring).
        /// </summary>
        public static string GetCaption(this CrippleSpacingType spacingType)
        {
            switch (spacingType)
            {
                case CrippleSpacingType.Centered: return FramingLocalizationUtils.GetString("globalCaptionCenter", "Center");
                case CrippleSpacingType.OffsetFromStart: return FramingLocalizationUtils.GetString("globalCaptionOffsetFromStart", "Offset from start");
                case CrippleSpacingType.FromStart: return FramingLocalizationUtils.GetString("globalCaptionFromStart", "From start");
                case CrippleSpacingType.FromEnd: return FramingLocalizationUtils.GetString("globalCaptionFromEnd", "From end");
                default: return spacingType.ToString();
            }
        }
    }
}
