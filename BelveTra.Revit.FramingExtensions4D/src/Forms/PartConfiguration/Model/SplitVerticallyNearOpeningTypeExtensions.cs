/*
 * Classifies SplitVerticalyNearOpeningType values: which of them require a split, and which of
 * those also need a nearest stud or king element.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    public static class SplitVerticallyNearOpeningTypeExtensions
    {
        /// <summary>
        /// OnOpeningSide, OnNearestStud and OnNearestKing return true; any other value returns
        /// false.
        /// </summary>
        public static bool IsSplitRequired(this SplitVerticalyNearOpeningType enu)
        {
            return enu == SplitVerticalyNearOpeningType.OnOpeningSide || enu == SplitVerticalyNearOpeningType.OnNearestStud || enu == SplitVerticalyNearOpeningType.OnNearestKing;
        }

        /// <summary>
        /// A subset of IsSplitRequired. OnOpeningSide requires a split but no nearest element, so
        /// it returns false here.
        /// </summary>
        public static bool IsNearestElementRequired(this SplitVerticalyNearOpeningType enu)
        {
            return enu == SplitVerticalyNearOpeningType.OnNearestStud || enu == SplitVerticalyNearOpeningType.OnNearestKing;
        }
    }
}
