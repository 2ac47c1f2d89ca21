/*
 * Decides how the two end segments of a frame built on a Part should join, using the core
 * connection info of the wall or walls the Part comes from. The constructor picks the start and
 * end parent walls along the frame's left-to-right direction, gets core connection info for each
 * and caches the main parent wall's width. AssignFrameEndJoinsFromParentHost relies on that cached
 * state: an end close enough to the matching core point takes the wall core's join, and any other
 * end falls back to join detection on the Part. Exceptions are swallowed throughout, so whatever
 * was assigned before a failure stays.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.Parts;

public class PartEndConnectionsFromHostHelper
{
    private readonly WallFramingManager _frameManager;

    /// <summary>
    /// Stays 0 when the parent host is not a Wall, because the cast yields null and the thrown
    /// exception is caught; the proximity threshold is then 0.
    /// </summary>
    private readonly double _wallWidth;

    public readonly CoreConnectionInfo PartsParentWallCoreConnectionInfoStart;
    public readonly CoreConnectionInfo PartsParentWallCoreConnectionInfoEnd;

    public PartEndConnectionsFromHostHelper
        (WallFramingManager frameManager, double verticalStudB)
    {
        _frameManager = frameManager;
        GetPartStartEndWalls(out var partStartWall, out var partEndWall);

        PartsParentWallCoreConnectionInfoStart = PartsParentWallCoreConnectionInfoEnd =
            WallCoreConnectionUtilities.GetWallCoreStartEndPoint
                (partStartWall, _frameManager.FrameHostProfile, _frameManager.Frame, verticalStudB, 0.1, false, true);

        // When start and end resolve to the same wall, the start info is reused instead of being
        // computed a second time.
        if (partStartWall.Id == partEndWall.Id)
            PartsParentWallCoreConnectionInfoEnd = PartsParentWallCoreConnectionInfoStart;
        else
            PartsParentWallCoreConnectionInfoEnd =
                WallCoreConnectionUtilities.GetWallCoreStartEndPoint
                    (partEndWall, _frameManager.FrameHostProfile, _frameManager.Frame, verticalStudB, 0.1, false, true);

        try
        {
            _wallWidth = (_frameManager.FrameHost.ParentHost as Wall)!.Width;
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// returns more to the left and more to the right wall
    /// </summary>
    private void GetPartStartEndWalls(out Wall partStartWall, out Wall partEndWall)
    {
        // Both default to the main parent wall, and stay so when there are no merged hosts or the
        // lookup throws.
        partStartWall = partEndWall = _frameManager.FrameHost.ParentHost as Wall;

        try
        {
            var midWalls = _frameManager.FrameHost.GetMergedParentHostsWithoutMain()
                .Cast<Wall>().ToList();

            if (midWalls.Any())
            {
                // The main wall is added so it takes part in the ordering alongside the merged
                // walls.
                midWalls.Add(_frameManager.FrameHost.ParentHost as Wall);

                // This query is lazy, so each OrderBy below recomputes every midpoint.
                var coll = midWalls
                    .Select(x => new
                        { Wall = x, MidPoint = CurveUtils.GetMiddlePointOfCurve(x.GetLocationCurveCurve()) });

                // Walls are ranked by curve midpoint with XYZ_ByDirectionComparer along
                // Fv.LeftToRight; the first becomes the start wall and the last becomes the end
                // wall.
                partStartWall = coll
                    .OrderBy(x => x.MidPoint, new XYZ_ByDirectionComparer(_frameManager.FrameHost.Fv.LeftToRight))
                    .FirstOrDefault()?.Wall;

                partEndWall = coll
                    .OrderBy(x => x.MidPoint, new XYZ_ByDirectionComparer(_frameManager.FrameHost.Fv.LeftToRight))
                    .LastOrDefault()?.Wall;
            }
        }
        catch
        {
            // ignored
        }
    }

    public void AssignFrameEndJoinsFromParentHost
    (
        EndFrameSegment leftEnd,
        EndFrameSegment rightEnd,
        FamilySymbol framingSymbol,
        DefaultWallFrameInfo defaultFrameInfo
    )
    {
        try
        {
            var isDefinedJoinTypeForLeftEnd = false;
            var isDefinedJoinTypeForRightEnd = false;

            // Both ends are tested using their profile curve's start point, the left one against
            // the core start and the right one against the core end.
            if (IsPointNearTheStart(leftEnd.ProfileCurve.GetStartPoint()))
            {
                leftEnd.EndType = defaultFrameInfo.GetFrameEndType
                    (PartsParentWallCoreConnectionInfoStart.CoreStartInfo._wall0JoinType);

                leftEnd.JoinType = PartsParentWallCoreConnectionInfoStart.CoreStartInfo._wall0JoinType;

                leftEnd.VJoinData = PartsParentWallCoreConnectionInfoStart.CoreStartInfo
                    .GetVJoinData();

                isDefinedJoinTypeForLeftEnd = true;
            }

            if (IsPointNearTheEnd(rightEnd.ProfileCurve.GetStartPoint()))
            {
                rightEnd.EndType = defaultFrameInfo.GetFrameEndType
                    (PartsParentWallCoreConnectionInfoEnd.CoreEndInfo._wall0JoinType);

                rightEnd.JoinType = PartsParentWallCoreConnectionInfoEnd.CoreEndInfo._wall0JoinType;

                rightEnd.VJoinData = PartsParentWallCoreConnectionInfoEnd.CoreEndInfo
                    .GetVJoinData();

                isDefinedJoinTypeForRightEnd = true;
            }

            // Angles are copied from the core info whether or not the end was near its core point.
            leftEnd.AngleBetweenConnectingWalls = PartsParentWallCoreConnectionInfoStart.CoreStartInfo.AngleBetweenWalls;
            rightEnd.AngleBetweenConnectingWalls = PartsParentWallCoreConnectionInfoEnd.CoreEndInfo.AngleBetweenWalls;

            // Part-level detection runs only when at least one end is still undecided.
            if (isDefinedJoinTypeForLeftEnd && isDefinedJoinTypeForRightEnd) return;

            var wallJoins = new PartEndConnectionsDetection(
                _frameManager.FrameHost.DirectFrameHost as Part, _frameManager).GetJoinTypes();

            // A detected type of WallJoinType.ALL leaves that end unchanged.
            if (!isDefinedJoinTypeForLeftEnd && wallJoins.StartJoinType != WallJoinType.ALL)
            {
                leftEnd.EndType = FrameEndType._CustomJoin;
                leftEnd.JoinType = wallJoins.StartJoinType;
            }

            if (!isDefinedJoinTypeForRightEnd && wallJoins.EndJoinType != WallJoinType.ALL)
            {
                rightEnd.EndType = FrameEndType._CustomJoin;
                rightEnd.JoinType = wallJoins.EndJoinType;
            }
        }
        catch
        {
            // ignored
        }
    }

    public bool IsPointNearTheStart(XYZ point)
    {
        try
        {
            // The threshold is 1.5 wall widths: for a width of 0.5 it is 0.75, so a distance of
            // 0.6 counts as near and 0.9 does not.
            return point.GetDistance
                (PartsParentWallCoreConnectionInfoStart.CoreStart, _frameManager.FramesVectors.LeftToRight, 0d) <
                   _wallWidth * 1.5;
        }
        catch
        {
            // Any exception here counts as not near, which sends this end to Part-level detection.
            return false;
        }
    }

    public bool IsPointNearTheEnd(XYZ point)
    {
        try
        {
            // Same rule as IsPointNearTheStart, but measured against the core end point of the end
            // wall.
            return point.GetDistance(PartsParentWallCoreConnectionInfoEnd.CoreEnd,
                _frameManager.FramesVectors.LeftToRight, 0d) < _wallWidth * 1.5;
        }
        catch
        {
            return false;
        }
    }
}
