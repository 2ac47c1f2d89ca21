using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// How a wall's framed layer meets its neighbours at both ends: the join found at each end
    /// (L, T or free) and the core start and end points that follow from it.
    /// </summary>
    public static class WallCoreConnectionUtilities
    {
        public static CoreConnectionInfo GetWallCoreStartEndPoint(this Wall wall, HostObjectProfileInLayer walls0Profile, TotalFrame frame = null,
            double width = 0, double offset = 0, bool validForLenghtenAnalyticalLines = false, bool applyOffsets = true)
        {
            return new CoreConnectionInfo(wall, walls0Profile, frame, width, offset, validForLenghtenAnalyticalLines, applyOffsets);
        }

        /// <summary>
        /// The join at one end of the wall. Of the walls the model joins at that end, the valid ones
        /// are analysed as WallConnectionUtilities does: walls that list each other at their ends
        /// form an L, a wall whose end touches the other's side forms a T; with none the end is free:
        /// an end-to-end join with the wall itself, so the core point is the wall's own end.
        /// </summary>
        public static WallJoinInfo GetWallJoinTypeExtendedRefactored(Document doc, Wall wall, HostObjectProfileInLayer walls0Profile, int wallEnd, double verticalStudB = 0)
        {
            var pretenders = new List<Wall>();
            foreach (Element e in wall.GetLocationCurve().get_ElementsAtJoin(wallEnd))
            {
                if (e is Wall other && other.Id != wall.Id && IsConnectionValidAgainstRules(wall, other, verticalStudB)) pretenders.Add(other);
            }

            if (pretenders.Any() && WallConnectionUtilities.ConnectingByEndsCallOnlyPrechecked(wall, pretenders, wallEnd,
                    out int wall0End, out int wall1End, out WallConnectionType wtc, out Wall connector, out Wall connectsTo, out Wall neighbour))
            {
                if (wtc == WallConnectionType.TT)
                {
                    return new WallJoinInfo(wall, neighbour, WallConnectionType.Wall_End_To_End, WallJoinType.L, WallJoinType.L, WallJoinType.L, wall0End, wall1End);
                }

                if (connector?.Id == wall.Id)
                {
                    return new WallJoinInfo(wall, neighbour, WallConnectionType.Wall_End_To_Surface, WallJoinType.T, WallJoinType.T, WallJoinType.F, wallEnd, wall1End);
                }
            }

            return new WallJoinInfo(wall, wall, WallConnectionType.Wall_End_To_End, WallJoinType.F, WallJoinType.F, WallJoinType.NotSet, wallEnd, wallEnd);
        }

        /// <summary>A wall is framed against another only when both stand over a common height.</summary>
        public static bool IsConnectionValidAgainstRules(Wall wall, Wall otherWall, double verticalStudB = 0)
        {
            return wall != null && otherWall != null && wall.Id != otherWall.Id && IsConnectedWallsHeightsValid(wall, otherWall);
        }

        /// <summary>The height ranges of the two walls overlap.</summary>
        public static bool IsConnectedWallsHeightsValid(Wall wall, Wall otherWall)
        {
            var bb0 = wall.get_BoundingBox(null);
            var bb1 = otherWall.get_BoundingBox(null);
            if (bb0 == null || bb1 == null) return false;
            return bb0.Min.Z < bb1.Max.Z && bb1.Min.Z < bb0.Max.Z;
        }

        /// <summary>The join at the wall end is an L: the found join is end to end.</summary>
        public static bool IsLTypeJoin(Document doc, Wall wall, Wall otherWall, int wallEnd, HostObjectProfileInLayer wall0Profile)
        {
            return WallConnectionUtilities.ConnectingByEndsCallOnlyPrechecked(wall, new List<Wall> { otherWall }, wallEnd,
                       out _, out _, out WallConnectionType wtc, out _, out _, out _)
                   && wtc == WallConnectionType.TT;
        }

        /// <summary>Where the wall's framed layer ends at the given end of the wall.</summary>
        public static XYZ IsWallEndIntersectableWithItself(Wall wall, int wallEnd, HostObjectProfileInLayer wall0Profile)
        {
            return wall0Profile.GetCurrentLayerCurve().GetEndPoint(wallEnd);
        }
    }
}
