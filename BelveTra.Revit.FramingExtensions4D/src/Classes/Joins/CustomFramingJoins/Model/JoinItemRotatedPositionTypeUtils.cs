/*
 * Extension methods that sort JoinItemRotatedPositionType values into overlapping groups for
 * placement and drawing. A value can fall into several groups at once: OutsideNearConnectedWall
 * counts as near the connected wall and as internal-outside for drawing, and
 * OppositeSideOfConnectedWall counts as external-outside for drawing. The IsAnyway... groups
 * follow a different split, adding the center variants and leaving out the connected-wall
 * positions.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    public static class JoinItemRotatedPositionTypeUtils
    {
        public static bool IsPositionNearConnectedWall(this JoinItemRotatedPositionType position)
        {
            // Both automatic modes count as sitting next to the connected wall, along with the
            // explicit outside-near position.
            return position == JoinItemRotatedPositionType.Automatic
                || position == JoinItemRotatedPositionType.AutomaticDepthByJoining
                || position == JoinItemRotatedPositionType.OutsideNearConnectedWall;
        }

        public static bool IsPositionOppositeSideOfConnectedWall(this JoinItemRotatedPositionType position)
        {
            return position == JoinItemRotatedPositionType.OppositeSideOfConnectedWall;
        }
        /// <summary>
        /// For drawing, the position outside near the connected wall is handled like
        /// InternalOutside.
        /// </summary>
        public static bool IsInternalOutsideForDrawReasons(this JoinItemRotatedPositionType position)
        {
            return position == JoinItemRotatedPositionType.InternalOutside
                || position == JoinItemRotatedPositionType.OutsideNearConnectedWall;
        }

        /// <summary>
        /// For drawing, the position opposite the connected wall is handled like ExternalOutside.
        /// </summary>
        public static bool IsExternalOutsideForDrawReasons(this JoinItemRotatedPositionType position)
        {
            return position == JoinItemRotatedPositionType.ExternalOutside
                || position == JoinItemRotatedPositionType.OppositeSideOfConnectedWall;
        }

        /// <summary>
        /// Accepts eight values; CenterExternal and CenterInternal are among those that return
        /// false.
        /// </summary>
        public static bool IsRotatedPositionAllowedForJoinToPrevious(this JoinItemRotatedPositionType position)
        {
            return position == JoinItemRotatedPositionType.External
                || position == JoinItemRotatedPositionType.ExternalOutside
                || position == JoinItemRotatedPositionType.Internal
                || position == JoinItemRotatedPositionType.InternalOutside
                || position == JoinItemRotatedPositionType.Automatic
                || position == JoinItemRotatedPositionType.AutomaticDepthByJoining
                || position == JoinItemRotatedPositionType.OppositeSideOfConnectedWall
                || position == JoinItemRotatedPositionType.OutsideNearConnectedWall;
        }

        /// <summary>
        /// Includes CenterExternal but not OppositeSideOfConnectedWall, unlike
        /// IsExternalOutsideForDrawReasons.
        /// </summary>
        public static bool IsAnywayExternal(this JoinItemRotatedPositionType position)
        {
            return position == JoinItemRotatedPositionType.External
                   || position == JoinItemRotatedPositionType.ExternalOutside
                   || position == JoinItemRotatedPositionType.CenterExternal;
        }
        /// <summary>
        /// Includes CenterInternal but not OutsideNearConnectedWall, unlike
        /// IsInternalOutsideForDrawReasons.
        /// </summary>
        public static bool IsAnywayInternal(this JoinItemRotatedPositionType position)
        {
            return position == JoinItemRotatedPositionType.Internal
                   || position == JoinItemRotatedPositionType.InternalOutside
                   || position == JoinItemRotatedPositionType.CenterInternal;
        }

    }
}
