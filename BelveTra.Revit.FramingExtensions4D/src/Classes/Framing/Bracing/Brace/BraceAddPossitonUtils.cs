using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace
{
    /// <summary>
    /// Which sides a brace may be added to, as offered in the configuration window, and their captions.
    /// </summary>
    public static class BraceAddPossitonUtils
    {
        /// <summary>
        /// NONE is never offered; a pair on both sides of the centre only for brace groups.
        /// </summary>
        public static bool IsValidForUserInterface(BraceAddPossiton position, StudType studType)
        {
            return position != BraceAddPossiton.NONE && (position != BraceAddPossiton.ToCenterSided || studType == StudType.BracingGroupStud);
        }

        public static string GetCaption(BraceAddPossiton position, StudType studType)
        {
            return FramingLocalizationUtils.GetString("globalCaptionBraceAddPossiton" + position, position.ToString());
        }
    }
}
