using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects
{
    /// <summary>
    /// Helpers for OffsetFromType: captions, and the open/closed face values that only steel
    /// (C-shaped) members have.
    /// </summary>
    public static class OffsetFromTypeUtils
    {
        /// <summary>
        /// FromClosedFace and FromOpenFace are resolved to left or right per member, from the
        /// direction of the member's closed face.
        /// </summary>
        public static bool IsOpenClosedFace(OffsetFromType offsetFrom)
        {
            return offsetFrom == OffsetFromType.FromClosedFace
                   || offsetFrom == OffsetFromType.FromOpenFace;
        }

        public static bool IsFlange(OffsetFromType offsetFrom)
        {
            return offsetFrom == OffsetFromType.FromExternalFlange
                   || offsetFrom == OffsetFromType.FromInternalFlange;
        }

        /// <summary>
        /// Open and closed faces exist only on steel members; every other value is valid for both
        /// tools.
        /// </summary>
        public static bool IsValid(OffsetFromType offsetFrom)
        {
            if (IsOpenClosedFace(offsetFrom))
            {
                return GLOBAL_STATE.IsSteelTool();
            }
            return true;
        }

        /// <summary>
        /// Outside the steel tool, an open/closed face offset stored in the settings is replaced
        /// by the side it maps to when the closed face points along the frame direction:
        /// FromClosedFace becomes FromRight and FromOpenFace becomes FromLeft.
        /// </summary>
        public static void FixOpenClosed(VerticalHolesInfo settings)
        {
            try
            {
                if (settings == null || IsValid(settings.OffsetFrom))
                {
                    return;
                }
                settings.OffsetFrom = settings.OffsetFrom == OffsetFromType.FromClosedFace
                    ? OffsetFromType.FromRight
                    : OffsetFromType.FromLeft;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Localized caption. On a DetailsOnStud, left and right read as the stud's left and right
        /// sides.
        /// </summary>
        public static string GetCaption(this OffsetFromType offsetFrom, StudType studType)
        {
            switch (offsetFrom)
            {
                case OffsetFromType.FromLeft:
                    return studType == StudType.DetailsOnStud
                        ? FramingLocalizationUtils.GetString("globalCaptionDetailsOnStudLeft", "Left")
                        : FramingLocalizationUtils.GetString("globalCaptionFromLeft", "From left");
                case OffsetFromType.FromRight:
                    return studType == StudType.DetailsOnStud
                        ? FramingLocalizationUtils.GetString("globalCaptionDetailsOnStudRight", "Right")
                        : FramingLocalizationUtils.GetString("globalCaptionFromRight", "From right");
                case OffsetFromType.FromCenter:
                    return FramingLocalizationUtils.GetString("globalCaptionFromCenter", "From center");
                case OffsetFromType.FromLeftAndRight:
                    return FramingLocalizationUtils.GetString("globalCaptionFromLeftAndRight", "From left and right");
                case OffsetFromType.FromFrameLeft:
                    return FramingLocalizationUtils.GetString("globalCaptionFromFrameLeft", "From frame left");
                case OffsetFromType.FromFrameRight:
                    return FramingLocalizationUtils.GetString("globalCaptionFromFrameRight", "From frame right");
                case OffsetFromType.FromExternalFlange:
                    return FramingLocalizationUtils.GetString("globalCaptionFromExternalFlange", "From external flange");
                case OffsetFromType.FromInternalFlange:
                    return FramingLocalizationUtils.GetString("globalCaptionFromInternalFlange", "From internal flange");
                case OffsetFromType.FromClosedFace:
                    return FramingLocalizationUtils.GetString("globalCaptionFromClosedFace", "From closed face");
                case OffsetFromType.FromOpenFace:
                    return FramingLocalizationUtils.GetString("globalCaptionFromOpenFace", "From open face");
                default:
                    return offsetFrom.ToString();
            }
        }
    }
}
