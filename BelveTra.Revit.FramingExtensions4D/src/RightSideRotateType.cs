/*
 * Choices for rotating the right side. Each member carries a localization key with a default
 * caption used when it is displayed.
 */
using BelveTra.Revit.WPFStyles.Attributes;

namespace BelveTra.Revit.FramingExtensions4D;

public enum RightSideRotateType
{
    [LocalizationKey("globalCaptionNone", "None", "")]
    None = 0,

    [LocalizationKey("globalCaptionRotate", "Rotate", "")]
    Rotate = 1,

    [LocalizationKey("globalCaptionFlip", "Flip", "")]
    Flip = 2,

    [LocalizationKey("globalCaptionDoNotRotate", "Do Not Rotate", "")]
    DoNotRotate = 3
}
