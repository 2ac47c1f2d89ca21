/*
 * Builds the top-side profile model of a frame from its profile curves. The top curves are split
 * at a center curve into a left chain and a right chain of segments, and their lengths and pitches
 * are recorded in a FrameInfo. Nodes are then created to link neighbouring segments, and redundant
 * nodes are flagged as deleted. GetTopProfileModel runs the steps in a fixed order:
 * FillFrameInfoTop (using GeCenterCurves and the two fill methods) appends to the FrameInfo lists
 * and creates segments, which are projected and grouped;
 * SetTopProfileSegmentGroupParametersGetNodes then reads those lists back by index, after which
 * slope, uncut and face-plane data are added. The FrameInfo lists and the segment groups are
 * shared state whose indices must stay aligned, and most steps swallow exceptions and keep
 * whatever was built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using static BelveTra.GeometryAnalyzer.Analyzers.ReintersectOnLayerByPlane;
using BelveTra.ElementUtils;
using BelveTra.Geometry.DataClasses;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// Relies on the base for DatumPlane, _frame, _frameHost, _coreLayerInfo, ProfileTopCenterPoint
    /// and UseCenterAnSplitToLeftRightSegmnetGroups; ProfileTopCenterPoint is the split point and
    /// is set to null here when splitting is off.
    /// </summary>
    public class TopProfileModelCalculator : ProfileModelCalculatorBase
    {
        /// <summary>
        /// Instance state written by each GetTopProfileModel call, so the object holds the flag of
        /// its most recent call.
        /// </summary>
        bool _isOpeningProfile;


        /// <summary>
        /// Only forwards to the base, which takes the core layer info as its last argument rather
        /// than in this constructor's position.
        /// </summary>
        public TopProfileModelCalculator(FrameDatumPlane datumPlane, XYZ profileCenterPoint, CompoundStructureLayerInfo coreLayerInfo, TotalFrame frame, FramingHost frameHost, double coreLayerWidth, ProfileEdgeCurvesWithSlopedFaceInfo profileCurvesWithJoinedSlopedFaceInfo) : 
            base( datumPlane,  profileCenterPoint,  frame, frameHost, coreLayerWidth, profileCurvesWithJoinedSlopedFaceInfo, coreLayerInfo)
        {
            
        }


        /// <summary>
        /// The left/right split is by list position in profileModel.TopCurves: curves up to and
        /// including the center curve go left, and the rest go right, walked from the far end
        /// inwards.
        /// </summary>
        public TopProfileModel GetTopProfileModel(ProfileCurveModel profileModel, XYZ tmpFrameCenter, bool isOpeningProfile = false)
        {
            _isOpeningProfile = isOpeningProfile;

           
            // Left is the datum plane's left-to-right direction and Right is its negation, so a
            // horizontal top curve gets pitch 0 on either side, since the right walk also negates
            // its curve vectors.
            var result = new TopProfileModel()
            {
                MathModel = new FrameInfo(false)
                {
                    DisableDLRCalculation = IsDlrCalculationDisabled(_frame),
                    Left = this.DatumPlane.LeftToRight,
                    Right = this.DatumPlane.LeftToRight.Negate(),
                    Center = tmpFrameCenter
                }
            };


            // Segments come back in creation order: first the left ones, then the right ones from
            // the outer end inwards; null entries are skipped further down.
            var topSegmentsWithFaceInfo = FillFrameInfoTop(profileModel.TopCurves, result.MathModel);

            

            // Uncut curves become segments without any side split; each is numbered 0 and tagged
            // Left wherever it lies.
            result.UnCutSegmentGroup.Segments = new List<TopProfileSegment>();

            foreach (var item in profileModel.TopCurvesUnCut)
            {
                var seg = new TopProfileSegment(item, 0, FrameSide.Left);


                // Uncut segments are flattened onto the datum plane before their sloped-face info
                // is set, whereas cut segments are flattened only after it.
                seg.ProfileCurve.SetCurve( this.DatumPlane.PushCurveOnPlane(seg.ProfileCurve.GetCurve()));


                result.UnCutSegmentGroup.Segments.Add(seg);
            }

            // For cut segments, the sloped-face info is attached while their curves are still
            // unprojected.
            SetSegmentSlopedFaceInfo(topSegmentsWithFaceInfo);
            SetSegmentSlopedFaceInfo(result.UnCutSegmentGroup.Segments);

            // Grouping keeps creation order, so left group index i matches MathModel.L_L[i] and
            // right group index i matches L_R[i]; node building relies on this alignment.
            foreach (var item in topSegmentsWithFaceInfo)
            {
                if (item != null)
                {
                    item.ProfileCurve.SetCurve(this.DatumPlane.PushCurveOnPlane(item.ProfileCurve.GetCurve()));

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


            // This has to run after grouping, because it indexes both groups by FrameInfo list
            // position and also sets each segment's Length, Number and Pitch.
            result.ProfileNodes = SetTopProfileSegmentGroupParametersGetNodes(result.LeftSegmentGroup, result.RightSegmentGroup, result.MathModel, this.DatumPlane.BottomToTop);


            // Slope is applied only when the host's parent is a wall and the split into left and
            // right groups is in use; the tool settings choose the reaction for exterior and
            // interior attached walls.
            if (this.DatumPlane.FrameHost.ParentHost is Wall && UseCenterAnSplitToLeftRightSegmnetGroups)
            {
                var helper = new AttachedToRoofHelper(_frameHost, _coreLayerInfo, true);
                // apply slope
                helper.FillSlopeForAttachedTopWall(this.DatumPlane.FrameHost.ParentHost as Wall, result.LeftSegmentGroup, result.RightSegmentGroup, _frame.CommonWallFrameInfo.ToolsSettings.ReactIfFrameHostTopIsAttachedExteriorWall, _frame.CommonWallFrameInfo.ToolsSettings.ReactIfFrameHostTopIsAttachedInteriorWall);
            }



            var uncutSownSegmentGroup = result.UnCutSegmentGroup;
            var topLeftSegmentGroup = result.LeftSegmentGroup;
            var topRightSegmentGroup = result.RightSegmentGroup;

            // This flag is forwarded to FillUncutInfo along with the setting that prioritizes
            // top/bottom cut segments.
            var doRecalcProfileHasOpenings = WallFramingManager.IsProfileRecalculationRequiredBecauseOfDifferentSlopedHorOffsetsOrBottomTopRotateBySlope(profileModel, _frame);

            FillUncutInfo(this.DatumPlane.FrameHost.Document, _frame.FrameOpenings, uncutSownSegmentGroup.Segments, topLeftSegmentGroup.Segments, topRightSegmentGroup.Segments, result.ProfileNodes, _frame.CommonWallFrameInfo.ToolsSettings.PrioritizeTopBottomCutSegmentsCorrectBugResolutionWhenHasDifferentHorSlopedOffset, doRecalcProfileHasOpenings);





            // This is the final step, run once the groups, nodes and uncut info all exist.
            new TopProfileSegmentsFacePlaneFiller(_frame).Fill(result);


            return result;
        }


        /// <summary>
        /// DL calculation is disabled exactly when the CalculateDL tool setting is false.
        /// </summary>
        public static bool IsDlrCalculationDisabled(TotalFrame totalWallFrame)
        {
            return !totalWallFrame.CommonWallFrameInfo.ToolsSettings.CalculateDL;
        }

        /// <summary>
        /// Fills frame info using profile contour
        /// </summary>
        private List<TopProfileSegment> FillFrameInfoTop(List<Curve> topCurves, FrameInfo topFrame)
        {
            List<TopProfileSegment> result = new List<TopProfileSegment>();
            
            try
            {

                var centerCurves = new List<Curve>();

                // With splitting off, ProfileTopCenterPoint becomes null, so the fill methods skip
                // their center-point test; the only stop left is IsCurvesEqual against an empty
                // center list.
                if (UseCenterAnSplitToLeftRightSegmnetGroups)
                {
                    centerCurves = GeCenterCurves(topCurves);
                }
                else 
                {
                    ProfileTopCenterPoint = null;
                }




                // If splitting is on but no center curve was found, nothing is filled and an empty
                // list is returned.
                if ((UseCenterAnSplitToLeftRightSegmnetGroups && centerCurves.Count >= 1) || !UseCenterAnSplitToLeftRightSegmnetGroups)
                {
                    int inversedStartCounter = 0;
                    int rightInversedStartCounter = 0;
                    int i = 0;                  

                    // The left walk starts at index 0 and returns the index just after the curve
                    // where it stopped, or 0 if it never stopped.
                    i = FillTopLeftFrameInfo(topCurves, centerCurves, ref result, out inversedStartCounter, 0, topFrame, ProfileTopCenterPoint);

                    if (UseCenterAnSplitToLeftRightSegmnetGroups)
                    {
                        // The right walk runs backwards from the last curve down to i. Example:
                        // with 5 curves and the center at index 2, the left walk takes 0, 1 and 2
                        // and returns 3, then the right walk takes 4 and then 3.
                        // inversedStartCounter becomes the right side's starting counter.
                        FillTopRightFrameInfo(topCurves, centerCurves, ref result, out rightInversedStartCounter, i, topFrame, ProfileTopCenterPoint, true, inversedStartCounter);
                    }
                }

                
            }
            catch
            {
            }

            // After an exception, the segments and the FrameInfo lists keep whatever was appended
            // before it, and the two can then differ in length.
            return result;
        }


        /// <summary>
        /// Tries three matches in decreasing strictness; an empty list is returned if all of them
        /// fail or throw.
        /// </summary>
        private List<Curve> GeCenterCurves(List<Curve> topCurves)
        {
            var centerCurves = new List<Curve>();

            try
            {
                foreach (var item in topCurves)
                {
                    // A curve ending at the center is added and the scan goes on, so both curves
                    // meeting at a center vertex are collected; a curve with the center inside it
                    // is added and ends the scan.
                    if (CurveUtils.GetEndPoint(item, 0).IsAlmostEqualTo(ProfileTopCenterPoint) || CurveUtils.GetEndPoint(item, 1).IsAlmostEqualTo(ProfileTopCenterPoint))
                    {
                        centerCurves.Add(item);

                        continue;
                    }
                    else if (item.GetPointProjected(ProfileTopCenterPoint).IsAlmostEqualTo(ProfileTopCenterPoint))
                    {
                        centerCurves.Add(item);

                        break;
                    }
                }





                // The second pass projects the curve points onto FramePlane before comparing, so
                // curves lying off that plane can still match the center.
                if (centerCurves.Count == 0)
                {
                    try
                    {
                        foreach (var item in topCurves)
                        {
                            if (ProjectionUtils.PointProjectionOnPlane(this.DatumPlane.FramePlane, CurveUtils.GetEndPoint(item, 0)).IsAlmostEqualTo(ProfileTopCenterPoint) || ProjectionUtils.PointProjectionOnPlane(this.DatumPlane.FramePlane, CurveUtils.GetEndPoint(item, 1)).IsAlmostEqualTo(ProfileTopCenterPoint))
                            {
                                centerCurves.Add(item);
                            }
                            else if (ProjectionUtils.PointProjectionOnPlane(this.DatumPlane.FramePlane, item.GetPointProjected(ProfileTopCenterPoint)).IsAlmostEqualTo(ProfileTopCenterPoint))
                            {
                                centerCurves.Add(item);

                                break;
                            }
                        }
                    }
                    catch
                    {

                    }
                }



                // As a last resort, the single curve with the endpoint nearest the center is
                // taken. Example: curve A has endpoint distances 3 and 1, curve B has 2 and 4; the
                // minimums are 1 and 2, so A is chosen. With no top curves, First throws and the
                // catch returns an empty list.
                if (centerCurves.Count == 0)
                {
                    var st = topCurves.Select(curve => new
                    {
                        curve = curve,
                        p0 = CurveUtils.GetEndPoint(curve, 0)

                    })
                    .Select(a => new
                    {
                        curve = a.curve,
                        p0 = a.p0,
                        p1 = CurveUtils.GetEndPoint(a.curve, 1)

                    })
                    .Select(a => new
                    {
                        curve = a.curve,
                        p0 = a.p0,
                        p1 = a.p1,
                        distance0 = ProfileTopCenterPoint.DistanceTo(a.p0)

                    })
                    .Select(a => new
                    {
                        curve = a.curve,
                        p0 = a.p0,
                        p1 = a.p1,
                        distance0 = a.distance0,
                        distance1 = ProfileTopCenterPoint.DistanceTo(a.p1)

                    }).Select(a => new
                    {
                        curve = a.curve,
                        p0 = a.p0,
                        p1 = a.p1,
                        distance0 = a.distance0,
                        distance1 = a.distance1,
                        minDistance = Math.Min(a.distance0, a.distance1),
                    })
                    .OrderBy(a => a.minDistance)
                    .Select(a => a.curve)


                    
                        ;

                    centerCurves.Add(st.First());
                }
            }
            catch
            {

            }





            return centerCurves;
        }

        /// <summary>
        /// Creates frame left segments from unsorted top curves and fills the left lengths and pitches of the frame info
        /// </summary>
        /// <returns>The index of the curve following the center curve, or 0 if it was not reached</returns>
        public int FillTopLeftFrameInfo(List<Curve> topCurves, List<Curve> centerCurves, ref List<TopProfileSegment> result, out int inversedStartCounter, int indexToStartFrom, FrameInfo TopFrame, XYZ centerPointOfSegments, bool inversed = false, int startCounter = 0)
        {

            // Assigned first, so that exceptions and walks with no early exit leave it at 0.
            inversedStartCounter = 0;

            // Never changes, so a walk that does not stop early returns 0.
            int i = 0;



            try
            {

                // PitchLonZplane measures the angle about world Z, while PitchL measures it about
                // the datum plane normal.
                var basisZ = new XYZ(0, 0, 1);

                if (!inversed)
                {
                    for (int j = indexToStartFrom; j < topCurves.Count; j++)
                    {
                        Curve item = topCurves[j];

                        // The center lies inside this curve and it is the only center curve, so it
                        // becomes the last left segment. This branch cannot fire when two curves
                        // meet at a center vertex, because Count is then 2.
                        if (centerPointOfSegments != null && item.GetPointProjected(centerPointOfSegments).IsAlmostEqualTo(centerPointOfSegments) && centerCurves.Count == 1)
                        {
                            TopFrame.L_L.Add(item.ApproximateLength);
                            TopFrame.PitchL.Add(TopFrame.Left.AngleOnPlaneTo(item.GetVectorOfCurve(), DatumPlane.Normal));
                            TopFrame.PitchLonZplane.Add(TopFrame.Left.AngleOnPlaneTo(item.GetVectorOfCurve(), basisZ));

                            var s = new LeftTopProfileSegment(item, startCounter++, FrameSide.Left);                      

                            result.Add(s);

                            // A value of 1 tells the caller that the center curve was consumed
                            // here; FillFrameInfoTop passes it on as the right side's start
                            // counter.
                            inversedStartCounter = 1;

                            // Returns the index after the center curve. Example: a center curve at
                            // index 2 returns 3, and the right walk stops there.
                            j++;


                            return j;
                        }

                        

                        

                        // Pitch is the angle from Left to the curve direction about the datum
                        // normal; PitchL, PitchLonZplane and L_L each grow by one entry per curve,
                        // keeping the index of each segment's data aligned.
                        var v = item.GetVectorOfCurve();

                        var pa= TopFrame.Left.AngleOnPlaneTo(v, DatumPlane.Normal);

                        TopFrame.PitchL.Add(pa);
                        TopFrame.PitchLonZplane.Add(TopFrame.Left.AngleOnPlaneTo(v, basisZ));

                        TopFrame.L_L.Add(item.ApproximateLength);



                        // startCounter++ numbers segments in creation order from the caller's
                        // value; this number is later overwritten with the group index.
                        var s1 = new LeftTopProfileSegment(item, startCounter++, FrameSide.Left);

                        

                        result.Add(s1);

                        

                        

                        if (!inversed)
                        {
                            // The walk stops after the center curve has been added, so that curve
                            // always belongs to the left side.
                            if (item.IsCurvesEqual(centerCurves))
                            {
                                j++;

                                return j;
                            }
                        }
                    }
                }
                else
                {
                    // The backward walk includes indexToStartFrom, has no stop at the center
                    // curve, and consumes every remaining curve.
                    for (int j = topCurves.Count - 1; j >= indexToStartFrom; j--)
                    {
                        Curve item = topCurves[j];



                        if (centerPointOfSegments != null && item.GetPointProjected(centerPointOfSegments).IsAlmostEqualTo(centerPointOfSegments) && centerCurves.Count == 1)
                        {


                            TopFrame.L_L.Add(item.ApproximateLength);
                            TopFrame.PitchL.Add(TopFrame.Left.AngleOnPlaneTo(item.GetVectorOfCurve(), DatumPlane.Normal));
                            TopFrame.PitchLonZplane.Add(TopFrame.Left.AngleOnPlaneTo(item.GetVectorOfCurve(), basisZ));

                            var v = new LeftTopProfileSegment(item, startCounter++, FrameSide.Left);

                            result.Add(v);

                            inversedStartCounter = 1;

                            j++;



                            return j;
                        }



                        var vector = item.GetVectorOfCurve();

                        // The vector is negated because the walk runs backwards, so the pitch
                        // describes the curve as traversed towards indexToStartFrom.
                        if (inversed)
                        {
                            vector = vector.Negate();
                        }

                        var p = TopFrame.Left.AngleOnPlaneTo(vector, DatumPlane.Normal);

                        TopFrame.PitchL.Add(p);
                        TopFrame.PitchLonZplane.Add(TopFrame.Left.AngleOnPlaneTo(vector, basisZ));

                        TopFrame.L_L.Add(item.ApproximateLength);



                        var s1 = new LeftTopProfileSegment(item, startCounter++, FrameSide.Left);

                       

                        result.Add(s1);

                        

                    }
                }


            }
            catch
            {
            }

            return i;
        }

        /// <summary>
        /// Creates frame right segments from unsorted top curves and fills the right lengths and pitches of the frame info
        /// </summary>
        /// <returns>The index of the curve following the center curve, or 0 if it was not reached</returns>
        public int FillTopRightFrameInfo(List<Curve> topCurves,  List<Curve> centerCurves, ref List<TopProfileSegment> result, out int inversedStartCounter, int indexToStartFrom, FrameInfo TopFrame, XYZ centerPointOfSegments, bool inversed = false, int startCounter = 0)
        {
            inversedStartCounter = 0;

            // Never changes, so the method returns 0 unless a center test exits early.
            var index = 0;

            try
            {
                var basisZ = new XYZ(0, 0, 1);

                // This mirrors the left walk, writing L_R, PitchR and PitchRonZplane, measuring
                // from Right, and creating Right segments; FillFrameInfoTop calls it only with
                // inversed true, so only the backward branch below runs from there.
                if (!inversed)
                {
                    for (int j = indexToStartFrom; j < topCurves.Count; j++)
                    {
                        Curve item = topCurves[j];

                        if (centerPointOfSegments != null && item.GetPointProjected(centerPointOfSegments).IsAlmostEqualTo(centerPointOfSegments) && centerCurves.Count == 1)
                        {

                            TopFrame.L_R.Add(item.ApproximateLength);
                            TopFrame.PitchR.Add(TopFrame.Right.AngleOnPlaneTo(item.GetVectorOfCurve(), DatumPlane.Normal));
                            TopFrame.PitchRonZplane.Add(TopFrame.Right.AngleOnPlaneTo(item.GetVectorOfCurve(), basisZ));

                            var v = new RightTopProfileSegment(item, startCounter++, FrameSide.Right);

                            result.Add(v);

                            inversedStartCounter = 1;

                            j++;



                            return j;
                        }



                        var vector = item.GetVectorOfCurve();

                        var p = TopFrame.Right.AngleOnPlaneTo(vector, DatumPlane.Normal);

                        TopFrame.PitchR.Add(p);
                        TopFrame.PitchRonZplane.Add(TopFrame.Right.AngleOnPlaneTo(vector, basisZ));

                        var Ltemp = item.ApproximateLength;

                        TopFrame.L_R.Add(Ltemp);


                        var s1 = new RightTopProfileSegment(item, startCounter++, FrameSide.Right);

                        

                        result.Add(s1);




                        if (!inversed)
                        {
                            if (item.IsCurvesEqual(centerCurves))
                            {
                                j++;

                                return j;
                            }
                        }


                    }
                }
                else
                {
                    for (int j = topCurves.Count - 1; j >= indexToStartFrom; j--)
                    {
                        Curve item = topCurves[j];


                        // Fires only if the center lies inside a curve that is still at or after
                        // indexToStartFrom, which happens when the left walk did not already
                        // consume the center curve.
                        if (centerPointOfSegments != null && item.GetPointProjected(centerPointOfSegments).IsAlmostEqualTo(centerPointOfSegments) && centerCurves.Count == 1)
                        {


                            TopFrame.L_R.Add(item.ApproximateLength);
                            TopFrame.PitchR.Add(TopFrame.Right.AngleOnPlaneTo(item.GetVectorOfCurve(), DatumPlane.Normal));
                            TopFrame.PitchRonZplane.Add(TopFrame.Right.AngleOnPlaneTo(item.GetVectorOfCurve(), basisZ));

                            var v = new RightTopProfileSegment(item, startCounter++, FrameSide.Right);

                            result.Add(v);

                            inversedStartCounter = 1;

                            j++;



                            return j;
                        }



                        // Example: a horizontal right-side curve drawn left to right has a negated
                        // vector equal to Right, so its pitch is 0.
                        var vector = item.GetVectorOfCurve();

                        if (inversed)
                        {

                            vector = vector.Negate();
                        }

                        var p = TopFrame.Right.AngleOnPlaneTo(vector, DatumPlane.Normal);

                        TopFrame.PitchR.Add(p);
                        TopFrame.PitchRonZplane.Add(TopFrame.Right.AngleOnPlaneTo(vector, basisZ));

                        var Ltemp = item.ApproximateLength;

                        TopFrame.L_R.Add(Ltemp);



                        var v1 = new RightTopProfileSegment(item, startCounter++, FrameSide.Right);

                        

                        result.Add(v1);

                        
                    }
                }



            }
            catch
            { }


            return index;
        }

        /// <summary>
        /// Creates the top profile nodes and sets segment group parameters for top left and top right segment(s):
        /// - Length.
        /// - Number.
        /// - Pitch.
        /// - PitchOnZPlane.
        /// - RightNodeUID
        /// - LeftNodeUID
        /// The nodes take HalfPitchForVertical from the <see cref="FrameInfo"/> (TopFrame).
        /// </summary>
        private List<TopProfileNode> SetTopProfileSegmentGroupParametersGetNodes(LeftProfileSegmentGroup<TopProfileSegment> topLeftSegmentGroup, 
                                                                                 RightProfileSegmentGroup<TopProfileSegment> topRightSegmentGroup, FrameInfo TopFrame, 
                                                                                 XYZ frameBottomToTopDirection)
        {
            // Left nodes are added first, then right nodes; the right nodes start at offset count.
            List<TopProfileNode> result = new List<TopProfileNode>();

            // There is one left node per left segment, sitting at its right end. Node i joins
            // segment i (its left segment) and segment i+1 (its right segment). With 3 left
            // segments, nodes 0 and 1 join 0–1 and 1–2, and node 2 has no right segment because it
            // stands at the center end.
            for (int i = 0; i < TopFrame.L_L.Count; i++)
            {
                var topLeftNode = new TopLeftProfileNode(0, i);
                // HalfPitchForVerticalL is read at the same index, so it must hold at least
                // L_L.Count entries.
                topLeftNode.HalfPitchForVertical = TopFrame.HalfPitchForVerticalL[i];
                result.Add(topLeftNode);

                topLeftSegmentGroup.Segments[i].RightNodeUID = topLeftNode.UID;
                topLeftNode.LeftSegmentUID = topLeftSegmentGroup.Segments[i].UID;

                if (i != 0)
                {
                    // Segment i's left node is the previous left node; segment 0 gets no left
                    // node.
                    topLeftSegmentGroup.Segments[i].LeftNodeUID = result[i-1].UID;
                    
                }

                if (i + 1 != TopFrame.L_L.Count)
                {
                    topLeftNode.RightSegmentUID = topLeftSegmentGroup.Segments[i + 1].UID;
                }

                // Number is replaced by the group index, and Length and the pitches come from the
                // FrameInfo entries at that same index.
                topLeftSegmentGroup.Segments[i].Length = TopFrame.L_L[i];
                topLeftSegmentGroup.Segments[i].Number = i;
                topLeftSegmentGroup.Segments[i].Pitch = TopFrame.PitchL[i];
                topLeftSegmentGroup.Segments[i].PitchOnZPlane = TopFrame.PitchLonZplane[i];

                // A pitch of 2π is stored as 0, so a full turn reads as the base direction.
                if (DoubleUtilities.IsDoublesEqual(topLeftSegmentGroup.Segments[i].Pitch, 2 * Math.PI))
                {
                    topLeftSegmentGroup.Segments[i].Pitch = 0;
                }

                // NeedsVerticalStud is tested on the raw FrameInfo pitch, before the 2π-to-0
                // change above is applied.
                if (TopFrame.IsPerpendicular(TopFrame.PitchL[i]))
                {
                    topLeftNode.NeedsVerticalStud = true;
                }
                else
                {
                    topLeftNode.NeedsVerticalStud = false;
                }
            }

            // The number of left nodes, which is also the offset of the first right node in
            // result.
            var count = result.Count;

            // This mirrors the left side. Right node i sits at the left end of right segment i,
            // with segment i+1 on its left, since right segments are numbered from the outer end
            // inwards. The last right node has no left segment.
            for (int i = 0; i < TopFrame.L_R.Count; i++)
            {
                var  node = new TopRightProfileNode(0, i);

                node.HalfPitchForVertical = TopFrame.HalfPitchForVerticalR[i];

                result.Add(node);


                topRightSegmentGroup.Segments[i].LeftNodeUID = node.UID;
                node.RightSegmentUID =topRightSegmentGroup.Segments[i].UID;

                if (i != 0)
                {
                    // result[count + i - 1] is the previous right node.
                    topRightSegmentGroup.Segments[i].RightNodeUID = result[count + (i - 1)].UID;
                }

                if (i + 1 != TopFrame.L_R.Count)
                {
                    node.LeftSegmentUID = topRightSegmentGroup.Segments[i + 1].UID;
                }

                topRightSegmentGroup.Segments[i].Length = TopFrame.L_R[i];
                topRightSegmentGroup.Segments[i].Number = i;
                topRightSegmentGroup.Segments[i].Pitch = TopFrame.PitchR[i];
                topRightSegmentGroup.Segments[i].PitchOnZPlane = TopFrame.PitchRonZplane[i];

                if (DoubleUtilities.IsDoublesEqual(topRightSegmentGroup.Segments[i].Pitch, 2 * Math.PI))
                {
                    topRightSegmentGroup.Segments[i].Pitch = 0;
                }

                if (TopFrame.IsPerpendicular(TopFrame.PitchR[i]))
                {
                    node.NeedsVerticalStud = true;
                }
                else
                {
                    node.NeedsVerticalStud = false;
                }
            }

            try
            {
                for (int i = 0; i < result.Count; i++)
                {
                    // Both flags stay false for every node and are passed unchanged to
                    // GetRealPitch and IsAngle90.
                    bool selectTheShortest = false;
                    bool getRealPitchOfTheRightSegment = false;

                    var curNode = result[i];

                    var segmentLeft = ProfileSegmentUtils.Find(topLeftSegmentGroup, topRightSegmentGroup, curNode.LeftSegmentUID);
                    var segmentRight = ProfileSegmentUtils.Find(topLeftSegmentGroup, topRightSegmentGroup, curNode.RightSegmentUID);

                    // A chain-end node borrows its missing neighbour from the other chain. The
                    // node with no left segment is the innermost right node, and its right segment
                    // is the innermost right segment. Example: the last left node is paired with
                    // the innermost right segment.
                    if (segmentRight == null && string.IsNullOrWhiteSpace(curNode.RightSegmentUID))
                    {
                        var tempNode = result.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.LeftSegmentUID));

                        if (tempNode != null)
                        {
                            segmentRight = ProfileSegmentUtils.Find(topLeftSegmentGroup, topRightSegmentGroup, tempNode.RightSegmentUID);
                        }
                    }

                    // Mirror case: the node with no right segment is the innermost left node, and
                    // its left segment is lent to a node that is missing one.
                    if (segmentLeft == null && string.IsNullOrWhiteSpace(curNode.LeftSegmentUID))
                    {
                        var tempNode = result.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.RightSegmentUID));

                        if (tempNode != null)
                        {
                            segmentLeft = ProfileSegmentUtils.Find(topLeftSegmentGroup, topRightSegmentGroup, tempNode.LeftSegmentUID);
                        }
                    }

                    // A node still missing a neighbour on either side gets no PerpendicularInfo.
                    if (segmentLeft != null && segmentRight != null)
                    {
                        // For a perpendicular left segment, LeftSegmentMustRemainUnshorthened is
                        // true unless IsAngle90 reports exactly 90 degrees.
                        if (ProfileSegment.CurrentPitchIsPerpendicular(segmentLeft.GetRealPitch(getRealPitchOfTheRightSegment, frameBottomToTopDirection)))
                        {
                            if (MitterByParameters.IsAngle90(segmentLeft.GetRealPitch(getRealPitchOfTheRightSegment, frameBottomToTopDirection), selectTheShortest) == true)
                            {
                                curNode.PerpendicularInfo = new PerpendicularSegmentsProfileNodeData()
                                {
                                    LeftSegmentMustRemainUnshorthened = false
                                };
                            }
                            else
                            {
                                curNode.PerpendicularInfo = new PerpendicularSegmentsProfileNodeData()
                                {
                                    LeftSegmentMustRemainUnshorthened = true
                                };
                            }
                            
                            curNode.PerpendicularInfo.LeftSegmentIsPerpendicular = true;
                        }

                        if (ProfileSegment.CurrentPitchIsPerpendicular(segmentRight.GetRealPitch(getRealPitchOfTheRightSegment, frameBottomToTopDirection)))
                        {
                            // If the left segment already created the info, it is kept and only
                            // RightSegmentIsPerpendicular is added; otherwise new info is made
                            // using the same IsAngle90 rule.
                            if (curNode.PerpendicularInfo?.LeftSegmentIsPerpendicular == true)
                            {
                                // The info set for the perpendicular left segment is kept.
                            }
                            else if (MitterByParameters.IsAngle90(segmentRight.GetRealPitch(getRealPitchOfTheRightSegment, frameBottomToTopDirection), selectTheShortest) == true)
                            {
                                curNode.PerpendicularInfo = new PerpendicularSegmentsProfileNodeData()
                                {
                                    LeftSegmentMustRemainUnshorthened = false
                                };

                            }
                            else
                            {
                                curNode.PerpendicularInfo = new PerpendicularSegmentsProfileNodeData()
                                {
                                    LeftSegmentMustRemainUnshorthened = true
                                };
                            }

                            curNode.PerpendicularInfo.RightSegmentIsPerpendicular = true;
                        }
                    }
                }
            }
            catch { }





            // Any exception in the loop above leaves the remaining nodes without
            // PerpendicularInfo; the node list is still returned through the filter.
            return FilterOut90DegreeNodes(result, topLeftSegmentGroup, topRightSegmentGroup, frameBottomToTopDirection);
        }

        /// <summary>
        /// Marks nodes as Deleted and returns the input list with nothing removed, so callers must
        /// check the flag.
        /// </summary>
        private static List<TopProfileNode> FilterOut90DegreeNodes(List<TopProfileNode> topProfileNodes, LeftProfileSegmentGroup<TopProfileSegment> topLeftSegmentGroup, RightProfileSegmentGroup<TopProfileSegment> topRightSegmentGroup, XYZ frameBottomToTopDirection)
        {
            try
            {
                // Neighbours are compared in the order given by SortFromLeftToRight.
                var sortedFromLeftToRight = topProfileNodes.SortFromLeftToRight();



                if (sortedFromLeftToRight.Count > 1)
                {
                    for (int i = 0; i < sortedFromLeftToRight.Count - 1; i++)
                    {
                        // Each node's point comes from its adjacent segment; a null point skips
                        // the comparison for that pair.
                        var s1 = GetBottomProfileNodePoint(topLeftSegmentGroup, topRightSegmentGroup, sortedFromLeftToRight, i);

                        var s2 = GetBottomProfileNodePoint(topLeftSegmentGroup, topRightSegmentGroup, sortedFromLeftToRight, i + 1);

                        if (s1 != null && s2 != null)
                        {

                            var vector12 = s1.GetVector(s2);

                            // Two neighbours stacked vertically: the lower one is flagged. If s2
                            // lies above s1 (vector along BottomToTop), node i is deleted;
                            // otherwise node i+1 is deleted.
                            if (vector12.IsVectorsEqualAnySide(frameBottomToTopDirection))
                            {
                                if (vector12.IsVectorsEqual(frameBottomToTopDirection))
                                {
                                    sortedFromLeftToRight[i].Deleted = true;
                                }
                                else
                                {
                                    sortedFromLeftToRight[i + 1].Deleted = true;
                                }
                            }
                            else if (vector12.IsVectorsEqualAnySide(XYZ.Zero))
                            {
                                if(sortedFromLeftToRight[i].Deleted)
                                {
                                    sortedFromLeftToRight[i + 1].Deleted = true;
                                }
                            }
                        }
                    }

                    // firstLeftNode is the last left node in sorted order and lastRightNode is the
                    // first right node, normally the pair meeting at the center.
                    var firstLeftNode = sortedFromLeftToRight.LastOrDefault(x => x is TopLeftProfileNode);
                    var lastRightNode = sortedFromLeftToRight.FirstOrDefault(x => x is TopRightProfileNode);

                    if (firstLeftNode != null && lastRightNode != null)
                    {
                        // If neither is flagged, only the left one is flagged; if either is
                        // already flagged, both are flagged.
                        if (!firstLeftNode.Deleted && !lastRightNode.Deleted)
                        {
                            firstLeftNode.Deleted = true;
                        }
                        else
                        {
                            firstLeftNode.Deleted = true;
                            lastRightNode.Deleted = true;
                        }

                    }


                    // With no left nodes, or no right nodes, the last sorted node is flagged.
                    if(firstLeftNode == null)
                    {
                        if (sortedFromLeftToRight.Any())
                        {
                            sortedFromLeftToRight.Last().Deleted = true;
                        }
                    }
                    if (lastRightNode == null)
                    {
                        if (sortedFromLeftToRight.Any())
                        {
                            sortedFromLeftToRight.Last().Deleted = true;
                        }
                    }


                }
                else
                {
                    // With zero or one node, a single node is flagged as deleted.
                    if (sortedFromLeftToRight.Any())
                    {
                        sortedFromLeftToRight.First().Deleted = true;
                    }
                }
            }
            catch
            { }
            return topProfileNodes;
        }

        /// <summary>
        /// Uses the end point of the node's left segment, or the start point of its right segment
        /// when there is no left segment; returns null when neither is found, because the exception
        /// is swallowed.
        /// </summary>
        private static XYZ GetBottomProfileNodePoint(LeftProfileSegmentGroup<TopProfileSegment> topLeftSegmentGroup, 
                                                     RightProfileSegmentGroup<TopProfileSegment> topRightSegmentGroup, 
                                                     List<TopProfileNode> sortedFromLeftToRight, int i)
        {
            try
            {
                

                var s = ProfileSegmentUtils.Find(topLeftSegmentGroup, topRightSegmentGroup, sortedFromLeftToRight[i].LeftSegmentUID);

                if (s == null)
                {
                    s = ProfileSegmentUtils.Find(topLeftSegmentGroup, topRightSegmentGroup, sortedFromLeftToRight[i].RightSegmentUID);

                    return s.ProfileCurve.GetStartPoint();
                }


                return s.ProfileCurve.GetEndPoint();
            }
            catch { }

            return null;
        }
    }
}
