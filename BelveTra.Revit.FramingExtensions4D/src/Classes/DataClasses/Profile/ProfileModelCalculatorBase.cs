/*
 * Works out how each uncut profile segment relates to the cut segments that lie along it on the
 * left and right sides of a framed wall, and pulls those cut segments back wherever an opening
 * breaks them. A derived calculator passes its uncut, left and right segment lists and its profile
 * nodes to FillUncutInfo. That method links each uncut segment to its collinear cuts, sets its
 * side and end nodes through the static helpers, then moves every inner cut end away from the
 * nearest opening by the opening's side offset plus half the width of the framing there. The datum
 * plane, frame, host and core layer width given to the constructor are shared by all these steps.
 * SetSegmentSlopedFaceInfo is separate: it copies sloped-face join settings onto segments.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.GeometryAnalyzer;
using BelveTra.GeometryAnalyzer.Analyzers;
using static BelveTra.GeometryAnalyzer.Analyzers.ReintersectOnLayerByPlane;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    using Autodesk.Revit.DB;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Base for profile calculators; holds the frame context that derived classes and the protected
    /// helpers below read while shaping profile segments around openings.
    /// </summary>
    public class ProfileModelCalculatorBase
    {
        /// <summary>
        /// Supplies the LeftToRight direction in which opening side offsets and flange widths are
        /// measured. Also passed to the opening info to decide whether the width parameter drives
        /// the opening size.
        /// </summary>
        protected FrameDatumPlane DatumPlane;

        /// <summary>
        /// Set only by the constructor in this class; kept for derived calculators.
        /// </summary>
        protected XYZ ProfileTopCenterPoint;
        /// <summary>
        /// Public switch that defaults to true; nothing in this class reads it.
        /// </summary>
        public bool UseCenterAnSplitToLeftRightSegmnetGroups = true;
        
        protected readonly TotalFrame _frame;
        protected readonly FramingHost _frameHost;
        /// <summary>
        /// Core layer width handed to the joined-opening trimmer when it computes pass-through
        /// distances at the bottom of an opening.
        /// </summary>
        private readonly double _coreLayerWidth;
        /// <summary>
        /// Optional lookup of sloped-face join data keyed by profile curve; may be null, which
        /// SetSegmentSlopedFaceInfo checks before use.
        /// </summary>
        private ProfileEdgeCurvesWithSlopedFaceInfo _profileCurvesWithJoinedSlopedFaceInfo;
        
        /// <summary>
        /// Stored for derived calculators; this class does not read it.
        /// </summary>
        protected readonly CompoundStructureLayerInfo _coreLayerInfo;

        public ProfileModelCalculatorBase(FrameDatumPlane datumPlane,
            XYZ profileCenterPoint, TotalFrame frame, FramingHost frameHost, double coreLayerWidth, 
            ProfileEdgeCurvesWithSlopedFaceInfo profileCurvesWithJoinedSlopedFaceInfo, CompoundStructureLayerInfo coreLayerInfo)
        {
            // Every argument is stored unchanged, with no null checks. Later methods assume that
            // frame, frameHost and datumPlane are present.
            _profileCurvesWithJoinedSlopedFaceInfo = profileCurvesWithJoinedSlopedFaceInfo;
            DatumPlane = datumPlane;
            ProfileTopCenterPoint = profileCenterPoint;
            _frame = frame;
            _frameHost = frameHost;
            _coreLayerWidth = coreLayerWidth;
            _coreLayerInfo = coreLayerInfo;
        }

        /// <summary>
        /// For each uncut segment, collects the left and right segments collinear with it as its
        /// cuts, links them to it and copies length and pitch onto it. When the frame has openings,
        /// it trims each cut end that lies inside the uncut span back from the nearest opening.
        /// Cuts and the uncut segment are changed in place. The two bool parameters are accepted
        /// but never read here.
        /// </summary>
        protected void FillUncutInfo<T,Y>(Document doc, List<FrameOpening> frameOpenings,
            List<T> uncutSegments, List<T> leftSegments, List<T> rightSegments, List<Y> profileNodes, bool prioritizeCorrectBehaviourForDifferentHorSlopedOffsets, bool isProfileRecaclulatedBecauseOfDifferentOffsetsOrRotateBySlope) where T : ProfileSegment where Y : ProfileNode
        {
            // Any exception that reaches this outer catch ends the work for all remaining uncut
            // segments; changes already made stay in place.
            try
            {
                foreach (var uncut in uncutSegments)
                {
                    // The uncut line is the reference for finding its cuts and for the endpoint
                    // tests that decide which cut ends may move.
                    var uncutLine = uncut.ProfileCurve.GetLine();

                    List<T> cuts = new List<T>();
                    // A left segment counts as a cut of this uncut segment only when Intersect
                    // reports its line as Equal to the uncut line. Left cuts keep their list
                    // order.
                    cuts.AddRange(leftSegments?.FindAll(x => x.ProfileCurve.GetLine().Intersect(uncutLine) == SetComparisonResult.Equal)?.ToList());
                    List<T> rightCuts = rightSegments?.FindAll(x => x.ProfileCurve.GetLine().Intersect(uncutLine) == SetComparisonResult.Equal)?.ToList();
                    // Right cuts are reversed before they are appended, so the combined list
                    // begins with the left cuts. The order matters: cuts[0] is flagged to place
                    // the uncut segment and supplies its pitch, the first cut supplies its left
                    // node and the last cut supplies its right node.
                    rightCuts.Reverse();
                    cuts.AddRange(rightCuts);

                    if (cuts.Count > 0)
                    {
                        var allOpenings = frameOpenings.SelectMany(x => x.GetSingleFrameOpenings(false)).ToList();

                        // Only a single cut can be redundant: if it matches the uncut line within
                        // 0.0001 in either direction, nothing is linked, measured or trimmed for
                        // this uncut segment.
                        if (cuts.Count == 1)
                        {
                            if (CurveUtils.IsCurvesEqualAnyDirection(uncutLine, cuts[0].ProfileCurve.GetLine(), 0.0001))
                            {
                                continue; //uncut segment already has an equal cut below it
                            }
                        }

                        // Side and end nodes are set before any trimming, so they come from the
                        // cuts as they were found, not from the trimmed geometry.
                        SetUncutSegmentSide<T,Y>(uncut, cuts);
                        cuts[0].PlaceUncutSegment = true;
                        cuts.ForEach(x=>x.UnCutSegment = uncut);
                        SetUncutProfileNodes<T, Y>(uncut, cuts, profileNodes);

                        // Length comes from the untrimmed uncut line. It is only recomputed later
                        // when a bottom segment is shortened for an opening without a valid bottom
                        // side.
                        uncut.Length = uncutLine.ApproximateLength;
                        uncut.Pitch = cuts[0].Pitch;
                        uncut.PitchOnZPlane = cuts[0].PitchOnZPlane;

                        var uncutStartPoint = CurveUtils.GetEndPoint(uncutLine, 0);
                        var uncutEndPoint = CurveUtils.GetEndPoint(uncutLine, 1);
                        // Starts as the direction of the uncut line, but each cut in the loop
                        // below replaces it with that cut's own direction.
                        var uncutVector = VectorUtils.GetVector(uncutStartPoint,uncutEndPoint);

                        // With no openings there is nothing to trim against, so the linked cuts
                        // keep their original geometry and length.
                        if (allOpenings != null && allOpenings.Count > 0)
                        {
                            foreach (T cut in cuts)
                            {
                                // A failure on one cut is swallowed so the remaining cuts of the
                                // same uncut segment are still processed.
                                try
                                {
                                    var cutStart = cut.ProfileCurve.GetStartPoint();
                                    var cutEnd = cut.ProfileCurve.GetEndPoint();
                                    uncutVector = cut.ProfileCurve.GetVector();

                                    // A cut end may move only if it touches neither end of the
                                    // uncut line. That means the cut was split inside the span,
                                    // for example by an opening, and is not part of the span's
                                    // outer boundary.
                                    var startCanBeChanged = PointUtils.IsTwoPointsEqual(uncutStartPoint, cutStart) == false && PointUtils.IsTwoPointsEqual(uncutEndPoint, cutStart) == false;
                                    var endCanBeChanged = PointUtils.IsTwoPointsEqual(uncutStartPoint, cutEnd) == false && PointUtils.IsTwoPointsEqual(uncutEndPoint, cutEnd) == false;

                                    if (startCanBeChanged)
                                    {
                                        // Picks the nearest opening for which the vector from
                                        // cutStart to its location point is reported as pointing
                                        // along the negated LeftToRight direction, that is, an
                                        // opening on the left of the start. If none qualifies, the
                                        // nearest opening in any direction is used. allOpenings is
                                        // never empty here because of the guard above.
                                        var fOpening = allOpenings.OrderBy(x => x.OpeningInfo.LocationPoint.GetXYZ().DistanceTo(cutStart))
                                            .FirstOrDefault(op => VectorUtils.IsVectorPointingToSide(
                                                VectorUtils.GetVector(cutStart, op.OpeningInfo.LocationPoint.GetXYZ()),
                                                _frameHost.Fv.LeftToRight.Negate(), 0.0));
                                        if (fOpening == null)
                                        {
                                            fOpening = allOpenings.OrderBy(x => x.OpeningInfo.LocationPoint.GetXYZ().DistanceTo(cutStart)).FirstOrDefault();
                                        }

                                        var vectorToOpening = VectorUtils.GetVector(fOpening.OpeningInfo.LocationPoint.GetXYZ(),
                                            cutStart);
                                        // At the start end the shift direction is always the cut's
                                        // own direction, so the start moves forward along the cut,
                                        // away from the opening on its left.
                                        vectorToOpening = uncutVector;
                                        var flange = 0.0;
                                        var halfFlange = 0.0;
                                        // The right side offset is used because the start of a cut
                                        // faces the opening's right side.
                                        var offsetRight = fOpening.OpeningInfo.OffsetInfo.RightOffset; 
                                        // A joined opening gets its flange and offset from the
                                        // in-between framing of the join. A standalone opening
                                        // uses the innermost element width at its bottom on the
                                        // right side.
                                        var jOpening = frameOpenings.Find(x => x.IsJoinedOpening() && x.JoinedOpening.OpeningsInJoin.Any(y => y.IsEqualOpenings(fOpening)));
                                        if (jOpening != null)
                                        {
                                            try
                                            {
                                                InBetweenBase inBetweenBase = new InBetweenBase(_frameHost, _frame, _frameHost.Fv);
                                                var inBetweens = inBetweenBase.GetInBetweens(jOpening.JoinedOpening, false);
                                                // Only the in-between whose left item is this
                                                // opening applies, because the cut start sits just
                                                // right of that opening.
                                                var currentInbetween = inBetweens.Find(x => x.InBetween.Left.Item == fOpening.OpeningInfo.OpeningUID);
                                                if (currentInbetween != null)
                                                {
                                                    double joinedLeftWidth;
                                                    double joinedLeftOffset;
                                                    double joinedLeftFlange;
                                                    TwoElementsConnectionType cnf;

                                                    // The start-side call passes true as its first
                                                    // trailing flag, and the end-side call passes false.
                                                    // When the trimmer reports the member as trimmed
                                                    // (result false), flange and half width come from
                                                    // the joined-left outputs: half is width plus
                                                    // offset, not flange/2.
                                                    var notTrimmed = currentInbetween.Config.Trimmer.GetPassThroughDistanceBottom(_frameHost.Fv,
                                                        currentInbetween, _frameHost.Document, _frame.CommonWallFrameInfo.ToolsSettings, _coreLayerWidth,
                                                        out joinedLeftWidth,
                                                        out joinedLeftOffset,
                                                        out joinedLeftFlange,
                                                        out cnf, true, true);
                                                    if (notTrimmed == false)
                                                    {
                                                        flange = joinedLeftFlange;
                                                        halfFlange = joinedLeftWidth + joinedLeftOffset;
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // When the member passes through untrimmed, the
                                                            // bottom trimmer's first item side width is used
                                                            // instead, halved for the shift. Example: a width of
                                                            // 0.25 gives flange 0.25 and halfFlange 0.125. A
                                                            // null width leaves both at zero.
                                                            var uncutSegmentsStartFlange = currentInbetween.Config.BottomTrimmer.DoublePositionJoin.GetFirstItemSideWidth(doc, _frame.GetCurrentLayerWidth());
                                                            if (uncutSegmentsStartFlange != null)
                                                            {
                                                                flange = uncutSegmentsStartFlange.Value;
                                                                halfFlange= uncutSegmentsStartFlange.Value/2;
                                                            }
                                                        }
                                                        catch
                                                        {

                                                        }
                                                    }

                                                    // When the trimmer excludes opening side offsets,
                                                    // only the flange half width is used to pull the cut
                                                    // back.
                                                    if (currentInbetween.Config.Trimmer.IncludeOpeningSideOffsets == false)
                                                    {
                                                        offsetRight = 0;
                                                    }
                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        else
                                        {
                                            // Standalone opening: the shift is half the innermost
                                            // bottom element width on the right. Example: a width
                                            // of 0.25 gives halfFlange 0.125.
                                            flange = fOpening.GetMostInsideElementsWidthAtBottom(doc, FrameSide.Right,
                                                _frame);
                                            halfFlange = flange / 2;
                                        }

                                        var startingNode = profileNodes.Find(x => x.UID == cut.LeftNodeUID);
                                        if (startingNode != null)
                                        {
                                            // Clearing DLR on the node at the trimmed start marks
                                            // it as an end defined by the opening. The slope at P0
                                            // is then taken from the cut direction against the
                                            // frame's vertical.
                                            startingNode.DLR = 0;
                                            cut.SlopeP0 = uncutVector.GetSlope(_frame.CommonWallFrameInfo.FrameV, true);
                                        }
                                        // When the width parameter drives the opening size, the
                                        // cut start is first moved to the opening's right jamb.
                                        // The opening location is projected onto the frame plane
                                        // through cutStart, moved half the width along
                                        // LeftToRight, then carried vertically onto the plane that
                                        // contains the cut. The vertical line is used so the point
                                        // stays above the jamb even on a sloped cut.
                                        if (fOpening.OpeningInfo.WidthParameterDrivesOpeningSize(DatumPlane))
                                        {
                                            var plane = Plane.CreateByNormalAndOrigin(_frameHost.Fv.Normal, cutStart);
                                            var projectedPoint = ProjectionUtils.PointProjectionOnPlane(plane, fOpening.OpeningInfo.LocationPoint.GetXYZ());
                                            var widthPlane = Plane.CreateByNormalAndOrigin(cut.ProfileCurve.GetVector().CrossProduct(_frameHost.Fv.Normal),
                                                cutStart);
                                            var linePoint = projectedPoint + DatumPlane.LeftToRight * fOpening.OpeningInfo.Width / 2;
                                            linePoint = LineUtils.NewLineUnbound(linePoint, _frameHost.Fv.BottomToTop).CurvePlaneIntersection(widthPlane, true);
                                            cutStart = linePoint;
                                        }
                                        // The pull-back is measured along LeftToRight and then
                                        // converted into a distance along the cut direction.
                                        // Example: offsetRight 0.1 with halfFlange 0.125 gives
                                        // whatToSubtract 0.225 before conversion.
                                        var whatToSubtract = (offsetRight + halfFlange);
                                        var newStart = cutStart + vectorToOpening * PointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(whatToSubtract, DatumPlane.LeftToRight, vectorToOpening);
                                        var line = LineUtils.NewLineBound(newStart, cutEnd);
                                        cut.ProfileCurve.SetCurve(line);
                                        // cutStart is updated so that a trim of the end in the
                                        // same pass builds its line from the new start, not the
                                        // original one.
                                        cutStart = newStart;
                                        cut.StartIsCuttedByOpening = true;
                                        cut.StartIsCuttedFlange = flange;


                                        // When the opening has no valid bottom side, a bottom
                                        // uncut segment is cut back as well, so it starts at the
                                        // cut's new start. Its length is recomputed to match.
                                        if (fOpening.OpeningInfo.IsOpeningBottomSideValid() == false && uncut is BottomProfileSegment)
                                        {
                                            uncut.ProfileCurve.SetCurve(LineUtils.NewLineBound(cutStart, uncut.ProfileCurve.GetEndPoint()));
                                            uncut.Length = uncut.ProfileCurve.GetCurve().ApproximateLength;
                                        }

                                        // Records that the new start comes from neighbouring
                                        // framing, not from the cut's own geometry.
                                        cut.LeftLengthen = new EndLengthen(_frameHost.Fv.LeftToRight, newStart, EndLengthenType.ExternallyLengthenedByOtherElements);
                                    }

                                    if (endCanBeChanged)
                                    {
                                        // Mirror of the start case: the nearest opening whose
                                        // location lies in the LeftToRight direction from cutEnd,
                                        // falling back to the nearest opening overall.
                                        var fOpening = allOpenings.OrderBy(x => x.OpeningInfo.LocationPoint.GetXYZ().DistanceTo(cutEnd))
                                            .FirstOrDefault(op => VectorUtils.IsVectorPointingToSide(
                                                VectorUtils.GetVector(cutEnd, op.OpeningInfo.LocationPoint.GetXYZ()),
                                                _frameHost.Fv.LeftToRight, 0.0));
                                        if (fOpening == null)
                                        {
                                            fOpening = allOpenings.OrderBy((x => x.OpeningInfo.LocationPoint.GetXYZ().DistanceTo(cutEnd))).FirstOrDefault();
                                        }

                                        double flange = 0.0;
                                        double halfFlange = 0.0;
                                        // The left side offset is used because the end of a cut
                                        // faces the opening's left side.
                                        var offsetLeft = fOpening.OpeningInfo.OffsetInfo.LeftOffset;
                                        var jOpening = frameOpenings.Find(x => x.IsJoinedOpening() && x.JoinedOpening.OpeningsInJoin.Any(y => y.IsEqualOpenings(fOpening)));
                                        if (jOpening != null)
                                        {
                                            try
                                            {
                                                InBetweenBase inBetweenBase = new InBetweenBase(_frameHost, _frame, _frameHost.Fv);
                                                var inBetweens = inBetweenBase.GetInBetweens(jOpening.JoinedOpening, false);
                                                // Only the in-between whose right item is this
                                                // opening applies, because the cut end sits just
                                                // left of that opening.
                                                var currentInbetween = inBetweens.Find(x => x.InBetween.Right.Item == fOpening.OpeningInfo.OpeningUID);
                                                if (currentInbetween != null)
                                                {
                                                    double joinedLeftWidth;
                                                    double joinedLeftOffset;
                                                    double joinedLeftFlange;
                                                    TwoElementsConnectionType cnf;
                                                    
                                                    var notTrimmed = currentInbetween.Config.Trimmer.GetPassThroughDistanceBottom(_frameHost.Fv,
                                                        currentInbetween, _frameHost.Document, _frame.CommonWallFrameInfo.ToolsSettings, _coreLayerWidth, 
                                                        out joinedLeftWidth,
                                                        out joinedLeftOffset,
                                                        out joinedLeftFlange,
                                                        out cnf, false, true);
                                                    if (notTrimmed == false)
                                                    {
                                                        flange = joinedLeftFlange;
                                                        halfFlange = joinedLeftWidth + joinedLeftOffset;
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // Same untrimmed fallback as at the start: a full
                                                            // side width for flange and half of it for the
                                                            // shift. A null result leaves both at zero.
                                                            var uncutSegmentsStartFlange = currentInbetween.Config.BottomTrimmer.DoublePositionJoin.GetFirstItemSideWidth(doc, _frame.GetCurrentLayerWidth());
                                                            if (uncutSegmentsStartFlange != null)
                                                            {
                                                                halfFlange= uncutSegmentsStartFlange.Value/2;
                                                                flange = uncutSegmentsStartFlange.Value;
                                                            }
                                                        }
                                                        catch
                                                        {

                                                        }
                                                    }

                                                    if (currentInbetween.Config.Trimmer.IncludeOpeningSideOffsets == false)
                                                    {
                                                        offsetLeft = 0;
                                                    }
                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        else
                                        {
                                            flange = fOpening.GetMostInsideElementsWidthAtBottom(doc, FrameSide.Left,
                                                _frame);
                                            halfFlange = flange / 2;
                                        }

                                        // The direction of the end shift is the cut direction or
                                        // its reverse, chosen by whether the vector from the
                                        // opening location to the current cutStart points along
                                        // that direction.
                                        var vectorToOpening = VectorUtils.GetVector(fOpening.OpeningInfo.LocationPoint.GetXYZ(),
                                            cutStart);

                                        if (VectorUtils.IsVectorPointingToSide(vectorToOpening, uncutVector, 0.0))
                                        {
                                            vectorToOpening = uncutVector;
                                        }
                                        else
                                        {
                                            vectorToOpening = uncutVector.Negate();
                                        }

                                        var endingNode = profileNodes.Find(x => x.UID == cut.RightNodeUID);
                                        if (endingNode != null)
                                        {
                                            endingNode.DLR = 0;
                                            // Unlike SlopeP0, the slope at P1 is read from the
                                            // cut's current curve, which may already have a
                                            // trimmed start.
                                            cut.SlopeP1 = cut.ProfileCurve.GetVector().GetSlope(_frame.CommonWallFrameInfo.FrameV, true);
                                        }

                                        // Same jamb snapping as at the start, but the move runs
                                        // half the width opposite LeftToRight, toward the
                                        // opening's left jamb.
                                        if (fOpening.OpeningInfo.WidthParameterDrivesOpeningSize(DatumPlane))
                                        {
                                            var plane = Plane.CreateByNormalAndOrigin(_frameHost.Fv.Normal, cutEnd);
                                            var projectedPoint = ProjectionUtils.PointProjectionOnPlane(plane, fOpening.OpeningInfo.LocationPoint.GetXYZ());
                                            var widthPlane = Plane.CreateByNormalAndOrigin(cut.ProfileCurve.GetVector().CrossProduct(_frameHost.Fv.Normal),
                                                cutEnd);
                                            var linePoint = projectedPoint + DatumPlane.LeftToRight.Negate() * fOpening.OpeningInfo.Width / 2;
                                            linePoint = LineUtils.NewLineUnbound(linePoint, _frameHost.Fv.BottomToTop).CurvePlaneIntersection(widthPlane, true);
                                            cutEnd = linePoint;
                                        }
                                        var whatToSubtract = (offsetLeft + halfFlange);
                                        // Worked through the same way as the start: offsetLeft
                                        // plus halfFlange, converted from LeftToRight to the
                                        // chosen shift direction. The new line keeps cutStart,
                                        // including any start trim made in this pass.
                                        var newEnd = cutEnd + vectorToOpening * PointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(whatToSubtract, DatumPlane.LeftToRight, vectorToOpening);
                                        var line = LineUtils.NewLineBound(cutStart, newEnd);
                                        cut.ProfileCurve.SetCurve(line);
                                        cut.EndIsCuttedByOpening = true;
                                        cut.EndIsCuttedByFlange = flange;

                                        // A bottom uncut segment is cut back to end at the cut's
                                        // new end when the opening's bottom side is not valid.
                                        if (fOpening.OpeningInfo.IsOpeningBottomSideValid() == false && uncut is BottomProfileSegment)
                                        {
                                            uncut.ProfileCurve.SetCurve(LineUtils.NewLineBound(uncut.ProfileCurve.GetStartPoint(), newEnd));
                                            uncut.Length = uncut.ProfileCurve.GetCurve().ApproximateLength;
                                        }

                                        cut.RightLengthen = new EndLengthen(_frameHost.Fv.LeftToRight, newEnd, EndLengthenType.ExternallyLengthenedByOtherElements);
                                    }

                                    // Length is recomputed after either trim. If an exception
                                    // occurs earlier for this cut, the curve may already be
                                    // changed while its length stays as it was.
                                    cut.Length = cut.ProfileCurve.GetLength();
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// When the cuts come from both sides, the uncut segment takes the side of a cut numbered
        /// 0: Left wins over Right, and Left is the default when neither has one. When all cuts
        /// share a side, that side is used. The list must not be empty, since Last throws on an
        /// empty list and nothing here catches it. Y is not used in the body.
        /// </summary>
        public static void SetUncutSegmentSide<T,Y>(T uncut, List<T> segmentCuts) where T : ProfileSegment where Y : ProfileNode
        {
            if (segmentCuts.Select(x => x.Side).Distinct().Count() > 1)
            {
                var hasLeft = segmentCuts.Find(x =>
                                  x.Side == FrameSide.Left &&
                                  x.Number == 0) != null;
                var hasRight = segmentCuts.Find(x =>
                                   x.Side == FrameSide.Right &&
                                   x.Number == 0) != null;

                if (hasLeft)
                {
                    uncut.Side = FrameSide.Left;
                }
                else
                {
                    if (hasRight)
                    {
                        uncut.Side = FrameSide.Right;
                    }
                    else
                    {
                        uncut.Side = FrameSide.Left;
                    }
                }
            }
            else
            {
                uncut.Side = segmentCuts.Last().Side;
            }
        }

        /// <summary>
        /// Sets the left node first and then the right node; each is guarded separately, so a
        /// failure on one does not stop the other.
        /// </summary>
        public static void SetUncutProfileNodes<T,Y>(T uncut, List<T> segmentCuts, List<Y> profileNodes)
            where T : ProfileSegment where Y : ProfileNode
        {
            SetUncutLeftProfileNode<T, Y>(uncut, segmentCuts, profileNodes);
            SetUncutRightProfileNode<T,Y>(uncut, segmentCuts, profileNodes);
        }

        /// <summary>
        /// The right node comes from the last cut, which after the reversal in FillUncutInfo is the
        /// first right segment in its original order. With no cuts it falls back to the last
        /// profile node. An empty node list throws inside the try and leaves RightNodeUID
        /// unchanged.
        /// </summary>
        public static void SetUncutRightProfileNode<T,Y>(T uncut, List<T> segmentCuts, List<Y> profileNodes) where T : ProfileSegment where Y : ProfileNode
        {
            try
            {
                if (segmentCuts.Any())
                {
                    uncut.RightNodeUID = segmentCuts.Last().RightNodeUID;
                }
                else
                {
                    uncut.RightNodeUID = profileNodes.Last().UID;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The left node comes from the first cut, which is the first left segment when any left
        /// segment matched. With no cuts it falls back to the first profile node; an empty node
        /// list leaves LeftNodeUID unchanged.
        /// </summary>
        public static void SetUncutLeftProfileNode<T,Y>(T uncut, List<T> segmentCuts, List<Y> profileNodes) where T : ProfileSegment where Y : ProfileNode
        {
            try
            {
                if (segmentCuts.Any())
                {
                    uncut.LeftNodeUID = segmentCuts.First().LeftNodeUID;
                }
                else
                {
                    uncut.LeftNodeUID = profileNodes.First().UID;
                }
            }
            catch
            {
                // ignored
            }
        }
        
        /// <summary>
        /// Copies the sloped-face join angle and normal onto each segment whose curve has an entry
        /// in the shared lookup. Segments without an entry, or when the lookup is null, are left
        /// untouched. An exception stops processing of the remaining segments.
        /// </summary>
        protected void SetSegmentSlopedFaceInfo<T>(List<T> profileCurves) where T : ProfileSegment
        {
            try
            {
                foreach (var profileCurve in profileCurves)
                {
                    if (_profileCurvesWithJoinedSlopedFaceInfo is object)
                    {
                        var slopedFaceInfo = _profileCurvesWithJoinedSlopedFaceInfo.FindByCurve(profileCurve.ProfileCurve.GetCurve());
                        if (slopedFaceInfo is object)
                        {
                            // Each setting is copied only when the source has it, so a segment can
                            // receive the angle without the normal, or the other way round. The
                            // setting names must match between source and target.
                            if (slopedFaceInfo.GetSetting("ThisProfileCurveJoinsToSlopedFaceAtAngle",
                                    out double sflog))
                            {
                                profileCurve.SetSetting("ThisProfileCurveJoinsToSlopedFaceAtAngle", sflog);
                            }

                            if (slopedFaceInfo.GetSetting("ThisProfileCurveJoinsToSlopedFaceWithNormal",
                                    out SerializableXYZ sflnog))
                            {
                                profileCurve.SetSetting("ThisProfileCurveJoinsToSlopedFaceWithNormal", sflnog);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
