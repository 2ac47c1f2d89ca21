/*
 * Matches location values to rule kinds and groups them by axis. IsLocationAllowed tests the
 * rule's height, end and side predicates in that order and accepts only the three locations of the
 * first matching group, so a rule matching several predicates is judged by the earliest. The
 * extension methods classify a Location as double-sided or by its axis pair, each returning false
 * for values not listed.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    public static class LocationEnumUtils
    {
        public static bool IsLocationAllowed(Location locationEnum, SDRule rule)
        {
            // Example: for a rule passing a height check, Location.Left falls through this switch
            // and returns false, even if the rule would also pass the side checks.
            if (rule.IsHeightPointRule() ||
                rule.IsHeightLineRule() ||
                rule.IsHeightLineRuleCopy())
            {
                switch (locationEnum)
                {
                    case Location.Bottom:
                    case Location.Top:
                    case Location.TopAndBottom:
                        return true;
                }
            }
            else if (rule.IsEndPointRule() ||
                rule.IsEndLineRule())
            {
                switch (locationEnum)
                {
                    case Location.End:
                    case Location.Start:
                    case Location.StartAndEnd:
                        return true;
                }
            }
            else if (rule.IsSidePointRule() ||
                rule.IsSideLineRule())
            {
                switch (locationEnum)
                {
                    case Location.Left:
                    case Location.Right:
                    case Location.LeftAndRight:
                        return true;
                }
            }
            // Reached for rules matching no group, and for values outside the matched group's
            // list.
            return false;
        }
        /// <summary>
        /// True only for the three combined values, so single sides such as Left return false.
        /// </summary>
        public static bool IsDoubleSidedLocation(this Location enu)
        {
            switch (enu)
            {
                case Location.LeftAndRight:
                case Location.TopAndBottom:
                case Location.StartAndEnd:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Unlike IsDoubleSidedLocation, single sides count here too: Left, Right or both.
        /// </summary>
        public static bool IsLeftRightFull(this Location enu)
        {
            switch (enu)
            {
                case Location.LeftAndRight:
                case Location.Left:
                case Location.Right:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsTopBottomFull(this Location enu)
        {
            switch (enu)
            {
                case Location.TopAndBottom:
                case Location.Top:
                case Location.Bottom:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsStartEndFull(this Location enu)
        {
            switch (enu)
            {
                case Location.StartAndEnd:
                case Location.Start:
                case Location.End:
                    return true;
                default:
                    return false;
            }
        }
    }
}
