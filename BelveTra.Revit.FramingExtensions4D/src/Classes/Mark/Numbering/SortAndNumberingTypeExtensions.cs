/*
 * Sorts the numbering options into framing-related and connection-related groups and flags the
 * obsolete ones. Connection-related is defined as whatever is not framing-related. Any value
 * missing from the framing list below therefore counts as a connection option.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
    using BelveTra.Revit.Extentions;

    public static class SortAndNumberingTypeExtensions
    {
        public static bool IsStrFramingRelated(this SortAndNumberingType enu)
        {
            switch (enu)
            {
                case SortAndNumberingType.SortStrFramingById:
                case SortAndNumberingType.SortStrFramingByWallMark:
                case SortAndNumberingType.SortStrFramingByAssemblyName:
                case SortAndNumberingType.WritePossitionForCncMark:
                case SortAndNumberingType.SortStructuralFramingFromStartToEnd:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsStrConnectionsRelated(this SortAndNumberingType enu)
        {
            return !enu.IsStrFramingRelated();
        }

        /// <summary>
        /// Three of these values are also in the framing set. SortStrConnectionsByMark is the only
        /// connection option flagged here.
        /// </summary>
        public static bool IsObsoleteWillBeRemovedInNextVersions(this SortAndNumberingType enu)
        {
            switch (enu)
            {
                case SortAndNumberingType.SortStrFramingById:
                case SortAndNumberingType.SortStrFramingByWallMark:
                case SortAndNumberingType.SortStrFramingByAssemblyName:
                case SortAndNumberingType.SortStrConnectionsByMark:
                    return true;
                default:
                    return false;
            }
        }
    }
}
