/*
 * Builds the two end studs of a wall frame, left and right, as EndFrameSegment objects, and sets
 * their join types, end types and links to the top and bottom members. GetFrameHostSideSegments
 * picks one of two paths. When the frame's direct host is a Wall, it uses the wall core's start
 * and end points and their join data. Otherwise, such as for a Part, it uses the left and right
 * side curves of the host profile. Both paths cast vertical lines, intersect them with the host
 * profile to get each stud's bottom and top, and mark ends with no side curves as triangle ends.
 * Each path then calls FlipFsplitedJoinsIfNeeded, which the static overloads also expose for
 * frames already built.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.Parts;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds
{
    /// <summary>
    /// Reads all geometry, symbols and frame settings through one WallFramingManager and keeps no
    /// state of its own between calls.
    /// </summary>
    public class FrameEndsCalculator
    {
        /// <summary>
        /// The source of the profile, side curves, datum plane, frame vectors and default frame
        /// settings used by every method here.
        /// </summary>
        private readonly WallFramingManager _frameManager;

        public FrameEndsCalculator(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }
        /// <summary>
        /// Uses half the vertical stud width B as the fallback side offset, so a stud 0.15 wide
        /// gives 0.075. The short update takes the top/bottom connection helper straight from the
        /// frame, and the full update takes it from the frame manager.
        /// </summary>
        public List<EndFrameSegment> GetFrameHostSideSegments(bool isShortUpdate = false)
        {
            if (isShortUpdate)
            {
                return GetFrameHostSideSegments
                (
                    offset: _frameManager.FramingSymbols.VerticalStudSymbol.B / 2,
                    helper: ConnectsToTopBottomProfileHelper.GetFromFrame(_frameManager.Frame, 0),
                    framingSymbol: _frameManager.FramingSymbols.VerticalStudSymbol.Symbol,
                    defaultFrameInfo: _frameManager.Frame.GetDefaultFrameInfo().DefaultWallFrame
                );
            }
           return GetFrameHostSideSegments
           (
               offset: _frameManager.FramingSymbols.VerticalStudSymbol.B / 2,
               helper: ConnectsToTopBottomProfileHelper.GetFromNeededFrameManager(_frameManager, 0),
               framingSymbol: _frameManager.FramingSymbols.VerticalStudSymbol.Symbol,
               defaultFrameInfo: _frameManager.Frame.GetDefaultFrameInfo().DefaultWallFrame
           );
        }
        /// <summary>
        /// Returns a list of exactly two segments, the left end first and then the right. It is
        /// reached only through the other overload in this class, which supplies the offset,
        /// helper, symbol and defaults.
        /// </summary>
        public List<EndFrameSegment> GetFrameHostSideSegments(double offset, ConnectsToTopBottomProfileHelper helper,
                FamilySymbol framingSymbol,
                DefaultWallFrameInfo defaultFrameInfo)
        {
            // Bottom-to-top direction of the frame, used to order intersection points from bottom
            // to top.
            var upVector = _frameManager.FramesVectors.BottomToTop;
            List<EndFrameSegment> endFrames = new List<EndFrameSegment>();
            EndFrameSegment endLeft, endRight;
            // Profile curves on the left and right sides of the host; an empty side later marks
            // that end as a triangle end.
            var curveArrays = _frameManager.FrameHostProfileCurveModel.LeftSideCurves;
            var rightCurveArrays = _frameManager.FrameHostProfileCurveModel.RightSideCurves;

            var doc = _frameManager.FrameHost.Document;

            #region Triangle End Processing

            // Wall path: the stud positions come from the wall core ends, so join types and V-join
            // data can be read from the wall's connections.
            if (_frameManager.FrameHost.DirectFrameHost is Wall)
            {
                // Core start and end points, with the join info at each, computed for a stud as
                // wide as the framing symbol's B.
                var connectionStartEnd = WallCoreConnectionUtilities.GetWallCoreStartEndPoint(_frameManager.FrameHost.ParentHost as Wall, _frameManager.FrameHostProfile, _frameManager.Frame,
                    width: FramingBeamUtils.GetB(framingSymbol));
                CurveArray profileArray = _frameManager.FrameHostProfile.Profile;
                var startDirectionO = _frameManager.Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                var endDirectionO = _frameManager.Frame.CommonWallFrameInfo.EndToStartDirection.GetXYZ();
                IntersectManager intersectManager = new IntersectManager(profileArray, _frameManager.DatumPlane);

                XYZ start = connectionStartEnd.CoreStart;
                XYZ end = connectionStartEnd.CoreEnd;


                // The left stud line stands sideOffsetLeft along the start-to-end direction from
                // the core start, on the datum plane's layer surface, and runs vertically along
                // global Z.
                double sideOffsetLeft = GetSideFamilySymbolOffset(FrameSide.Left, offset);
                var offsetedPointLeft = _frameManager.DatumPlane.OffsetPointOnLayerSurface(start, startDirectionO, sideOffsetLeft);
                Line lineLeftSide = LineUtils.NewLineUnbound(offsetedPointLeft, XYZ.BasisZ);

                // Extends the line in the intersection by one unit beyond the side offset, so with
                // an offset of 0.075 it is lengthened by 1.075.
                var lengthenDist = sideOffsetLeft + 1;
                var pointsOfInterectionLeft = GetIntersections(intersectManager, lineLeftSide, upVector, doc, lengthenDist);
                // Fewer than two hits gives no bottom and top. Both points are then refetched from
                // the wall's own start and end, snapped to the nearest profile point, and the left
                // line is cast again.
                if (pointsOfInterectionLeft.Count < 2)
                {
                    start = TotalFrameUtils.GetStartPoint(_frameManager.FrameHost.ParentHost as Wall, _frameManager.DatumPlane);
                    end = TotalFrameUtils.GetEndPoint(_frameManager.FrameHost.ParentHost as Wall, _frameManager.DatumPlane);

                    start = ProfileUtilities.GetClosestPoint(profileArray, start, true);
                    end = ProfileUtilities.GetClosestPoint(profileArray, end, true);

                    offsetedPointLeft = _frameManager.DatumPlane.OffsetPointOnLayerSurface(start, startDirectionO, sideOffsetLeft);
                    lineLeftSide = LineUtils.NewLineUnbound(offsetedPointLeft, XYZ.BasisZ);

                    pointsOfInterectionLeft = GetIntersections(intersectManager, lineLeftSide, upVector, doc, lengthenDist);
                }

                // The right stud line mirrors the left one: it goes from the core end toward the
                // start by the right side offset.
                double sideOffsetRight = GetSideFamilySymbolOffset(FrameSide.Right, offset);
                var offsetedPointRight = _frameManager.DatumPlane.OffsetPointOnLayerSurface(end, endDirectionO, sideOffsetRight);
                Line lineRightSide = LineUtils.NewLineUnbound(offsetedPointRight, XYZ.BasisZ);

                var pointsOfInterectionRight = GetIntersections(intersectManager, lineRightSide, upVector, doc, lengthenDist);
                // Same fallback for the right side, except that only the end point is snapped to
                // the profile before the right line is recast.
                if (pointsOfInterectionRight.Count < 2)
                {
                    start = TotalFrameUtils.GetStartPoint(_frameManager.FrameHost.ParentHost as Wall, _frameManager.DatumPlane);
                    end = TotalFrameUtils.GetEndPoint(_frameManager.FrameHost.ParentHost as Wall, _frameManager.DatumPlane);

                    end = ProfileUtilities.GetClosestPoint(profileArray, end, true);

                    offsetedPointRight = _frameManager.DatumPlane.OffsetPointOnLayerSurface(end, endDirectionO, sideOffsetRight);
                    lineRightSide = LineUtils.NewLineUnbound(offsetedPointRight, XYZ.BasisZ);
                    pointsOfInterectionRight = GetIntersections(intersectManager, lineRightSide, upVector, doc, lengthenDist);
                }

                pointsOfInterectionLeft = pointsOfInterectionLeft.OrderBy(x => x.Z).ToList();
                pointsOfInterectionRight = pointsOfInterectionRight.OrderBy(x => x.Z).ToList();

                // The stud lines run through the stud centres in plan, half a stud in from the core
                // start and end, as the frame width and the side offsets count them. Sorting by Z
                // first makes First the bottom and Last the top.
                var startLine = LineUtils.NewLineBound(offsetedPointLeft.GetXYZWithZ(pointsOfInterectionLeft.First().Z), offsetedPointLeft.GetXYZWithZ(pointsOfInterectionLeft.Last().Z));
                var endLine = LineUtils.NewLineBound(offsetedPointRight.GetXYZWithZ(pointsOfInterectionRight.First().Z), offsetedPointRight.GetXYZWithZ(pointsOfInterectionRight.Last().Z));

                // When no bound line could be made and this side has no profile curves, a line of
                // minimal length is placed upward at the core point instead, so the segment still
                // has a curve.
                if (startLine == null && curveArrays.Count == 0)
                {
                    startLine = LineUtils.GetLineOfMinimalLength(doc, connectionStartEnd.CoreStart, _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop);
                }
                if (endLine == null && rightCurveArrays.Count == 0)
                {
                    endLine = LineUtils.GetLineOfMinimalLength(doc, connectionStartEnd.CoreEnd, _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop);
                }

                // Projects both lines onto the datum plane so the studs lie in the frame's layer,
                // whichever fallback produced them.
                startLine = _frameManager.DatumPlane.PushCurveOnPlane(startLine, false) as Line;
                endLine = _frameManager.DatumPlane.PushCurveOnPlane(endLine, false) as Line;


                // Join type, end type and V-join data come from the wall core's start info for the
                // left end and from its end info for the right.
                endLeft = new EndFrameSegment(curve: startLine,
                    endTypeToAssignToFramingFamily: 0,//0 => Wall End
                    sideOfScrew: FrameSide.Left,
                    endType: defaultFrameInfo.GetFrameEndType(connectionStartEnd.CoreStartInfo._wall0JoinType),
                    joinType: connectionStartEnd.CoreStartInfo._wall0JoinType,
                    vJoinData: connectionStartEnd.CoreStartInfo.GetVJoinData());
                endRight = new EndFrameSegment(curve: endLine,
                    endTypeToAssignToFramingFamily: 0,//0 => Wall End
                    sideOfScrew: FrameSide.Right,
                    endType: defaultFrameInfo.GetFrameEndType(connectionStartEnd.CoreEndInfo._wall0JoinType),
                    joinType: connectionStartEnd.CoreEndInfo._wall0JoinType,
                    vJoinData: connectionStartEnd.CoreEndInfo.GetVJoinData());

                // The top and bottom members are found by the highest and lowest intersection
                // points; these come from the Z-sorted lists.
                endLeft.TopUID = helper.GetConnectedTopSegmentUid(pointsOfInterectionLeft.Last());
                endLeft.BottomUID = helper.GetConnectedBottomSegmentUid(pointsOfInterectionLeft.First());

                endRight.TopUID = helper.GetConnectedTopSegmentUid(pointsOfInterectionRight.Last());
                endRight.BottomUID = helper.GetConnectedBottomSegmentUid(pointsOfInterectionRight.First());

                // The angle between the joining walls is copied onto each end segment.
                endLeft.AngleBetweenConnectingWalls = connectionStartEnd.CoreStartInfo.AngleBetweenWalls;
                endRight.AngleBetweenConnectingWalls = connectionStartEnd.CoreEndInfo.AngleBetweenWalls;

                var fr = _frameManager.Frame.GetDefaultFrameInfo();
                // The connection config must exist before the triangle-end step below, which
                // changes its custom connection.
                endLeft.InitConnectionConfig(fr.DefaultWallFrame); var fr1 = _frameManager.Frame.GetDefaultFrameInfo();
                endRight.InitConnectionConfig(fr1.DefaultWallFrame);

                endFrames.Add(endLeft); endFrames.Add(endRight);
            }
            #endregion
            else
            {
                // Non-wall path, such as a Part: the studs are the host profile's side curves
                // moved inward by the side offsets.
                double sideOffsetLeft = GetSideFamilySymbolOffset(FrameSide.Left, offset);
                double sideOffsetRight = GetSideFamilySymbolOffset(FrameSide.Right, offset);

                IntersectManager intersectManager = new IntersectManager(_frameManager.FrameHostProfile.Profile, _frameManager.DatumPlane);
                var leftDirectionInPlane = _frameManager.FramesVectors.LeftToRight;
                // A Part whose parent is a Wall can still use the parent wall's core joins; the
                // helper is built only in that case, with the symbol width B.
                bool isPartParentHostWallConnectionData = _frameManager.FrameHost.DirectFrameHost is Part && _frameManager.FrameHost.ParentHost is Wall;
                PartEndConnectionsFromHostHelper partEndConnectionHelper = null;
                if (isPartParentHostWallConnectionData)
                {
                    partEndConnectionHelper = new PartEndConnectionsFromHostHelper(_frameManager, FramingBeamUtils.GetB(framingSymbol));
                }

                Line offsetedLineLeftSide = null;
                var frameProfileCurves = _frameManager.FrameHostProfile.Profile.Cast<Curve>().ToList();
                // With side curves present, the first left curve is moved to the right by the left
                // offset. Without them, a vertical line goes through the profile point that comes
                // first when ordered along LeftToRight.
                if (curveArrays.Any())
                {
                    offsetedLineLeftSide = LineUtils.MoveLine(curveArrays.First() as Line, leftDirectionInPlane * sideOffsetLeft);

                    // If the left curve starts near the parent wall's core start and that end is a
                    // V join, the stud is placed at the core start instead of the moved curve. It
                    // gets a two-unit upward line that only supplies position and direction, since
                    // it is unbound later.
                    if (partEndConnectionHelper?.IsPointNearTheStart(curveArrays.First().GetEndPoint(0)) == true)
                    {
                        if (partEndConnectionHelper.PartsParentWallCoreConnectionInfoStart != null)
                        {
                            if (WallJoinTypeUtils.IsVJoin(partEndConnectionHelper.PartsParentWallCoreConnectionInfoStart.CoreStartInfo._wall0JoinType))
                            {
                                offsetedLineLeftSide = LineUtils.NewLineBound(partEndConnectionHelper.PartsParentWallCoreConnectionInfoStart.CoreStart, partEndConnectionHelper.PartsParentWallCoreConnectionInfoStart.CoreStart + _frameManager.FramesVectors.BottomToTop * 2d);
                            }
                        }
                    }
                }
                else
                {
                    offsetedLineLeftSide = LineUtils.NewLineUnbound(
                        frameProfileCurves.GetPointsOfCurves(false, false, false, false).OrderBy(x => x, new XYZ_ByDirectionComparer(_frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight)).FirstOrDefault(),
                        _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop);
                }

                // Reversed so the right curve moves leftward, into the profile, by the right
                // offset.
                leftDirectionInPlane = _frameManager.FramesVectors.LeftToRight.Negate();

                Line offsetedLineRightSide = null;
                if (rightCurveArrays.Any())
                {
                    // Mirrors the left side, using the parent wall's core end and its join info.
                    offsetedLineRightSide = LineUtils.MoveLine(rightCurveArrays.First() as Line, leftDirectionInPlane * sideOffsetRight);

                    if (partEndConnectionHelper?.IsPointNearTheEnd(rightCurveArrays.First().GetEndPoint(0)) == true)
                    {
                        if (partEndConnectionHelper.PartsParentWallCoreConnectionInfoEnd != null)
                        {
                            if (WallJoinTypeUtils.IsVJoin(partEndConnectionHelper.PartsParentWallCoreConnectionInfoEnd.CoreEndInfo._wall0JoinType))
                            {
                                offsetedLineRightSide = LineUtils.NewLineBound(partEndConnectionHelper.PartsParentWallCoreConnectionInfoEnd.CoreEnd, partEndConnectionHelper.PartsParentWallCoreConnectionInfoEnd.CoreEnd + _frameManager.FramesVectors.BottomToTop * 2d);
                            }
                        }
                    }
                }
                else
                {
                    offsetedLineRightSide = LineUtils.NewLineUnbound(
                        frameProfileCurves.GetPointsOfCurves(false, false, false, false).OrderBy(x => x, new XYZ_ByDirectionComparer(_frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate())).FirstOrDefault(),
                        _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop);
                }
                // Both lines become unbound so the profile intersection finds the full bottom and
                // top, whatever their original length.
                offsetedLineLeftSide.MakeUnbound();
                offsetedLineRightSide.MakeUnbound();

                // No lengthening distance is passed here, unlike the wall path.
                var pointsOfInterectionLeft = GetIntersections(intersectManager, offsetedLineLeftSide, upVector, doc);
                var pointsOfInterectionRight = GetIntersections(intersectManager, offsetedLineRightSide, upVector, doc);

                // Orders points from bottom to top, using the datum plane's bottom-to-top vector
                // when the frame vectors are missing.
                XYZ_ByDirectionComparer upComparer = new XYZ_ByDirectionComparer
                (this._frameManager.FramesVectors != null && this._frameManager.FramesVectors.BottomToTop != null ? this._frameManager.FramesVectors.BottomToTop : this._frameManager.DatumPlane.BottomToTop);
                pointsOfInterectionLeft.Sort(upComparer);
                pointsOfInterectionRight.Sort(upComparer);

                // Each stud line spans from the lowest to the highest intersection point on its
                // side.
                var startLine = LineUtils.NewLineBound(pointsOfInterectionLeft.FirstOrDefault(), pointsOfInterectionLeft.LastOrDefault());
                var endLine = LineUtils.NewLineBound(pointsOfInterectionRight.FirstOrDefault(), pointsOfInterectionRight.LastOrDefault());

                // Same minimal-line fallback as in the wall path, but starting from the first
                // intersection point.
                if (startLine == null && curveArrays.Count == 0)
                {
                    startLine = LineUtils.GetLineOfMinimalLength(doc, pointsOfInterectionLeft.First(), _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop);
                }
                if (endLine == null && rightCurveArrays.Count == 0)
                {
                    endLine = LineUtils.GetLineOfMinimalLength(doc, pointsOfInterectionRight.First(), _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop);
                }


                // Without wall core data, the left end gets join type FTS and the right end gets
                // F, with no V-join data.
                endLeft = new EndFrameSegment(curve: startLine,
                    endTypeToAssignToFramingFamily: 0,//0 => Wall End
                    sideOfScrew: FrameSide.Left,
                    endType: defaultFrameInfo.GetFrameEndType(WallJoinType.FTS),
                    joinType: WallJoinType.FTS,
                    vJoinData: null);
                endRight = new EndFrameSegment(curve: endLine,
                    endTypeToAssignToFramingFamily: 0,//0 => Wall End
                    sideOfScrew: FrameSide.Right,
                    endType: defaultFrameInfo.GetFrameEndType(WallJoinType.F),
                    joinType: WallJoinType.F,
                    vJoinData: null);

                endLeft.TopUID = helper.GetConnectedTopSegmentUid(pointsOfInterectionLeft.Last());
                endLeft.BottomUID = helper.GetConnectedBottomSegmentUid(pointsOfInterectionLeft.First());
                endRight.TopUID = helper.GetConnectedTopSegmentUid(pointsOfInterectionRight.Last());
                endRight.BottomUID = helper.GetConnectedBottomSegmentUid(pointsOfInterectionRight.First());

                // For a Part on a Wall, the helper may replace these default joins with the parent
                // wall's actual ones.
                if (isPartParentHostWallConnectionData)
                {
                    partEndConnectionHelper?.AssignFrameEndJoinsFromParentHost(endLeft, endRight, framingSymbol, defaultFrameInfo);
                }

                // Configs are set after any join reassignment, so they follow the final join
                // types.
                var fr2 = _frameManager.Frame.GetDefaultFrameInfo();
                endLeft.InitConnectionConfig(fr2.DefaultWallFrame);
                endRight.InitConnectionConfig(fr2.DefaultWallFrame);

                endFrames.Add(endLeft); endFrames.Add(endRight);
            }

            // A side with no profile curves is a triangle end. Its custom connection gets its beam
            // count cleared and the segment is flagged. Any exception here is ignored, so the
            // segments are still returned.
            try
            {
                if (curveArrays.Count == 0)
                {
                    endLeft.ConnectionConfig?.CustomConnection?.NullifyBeamCount();
                    endLeft.IsInTriangleEnd = true;
                }
                if (rightCurveArrays.Count == 0)
                {
                    endRight.ConnectionConfig?.CustomConnection?.NullifyBeamCount();
                    endRight.IsInTriangleEnd = true;
                }
            }
            catch { }
            // Runs on both paths after the connection configs are set, because it may replace
            // them.
            FlipFsplitedJoinsIfNeeded(_frameManager.FrameHost, defaultFrameInfo, this._frameManager.Frame, endLeft, endRight);
            return endFrames;
        }

        /// <summary>
        /// Delegates to FrameEndUtils, which gets the frame, profile and document; fallbackValue is
        /// the half-stud offset passed in by the caller.
        /// </summary>
        public double GetSideFamilySymbolOffset(FrameSide frameSide, double fallbackValue)
        {
            return FrameEndUtils.GetSideFamilySymbolOffset(frameSide, _frameManager.Frame, _frameManager.FrameHostProfile, _frameManager.FrameHost.Document, fallbackValue);
        }
        /// <summary>
        /// Applies the flip to a frame already built, reading its host, defaults and existing left
        /// and right end segments.
        /// </summary>
        public static void FlipFsplitedJoinsIfNeeded(TotalFrame frame, Document doc)
        {
            FlipFsplitedJoinsIfNeeded(
                frame.CommonWallFrameInfo.GetFrameHost(doc),
                frame.GetDefaultFrameInfo().DefaultWallFrame,
                frame,
                frame.GetLeftEndFrameSegment(),
                frame.GetRightEndFrameSegment());
        }
        /// <summary>
        /// Changes anything only when the parent host's ReverseStartEndConnections parameter is
        /// true; otherwise the segments are left exactly as they are.
        /// </summary>
        public static void FlipFsplitedJoinsIfNeeded(FramingHost frameHost, DefaultWallFrameInfo defaultFrameInfo, TotalFrame totalWallFrameExternal, EndFrameSegment leftEnd, EndFrameSegment rightEnd)
        {
            // Each end is handled on its own. An F-split join gets the opposite F-split join's
            // connection config and end type, while its JoinType stays as it was and is only
            // flagged as flipped.
            if (FramingParameterUtils.GetParameterValueAsBooleanNotNullable(frameHost.ParentHost, GLOBAL_PARAMETERS.ReverseStartEndConnections))
            {
                // The connection config comes from the total frame's defaults, but the end type
                // comes from the defaultFrameInfo argument.
                if (WallJoinTypeUtils.IsFSplittedJoin(leftEnd.JoinType))
                {
                    var opposite = WallJoinTypeUtils.GetOppositeFSplittedJoin(leftEnd.JoinType);
                    leftEnd.ConnectionConfig = EndFrameSegment.PickConnectionConfig(totalWallFrameExternal.GetDefaultFrameInfo().DefaultWallFrame, opposite);
                    leftEnd.EndType = defaultFrameInfo.GetFrameEndType(opposite);
                    leftEnd.IsFSplitedEndAndFlippedToOpposite = true;
                }
                else
                {
                    leftEnd.IsFSplitedEndAndFlippedToOpposite = false;
                }
                if (WallJoinTypeUtils.IsFSplittedJoin(rightEnd.JoinType))
                {
                    var opposite = WallJoinTypeUtils.GetOppositeFSplittedJoin(rightEnd.JoinType);
                    rightEnd.ConnectionConfig = EndFrameSegment.PickConnectionConfig(totalWallFrameExternal.GetDefaultFrameInfo().DefaultWallFrame, opposite);
                    rightEnd.EndType = defaultFrameInfo.GetFrameEndType(opposite);
                    rightEnd.IsFSplitedEndAndFlippedToOpposite = true;
                }
                else
                {
                    rightEnd.IsFSplitedEndAndFlippedToOpposite = false;
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the line is null, when nothing is hit, or when the
        /// intersection throws. The caller therefore checks the count, or falls back when no line
        /// can be built.
        /// </summary>
        private List<XYZ> GetIntersections(IntersectManager intersectManager, Line leftLine, XYZ sortDirection, Document doc, double lengthenDist = 0)
        {
            List<XYZ> totalPoints = new List<XYZ>();
            try
            {
                if (leftLine != null)
                {
                    // lengthenDist is passed to the intersection with the line; the wall path uses
                    // it and the non-wall path leaves it at zero.
                    var result = intersectManager.Intersect(leftLine, lengthenDist);
                    if (result != null && result.Count > 0)
                    {
                        XYZ_ByDirectionComparer comparer = new XYZ_ByDirectionComparer(sortDirection);
                        result.Sort(comparer);
                        // Points are sorted along sortDirection and then projected onto the datum
                        // plane, so every returned point lies in the frame's plane.
                        totalPoints = _frameManager.DatumPlane.PushPointsOnPlane(result);
                    }
                }
            }
            catch { }
            return totalPoints;
        }
    }
}
