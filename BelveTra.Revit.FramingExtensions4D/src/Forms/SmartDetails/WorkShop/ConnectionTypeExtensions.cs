/*
 * Groups ConnectionType values into families with extension predicates and maps a host category to
 * its LT-join type. ConnectionEnumUtils pairs each type family with a matching direction family
 * when it validates a rule. The migrator and validator use the same predicates to recognise
 * LT-join and own-nested types.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    public static class ConnectionTypeExtensions
    {
        public static bool IsHorizontalOrVerticalIntersectionVirtualConnectionType(this ConnectionType enu)
        {
            return enu == ConnectionType.Horizontal || enu == ConnectionType.Vertical;
        }

        public static bool IsNonIntersectionConnectionType(this ConnectionType enu)
        {
            return enu == ConnectionType.HorizontalNoIntersection || enu == ConnectionType.VerticalNoIntersection;
        }

        /// <summary>
        /// VerticalParallelElementBelowAbove and TopAndBottomFaces are not vertical here;
        /// ConnectionEnumUtils handles both separately.
        /// </summary>
        public static bool IsVertical(this ConnectionType enu)
        {
            return enu == ConnectionType.Vertical ||
                   enu == ConnectionType.VerticalNoIntersection ||
                   enu == ConnectionType.VerticalOwnNestedConnections ||
                   enu == ConnectionType.VerticalConnections;
        }

        public static bool IsHorizontal(this ConnectionType enu)
        {
            // Covers the left/right types, FloorPerimeter and all four LT-join types, so
            // IsHorizontal alone does not tell LT joins apart; ConnectionEnumUtils checks
            // IsLtJoins before relying on it.
            return enu.IsLeftRigt() || enu == ConnectionType.FloorPerimeter || enu.IsLtJoins();
        }

        public static bool IsStartEnd(this ConnectionType enu)
        {
            return enu == ConnectionType.StartEndConnections;
        }

        public static bool IsValidConnection(this ConnectionType enu)
        {
            // Only the enum value whose underlying number is zero counts as invalid; every other
            // value, named or not, passes.
            return (uint)enu != 0;
        }

        public static bool IsOwnNestedConnection(this ConnectionType enu)
        {
            return enu == ConnectionType.VerticalOwnNestedConnections || enu == ConnectionType.HorizontalOwnNestedConnections;
        }

        public static bool IsConnection(this ConnectionType enu)
        {
            // Includes StartEndConnections, so IsConnectedByIntersectionPointBased is true for the
            // start/end type as well as for the vertical and horizontal ones.
            return enu == ConnectionType.VerticalConnections || enu == ConnectionType.HorizontalConnections || enu == ConnectionType.StartEndConnections;
        }

        public static bool IsConnectedByIntersectionPointBased(this ConnectionType enu)
        {
            return enu.IsOwnNestedConnection() || enu.IsConnection();
        }

        public static bool IsLtJoins(this ConnectionType enu)
        {
            return enu == ConnectionType.WallJoins
                || enu == ConnectionType.PartJoins
                || enu == ConnectionType.StrFramingJoins
                || enu == ConnectionType.StrColumnToStrFramingJoins;
        }

        public static bool IsFacesConnection(this ConnectionType enu)
        {
            return enu == ConnectionType.TopAndBottomFaces;
        }

        /// <summary>
        /// Returns the LT-join type for the four categories in the ConnectionEnumUtils table; for
        /// example, OST_StructuralColumns gives StrColumnToStrFramingJoins. Any other category
        /// gives null, which callers test with HasValue.
        /// </summary>
        public static ConnectionType? GetLtJoinFromCategory(this BuiltInCategory bic)
        {
            if (ConnectionEnumUtils.IsConfigurationOfCategoryIsAllowedToHaveEndConnections(bic))
            {
                if (bic == BuiltInCategory.OST_Walls)
                {
                    return ConnectionType.WallJoins;
                }

                if (bic == BuiltInCategory.OST_StructuralFraming)
                {
                    return ConnectionType.StrFramingJoins;
                }

                if (bic == BuiltInCategory.OST_StructuralColumns)
                {
                    return ConnectionType.StrColumnToStrFramingJoins;
                }

                if (bic == BuiltInCategory.OST_Parts)
                {
                    return ConnectionType.PartJoins;
                }
            }

            return null;
        }

        /// <summary>
        /// HorizontalRealIntersection counts as left/right and therefore horizontal, although
        /// IsConnectedByIntersectionPointBased does not include it.
        /// </summary>
        public static bool IsLeftRigt(this ConnectionType enu)
        {
            return enu == ConnectionType.Horizontal
                || enu == ConnectionType.HorizontalNoIntersection
                || enu == ConnectionType.HorizontalOwnNestedConnections
                || enu == ConnectionType.HorizontalConnections
                || enu == ConnectionType.HorizontalRealIntersection;
        }

        public static bool IsTopBottom(this ConnectionType enu)
        {
            return IsVertical(enu);
        }
    }
}
