/*
 * Base for ridge updaters. It caches the frame manager's document, frame, frame vectors, level,
 * host, current layer width and opening boxes. GetInsertCurve picks a segment's top or bottom
 * plate insert line, decides through GetNeededEndPontForProfileNode which end of that line the
 * node lies at, and ends the ridge line on the plate through EndOnPlate. Get pairs a corner
 * ridge's non-vertical segment with the plate segment two places away in the plate list.
 * RotateRidge hands a node's two neighbouring segments to BeamRotator. The end-point, corner and
 * rotation helpers catch all exceptions and return a default result.
 */
using Autodesk.Revit.DB;

using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;

using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    public class RidgeUpdaterBase
    {
        protected readonly WallFramingManager _frameManager;
        protected readonly Document _doc;
        protected readonly double _currentLayerWidth;
        protected readonly FrameVectorBase _fv;
        protected readonly TotalFrame _frame;
        protected readonly Level _frameLevel;
        protected readonly FramingHost _frameHost;
        protected readonly List<OrientedXYZBox> din;

        #region Constructors

        public RidgeUpdaterBase(WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes)
        {
            _frameManager = frameManager;
            din = openingBoxes;

            _doc = _frameManager.FrameHost.Document;
            // The layer width and the other cached values are read from frameManager once, here in
            // the constructor.
            _currentLayerWidth = frameManager.Frame.GetCurrentLayerWidth();
            _fv = frameManager.FrameHost.Fv;
            _frame = _frameManager.Frame;
            _frameLevel = _frameManager.FrameHostLevel;
            _frameHost = _frameManager.FrameHost;
        }

        #endregion Constructors

        protected Curve GetTopSegmentCurve(ProfileSegment topSegment1)
        {
            // A fresh calculator is built on each call. The insert line is placed at the last
            // connectable beam center.
            var topInsertCurveCalculator = new TopProfileInsertLineCalculator(_frameManager, 0);
            var topSegment1InsertCurve = topInsertCurveCalculator.GetTopInsertCurve(topSegment1, PlateInsertLineType.LastConnectableBeamCenter);

            return topSegment1InsertCurve;
        }

        /// <summary>
        /// The line of a ridge stud: the ridge's line run up to (at a top node) or down to (at a
        /// bottom node) the plate segment's insert line. onLeftOrRight tells which end of the
        /// segment the node is at (endIndex when given).
        /// </summary>
        protected Line GetInsertCurve(Ridge ridge, ProfileNode profileNode, ProfileSegment segment, XYZ cutDirection, out int onLeftOrRight, int? endIndex = null)
        {
            // Any node that is not a BottomProfileNode takes the top path. A node of another type
            // is then cast to null, and GetNeededEndPontForProfileNode returns its fallback 1.
            bool isTop = !(profileNode is BottomProfileNode);
            Curve plateCurve = isTop ? GetTopSegmentCurve(segment) : GetBottomSegmentCurve(segment);
            // An explicit endIndex skips the end search entirely. The plate curve is still
            // computed, because the ridge line is fitted to it below.
            onLeftOrRight = endIndex ?? (isTop
                ? GetNeededEndPontForProfileNode(profileNode as TopProfileNode, plateCurve)
                : GetNeededEndPontForProfileNode(profileNode as BottomProfileNode, plateCurve));

            Line ridgeLine = ridge.ProfileCurve.GetLine();
            return isTop ? FixTopRidgeCurveWhenPushedToSide(ridgeLine, plateCurve, ridge) : FixBottomRidgeCurveWhenPushedToSide(ridgeLine, plateCurve, ridge);
        }

        /// <summary>
        /// A stud moved sideways under a sloped plate gets its top on the plate line again; the
        /// line is kept when it does not reach the plate.
        /// </summary>
        protected Line FixTopRidgeCurveWhenPushedToSide(Line insertLine, Curve plateCurve, Ridge ridge)
        {
            return EndOnPlate(insertLine, plateCurve, true);
        }

        /// <summary>
        /// A stud moved sideways over a sloped plate gets its bottom on the plate line again; the
        /// line is kept when it does not reach the plate.
        /// </summary>
        protected Line FixBottomRidgeCurveWhenPushedToSide(Line insertLine, Curve plateCurve, Ridge ridge)
        {
            return EndOnPlate(insertLine, plateCurve, false);
        }

        /// <summary>
        /// Keeps one end of the stud line and moves the other onto the plate along BottomToTop. For
        /// a top stud the lower end is kept and the upper end goes to the plate; for a bottom stud
        /// it is the reverse.
        /// </summary>
        private Line EndOnPlate(Line insertLine, Curve plateCurve, bool top)
        {
            if (insertLine == null || plateCurve == null)
                return insertLine;

            XYZ up = _fv.BottomToTop;
            XYZ low = insertLine.GetEndPoint(0), high = insertLine.GetEndPoint(1);
            // The ends are ordered along BottomToTop so that low is the lower end whatever way the
            // line was drawn.
            if ((high - low).DotProduct(up) < 0)
            {
                XYZ tmp = low; low = high; high = tmp;
            }

            // A straight plate is made unbounded, so the vertical still meets it when the stud
            // stands past the plate's ends. Other curve types are intersected as given.
            Curve plate = plateCurve is Line plateLine ? CurveUtils.MakeUnbound(plateLine) : plateCurve;
            // The vertical runs through the end that is kept. A null intersection, such as when
            // the vertical misses a curved plate, returns the line unchanged.
            XYZ onPlate = IntersectionUtils.GetCurvesIntersectionPoint(LineUtils.NewLineUnbound(top ? low : high, up), plate);
            if (onPlate == null)
                return insertLine;

            // The new end must lie strictly beyond the kept end along BottomToTop. For example, a
            // top stud from height 0 to 8 with the plate met at 9 becomes 0 to 9. If the plate is
            // met at -1 instead, the line stays unchanged.
            return top
                ? ((onPlate - low).DotProduct(up) > 0 ? LineUtils.NewLineBound(low, onPlate) : insertLine)
                : ((high - onPlate).DotProduct(up) > 0 ? LineUtils.NewLineBound(onPlate, high) : insertLine);
        }

        protected static int GetPlateSubNumber(int mostTop)
        {
            return mostTop;
        }

        protected Curve GetBottomSegmentCurve(ProfileSegment topSegment1)
        {
            var insertCurveCalculator = new BottomProfileInsertLineCalculator(_frameManager, 0);
            // Bottom counterpart of GetTopSegmentCurve, also placed at the last connectable beam
            // center.
            var segmentInsertCurve = insertCurveCalculator.GetBottomSegmentInsertCurve2(topSegment1, PlateInsertLineType.LastConnectableBeamCenter);

            return segmentInsertCurve;
        }

        /// <summary>
        /// Returns 0 or 1, the end of lcTopSegment at which the top node lies. With both
        /// neighbouring segments found, it uses the closest pair of their endpoints as the shared
        /// corner. With one neighbour, the result depends on whether that segment is vertical. A
        /// null node, a missing neighbour pair with neither found, or a failure gives 1.
        /// </summary>
        public int GetNeededEndPontForProfileNode(TopProfileNode node, Curve lcTopSegment)
        {
            try
            {
                if (node != null)
                {
                    TopProfileSegment leftSegment = _frame.SearchTopProfileSegment(node.LeftSegmentUID);
                    TopProfileSegment rightSegment = _frame.SearchTopProfileSegment(node.RightSegmentUID);
                    if (leftSegment != null && rightSegment != null)
                    {
                        XYZ A = leftSegment.ProfileCurve.GetStartPoint();
                        XYZ Ae = leftSegment.ProfileCurve.GetEndPoint();
                        XYZ B = rightSegment.ProfileCurve.GetStartPoint();
                        XYZ Be = rightSegment.ProfileCurve.GetEndPoint();

                        // The four endpoint distances between the two segments; the smallest marks
                        // where they meet.
                        double d_A_B = A.DistanceTo(B);
                        double d_A_Be = A.DistanceTo(Be);
                        double d_Ae_B = Ae.DistanceTo(B);
                        double d_Ae_Be = Ae.DistanceTo(Be);

                        var minV = new List<double>()
                        {
                            d_A_B,
                            d_A_Be,
                            d_Ae_B,
                            d_Ae_Be,
                        }.Min();

                        // The checks run in order and later matches overwrite earlier ones, so
                        // commonPoint is always an endpoint of the left segment. For example, if
                        // the left segment ends at Ae and the right one starts there, d_Ae_B is 0
                        // and commonPoint is Ae.
                        XYZ commonPoint = null;
                        if (DoubleUtilities.IsDoublesEqual(d_A_B, minV))
                        {
                            commonPoint = A;
                        }

                        if (DoubleUtilities.IsDoublesEqual(d_A_Be, minV))
                        {
                            commonPoint = A;
                        }

                        if (DoubleUtilities.IsDoublesEqual(d_Ae_B, minV))
                        {
                            commonPoint = Ae;
                        }

                        if (DoubleUtilities.IsDoublesEqual(d_Ae_Be, minV))
                        {
                            commonPoint = Ae;
                        }

                        XYZ rt1 = lcTopSegment.GetEndPoint(0);
                        XYZ rt2 = lcTopSegment.GetEndPoint(1);

                        // The plate end nearer the corner is returned, and a tie goes to end 1.
                        if (commonPoint.DistanceTo(rt1) < commonPoint.DistanceTo(rt2))
                        {
                            return 0;
                        }

                        return 1;
                    }

                    try
                    {
                        // Only one neighbour exists here; the left one is taken when both lookups
                        // differ in success.
                        TopProfileSegment seg = leftSegment;
                        if (seg == null)
                        {
                            seg = rightSegment;
                        }

                        if (seg != null)
                        {
                            // For a vertical neighbour, a plate end that coincides with either of
                            // its endpoints wins, with end 1 checked first. Otherwise the plate
                            // end nearer to the segment's curve is returned.
                            if (VectorUtils.IsVectorsEqualAnySide(seg.ProfileCurve.GetVector(), _fv.BottomToTop))
                            {
                                if (lcTopSegment.GetEndPoint(1).IsTwoPointsEqual(seg.ProfileCurve.GetStartPoint())
                                    || lcTopSegment.GetEndPoint(1).IsTwoPointsEqual(seg.ProfileCurve.GetEndPoint()))
                                {
                                    return 1;
                                }

                                if (lcTopSegment.GetEndPoint(0).IsTwoPointsEqual(seg.ProfileCurve.GetStartPoint())
                                    || lcTopSegment.GetEndPoint(0).IsTwoPointsEqual(seg.ProfileCurve.GetEndPoint()))
                                {
                                    return 0;
                                }
                                if (seg.ProfileCurve.GetCurve().Distance(lcTopSegment.GetEndPoint(1))
                                    < seg.ProfileCurve.GetCurve().Distance(lcTopSegment.GetEndPoint(0)))
                                {
                                    return 1;
                                }

                                return 0;
                            }

                            // For wall frames, the sloped neighbour's start and end are projected
                            // onto the parent host's location curve. Each projection is compared
                            // with the wall ends at its own height, so only plan position counts.
                            // A start at a wall end gives 1 and an end at a wall end gives 0.
                            if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            {
                                XYZ bp = seg.ProfileCurve.GetStartPoint();
                                XYZ bt = seg.ProfileCurve.GetEndPoint();

                                Curve curve = _frame.CommonWallFrameInfo.GetFrameHost(_doc).ParentHost.GetLocationCurveCurve();

                                XYZ cb = curve.GetEndPoint(0);
                                XYZ cc = curve.GetEndPoint(1);

                                XYZ cf = curve.GetPointProjected(bp);
                                XYZ cm = curve.GetPointProjected(bt);

                                if (cf.IsAlmostEqualTo(cb.GetXYZWithZ(cf.Z)))
                                {
                                    return 1;
                                }

                                if (cf.IsAlmostEqualTo(cc.GetXYZWithZ(cf.Z)))
                                {
                                    return 1;
                                }

                                if (cm.IsAlmostEqualTo(cb.GetXYZWithZ(cm.Z)))
                                {
                                    return 0;
                                }

                                if (cm.IsAlmostEqualTo(cc.GetXYZWithZ(cm.Z)))
                                {
                                    return 0;
                                }

                                // When neither endpoint sits at a wall end, and for non-wall
                                // hosts, a RightTopProfileSegment gives 0 and any other segment
                                // gives 1.
                                if (seg is RightTopProfileSegment)
                                {
                                    return 0;
                                }

                                return 1;
                            }
                            else
                            {
                                if (seg is RightTopProfileSegment)
                                {
                                    return 0;
                                }

                                return 1;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // This fallback covers a null node, no neighbour found, and any exception from the
            // branches above.
            return 1;
        }

        /// <summary>
        /// Bottom counterpart of the top overload. It uses bottom segments with the same
        /// closest-endpoint rule and the same vertical-neighbour rule. A single sloped neighbour is
        /// decided only by its type, with no wall-end check: BottomRightProfileSegment gives 0 and
        /// others give 1.
        /// </summary>
        public int GetNeededEndPontForProfileNode(BottomProfileNode node, Curve lcTopSegment)
        {
            try
            {
                if (node != null)
                {
                    ProfileSegment leftSegment = _frame.SearchBottomProfileSegment(node.LeftSegmentUID);
                    ProfileSegment rightSegment = _frame.SearchBottomProfileSegment(node.RightSegmentUID);

                    if (leftSegment != null && rightSegment != null)
                    {
                        XYZ A = leftSegment.ProfileCurve.GetStartPoint();
                        XYZ Ae = leftSegment.ProfileCurve.GetEndPoint();
                        XYZ B = rightSegment.ProfileCurve.GetStartPoint();
                        XYZ Be = rightSegment.ProfileCurve.GetEndPoint();

                        double d_A_B = A.DistanceTo(B);
                        double d_A_Be = A.DistanceTo(Be);
                        double d_Ae_B = Ae.DistanceTo(B);
                        double d_Ae_Be = Ae.DistanceTo(Be);

                        var minV = new List<double>()
                        {
                            d_A_B,
                            d_A_Be,
                            d_Ae_B,
                            d_Ae_Be,
                        }.Min();

                        XYZ commonPoint = null;
                        if (DoubleUtilities.IsDoublesEqual(d_A_B, minV))
                        {
                            commonPoint = A;
                        }

                        if (DoubleUtilities.IsDoublesEqual(d_A_Be, minV))
                        {
                            commonPoint = A;
                        }

                        if (DoubleUtilities.IsDoublesEqual(d_Ae_B, minV))
                        {
                            commonPoint = Ae;
                        }

                        if (DoubleUtilities.IsDoublesEqual(d_Ae_Be, minV))
                        {
                            commonPoint = Ae;
                        }

                        XYZ rt1 = lcTopSegment.GetEndPoint(0);
                        XYZ rt2 = lcTopSegment.GetEndPoint(1);

                        // The plate end nearer the shared corner wins, and a tie goes to end 1.
                        if (commonPoint.DistanceTo(rt1) < commonPoint.DistanceTo(rt2))
                        {
                            return 0;
                        }

                        return 1;
                    }

                    try
                    {
                        ProfileSegment seg = leftSegment;
                        if (seg == null)
                        {
                            seg = rightSegment;
                        }

                        if (seg != null)
                        {
                            if (VectorUtils.IsVectorsEqualAnySide(seg.ProfileCurve.GetVector(),
                                _fv.BottomToTop))
                            {
                                if (lcTopSegment.GetEndPoint(1).IsTwoPointsEqual(seg.ProfileCurve.GetStartPoint()) || lcTopSegment.GetEndPoint(1).IsTwoPointsEqual(seg.ProfileCurve.GetEndPoint()))
                                {
                                    return 1;
                                }

                                if (lcTopSegment.GetEndPoint(0).IsTwoPointsEqual(seg.ProfileCurve.GetStartPoint()) || lcTopSegment.GetEndPoint(0).IsTwoPointsEqual(seg.ProfileCurve.GetEndPoint()))
                                {
                                    return 0;
                                }
                                if (seg.ProfileCurve.GetCurve().Distance(lcTopSegment.GetEndPoint(1)) < seg.ProfileCurve.GetCurve().Distance(lcTopSegment.GetEndPoint(0)))
                                {
                                    return 1;
                                }

                                return 0;
                            }

                            // Only the segment's type is checked here, for both wall and non-wall
                            // hosts.
                            if (seg is BottomRightProfileSegment)
                            {
                                return 0;
                            }

                            return 1;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return 1;
        }

        /// <summary>
        /// Builds a CornerRidgeHelper for a node where one neighbouring segment is vertical. The
        /// non-vertical segment is found in the ordered plate list, the bottom list for bottom
        /// nodes. It is paired with the segment two places after it when it is the node's left
        /// side, or two places before when it is the right side. Returns null when no pair is found
        /// or on any failure.
        /// </summary>
        public CornerRidgeHelper Get(
            ProfileSegment leftSegment,
            ProfileSegment rightSegment,
            ProfileNode profileNode,
            XYZ vectorToHigherSide,
            FrameVectorBase fv)
        {
            CornerRidgeHelper res = null;

            try
            {
                var nonVerticalSegmentInCornerRidge = leftSegment;
                // A pitch of 90 or 270 marks the left segment as vertical, so the right one is
                // taken instead. The right segment's pitch is not tested.
                if (DoubleUtilities.Is90Or270Angle(nonVerticalSegmentInCornerRidge.Pitch))
                {
                    nonVerticalSegmentInCornerRidge = rightSegment;
                }

                bool isInverted = true;
                ProfileSegment connectingSegment = null;
                // A missing left UID still counts as the left case when the non-vertical segment
                // is the right one.
                if (nonVerticalSegmentInCornerRidge.UID == profileNode.LeftSegmentUID
                    || ( profileNode.LeftSegmentUID == null && nonVerticalSegmentInCornerRidge.UID == rightSegment.UID ))
                {
                    isInverted = false;

                    List<ProfileSegment> platesSegments = _frame.GetTopPlateSegments();

                    if (profileNode is BottomProfileNode)
                    {
                        platesSegments = _frame.GetBottomPlateSegments(true);
                    }

                    int index1 = platesSegments
                        .FindIndex(x => x.UID == nonVerticalSegmentInCornerRidge.UID);
                    try
                    {
                        // For example, a non-vertical segment at index 3 pairs with index 5. An
                        // index past the end throws, is caught, and leaves connectingSegment null.
                        connectingSegment = platesSegments[index1 + 2];
                    }
                    catch
                    {
                    }
                }
                else if (nonVerticalSegmentInCornerRidge.UID == profileNode.RightSegmentUID || (profileNode.RightSegmentUID == null && nonVerticalSegmentInCornerRidge.UID == leftSegment.UID))
                {
                    var topSegments = _frame.GetTopPlateSegments();
                    if (profileNode is BottomProfileNode)
                    {
                        topSegments = _frame.GetBottomPlateSegments(true);
                    }

                    int ind = topSegments.FindIndex(x => x.UID == nonVerticalSegmentInCornerRidge.UID);

                    try
                    {
                        // For example, index 5 pairs with index 3. A negative index throws, is
                        // caught, and leaves connectingSegment null.
                        connectingSegment = topSegments[ind - 2];
                    }
                    catch
                    {
                    }
                }

                if (connectingSegment != null)
                {
                    // Points are compared along vectorToHigherSide. In the left case the
                    // connecting segment's start is tested against the non-vertical segment's end;
                    // in the inverted case its end is tested against the start. The greater one's
                    // segment is passed first, and the direction sign flips whenever the order
                    // flips.
                    var cmp = new XYZ_ByDirectionComparer(vectorToHigherSide);
                    if (isInverted)
                    {
                        if (cmp.IsGreater(connectingSegment.ProfileCurve.GetEndPoint(), nonVerticalSegmentInCornerRidge.ProfileCurve.GetStartPoint()))
                        {
                            res = new CornerRidgeHelper(connectingSegment, nonVerticalSegmentInCornerRidge, fv.LeftToRight);
                        }
                        else
                        {
                            res = new CornerRidgeHelper(nonVerticalSegmentInCornerRidge, connectingSegment, fv.LeftToRight.Negate());
                        }
                    }
                    else
                    {
                        if (cmp.IsGreater(connectingSegment.ProfileCurve.GetStartPoint(), nonVerticalSegmentInCornerRidge.ProfileCurve.GetEndPoint()))
                        {
                            res = new CornerRidgeHelper(connectingSegment, nonVerticalSegmentInCornerRidge, fv.LeftToRight.Negate());
                        }
                        else
                        {
                            res = new CornerRidgeHelper(nonVerticalSegmentInCornerRidge, connectingSegment, fv.LeftToRight);
                        }
                    }
                }
            }
            catch
            {
            }

            return res;
        }

        protected bool RotateRidge(ProfileNode profileNode, FamilyInstance beam)
        {
            // Routes by node type. Any node that is not a bottom node, including null, goes to the
            // top path, where a null node throws inside the try and yields false.
            if (profileNode is BottomProfileNode)
            {
                return RotateBottomRidge(profileNode as BottomProfileNode, beam);
            }

            return RotateTopRidge(profileNode as TopProfileNode, beam);
        }

        private bool RotateBottomRidge(
            BottomProfileNode profileNode,
            FamilyInstance beam)
        {
            bool res = false;
            try
            {
                // The bottom path passes invertVector true with the bottom slope setting; the top
                // path passes false with the top setting.
                bool invertVector = true;
                var doubleSlope = _frame.IsBottomRotateBySlope();

                var leftUid = profileNode.LeftSegmentUID;
                var rightUid = profileNode.RightSegmentUID;

                // A node at an end of the profile lacks one neighbour. The missing UID is found by
                // searching from the other one, with the right UID filled first.
                if (string.IsNullOrWhiteSpace(rightUid))
                {
                    rightUid = _frame.SearchNextBottomProfileSegment(leftUid);
                }

                if (string.IsNullOrWhiteSpace(leftUid))
                {
                    leftUid = _frame.SearchNextBottomProfileSegment(rightUid);
                }

                var bs1 = _frame.SearchBottomProfileSegment(leftUid);
                var bs2 = _frame.SearchBottomProfileSegment(rightUid);
                var crd = _frame.GetCreateBeamData();
                var fv = _frame.CommonWallFrameInfo.FrameV;

                res = BeamRotator.RotateIfRidgeIsPartOfProfile(
                    doubleSlope,
                    bs1,
                    fv,
                    invertVector,
                    bs2,
                    beam,
                    crd);
            }
            catch
            {
            }

            return res;
        }

        private bool RotateTopRidge(
            TopProfileNode profileNode,
            FamilyInstance beam)
        {
            bool res = false;
            try
            {
                bool invertVector = false;
                var doubleSlope = _frame.IsTopRotateBySlope();

                var leftUid = profileNode.LeftSegmentUID;
                var rightUid = profileNode.RightSegmentUID;

                // Same filling order as the bottom path: a missing right UID is searched from the
                // left, then a missing left UID from the right.
                if (string.IsNullOrWhiteSpace(rightUid))
                {
                    rightUid = _frame.SearchNextTopProfileSegment(leftUid);
                }

                if (string.IsNullOrWhiteSpace(leftUid))
                {
                    leftUid = _frame.SearchNextTopProfileSegment(rightUid);
                }

                var ts1 = _frame.SearchTopProfileSegment(leftUid);
                var ts2 = _frame.SearchTopProfileSegment(rightUid);
                var crd = _frame.GetCreateBeamData();
                var fv = _frame.CommonWallFrameInfo.FrameV;

                res = BeamRotator.RotateIfRidgeIsPartOfProfile(
                    doubleSlope,
                    ts1,
                    fv,
                    invertVector,
                    ts2,
                    beam,
                    crd);
            }
            catch
            {
            }

            return res;
        }

        /// <summary>
        /// hipRidgeTopNodePosition, hipRightRidgeTopNodePosition, valleyRidgetopNodePosition, valleyRightRidgetopNodePosition
        ///     0                           0                              1                          1
        /// leftSegment is cut by opening start End          Start is cut              End is cut             start is cut
        /// rightSegment is cut by opening Start     Start is cut          End is cut                  start is cut           End is cut
        /// </summary>
        protected static bool IsRidgeOnCutByOpeningProfileEnds(
            int neededEndPoint,
            ProfileSegment leftSegment,
            ProfileSegment rightSegment)
        {
            // The right segment is tested at the end opposite the left's. For example,
            // neededEndPoint 1 tests the left end and the right start, while 0 tests the left
            // start and the right end. A null right segment skips its two tests.
            bool res = neededEndPoint == 0 && leftSegment.StartIsCuttedByOpening
                || neededEndPoint == 1 && leftSegment.EndIsCuttedByOpening
                || ((neededEndPoint + 1) % 2 == 0 && rightSegment != null && rightSegment.StartIsCuttedByOpening)
                || ((neededEndPoint + 1) % 2 == 1 && rightSegment != null && rightSegment.EndIsCuttedByOpening);

            return res;
        }

        protected static bool IsRidgeOnCutByOpeningProfileEnds(
            ProfileSegment connectingSegment,
            int neededEndPoint)
        {
            // Single-segment form: only the needed end of connectingSegment is tested. For
            // example, 0 checks its start and 1 checks its end.
            bool res = neededEndPoint == 0 && connectingSegment.StartIsCuttedByOpening
                       || neededEndPoint == 1 && connectingSegment.EndIsCuttedByOpening;

            return res;
        }
    }
}
