/*
 * Sorts SpacingType values into two groups: IsFromStart is true for four modes and IsFromEnd for
 * two, and any mode in neither group gets false from both checks.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
    public static class SpacingTypeExtensions
    {
        public static bool IsFromStart(this SpacingType enu)
        {
            return enu == SpacingType.Start
                || enu == SpacingType.ElementInCenter
                || enu == SpacingType.SpacingInCenter
                || enu == SpacingType.FirstCentered;
        }

        public static bool IsFromEnd(this SpacingType enu)
        {
            return enu == SpacingType.End
                 || enu == SpacingType.LastCentered;
        }
    }
}
