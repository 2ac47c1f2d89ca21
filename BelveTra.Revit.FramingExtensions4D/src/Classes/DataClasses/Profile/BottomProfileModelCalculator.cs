/*
 * Builds the bottom-plate profile model for a framed host from the profile curves of a
 * ProfileCurveModel. GetBottomProfileModel picks the bottom or top curve list and hands it to
 * FillFrameInfoBottom. That method finds the curve or curves at the profile centre
 * (GetCenterCurves) and splits the curves into a left run and a right run, recording each
 * segment's length and pitches in the FrameInfo lists.
 * SetBottomProfileSegmentGroupParametersGetNodes then links segments and nodes by UID, copies the
 * recorded values back onto the segments, marks perpendicular joints and flags nodes for deletion
 * through FilterOut90DegreeNodes. The finished model then gets its uncut, attached-wall and
 * face-plane information. Most steps swallow exceptions, so bad input gives a partial or empty
 * result rather than an error.
 */
using Autodesk.Revit.DB;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using static BelveTra.GeometryAnalyzer.Analyzers.ReintersectOnLayerByPlane;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// Bottom-side profile calculator; the curve splitting and node linking are done here, while
    /// the shared datum plane, frame, host and the centre-split switch come from
    /// ProfileModelCalculatorBase.
    /// </summary>
    public class BottomProfileModelCalculator : ProfileModelCalculatorBase
    {
        /// <summary>
        /// Per-call option set in GetBottomProfileModel and read only when BottomPlateEndPointMiter
        /// is built, so every call overwrites the value left by the previous one.
        /// </summary>
        private bool _isOpeningProfile;

        private bool _isSillFrame;

        /// <summary>
        /// Optional ridge block supplied by the caller; like the two flags above, it is only
        /// forwarded to the end-point miter.
        /// </summary>
        private RidgeBlock _externalRidgeBlock;
        /// <summary>
        /// Hands every argument to the base class; coreLayerInfo is passed last there, not third as
        /// in this signature.
        /// </summary>
        public BottomProfileModelCalculator(FrameDatumPlane datumPlane, XYZ profileCenterPoint, CompoundStructureLayerInfo coreLayerInfo, TotalFrame frame, FramingHost frameHost, double coreLayerWidth, ProfileEdgeCurvesWithSlopedFaceInfo profileCurvesWithJoinedSlopedFaceInfo) : base(datumPlane, profileCenterPoint, frame, frameHost, coreLayerWidth, profileCurvesWithJoinedSlopedFaceInfo, coreLayerInfo)
        {
        }
        /// <summary>
        /// Runs the whole pipeline: split curves into segments, assign them to left and right
        /// groups, build nodes, then add slope, uncut and face-plane data; fromTop swaps the bottom
        /// curves for the top curves and also skips the uncut segments.
        /// </summary>
        public BottomProfileModel GetBottomProfileModel(ProfileCurveModel profileModel, XYZ tmpFrameCenter, bool fromTop = false, bool? rotateBySlopeExternal = null, RidgeBlock externalRidgeBlock = null, bool isOpeningProfile = false, bool isSillFrame = false)
        {
            // These must be stored before SetBottomProfileSegmentGroupParametersGetNodes runs,
            // because the miter created there reads them from the fields.
            _externalRidgeBlock = externalRidgeBlock;
            _isOpeningProfile = isOpeningProfile;
            _isSillFrame = isSillFrame;
            // Left and Right are opposite unit directions along the datum plane; every pitch
            // recorded later is an angle measured from one of them.
            var result = new BottomProfileModel()
            {
                MathModel = new FrameInfo(false)
                {
                    Left = DatumPlane.LeftToRight,
                    Right = DatumPlane.LeftToRight.Negate(),
                    Center = tmpFrameCenter,
                    Fv = DatumPlane,
                }
            };

            List<BottomProfileSegment> bottomProfileSegmentList;
            if (!fromTop)
            {
                bottomProfileSegmentList = FillFrameInfoBottom(profileModel.BottomCurves, result.MathModel);
            }
            else
            {
                bottomProfileSegmentList = FillFrameInfoBottom(profileModel.TopCurves, result.MathModel);
            }

            // The uncut list is always created, but it is filled only for bottom curves; when
            // fromTop is true it stays empty.
            result.UnCutSegmentGroup.Segments = new List<BottomProfileSegment>();

            #region UnCut

            if (!fromTop)
            {
                foreach (Curve curve in profileModel.BottomCurvesUnCut)
                {
                    // Uncut segments all get number 0 and the Left side; only their curve is used,
                    // projected onto the datum plane.
                    var item = new BottomProfileSegment(curve, 0, FrameSide.Left);
                    item.ProfileCurve.SetCurve(DatumPlane.PushCurveOnPlane(item.ProfileCurve.GetCurve()));
                    result.UnCutSegmentGroup.Segments.Add(item);
                }
            }

            #endregion UnCut

            // Sloped-face info is applied while the cut segment curves are still unprojected; the
            // uncut ones were already pushed onto the plane above.
            SetSegmentSlopedFaceInfo(bottomProfileSegmentList);
            SetSegmentSlopedFaceInfo(result.UnCutSegmentGroup.Segments);

            foreach (var item in bottomProfileSegmentList)
            {
                if (item != null)
                {
                    // Each cut segment is projected onto the datum plane and then routed by its
                    // Side; the order of addition matches the order of the L_L and L_R lists,
                    // which the node step relies on.
                    item.ProfileCurve.SetCurve(DatumPlane.PushCurveOnPlane(item.ProfileCurve.GetCurve()));
                    if (item.Side == FrameSide.Left)
                    {
                        result.LeftSegmentGroup.Segments.Add(item);
                    }
                    else if (item.Side == FrameSide.Right)
                    {
                        result.RightSegmentGroup.Segments.Add(item);
                    }
                }
            }
            // Links segments and nodes and copies lengths and pitches; it indexes the groups by
            // the same position as the FrameInfo lists, so it must run after the groups are
            // filled.
            result.ProfileNodes = SetBottomProfileSegmentGroupParametersGetNodes(result.LeftSegmentGroup, result.RightSegmentGroup, result.MathModel, DatumPlane.BottomToTop);

            // Attached-wall slope handling applies only when the parent host is a Wall and the
            // profile is split around its centre.
            if (DatumPlane.FrameHost.ParentHost is Wall w && UseCenterAnSplitToLeftRightSegmnetGroups)
            {
                var helper = new AttachedToRoofHelper(_frameHost, _coreLayerInfo, false);
                helper.FillSlopeForAttachedTopWall(w, result.LeftSegmentGroup, result.RightSegmentGroup, _frame.CommonWallFrameInfo.ToolsSettings.ReactIfFrameHostBottomIsAttachedExteriorWall, _frame.CommonWallFrameInfo.ToolsSettings.ReactIfFrameHostBottomIsAttachedInteriorWall);
            }
            var uncut = result.UnCutSegmentGroup;
            var left = result.LeftSegmentGroup;
            var right = result.RightSegmentGroup;

            // This flag and the tool setting below are passed straight to FillUncutInfo, which
            // decides how the uncut segments are matched against the cut ones and the frame
            // openings.
            var isProfileRecalculationRequiredBecauseOfDifferentSlopedHorOffsetsOrBottomTopRotateBySlope = WallFramingManager.IsProfileRecalculationRequiredBecauseOfDifferentSlopedHorOffsetsOrBottomTopRotateBySlope(profileModel, _frame);


            FillUncutInfo(DatumPlane.FrameHost.Document, _frame.FrameOpenings, uncut.Segments, left.Segments, right.Segments, result.ProfileNodes, _frame.CommonWallFrameInfo.ToolsSettings.PrioritizeTopBottomCutSegmentsCorrectBugResolutionWhenHasDifferentHorSlopedOffset, isProfileRecalculationRequiredBecauseOfDifferentSlopedHorOffsetsOrBottomTopRotateBySlope);

            // Face planes are filled last, on the fully assembled model.
            new BottomProfileSegmentsFacePlaneFiller(_frame).Fill(result);

            return result;
        }

        /// <summary>
        /// Splits the curves into left and right segments and records each segment's length and
        /// pitches in bottomFrame; the parameter is named topCurves but receives whichever list the
        /// caller chose.
        /// </summary>
        private List<BottomProfileSegment> FillFrameInfoBottom(List<Curve> topCurves, FrameInfo bottomFrame)
        {
            List<BottomProfileSegment> result = new List<BottomProfileSegment>();
            // Any exception, including an empty curve list at topCurves[0], ends the fill silently
            // and returns what was collected so far.
            try
            {
                XYZ segmentCenterPoint = null;
                List<Curve> centerCurves = new List<Curve>();
                if (UseCenterAnSplitToLeftRightSegmnetGroups)
                {
                    // In split mode the centre point comes from GetCenterCurves; if exactly one
                    // curve holds it, the point is moved to that curve's midpoint so the later
                    // projection tests match that curve.
                    centerCurves = GetCenterCurves(topCurves, out segmentCenterPoint);
                    if (centerCurves.Count == 1)
                    {
                        segmentCenterPoint = centerCurves[0].GetMiddlePointOfCurve();
                    }
                }
                // Filling continues in split mode only if a centre curve was found, and always
                // when not splitting.
                if (UseCenterAnSplitToLeftRightSegmnetGroups && centerCurves.Count >= 1 || (!UseCenterAnSplitToLeftRightSegmnetGroups))
                {
                    var firstCurveVector = topCurves[0].GetVectorOfCurve();
                    // A negative dot product means the first curve runs against the frame's Left
                    // direction, so filling starts on the right side instead.
                    double dotProductLeftFrameWithFirstCurveVector = bottomFrame.Left.DotProduct(firstCurveVector);
                    var fillLeftFrameUsingHostDirection = true;
                    if (dotProductLeftFrameWithFirstCurveVector < 0)
                    {
                        fillLeftFrameUsingHostDirection = false;
                    }

                    int inversedStartCounter = 0;
                    int CornerCounter = 0;
                    int coeff = 0;
                    if (fillLeftFrameUsingHostDirection == true)
                    {
                        // The first side walks forward from index 0 and returns the index just
                        // past the centre curve; that index becomes the lower bound for the other
                        // side.
                        CornerCounter = FillBottomLeftFrameInfo(DatumPlane.Normal, topCurves, centerCurves, ref result, out inversedStartCounter, coeff, bottomFrame, segmentCenterPoint);

                        if (UseCenterAnSplitToLeftRightSegmnetGroups)
                        {
                            // The second side walks backward from the last curve down to that
                            // bound, with numbering starting at inversedStartCounter (1 if a
                            // single centre curve went to the first side, else 0).
                            FillBottomRightFrameInfo(DatumPlane.Normal, topCurves, centerCurves, ref result, out int endCounter, CornerCounter, bottomFrame, segmentCenterPoint, true, inversedStartCounter);
                        }
                    }
                    else
                    {
                        // Mirror of the branch above: the right side is filled first, and in split
                        // mode the left side walks backward to meet it.
                        CornerCounter = FillBottomRightFrameInfo(DatumPlane.Normal, topCurves, centerCurves, ref result, out inversedStartCounter, coeff, bottomFrame, segmentCenterPoint);

                        if (UseCenterAnSplitToLeftRightSegmnetGroups)
                        {
                            FillBottomLeftFrameInfo(DatumPlane.Normal, topCurves, centerCurves, ref result, out int endCounter, CornerCounter, bottomFrame, segmentCenterPoint, true, inversedStartCounter);
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Finds the centre of the profile and the curve or curves touching it; if anything fails,
        /// the centre point stays XYZ.Zero and the list may be empty.
        /// </summary>
        private List<Curve> GetCenterCurves(List<Curve> topCurves, out XYZ segmentCenterPoint)
        {
            XYZ bottomCenter = XYZ.Zero;
            List<Curve> centerCurves = new List<Curve>();
            try
            {
                CurveArray curveArray = new CurveArray();
                foreach (Curve c in topCurves)
                {
                    curveArray.Append(c);
                }
                // With several returned points their midpoint is used; with exactly one, that
                // point is used directly.
                List<XYZ> points = GeometryAnalyzer.Analyzers.BaseProfileManager.GetMaxZProfilePoints(curveArray);
                if (points != null && points.Count > 1)
                {
                    bottomCenter = points.GetMiddlePoint();
                }
                else
                {
                    bottomCenter = points[0];
                }
                // The frame's normal is passed in so that the host datum plane can adjust the
                // point when the profile is an arc.
                bottomCenter = DatumPlane.RecalculateMiddlePointIfArc(bottomCenter, _frame.CommonWallFrameInfo.FrameV.Normal);
                foreach (Curve c in topCurves)
                {
                    // A centre lying on a shared vertex matches both adjoining curves, so the loop
                    // keeps going and can collect two curves; a centre inside a curve matches only
                    // through projection and stops the loop.
                    if (c.GetEndPoint(0).IsAlmostEqualTo(bottomCenter) || c.GetEndPoint(1).IsAlmostEqualTo(bottomCenter))
                    {
                        centerCurves.Add(c);
                    }
                    else if (c.GetPointProjected(bottomCenter).IsAlmostEqualTo(bottomCenter))
                    {
                        centerCurves.Add(c);
                        break;
                    }
                }
                if (centerCurves.Count == 0)
                {
                    // Fallback: pick the curve with the smallest distance from either endpoint to
                    // the centre, e.g. endpoints at 3 and 7 give that curve a score of 3.
                    var curvesWithDistanceToCenterPoint = topCurves.Select(curve => new { curve, p0 = curve.GetEndPoint(0) }).Select(a => new { a, p1 = a.curve.GetEndPoint(1) }).Select(a => new { a, distance1 = bottomCenter.DistanceTo(a.a.p0) }).Select(a => new { a, distance2 = bottomCenter.DistanceTo(a.a.p1) }).Select(a => new { a, minDistance = Math.Min(a.a.distance1, a.distance2) }).OrderBy(a => a.minDistance).Select(a => a.a.a.a.a.curve);
                    centerCurves.Add(curvesWithDistanceToCenterPoint.First());
                }
            }
            catch
            {
            }
            // Set even after a failure, so callers always receive a point.
            segmentCenterPoint = bottomCenter;
            return centerCurves;
        }
        /// <summary>
        /// Adds left-side segments with their pitch and length data; forward mode stops just past
        /// the centre and returns that index, backward mode consumes curves down to
        /// indexToStartFrom, and a run that never reaches the centre returns 0.
        /// </summary>
        private int FillBottomLeftFrameInfo(XYZ frameHostNormal, List<Curve> topCurves, List<Curve> centerCurves, ref List<BottomProfileSegment> result, out int inversedStartCounter, int indexToStartFrom, FrameInfo BottomFrame, XYZ centerPointOfSegments, bool inversed = false, int startCounter = 0)
        {
            inversedStartCounter = 0;

            int CornerCoeff = 0;
            try
            {
                XYZ BasisZ = XYZ.BasisZ;
                if (!inversed)
                {
                    for (int i = indexToStartFrom; i < topCurves.Count; i++)
                    {
                        Curve curve = topCurves[i];


                        // With a single centre curve, the curve that holds the centre point is
                        // given wholly to this side and ends the walk, and inversedStartCounter
                        // tells the other side to number from 1.
                        if (centerCurves.Count == 1)
                        {
                            if (centerPointOfSegments != null && curve.GetPointProjected(centerPointOfSegments).IsAlmostEqualTo(centerPointOfSegments))
                            {
                                BottomFrame.L_L.Add(curve.ApproximateLength);

                                // Two angles are stored per segment: one measured in the host's
                                // plane via its normal and one measured around world Z.
                                BottomFrame.PitchL.Add(BottomFrame.Left.AngleOnPlaneTo(curve.GetVectorOfCurve(), frameHostNormal));
                                BottomFrame.PitchLonZplane.Add(BottomFrame.Left.AngleOnPlaneTo(curve.GetVectorOfCurve(), BasisZ));

                                var segment = new BottomLeftProfileSegment(curve, startCounter++, FrameSide.Left);
                                result.Add(segment);

                                inversedStartCounter = 1;
                                return i + 1;
                            }
                        }


                        XYZ curveVector = curve.GetVectorOfCurve();
                        var pitch = BottomFrame.Left.AngleOnPlaneTo(curveVector, frameHostNormal);
                        BottomFrame.PitchL.Add(pitch);
                        BottomFrame.PitchLonZplane.Add(BottomFrame.Left.AngleOnPlaneTo(curveVector, BasisZ));
                        var length = curve.ApproximateLength;
                        BottomFrame.L_L.Add(length);

                        var profileSegment = new BottomLeftProfileSegment(curve, startCounter++, FrameSide.Left);
                        result.Add(profileSegment);
                        // With two centre curves sharing a vertex, the first one reached closes
                        // this side, e.g. curves c0,c1,c2 with the centre between c1 and c2 return
                        // 2, leaving c2 for the other side.
                        if (curve.IsCurvesEqual(centerCurves))
                        {
                            return i + 1;
                        }
                    }
                }
                else
                {
                    // Backward walk from the last curve toward the index the other side stopped
                    // at, so the curves nearest the far end come first.
                    for (int i = topCurves.Count - 1; i >= indexToStartFrom; i--)
                    {
                        Curve curve = topCurves[i];

                        
                        if (centerPointOfSegments != null && curve.GetPointProjected(centerPointOfSegments).IsAlmostEqualTo(centerPointOfSegments))
                        {
                            if (centerCurves.Count == 1)
                            {
                                BottomFrame.L_L.Add(curve.ApproximateLength);

                                BottomFrame.PitchL.Add(BottomFrame.Left.AngleOnPlaneTo(curve.GetVectorOfCurve(), frameHostNormal));
                                BottomFrame.PitchLonZplane.Add(BottomFrame.Left.AngleOnPlaneTo(curve.GetVectorOfCurve(), BasisZ));

                                var segment = new BottomLeftProfileSegment(curve, startCounter++, FrameSide.Left);
                                result.Add(segment);

                                inversedStartCounter = 1;
                                return i + 1;
                            }
                        }


                        XYZ curveVector = curve.GetVectorOfCurve();
                        // The direction is reversed because the curve is walked against its own
                        // orientation, so the pitch is measured from the side's point of view.
                        curveVector = curveVector.Negate();
                        var pitch = BottomFrame.Left.AngleOnPlaneTo(curveVector, frameHostNormal);
                        BottomFrame.PitchL.Add(pitch);
                        BottomFrame.PitchLonZplane.Add(BottomFrame.Left.AngleOnPlaneTo(curveVector, BasisZ));
                        var length = curve.ApproximateLength;
                        BottomFrame.L_L.Add(length);

                        var profileSegment = new BottomLeftProfileSegment(curve, startCounter++, FrameSide.Left);
                        result.Add(profileSegment);
                    }
                }
            }
            catch
            {
            }
            // The returned value is 0 on every path that reaches this line.
            return CornerCoeff;
        }
        /// <summary>
        /// Right-side mirror of FillBottomLeftFrameInfo, measuring pitches from the frame's Right
        /// direction and writing L_R, PitchR and PitchRonZplane.
        /// </summary>
        private int FillBottomRightFrameInfo(XYZ frameHostNormal, List<Curve> topCurves, List<Curve> centerCurves, ref List<BottomProfileSegment> result, out int inversedStartCounter, int indexToStartFrom, FrameInfo BottomFrame, XYZ centerPointOfSegments, bool inversed = false, int startCounter = 0)
        {
            inversedStartCounter = 0;

            int CornerCoeff = 0;
            try
            {
                XYZ BasisZ = XYZ.BasisZ;
                if (!inversed)
                {
                    for (int i = indexToStartFrom; i < topCurves.Count; i++)
                    {
                        Curve curve = topCurves[i];


                        if (centerPointOfSegments != null && curve.GetPointProjected(centerPointOfSegments).IsAlmostEqualTo(centerPointOfSegments))
                        {
                            if (centerCurves.Count == 1)
                            {
                                BottomFrame.L_R.Add(curve.ApproximateLength);
                                BottomFrame.PitchR.Add(BottomFrame.Right.AngleOnPlaneTo(curve.GetVectorOfCurve(), frameHostNormal));
                                BottomFrame.PitchRonZplane.Add(BottomFrame.Right.AngleOnPlaneTo(curve.GetVectorOfCurve(), BasisZ));

                                // A single centre curve placed on the right always gets number 0,
                                // whatever startCounter holds.
                                var segment = new BottomRightProfileSegment(curve, 0, FrameSide.Right);
                                result.Add(segment);

                                inversedStartCounter = 1;
                                return i + 1;
                            }
                        }


                        XYZ curveVector = curve.GetVectorOfCurve();
                        var pitch = BottomFrame.Right.AngleOnPlaneTo(curveVector, frameHostNormal);
                        BottomFrame.PitchR.Add(pitch);
                        BottomFrame.PitchRonZplane.Add(BottomFrame.Right.AngleOnPlaneTo(curveVector, BasisZ));
                        BottomFrame.L_R.Add(curve.ApproximateLength);

                        var segment1 = new BottomRightProfileSegment(curve, startCounter++, FrameSide.Right);
                        result.Add(segment1);

                        if (inversed == false)
                        {
                            if (curve.IsCurvesEqual(centerCurves))
                            {
                                return i + 1;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = topCurves.Count - 1; i >= indexToStartFrom; i--)
                    {
                        Curve curve = topCurves[i];
                        if (centerPointOfSegments != null && curve.GetPointProjected(centerPointOfSegments).IsAlmostEqualTo(centerPointOfSegments))
                        {
                            if (centerCurves.Count == 1)
                            {
                                BottomFrame.L_R.Add(curve.ApproximateLength);
                                BottomFrame.PitchR.Add(BottomFrame.Right.AngleOnPlaneTo(curve.GetVectorOfCurve(), frameHostNormal));
                                BottomFrame.PitchRonZplane.Add(BottomFrame.Right.AngleOnPlaneTo(curve.GetVectorOfCurve(), BasisZ));

                                var segment = new BottomRightProfileSegment(curve, 0, FrameSide.Right);
                                result.Add(segment);

                                inversedStartCounter = 1;
                                return i + 1;
                            }
                        }


                        XYZ curveVector = curve.GetVectorOfCurve();
                        // This test is always true here, since this branch runs only when inversed
                        // is set, so the vector is negated just as in the left backward walk.
                        if (inversed == true)
                        {
                            curveVector = curveVector.Negate();
                        }
                        var pitch = BottomFrame.Right.AngleOnPlaneTo(curveVector, frameHostNormal);
                        BottomFrame.PitchR.Add(pitch);
                        BottomFrame.PitchRonZplane.Add(BottomFrame.Right.AngleOnPlaneTo(curveVector, BasisZ));
                        var length = curve.ApproximateLength;
                        BottomFrame.L_R.Add(length);

                        var segment1 = new BottomRightProfileSegment(curve, startCounter++, FrameSide.Right);
                        result.Add(segment1);
                    }
                }
            }
            catch
            {
            }
            return CornerCoeff;
        }

        /// <summary>
        /// Creates one node per recorded segment, links nodes and segments by UID, copies the
        /// FrameInfo values onto the segments, runs the end-point miter, marks perpendicular joints
        /// and finally flags nodes for deletion.
        /// </summary>
        private List<BottomProfileNode> SetBottomProfileSegmentGroupParametersGetNodes(LeftProfileSegmentGroup<BottomProfileSegment> bottomLeftSegmentGroup, RightProfileSegmentGroup<BottomProfileSegment> bottomRightSegmentGroup, FrameInfo BottomFrame, XYZ frameBottomToTopDirection)
        {
            List<BottomProfileNode> result = new List<BottomProfileNode>();
            for (int i = 0; i < BottomFrame.L_L.Count; i++)
            {
                // Left node i sits at the right end of left segment i; for three left segments, S0
                // and S1 share node 0, S1 and S2 share node 1, and node 2 has no right segment.
                var node = new BottomLeftProfileNode(0, i)
                {
                    HalfPitchForVertical = BottomFrame.HalfPitchForVerticalL[i],
                };
                result.Add(node);
                bottomLeftSegmentGroup.Segments[i].RightNodeUID = node.UID;
                node.LeftSegmentUID = bottomLeftSegmentGroup.Segments[i].UID;
                if (i != 0)
                {
                    bottomLeftSegmentGroup.Segments[i].LeftNodeUID = result[i - 1].UID;
                }
                if (!(i + 1 == BottomFrame.L_L.Count))
                {
                    node.RightSegmentUID = bottomLeftSegmentGroup.Segments[i + 1].UID;
                }
                // Length, pitch and number are overwritten here from the FrameInfo lists, so
                // numbers set during filling are replaced by the group index.
                bottomLeftSegmentGroup.Segments[i].Length = BottomFrame.L_L[i];

                bottomLeftSegmentGroup.Segments[i].Number = i;
                bottomLeftSegmentGroup.Segments[i].Pitch = BottomFrame.PitchL[i];
                bottomLeftSegmentGroup.Segments[i].PitchOnZPlane = BottomFrame.PitchLonZplane[i];

                // A pitch of a full turn (2π) is stored as 0 on the segment, but NeedsVerticalStud
                // below still tests the unnormalised value.
                if (BottomFrame.PitchL[i].IsDoublesEqual(2 * Math.PI))
                {
                    bottomLeftSegmentGroup.Segments[i].Pitch = 0;
                }
                node.NeedsVerticalStud = BottomFrame.IsPerpendicular(BottomFrame.PitchL[i]);
            }
            // Right nodes are appended after the left ones, so the previous right node is at
            // leftCount + i - 1; the linkage mirrors the left side, with node i at the left end of
            // right segment i.
            var leftCount = result.Count;
            for (int i = 0; i < BottomFrame.L_R.Count; i++)
            {
                var node = new BottomRightProfileNode(0, i)
                {
                    HalfPitchForVertical = BottomFrame.HalfPitchForVerticalR[i],
                };
                result.Add(node);
                bottomRightSegmentGroup.Segments[i].LeftNodeUID = node.UID;
                node.RightSegmentUID = bottomRightSegmentGroup.Segments[i].UID;
                if (i != 0)
                {
                    bottomRightSegmentGroup.Segments[i].RightNodeUID = result[leftCount + (i - 1)].UID;
                }
                if (!(i + 1 == BottomFrame.L_R.Count))
                {
                    node.LeftSegmentUID = bottomRightSegmentGroup.Segments[i + 1].UID;
                }
                bottomRightSegmentGroup.Segments[i].Length = BottomFrame.L_R[i];

                bottomRightSegmentGroup.Segments[i].Number = i;
                bottomRightSegmentGroup.Segments[i].Pitch = BottomFrame.PitchR[i];
                bottomRightSegmentGroup.Segments[i].PitchOnZPlane = BottomFrame.PitchRonZplane[i];

                if (BottomFrame.PitchR[i].IsDoublesEqual(2 * Math.PI))
                {
                    bottomRightSegmentGroup.Segments[i].Pitch = 0;
                }
                node.NeedsVerticalStud = BottomFrame.IsPerpendicular(BottomFrame.PitchR[i]);
            }

            // The miter uses the per-call options stored at the start of GetBottomProfileModel.
            var bottomPlateEndPointMiter = new BottomPlateEndPointMiter(_frame, _frameHost.Document, _externalRidgeBlock, _isOpeningProfile, _isSillFrame);
            bottomPlateEndPointMiter.FillPlanes(bottomLeftSegmentGroup, bottomRightSegmentGroup, StudType.BottomStud);


            try
            {
                for (int i = 0; i < result.Count; i++)
                {
                    bool _forceToCheckAngle90 = true;
                    bool _isBottomBySlopeNonInversed = false;
                    var node = result[i];
                    var leftSegment = ProfileSegmentUtils.Find(bottomLeftSegmentGroup, bottomRightSegmentGroup, node.LeftSegmentUID);
                    var rightSegment = ProfileSegmentUtils.Find(bottomLeftSegmentGroup, bottomRightSegmentGroup, node.RightSegmentUID);
                    // Only the last left node has no right segment, and only the last right node
                    // has no left segment; each borrows the missing segment from the other, so
                    // both get the pair of last left segment and last right segment.
                    if (rightSegment == null && string.IsNullOrWhiteSpace(node.RightSegmentUID))
                    {
                        var previousNode = result.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.LeftSegmentUID));
                        if (previousNode != null)
                        {
                            rightSegment = ProfileSegmentUtils.Find(bottomLeftSegmentGroup, bottomRightSegmentGroup, previousNode.RightSegmentUID);
                        }
                    }
                    if (leftSegment == null && string.IsNullOrWhiteSpace(node.LeftSegmentUID))
                    {
                        var nextNode = result.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.RightSegmentUID));
                        if (nextNode != null)
                        {
                            leftSegment = ProfileSegmentUtils.Find(bottomLeftSegmentGroup, bottomRightSegmentGroup, nextNode.LeftSegmentUID);
                        }
                    }
                    if (leftSegment != null && rightSegment != null)
                    {
                        // A perpendicular left segment sets LeftSegmentMustRemainUnshorthened to
                        // false when IsAngle90 confirms an exact right angle, and to true
                        // otherwise.
                        if (ProfileSegment.CurrentPitchIsPerpendicular(leftSegment.GetRealPitch(_isBottomBySlopeNonInversed, frameBottomToTopDirection)))
                        {
                            if (MitterByParameters.IsAngle90(leftSegment.GetRealPitch(_isBottomBySlopeNonInversed, frameBottomToTopDirection), _forceToCheckAngle90))
                            {
                                node.PerpendicularInfo = new PerpendicularSegmentsProfileNodeData()
                                {
                                    LeftSegmentMustRemainUnshorthened = false,
                                };
                            }
                            else
                            {
                                node.PerpendicularInfo = new PerpendicularSegmentsProfileNodeData()
                                {
                                    LeftSegmentMustRemainUnshorthened = true,
                                };
                            }
                            node.PerpendicularInfo.LeftSegmentIsPerpendicular = true;
                        }
                        if (ProfileSegment.CurrentPitchIsPerpendicular(rightSegment.GetRealPitch(_isBottomBySlopeNonInversed, frameBottomToTopDirection)))
                        {
                            // When both segments are perpendicular, the data created for the left
                            // segment is kept and only RightSegmentIsPerpendicular is added.
                            if (node.PerpendicularInfo?.LeftSegmentIsPerpendicular == true)
                            {
                                // The info set for the perpendicular left segment is kept.
                            }
                            else if (MitterByParameters.IsAngle90(rightSegment.GetRealPitch(_isBottomBySlopeNonInversed, frameBottomToTopDirection), _forceToCheckAngle90))
                            {
                                node.PerpendicularInfo = new PerpendicularSegmentsProfileNodeData()
                                {
                                    LeftSegmentMustRemainUnshorthened = false,
                                };
                            }
                            else
                            {
                                node.PerpendicularInfo = new PerpendicularSegmentsProfileNodeData()
                                {
                                    LeftSegmentMustRemainUnshorthened = true,
                                };
                            }
                            node.PerpendicularInfo.RightSegmentIsPerpendicular = true;
                        }
                    }
                }
            }
            catch
            {
            }
            // Deletion flags are set on the same node objects before the list is returned.
            return FilterOut90DegreeNodes(result, bottomLeftSegmentGroup, bottomRightSegmentGroup, frameBottomToTopDirection);
        }

        /// <summary>
        /// Sets Deleted on nodes whose points form a vertical step, on the junction between the
        /// left and right runs, and on lone nodes; the returned list is the input list, not the
        /// sorted copy.
        /// </summary>
        private static List<BottomProfileNode> FilterOut90DegreeNodes(List<BottomProfileNode> topProfileNodes, LeftProfileSegmentGroup<BottomProfileSegment> topLeftSegmentGroup, RightProfileSegmentGroup<BottomProfileSegment> topRightSegmentGroup, XYZ frameBottomToTopDirection)
        {
            List<BottomProfileNode> sortedFromLeftToRight;
            try
            {
                // The negated direction points downward, so the comparisons below are made against
                // top-to-bottom.
                frameBottomToTopDirection = frameBottomToTopDirection.Negate();
                sortedFromLeftToRight = topProfileNodes.SortFromLeftToRight();
                if (sortedFromLeftToRight.Count > 1)
                {
                    for (int i = 0; i < sortedFromLeftToRight.Count - 1; i++)
                    {
                        XYZ point1 = GetBottomProfileNodePoint(topLeftSegmentGroup, topRightSegmentGroup, sortedFromLeftToRight, i);
                        XYZ point2 = GetBottomProfileNodePoint(topLeftSegmentGroup, topRightSegmentGroup, sortedFromLeftToRight, i + 1);
                        if (point1 != null && point2 != null)
                        {
                            XYZ vectorToNextPoint = VectorUtils.GetVector(point1, point2);
                            // For a vertical step the upper node is flagged: if the next point
                            // lies below, node i is flagged, otherwise node i + 1.
                            if (vectorToNextPoint.IsVectorsEqualAnySide(frameBottomToTopDirection))
                            {
                                if (VectorUtils.IsVectorsEqual(vectorToNextPoint, frameBottomToTopDirection))
                                {
                                    sortedFromLeftToRight[i].Deleted = true;
                                }
                                else
                                {
                                    sortedFromLeftToRight[i + 1].Deleted = true;
                                }
                            }
                            else if (vectorToNextPoint.IsVectorsEqualAnySide(XYZ.Zero))
                            {
                                // Coincident points carry the deletion forward, so a run of
                                // coincident nodes after a deleted one is deleted too.
                                if (sortedFromLeftToRight[i].Deleted == true)
                                {
                                    sortedFromLeftToRight[i + 1].Deleted = true;
                                }
                            }
                        }
                    }
                    var lastLeftNode = sortedFromLeftToRight.LastOrDefault(x => x is BottomLeftProfileNode);
                    var firstRightNode = sortedFromLeftToRight.FirstOrDefault(x => x is BottomRightProfileNode);
                    if (lastLeftNode != null && firstRightNode != null)
                    {
                        // At the junction the last left node is always flagged; the first right
                        // node is also flagged if either of the two was already deleted.
                        if (lastLeftNode.Deleted == false && firstRightNode.Deleted == false)
                        {
                            lastLeftNode.Deleted = true;
                        }
                        else
                        {
                            lastLeftNode.Deleted = true;
                            firstRightNode.Deleted = true;
                        }
                    }
                    // With no left nodes, or no right nodes, the last sorted node is flagged.
                    if (lastLeftNode == null && sortedFromLeftToRight.Any())
                    {
                        sortedFromLeftToRight.Last().Deleted = true;
                    }
                    if (firstRightNode == null && sortedFromLeftToRight.Any())
                    {
                        sortedFromLeftToRight.Last().Deleted = true;
                    }
                }
                else if (sortedFromLeftToRight.Any())
                {
                    // A single node is always flagged.
                    sortedFromLeftToRight.First().Deleted = true;
                }
            }
            catch
            {
            }
            return topProfileNodes;
        }

        /// <summary>
        /// A node's position is the end of its left segment or, if that is not found, the start of
        /// its right segment; it is null if neither exists.
        /// </summary>
        private static XYZ GetBottomProfileNodePoint(LeftProfileSegmentGroup<BottomProfileSegment> topLeftSegmentGroup, RightProfileSegmentGroup<BottomProfileSegment> topRightSegmentGroup, List<BottomProfileNode> sortedFromLeftToRight, int i)
        {
            XYZ point1;
            try
            {
                ProfileSegment topProfileSegment = ProfileSegmentUtils.Find(topLeftSegmentGroup, topRightSegmentGroup, sortedFromLeftToRight[i].LeftSegmentUID);
                if (topProfileSegment == null)
                {
                    topProfileSegment = ProfileSegmentUtils.Find(topLeftSegmentGroup, topRightSegmentGroup, sortedFromLeftToRight[i].RightSegmentUID);
                    point1 = topProfileSegment.ProfileCurve.GetStartPoint();
                }
                else
                {
                    point1 = topProfileSegment.ProfileCurve.GetEndPoint();
                }
            }
            catch
            {
                // A node with no findable segment lands here, and FilterOut90DegreeNodes then
                // skips any pair that includes it.
                point1 = null;
            }
            return point1;
        }
    }
}
