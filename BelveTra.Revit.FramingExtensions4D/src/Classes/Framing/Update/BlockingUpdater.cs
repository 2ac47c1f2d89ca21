/*
 * Builds one row of noggings across a frame: the main TryAddNogging intersects a measuring line
 * with the outer profile, collapses coincident crossings and walks each consecutive pair of
 * crossings as a candidate nogging between two members. Each candidate passes a chain of checks
 * (segment validity, opening boxes, optional lengthening through an opening, minimum length,
 * crossing of plates and diagonal bounds) before a HorizontalFrameSegment is built, numbered,
 * given end angles and cut heights, and handed to a BayCountManager chosen by bay type. The int
 * overload derives the measuring line from ArrayNoggingsLimits and returns the updated running
 * number. The remaining static methods compute widths, trimmed check lines and signed slope
 * angles, and GetAngle reads the shared DIAGONAL_NOGGINGS switch.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Repository;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingDimensioning;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Utilities;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// The class holds no instance state; its only field is the public static DIAGONAL_NOGGINGS
    /// flag, so each method works from its arguments plus that flag.
    /// </summary>
    public class BlockingUpdater
    {

        /// <summary>
        /// Global switch read by GetAngle: while true, horizontal noggings take their slope from
        /// GetStartSlopeNewWay instead of BeamCreator.GetSlope. Being public, static and mutable,
        /// changing it affects every call made afterwards in the process.
        /// </summary>
        public static bool DIAGONAL_NOGGINGS = true;


        /// <summary>
        /// Processes one row of crossings. number and rowNumber are running counters passed by ref:
        /// number rises once for each nogging object created, before it is assigned, so the first
        /// one in a call gets the caller's value plus one; rowNumber rises at most once per call,
        /// the first time a nogging is created. Results reach neededNoggings only through the bay
        /// manager, and any exception is swallowed and ends the row.
        /// </summary>
        public static void TryAddNogging(FrameDatumPlane datumPlane, FramePolygon framePolygon, double spacing, Document doc, NoggingInfo noggingInfo,
            XYZ neededCurveDirection, List<OrientedXYZBox> openingBoxes, List<OrientedXYZBox> openingBoxesRealHeight,
            CalculatedOuterProfile calculated, List<HorizontalFrameSegment> neededNoggings, double blockingB,
            XYZ arrayDirection, Plane tspPlane, XYZ maxMeasuringPoint, ref int number, TotalFrame frame, double minLengthOfNogging, FrameAsCurveModel frameCurveModel, CalculatedOuterProfile calculatedForCrossTopBottomToStudCheck,
            Curve intersectionLine, XYZ currentP, bool isHorizontalNoggings, bool tryToLengthenSidingIfLesThenHaftInterectsWithOpening, XYZ frameBottomToTopDirection,
            ref int rowNumber, ArrayNoggingsLimits arrayLimits = null, bool allowOnMaxPoint = false, BelveTra.WorkshopDrawings.Model.TwoBoundingPlanes bouningRangeOfValidShorthenToStud = null,
            XYZ externalNoggingLeftToRightDirection = null)
        {
            // Outer guard: an exception outside the per-pair try ends the whole row silently, and
            // OnOneRowOfIntersectionsProcessed is then not reached.
            try
            {
                // ct is only read later, to exclude siding configurations and WoodLog with
                // CutLogEnds from the plate-to-plate cut suppression.
                ConfigurationType ct = noggingInfo.GetConfigurationType(frame);

                // The pair loop treats this list as ordered: each candidate spans intersections[i]
                // to intersections[i + 1].
                List<CurveAndSegmentInfo> intersections = calculated.GetIntersections(intersectionLine, true, neededCurveDirection, datumPlane);

                // Coincident crossings must be collapsed first, otherwise two equal points would
                // form a zero-length candidate between them.
                RemoveDuplicateIntersections(intersections);

                // Starts true and is flipped at the top of every pass of the inner loop, so the
                // first pass runs with false (no alternating offset), and retries flip it as well,
                // not only created noggings.
                bool alternating = true;
                // Guards rowNumber so that it advances once per call, on the first nogging
                // actually created.
                bool rowNumberIsSet = false;
                XYZ vectorFromMaxPointToPointOnPlane = VectorUtils.GetVectorOnPlane(currentP, maxMeasuringPoint, tspPlane);
                // Direction used to offset the bottom and top check lines; an external
                // left-to-right direction, when given, replaces arrayDirection for this, but not
                // for the alternating offset in GetNoggingLines or for the position test below.
                XYZ curLeftToRight = arrayDirection;

                if (externalNoggingLeftToRightDirection != null)
                {
                    curLeftToRight = externalNoggingLeftToRightDirection;
                }


                // The row is only processed when the plane vector VectorUtils.GetVectorOnPlane
                // gives for currentP and maxMeasuringPoint matches arrayDirection; with
                // allowOnMaxPoint a zero vector, where currentP coincides with the max point, is
                // accepted as well.
                bool movedIsAlmostEqual = vectorFromMaxPointToPointOnPlane.IsAlmostEqualTo(arrayDirection);

                if (allowOnMaxPoint)
                {
                    movedIsAlmostEqual |= vectorFromMaxPointToPointOnPlane.IsAlmostEqualTo(XYZ.Zero);
                }

                // Any other relation between currentP and the max point leaves this row without
                // noggings.
                if (!movedIsAlmostEqual)
                {
                    return;
                }


                // The bay manager can substitute the crossing used at each end (GetCurrent,
                // GetNext), records invalid pairs and decides whether a built nogging is actually
                // added to neededNoggings.
                BayCountManager bayManager = GetBayManager(noggingInfo, frame, intersections);


                // With fewer than two crossings the body never runs.
                // LethThroughIfLessThenHalfIntersectsOpening may increment i inside the body, and
                // the loop then continues from the advanced index.
                for (int i = 0; i < intersections.Count - 1; ++i)
                {
                    CurveAndSegmentInfo current = bayManager.GetCurrent(intersections[i]);

                    // Set by the lengthening step when a retry should span to the crossing after
                    // next; it relaxes the opening checks in CenterIntersectsOpeningBoxes on that
                    // retry.
                    bool missLastTakeNext = false;

                    // Runs once per pair, except after a lengthening through an opening: continue
                    // then retries with the same current and the following crossing as next. Every
                    // other path ends with break.
                    while (true)
                    {
                        // Re-read on each retry with the possibly advanced i, and later combined
                        // with the minimum-length result before the nogging is added.
                        bool bayCountOk = bayManager.CheckBayCount(i);


                        alternating = !alternating;

                        // Any exception while handling this pair, including an index past the end
                        // after a lengthening step, breaks out to the next pair without adding
                        // anything.
                        try
                        {
                            //X---------A|B---------Y
                            CurveAndSegmentInfo next = bayManager.GetNext(intersections[i + 1]);

                            // First check uses only the two end crossings and the polygon, before
                            // any geometry is built; a failure marks the pair invalid in the bay
                            // manager and moves on.
                            if (!NoggingsUpdater.IsNoggingBetweenSegmentsValid(current, next, noggingInfo.CrossTopBottomToStud, framePolygon, doc, datumPlane, noggingInfo))
                            {
                                bayManager.CurrentAndNextFormsInvalidSegment();
                                break;
                            }


                            // Builds the center, bottom and top lines of the candidate; with an
                            // alternating offset they are moved along arrayDirection and all three
                            // come back null when the shifted line misses either end member.
                            GetNoggingLines(out Curve nogggingCenterLine, out Curve noggingBottomLine, out Curve noggingTopLine, isHorizontalNoggings, datumPlane, noggingInfo,
                                neededCurveDirection, blockingB, arrayDirection, alternating, current, next, currentP,
                                externalNoggingLeftToRightDirection);


                            if (nogggingCenterLine == null)
                            {
                                bayManager.CurrentAndNextFormsInvalidSegment();
                                break;
                            }

                            nogggingCenterLine.MakeCurveGoDirection(neededCurveDirection);

                            // Second validity check on the built lines against the frame model;
                            // segmentName from it is stored on the nogging later under
                            // NoggingIsOnlyThroughOpening.
                            bool skip = !NoggingsUpdater.IsNoggingBetweenSegmentsValid(frameCurveModel, nogggingCenterLine, noggingBottomLine, doc, out string segmentName);

                            if (skip)
                            {
                                bayManager.CurrentAndNextFormsInvalidSegment();
                                break;
                            }


                            // skip may be set true here, or left false when the lengthening option
                            // finds the bottom or top edge clear of the opening boxes.
                            skip = CheckOpeningIntersections(doc, noggingInfo, openingBoxes, openingBoxesRealHeight, frame, nogggingCenterLine,
                                noggingBottomLine, missLastTakeNext, noggingTopLine, current, next, skip, tryToLengthenSidingIfLesThenHaftInterectsWithOpening);


                            if (skip)
                            {
                                bayManager.CurrentAndNextFormsInvalidSegment();
                                break;
                            }


                            // When next sits on an opening side that the candidate only partly
                            // overlaps, this advances i and sets missLastTakeNext; continue then
                            // retries the same current with the crossing beyond, so the nogging is
                            // carried through the opening.
                            if (LethThroughIfLessThenHalfIntersectsOpening(neededCurveDirection, openingBoxesRealHeight, curLeftToRight, frame, next, noggingBottomLine,
                                noggingTopLine, tryToLengthenSidingIfLesThenHaftInterectsWithOpening, ref i, ref missLastTakeNext, frameCurveModel, intersections, isHorizontalNoggings, calculated))
                            {
                                continue;
                            }


                            // Plate-to-plate pairs pass regardless of length.
                            bool minLengthOfNoggingPassed = IsMinLengthPass(minLengthOfNogging, nogggingCenterLine, current, next);


                            // SplitAtDouble lets short candidates through to the creation step so
                            // the bay manager can be told about them through
                            // CurrentAndNextFormsInvalidSegmentMinLength; they are not added,
                            // because bayCountOk is cleared below.
                            if (nogggingCenterLine != null && (minLengthOfNoggingPassed || noggingInfo.BayType == NoggingBayType.SplitAtDouble) && !skip)
                            {
                                // May move current, next and the center line onto a stud when
                                // crossing plates isn't allowed, or for diagonal placement inside
                                // the bounding planes; a true result rejects the candidate.
                                skip = CheckIfCanCross(datumPlane, noggingInfo, neededCurveDirection, frame, calculatedForCrossTopBottomToStudCheck, ref current,
                                    isHorizontalNoggings, frameBottomToTopDirection, ref next, ref nogggingCenterLine, skip, bouningRangeOfValidShorthenToStud);


                                if (!skip)
                                {
                                    // A candidate that only got here through SplitAtDouble fails
                                    // this and is reported to the bay manager instead of added.
                                    bayCountOk &= minLengthOfNoggingPassed;

                                    if (!rowNumberIsSet)
                                    {
                                        rowNumber++;
                                        rowNumberIsSet = true;
                                    }

                                    // Incremented before construction, so numbering continues from
                                    // the value the caller passed in.
                                    number++;

                                    // Built from the possibly shortened center line and the
                                    // possibly replaced end crossings; the UIDs of both end
                                    // segments are kept as left and right.
                                    HorizontalFrameSegment nogging =
                                       new HorizontalFrameSegment(nogggingCenterLine, number,
                                            FrameSide.Left)
                                       {
                                           LeftUID = current.Seg.UID,

                                           RightUID = next.Seg.UID,
                                           RowNumber = rowNumber
                                       };

                                    // The setting is null when the call came without arrayLimits.
                                    nogging.SetSetting("NoggingIsFromStartToEnd", arrayLimits?.LimitIsFromStartToEnd);
                                    nogging.SetSerializedSetting("NoggingIsOnlyThroughOpening", segmentName);

                                    // The properties below are set after AddNogging, on the same
                                    // nogging variable.
                                    if (bayCountOk)
                                    {
                                        bayManager.AddNogging(neededNoggings, nogging);
                                    }
                                    else
                                    {
                                        if (!minLengthOfNoggingPassed)
                                        {
                                            bayManager.CurrentAndNextFormsInvalidSegmentMinLength(nogging);
                                        }
                                    }


                                    // Top and bottom angles at each end start out equal; the
                                    // cut-height step further down may overwrite the bottom or the
                                    // top value of an end separately.
                                    nogging.StartAngleTop = GetAngle(neededCurveDirection, current.C, frameBottomToTopDirection, datumPlane.Normal,
                                        noggingInfo.RotateBySlope, noggingInfo.StudsType, out double _);

                                    nogging.StartAngleBottom = nogging.StartAngleTop;


                                    nogging.EndAngleTop = GetAngle(neededCurveDirection, next.C, frameBottomToTopDirection, datumPlane.Normal, noggingInfo.RotateBySlope
                                        , noggingInfo.StudsType, out double _);

                                    nogging.EndAngleBottom = nogging.EndAngleTop;


                                    nogging.spacing = spacing;


                                    // Vertical noggings measure the end angles against the frame's
                                    // LeftToRight direction and take rotate-by-slope from the
                                    // plate they meet (false for non-plates); horizontal noggings
                                    // use neededCurveDirection and the nogging's own
                                    // RotateBySlope.
                                    if (StudTypeUtilities.IsVerticalNogging(noggingInfo.StudsType))
                                    {
                                        nogging.Angles.StartAngle = GetAngle(
                                            frame.CommonWallFrameInfo.FrameV.LeftToRight,
                                            current.C, frameBottomToTopDirection, datumPlane.Normal,
                                            GetVerticalNoggingRotateBySlope(current, frame), noggingInfo.StudsType,
                                            out nogging.Angles.StartAngleOnZPlane);

                                        nogging.Angles.EndAngle = GetAngle(
                                            frame.CommonWallFrameInfo.FrameV.LeftToRight,
                                            next.C, frameBottomToTopDirection, datumPlane.Normal,
                                            GetVerticalNoggingRotateBySlope(next, frame), noggingInfo.StudsType,
                                            out nogging.Angles.EndAngleOnZPlane);
                                    }
                                    else
                                    {
                                        nogging.Angles.StartAngle = GetAngle(
                                            neededCurveDirection,
                                            current.C, frameBottomToTopDirection, datumPlane.Normal,
                                            noggingInfo.RotateBySlope, noggingInfo.StudsType,
                                            out nogging.Angles.StartAngleOnZPlane);

                                        nogging.Angles.EndAngle = GetAngle(
                                            neededCurveDirection,
                                            next.C, frameBottomToTopDirection, datumPlane.Normal,
                                            noggingInfo.RotateBySlope, noggingInfo.StudsType,
                                            out nogging.Angles.EndAngleOnZPlane);
                                    }


                                    // These overwrite the out values GetAngle wrote just above;
                                    // the Z-plane angles come from
                                    // BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1 with the end
                                    // curve's vector.
                                    nogging.Angles.StartAngleOnZPlane =
                                        BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(
                                            VectorUtils.GetVectorOfCurve(current.C),
                                            neededCurveDirection);

                                    nogging.Angles.EndAngleOnZPlane =
                                        BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(
                                            VectorUtils.GetVectorOfCurve(next.C),
                                            neededCurveDirection);


                                    nogging.StartRimAngleWithGround =
                                        AngleUtils.SlopeAngle(current.C);

                                    nogging.EndRimAngleWithGround =
                                        AngleUtils.SlopeAngle(next.C);


                                    // datumPlane is passed through an as-cast, so a datum plane
                                    // that is not a FrameVectorBase reaches BeamCreator as null.
                                    nogging.StartTAngle =
                                        BeamCreator.GetAnglePerpendicularyWithGround(datumPlane as FrameVectorBase,
                                            VectorUtils.GetVectorOfCurve(current.C));

                                    nogging.EndTAngle = BeamCreator.GetAnglePerpendicularyWithGround(datumPlane as FrameVectorBase,
                                        VectorUtils.GetVectorOfCurve(next.C));


                                    // Marks ends whose TMP_TAG equals the sloped-frame vertical
                                    // split marker; a failure here is ignored so the nogging is
                                    // still completed.
                                    try
                                    {
                                        if (current.Seg.TMP_TAG == GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVertically)
                                        {
                                            nogging.SetSerializedSetting(GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVerticallyStart, true);
                                        }

                                        if (next.Seg.TMP_TAG == GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVertically)
                                        {
                                            nogging.SetSerializedSetting(GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVerticallyEnd, true);
                                        }
                                    }
                                    catch
                                    {

                                    }



                                    // The curve planes of both end crossings are stored as the
                                    // nogging's left and right lengthen values.
                                    nogging.LeftLengthen = current.CurvePlane;
                                     nogging.RightLengthen = next.CurvePlane;
                                    


                                    // JoinsToOnStart is null when the element isn't a
                                    // FamilyInstance; an exception from FramingBeamUtils.GetB
                                    // leaves StartFlange unset but keeps the join already
                                    // assigned.
                                    if (current.HasElement)
                                    {
                                        try
                                        {
                                            nogging.JoinsToOnStart = current.ElementUsedToGenerateCurve as FamilyInstance;

                                            nogging.StartFlange = FramingBeamUtils.GetB(current.ElementUsedToGenerateCurve);
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    // Same handling for the end member: JoinsToOnEnd first, then
                                    // endFlange, with failures ignored.
                                    if (next.HasElement)
                                    {
                                        try
                                        {
                                            nogging.JoinsToOnEnd = next.ElementUsedToGenerateCurve as FamilyInstance;

                                            nogging.endFlange = FramingBeamUtils.GetB(next.ElementUsedToGenerateCurve);
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    // Cut heights are only computed when both offset lines exist.
                                    bool isLineValid =
                                        noggingBottomLine != null && noggingTopLine != null;


                                    // When both ends sit on openings they count as already
                                    // handled, unless IsEqualOpenings reports the same opening;
                                    // then the pair counts as joined openings and cuts are
                                    // computed at both ends.
                                    bool isBottomTopIntersectionalreadyActiveWithOpenings = current.HasOpeningAttached() && next.HasOpeningAttached();


                                    bool isJoinedOpenings = false;


                                    if (isBottomTopIntersectionalreadyActiveWithOpenings)
                                    {
                                        if (current.IsEqualOpenings(next))
                                        {
                                            isBottomTopIntersectionalreadyActiveWithOpenings = false;
                                            isJoinedOpenings = true;

                                        }
                                    }


                                    // Ends on two different openings get no cut-height calculation
                                    // at all.
                                    isLineValid = isLineValid && !isBottomTopIntersectionalreadyActiveWithOpenings;


                                    if (isLineValid)
                                    {
                                        // Unbound offset lines let the intersections below find
                                        // the end members even beyond the lines' own length.
                                        noggingBottomLine.MakeUnbound();

                                        noggingTopLine.MakeUnbound();

                                        // pb and ab are where the bottom line meets current.C and
                                        // next.C, pt and at where the top line does; null means no
                                        // crossing.
                                        XYZ pb = IntersectionUtils.GetIntersectPointFirst(current.C, noggingBottomLine);

                                        XYZ ab = IntersectionUtils.GetIntersectPointFirst(next.C, noggingBottomLine);

                                        XYZ pt = IntersectionUtils.GetIntersectPointFirst(current.C, noggingTopLine);

                                        XYZ at = IntersectionUtils.GetIntersectPointFirst(next.C, noggingTopLine);


                                        bool isCurrentBottomTopPlate = current.Seg.IsBottomOrTopPlate();

                                        bool isNextBottomOrTopPlate = next.Seg.IsBottomOrTopPlate();

                                        // The "SlopedHeaderSill" tag forces the cut calculation
                                        // for that end even when it has an opening attached.
                                        bool isCurrentSlopedHeaderSill = current.Seg.TMP_TAG == "SlopedHeaderSill";
                                        bool isNextSlopedHeaderSill = next.Seg.TMP_TAG == "SlopedHeaderSill";



                                        //Remove intersectons with plates to cut sloped noggings when they join sloped element and plates
                                        if (pb != null)
                                        {
                                            if (pb.IsTwoPointsEqual(CurveUtils.GetEndPoint(current.C, 0)) ||
                                                pb.IsTwoPointsEqual(CurveUtils.GetEndPoint(current.C, 1)))
                                            {
                                                pb = null;
                                            }
                                        }


                                        if (ab != null)
                                        {
                                            if (ab.IsTwoPointsEqual(CurveUtils.GetEndPoint(next.C, 0)) ||
                                                ab.IsTwoPointsEqual(CurveUtils.GetEndPoint(next.C, 1)))
                                            {
                                                ab = null;
                                            }
                                        }


                                        if (pt != null)
                                        {
                                            if (pt.IsTwoPointsEqual(CurveUtils.GetEndPoint(current.C, 0)) ||
                                                pt.IsTwoPointsEqual(CurveUtils.GetEndPoint(current.C, 1)))
                                            {
                                                pt = null;
                                            }
                                        }


                                        if (at != null)
                                        {
                                            if (at.IsTwoPointsEqual(CurveUtils.GetEndPoint(next.C, 0)) ||
                                                at.IsTwoPointsEqual(CurveUtils.GetEndPoint(next.C, 1)))
                                            {
                                                at = null;
                                            }
                                        }


                                        // Between two plates, outside siding configurations and
                                        // WoodLog with CutLogEnds, XYZ.Zero marks both bottom
                                        // crossings as present so neither end gets a bottom cut;
                                        // the point is only tested against null afterwards, never
                                        // used as a position.
                                        if (pb == null && ab == null && isCurrentBottomTopPlate && isNextBottomOrTopPlate
                                            && !ConfigurationTypeUtils.IsSidingNoggings(ct, noggingInfo.StudsType)
                                            && !(ct == ConfigurationType.WoodLog && frame.CommonWallFrameInfo.ToolsSettings.CutLogEnds)
                                            )
                                        {
                                            pb = XYZ.Zero;

                                            ab = XYZ.Zero;
                                        }


                                        // Same rule for the top line.
                                        if (pt == null && at == null && isCurrentBottomTopPlate && isNextBottomOrTopPlate
                                            && !ConfigurationTypeUtils.IsSidingNoggings(ct, noggingInfo.StudsType)
                                            && !(ct == ConfigurationType.WoodLog && frame.CommonWallFrameInfo.ToolsSettings.CutLogEnds)
                                            )
                                        {
                                            pt = XYZ.Zero;

                                            at = XYZ.Zero;
                                        }


                                        // | binds tighter than &&, so this reads pb == null &&
                                        // (!current.HasOpeningAttached() |
                                        // isCurrentSlopedHeaderSill | isJoinedOpenings), with ! on
                                        // HasOpeningAttached() alone: the bottom-line cut runs
                                        // when the line missed current.C and the end is off an
                                        // opening, or is a sloped header sill, or the openings are
                                        // joined.
                                        if (pb == null && !current.HasOpeningAttached() | isCurrentSlopedHeaderSill | isJoinedOpenings)
                                        {
                                            // Writes CutStartHeight and StartAngleBottom through
                                            // ref; when the top-line call below also runs for this
                                            // end it overwrites CutStartHeight, so the top result
                                            // is the one kept.
                                            XYZ leftNew = CalculateCutHeightAndAngles(doc, current, CurveUtils.GetEndPoint(nogggingCenterLine, 0), ref nogging.CutStartHeight, ref nogging.StartAngleBottom,
                                                calculated, isCurrentBottomTopPlate, noggingBottomLine, nogggingCenterLine, current.C as Line, frame, frameBottomToTopDirection, neededCurveDirection, curLeftToRight,
                                                current.Seg.TMP_TAG, blockingB, noggingInfo.RotateBySlope, noggingInfo.StudsType, isCurrentSlopedHeaderSill,
                                                current.HasOpeningAttached());

                                            if (leftNew != null)
                                            {
                                                nogging.ProfileCurve.Curve.StartPoint = new BelveTra.Revit.Extentions.Serialization.XYZ(leftNew);
                                            }

                                        }


                                        // Same rule for the end at next; this call writes
                                        // cutEndHeight and EndAngleBottom.
                                        if (ab == null && !next.HasOpeningAttached() | isNextSlopedHeaderSill | isJoinedOpenings)
                                        {
                                            XYZ leftNew = CalculateCutHeightAndAngles(doc, next, CurveUtils.GetEndPoint(nogggingCenterLine, 1), ref nogging.cutEndHeight, ref nogging.EndAngleBottom,
                                                calculated, isNextBottomOrTopPlate, noggingBottomLine, nogggingCenterLine, next.C as Line, frame, frameBottomToTopDirection, neededCurveDirection, curLeftToRight,
                                                next.Seg.TMP_TAG, blockingB, noggingInfo.RotateBySlope, noggingInfo.StudsType, isNextSlopedHeaderSill,
                                                next.HasOpeningAttached());

                                            if (leftNew != null)
                                            {
                                                nogging.ProfileCurve.Curve.EndPoint = new BelveTra.Revit.Extentions.Serialization.XYZ(leftNew);
                                            }
                                        }


                                        // Top-line counterpart for the start; StartAngleTop and
                                        // the final CutStartHeight come from here.
                                        if (pt == null && !current.HasOpeningAttached() | isCurrentSlopedHeaderSill | isJoinedOpenings)
                                        {
                                            XYZ rightNew = CalculateCutHeightAndAngles(doc, current, CurveUtils.GetEndPoint(nogggingCenterLine, 0), ref nogging.CutStartHeight, ref nogging.StartAngleTop,
                                                calculated, isCurrentBottomTopPlate, noggingTopLine, nogggingCenterLine, current.C as Line, frame, frameBottomToTopDirection, neededCurveDirection, curLeftToRight,
                                                current.Seg.TMP_TAG, blockingB, noggingInfo.RotateBySlope, noggingInfo.StudsType, isCurrentSlopedHeaderSill,
                                                current.HasOpeningAttached());

                                            if (rightNew != null)
                                            {
                                                nogging.ProfileCurve.Curve.StartPoint = new BelveTra.Revit.Extentions.Serialization.XYZ(rightNew);
                                            }
                                        }


                                        // Top-line counterpart for the end; its cutEndHeight is
                                        // the last one written.
                                        if (at == null && !next.HasOpeningAttached() | isNextSlopedHeaderSill | isJoinedOpenings)
                                        {
                                            XYZ rightNew = CalculateCutHeightAndAngles(doc, next, CurveUtils.GetEndPoint(nogggingCenterLine, 1), ref nogging.cutEndHeight, ref nogging.EndAngleTop,
                                                calculated, isNextBottomOrTopPlate, noggingTopLine, nogggingCenterLine, next.C as Line, frame, frameBottomToTopDirection, neededCurveDirection, curLeftToRight,
                                                next.Seg.TMP_TAG, blockingB, noggingInfo.RotateBySlope, noggingInfo.StudsType, isNextSlopedHeaderSill,
                                                next.HasOpeningAttached());

                                            if (rightNew != null)
                                            {
                                                nogging.ProfileCurve.Curve.EndPoint = new BelveTra.Revit.Extentions.Serialization.XYZ(rightNew);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //X---------A|B---------Y
                                    bayManager.CurrentAndNextFormsInvalidSegment();
                                }
                            }
                            else
                            {
                                // Reached when the candidate was too short and the bay type isn't
                                // SplitAtDouble; it is reported as a min-length failure unless it
                                // was already rejected.
                                if (!minLengthOfNoggingPassed)
                                {
                                    if (!skip)
                                    {
                                        bayManager.CurrentAndNextFormsInvalidSegmentMinLength();
                                    }
                                }
                            }


                            // Normal exit from the retry loop once the pair has been handled.
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    }
                }


                // Called once after all pairs. The returned list is assigned to the parameter,
                // which holds only a copy of the caller's reference, so the caller observes only
                // changes made to the list object it passed in.
                neededNoggings = bayManager.OnOneRowOfIntersectionsProcessed(neededNoggings);
            }
            catch
            {
            }
        }

        /// <summary>
        /// SplitAtDouble is tested first, then LongBayCountManager.UseBaysForLongNoggings, else the
        /// base BayCountManager is used; each manager is given the crossing count.
        /// </summary>
        private static BayCountManager GetBayManager(NoggingInfo noggingInfo, TotalFrame frame, List<CurveAndSegmentInfo> intersections)
        {
            if (noggingInfo.BayType == NoggingBayType.SplitAtDouble)
            {
                return new SplitAtDoubleBayCountManager(frame, noggingInfo, intersections.Count);
            }

            else if (LongBayCountManager.UseBaysForLongNoggings(noggingInfo))
            {
                return new LongBayCountManager(frame, noggingInfo, intersections.Count);
            }

            else return new BayCountManager(frame, noggingInfo, intersections.Count);
        }

        /// <summary>
        /// Wraps CenterIntersectsOpeningBoxes. For horizontal noggings a box hit whose skip was
        /// cleared by the lengthening checks is turned back into a skip unless this is a
        /// missLastTakeNext retry; vertical noggings keep the relief. Example: a horizontal
        /// candidate whose center hits a full-height box but whose bottom line is clear returns
        /// result true with skip false, and on a first pass skip becomes true here.
        /// </summary>
        private static bool CheckOpeningIntersections(Document doc, NoggingInfo noggingInfo, List<OrientedXYZBox> openingBoxes, List<OrientedXYZBox> openingBoxesRealHeight,
            TotalFrame frame, Curve nogggingCenterLine, Curve noggingBottomLine, bool missLastTakeNext, Curve noggingTopLine, CurveAndSegmentInfo current,
            CurveAndSegmentInfo next, bool skip, bool tryToLengthenSidingIfLesThenHaftInterectsWithOpening)
        {
            bool result = CenterIntersectsOpeningBoxes(doc, openingBoxes, openingBoxesRealHeight, nogggingCenterLine,
                noggingBottomLine, missLastTakeNext, noggingTopLine, current, next, ref skip, frame.CommonWallFrameInfo.FrameV, tryToLengthenSidingIfLesThenHaftInterectsWithOpening,
                StudTypeUtilities.IsVerticalNogging(noggingInfo.StudsType), noggingInfo);


            // result is still true only when a real-height box was hit and the sloped-side
            // exception did not clear it.
            if (result && !skip && !missLastTakeNext)
            {
                if (!StudTypeUtilities.IsVerticalNogging(noggingInfo.StudsType))
                {
                    skip = true;
                }
            }

            return skip;

        }


        #region temp methods

        /// <summary>
        /// Collapses consecutive crossings at the same point, preferring one that has an element;
        /// walking from the end keeps lower indexes valid after RemoveAt. Example: three coincident
        /// crossings [X without element, Y with, Z without]: i = 2 removes Z, i = 1 sees Y with and
        /// X without and marks index 0, and after the loop X is removed, leaving [Y]. When both or
        /// neither have an element, both stay.
        /// </summary>
        private static void RemoveDuplicateIntersections(List<CurveAndSegmentInfo> intersections)
        {
            try
            {
                // Index of an element-less crossing waiting for removal because its successor at
                // the same point has one; it is removed on the next step only if it also equals
                // its own predecessor, or after the loop when it is index 0.
                int alreadyDeletedOnce = -1;

                for (int i = intersections.Count - 1; i > 0; i--)
                {
                    bool c = intersections[i].Point.IsTwoPointsEqual(intersections[i - 1].Point);

                    if (c)
                    {
                        if (alreadyDeletedOnce == i)
                        {
                            intersections.RemoveAt(i);

                            alreadyDeletedOnce = -1;
                        }
                        else if (!intersections[i].HasElement && intersections[i - 1].HasElement)
                        {
                            intersections.RemoveAt(i);
                        }
                        else if (intersections[i].HasElement && !intersections[i - 1].HasElement)
                        {
                            alreadyDeletedOnce = i - 1;
                        }
                    }
                }

                if (alreadyDeletedOnce == 0)
                {
                    intersections.RemoveAt(0);

                    alreadyDeletedOnce = -1;
                }
            }
            catch
            {
            }
        }

        #endregion temp methods



        #region condition methods

        /// <summary>
        /// Bottom plates use the frame's bottom rotate-by-slope setting, other plates the top one;
        /// non-plate ends or null inputs give false.
        /// </summary>
        private static bool GetVerticalNoggingRotateBySlope(CurveAndSegmentInfo startOrEndSegment, TotalFrame frame)
        {
            if (startOrEndSegment != null && startOrEndSegment.Seg?.IsBottomOrTopPlate() == true && frame != null)
            {
                if (startOrEndSegment.Seg.IsBottomPlate())
                {
                    return frame.IsBottomRotateBySlope();
                }

                return frame.IsTopRotateBySlope();
            }

            return false;
        }


        /// <summary>
        /// Returns the possibly updated skip flag and may replace current, next and the center line
        /// through ref. Phase one, when crossing plates is disabled and a check profile is given,
        /// moves plate ends onto the nearest stud. Phase two, for diagonal placement with bounding
        /// planes, rejects or shortens candidates whose ends fall outside the bounds. Exceptions in
        /// either phase are swallowed, keeping whatever was set before the failure.
        /// </summary>
        private static bool CheckIfCanCross(FrameDatumPlane datumPlane, NoggingInfo noggingInfo, XYZ neededCurveDirection,
            TotalFrame totalWallFrame, CalculatedOuterProfile calculatedForCrossTopBottomToStudCheck, ref CurveAndSegmentInfo current, bool isHorizontalNoggings, XYZ frameBottomToTopDirection,
            ref CurveAndSegmentInfo next, ref Curve nogggingCenterLine, bool skip, BelveTra.WorkshopDrawings.Model.TwoBoundingPlanes bouningRangeOfValidShorthenToStud)
        {
            if (!noggingInfo.CrossTopBottomToStud && calculatedForCrossTopBottomToStudCheck != null)
            {
                try
                {
                    // can stays true only when each plate end's profile direction neither matches
                    // StartToEnd on either side nor gives a normalized cross product with it equal
                    // to zero or to frameBottomToTopDirection on either side; otherwise the ends
                    // stay as they are.
                    bool can = true;


                    if (current.Seg.IsBottomOrTopPlate() || next.Seg.IsBottomOrTopPlate())
                    {
                        if (current.Seg.IsBottomOrTopPlate())
                        {
                            if (VectorUtils.IsVectorsEqualAnySide(current.Seg.CurveOfProfile.GetVector(), totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ()))
                            {
                                can = false;
                            }

                            if (VectorUtils.IsVectorsEqualAnySide(current.Seg.CurveOfProfile.GetVector().CrossProduct(totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ()).Normalize(), XYZ.Zero) || VectorUtils.IsVectorsEqualAnySide(current.Seg.CurveOfProfile.GetVector().CrossProduct(totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ()).Normalize(), frameBottomToTopDirection))
                            {
                                can = false;
                            }
                        }

                        if (next.Seg.IsBottomOrTopPlate())
                        {
                            if (VectorUtils.IsVectorsEqualAnySide(next.Seg.CurveOfProfile.GetVector(), totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ()))
                            {
                                can = false;
                            }

                            if (VectorUtils.IsVectorsEqualAnySide(next.Seg.CurveOfProfile.GetVector().CrossProduct(totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ()).Normalize(), XYZ.Zero) || VectorUtils.IsVectorsEqualAnySide(next.Seg.CurveOfProfile.GetVector().CrossProduct(totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ()).Normalize(), frameBottomToTopDirection))
                            {
                                can = false;
                            }
                        }

                        if (can)
                        {
                            // Crossings of the current center line with the full check profile;
                            // SchortenToStud picks the replacement ends from these.
                            List<CurveAndSegmentInfo> fullVerticalSegments =
                                calculatedForCrossTopBottomToStudCheck.GetIntersections(nogggingCenterLine, true, neededCurveDirection,
                                datumPlane);

                            current = SchortenToStud(current, fullVerticalSegments, bouningRangeOfValidShorthenToStud);

                            // An end that collapses onto the other end marks the candidate for
                            // skipping; the test is repeated after each end is moved.
                            if (next.Point.IsAlmostEqualTo(current.Point))
                            {
                                skip = true;
                            }


                            next = SchortenToStud(next, fullVerticalSegments, bouningRangeOfValidShorthenToStud);

                            if (next.Point.IsAlmostEqualTo(current.Point))
                            {
                                skip = true;
                            }


                            // Rebuilt between the new end points and pushed back onto the datum
                            // plane so later steps use the shortened line.
                            nogggingCenterLine =
                                datumPlane.PushCurveOnPlane(LineUtils.NewLineBound(current.Point, next.Point), isHorizontalNoggings);
                            nogggingCenterLine = nogggingCenterLine.MakeCurveGoDirection(neededCurveDirection);
                        }
                    }
                }
                catch
                {
                }
            }




            try
            {
                // The diagonal phase only acts with a placement type other than None and a
                // bounding range.
                bool isDiagonal = noggingInfo.DiagonalSettings.PlacementType != DiagonalNoggingPlacementType.None;

                if (isDiagonal && bouningRangeOfValidShorthenToStud != null)
                {
                    // Short bays: both ends outside the bounds reject the candidate; with one end
                    // outside, the other must pass the bounds test with the 15.0 / 304.8 tolerance
                    // (about 0.049 model units) or the candidate is rejected.
                    if (noggingInfo.IsShortBays())
                    {
                        bool current_ = !bouningRangeOfValidShorthenToStud.IsPointBetweenBounds(current.Point, true);
                        bool next_ = !bouningRangeOfValidShorthenToStud.IsPointBetweenBounds(next.Point, true);

                        if (current_ && next_)
                        {
                            return true;
                        }

                        if (current_ && !next_)
                        {
                            if (!bouningRangeOfValidShorthenToStud.IsPointBetweenBoundsWithTolerance(next.Point, 15.0 / 304.8, true))
                            {
                                return true;
                            }
                        }

                        if (next_ && !current_)
                        {
                            if (!bouningRangeOfValidShorthenToStud.IsPointBetweenBoundsWithTolerance(current.Point, 15.0 / 304.8, true))
                            {
                                return true;
                            }
                        }
                    }



                    // Long bays: when either end fails the tolerance test, each end that fails the
                    // negated-tolerance test is moved by SchortenToStud with shortenAlways, and
                    // the center line is rebuilt between the results.
                    if (noggingInfo.IsLongBays())
                    {
                        if (!bouningRangeOfValidShorthenToStud.IsPointBetweenBoundsWithTolerance(current.Point, 15.0 / 304.8, true) || !bouningRangeOfValidShorthenToStud.IsPointBetweenBoundsWithTolerance(next.Point, 15.0 / 304.8, true))
                        {
                            List<CurveAndSegmentInfo> fullVerticalSegments =
                            calculatedForCrossTopBottomToStudCheck.GetIntersections(nogggingCenterLine, true, neededCurveDirection,
                             datumPlane);

                            if (!bouningRangeOfValidShorthenToStud.IsPointBetweenBoundsWithTolerance(current.Point, -15.0 / 304.8, true))
                            {
                                current = SchortenToStud(current, fullVerticalSegments, bouningRangeOfValidShorthenToStud, true);
                            }

                            

                            if (!bouningRangeOfValidShorthenToStud.IsPointBetweenBoundsWithTolerance(next.Point, -15.0 / 304.8, true))
                            {
                                next = SchortenToStud(next, fullVerticalSegments, bouningRangeOfValidShorthenToStud, true);
                            }
                            
                            nogggingCenterLine = datumPlane.PushCurveOnPlane(LineUtils.NewLineBound(current.Point, next.Point), isHorizontalNoggings);
                            nogggingCenterLine = nogggingCenterLine.MakeCurveGoDirection(neededCurveDirection);
                        }
                    }
                }
            }
            catch
            {
            }

            return skip;
        }

        /// <summary>
        /// Passes when the center line is strictly longer than minLengthOfNogging, or else when
        /// both ends are plates. Example: with a 0.2 minimum, a 0.15 line between two studs fails
        /// and the same line between bottom and top plates passes; an exception while reading the
        /// segments leaves it failed.
        /// </summary>
        private static bool IsMinLengthPass(double minLengthOfNogging, Curve nogggingCenterLine, CurveAndSegmentInfo current, CurveAndSegmentInfo next)
        {
            bool result = nogggingCenterLine.Length > minLengthOfNogging;


            try
            {
                if (!result)
                {
                    result = current.Seg.IsBottomOrTopPlate() && next.Seg.IsBottomOrTopPlate();
                }
            }
            catch
            {
            }


            return result;
        }

        /// <summary>
        /// Decides whether to carry the nogging past next; it applies only when next is on an
        /// opening and the lengthening option is on. A bottom or top line that misses next.C counts
        /// as overlapping unless its Abs distance is under NOGGING_BOTTOM_TOP_OVERLAP_DELTA. It
        /// then needs the opening's real-height box, not a gap, with a GetDeltaBetweenBoxAndCurve
        /// value of at least SplitSidingIfRemainingWidthLessThen, and no pass-through from
        /// IsPassedThroughtLineIntersectingJoinedOpening. The top side is tried before the bottom.
        /// </summary>
        private static bool LethThroughIfLessThenHalfIntersectsOpening(XYZ neededCurveDirection, List<OrientedXYZBox> openingBoxesRealHeight, XYZ arrayDirection, TotalFrame totalWallFrame, CurveAndSegmentInfo next, Curve noggingBottomLine, Curve noggingTopLine,
            bool tryToLengthenSidingIfLesThenHaftInterectsWithOpening, ref int i, ref bool missLastTakeNext, FrameAsCurveModel frameCurveModel, List<CurveAndSegmentInfo> intersections, bool isHorizontalNoggings,
            CalculatedOuterProfile calculated)
        {
            try
            {
                if (next.HasOpeningAttached() & tryToLengthenSidingIfLesThenHaftInterectsWithOpening)
                {
                    bool bottomIntersect = false;

                    bool topIntersect = false;

                    XYZ bottomP = IntersectionUtils.GetIntersectPointFirst(next.C, noggingBottomLine);

                    XYZ topP = IntersectionUtils.GetIntersectPointFirst(next.C, noggingTopLine);

                    if (bottomP == null)
                    {
                        bottomIntersect = true;

                        //X--|-A|B--|-Y
                        if (Abs(next, noggingBottomLine, neededCurveDirection) < GLOBAL_SETTINGS.NOGGING_BOTTOM_TOP_OVERLAP_DELTA)
                        {
                            bottomIntersect = false;
                        }
                    }

                    if (topP == null)
                    {
                        topIntersect = true;

                        //X--|-A|B--|-Y
                        if (Abs(next, noggingTopLine, neededCurveDirection) < GLOBAL_SETTINGS.NOGGING_BOTTOM_TOP_OVERLAP_DELTA)
                        {
                            topIntersect = false;
                        }
                    }

                    // True when next.C is sloped, parallel to neither LeftToRight nor BottomToTop;
                    // the box delta vector must then also point to the matching side before
                    // lengthening.
                    bool skipIntersectionByAnyCurveVecotorToLeftToRight = false;


                    if (topIntersect || bottomIntersect)
                    {
                        XYZ lineVec = VectorUtils.GetVectorOfCurve(next.C);

                        skipIntersectionByAnyCurveVecotorToLeftToRight =
                            !VectorUtils.IsVectorsEqualAnySide(totalWallFrame.CommonWallFrameInfo.FrameV.LeftToRight, lineVec) && !VectorUtils.IsVectorsEqualAnySide(totalWallFrame.CommonWallFrameInfo.FrameV.BottomToTop, lineVec);
                    }


                    if (topIntersect || bottomIntersect)
                    {
                        OrientedXYZBox box = null;


                        try
                        {
                            // Matched by OpeningUid; an exception from Find leaves box null, which
                            // disables lengthening.
                            box = openingBoxesRealHeight.Find(x => x.OpeningUID == next.OpeningUid);
                        }
                        catch
                        {
                        }


                        if (box != null && !box.IsGap)
                        {
                            if (topIntersect)
                            {
                                Tuple<double, XYZ> a = OrientedXYZBox.GetDeltaBetweenBoxAndCurve(noggingTopLine, box, arrayDirection.CrossProduct(neededCurveDirection));



                                if (a.Item1 >= totalWallFrame.CommonWallFrameInfo.ToolsSettings.SplitSidingIfRemainingWidthLessThen)
                                {
                                    //Skip if passed through line Intersecting joined opening MiddleProtectionBox
                                    if (!IsPassedThroughtLineIntersectingJoinedOpening(next, i, frameCurveModel, intersections, calculated))
                                    {
                                        // Side the delta vector must point to for the top line:
                                        // BottomToTop for horizontal noggings, LeftToRight for
                                        // vertical ones; the bottom branch uses the negations.
                                        XYZ temh = totalWallFrame.CommonWallFrameInfo.FrameV.BottomToTop;




                                        if (!isHorizontalNoggings)
                                        {
                                            temh = totalWallFrame.CommonWallFrameInfo.FrameV.LeftToRight;
                                        }


                                        // For opening sides that are not sloped this is always
                                        // true; for sloped ones it depends on
                                        // IsVectorPointingToSide.
                                        bool lenth = !skipIntersectionByAnyCurveVecotorToLeftToRight || (skipIntersectionByAnyCurveVecotorToLeftToRight && VectorUtils.IsVectorPointingToSide(a.Item2, temh, 0));

                                        if (lenth)
                                        {
                                            // The caller's retry uses intersections[i + 1] with
                                            // the incremented i as next, and the for loop
                                            // continues from there, so the crossing stepped over
                                            // never starts a pair.
                                            i++;

                                            missLastTakeNext = true;

                                            return true;
                                        }

                                    }

                                }
                            }

                            if (bottomIntersect)
                            {
                                Tuple<double, XYZ> a = OrientedXYZBox.GetDeltaBetweenBoxAndCurve(noggingBottomLine, box, arrayDirection.CrossProduct(neededCurveDirection));

                                if (a.Item1 >= totalWallFrame.CommonWallFrameInfo.ToolsSettings.SplitSidingIfRemainingWidthLessThen)
                                {
                                    //Skip if passed through line Intersecting joined opening MiddleProtectionBox
                                    if (!IsPassedThroughtLineIntersectingJoinedOpening(next, i, frameCurveModel, intersections, calculated))
                                    {
                                        XYZ temh = totalWallFrame.CommonWallFrameInfo.FrameV.BottomToTop.Negate();


                                        if (!isHorizontalNoggings)
                                        {
                                            temh = totalWallFrame.CommonWallFrameInfo.FrameV.LeftToRight.Negate();
                                        }


                                        bool lenth = !skipIntersectionByAnyCurveVecotorToLeftToRight || (skipIntersectionByAnyCurveVecotorToLeftToRight && VectorUtils.IsVectorPointingToSide(a.Item2, temh, 0));

                                        if (lenth)
                                        {
                                            i++;

                                            missLastTakeNext = true;

                                            return true;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Checks the line from next to the crossing after it (intersections[i + 2], since i is
        /// current's index): true when that line crosses a protection box with OpeningUID
        /// "--JoinedOpeningMiddleProtecttionBox--", or when the profile already has a
        /// SlopedHeaderSill segment on next's opening. An index out of range or other exception
        /// gives false.
        /// </summary>
        private static bool IsPassedThroughtLineIntersectingJoinedOpening(CurveAndSegmentInfo next, int i,
            FrameAsCurveModel frameCurveModel, List<CurveAndSegmentInfo> intersections, CalculatedOuterProfile calculated)
        {
            try
            {
                Line intersectionCrossAdded = LineUtils.NewLineBound(next.Point, intersections[i + 2].Point);

                foreach (OrientedXYZBox box in frameCurveModel.ProtectionBoxesOpenings)
                {
                    if (box.OpeningUID == "--JoinedOpeningMiddleProtecttionBox--")
                    {
                        if (box.IsIntersecting(intersectionCrossAdded, true))
                        {
                            return true;
                        }
                    }
                }

                bool isOpeningAlreadySlopedHeaderSillSoPassed = calculated.VerticalAndOpenings.Any(x => x.OpeningUid == next.OpeningUid && x.Seg.TMP_TAG == "SlopedHeaderSill");

                return isOpeningAlreadySlopedHeaderSillSoPassed;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns whether the candidate hits an opening and sets skip. A hit on a real-height box
        /// per IsIntersectingOpeningBox sets both. With the lengthening option skip is cleared when
        /// the bottom line, or else the top line, is clear: of real-height boxes on a first pass,
        /// of openingBoxes on a missLastTakeNext retry. Ends on one opening force skip; a sloped
        /// opening side with a clear center line clears both. A null openingBoxes returns false.
        /// </summary>
        private static bool CenterIntersectsOpeningBoxes(Document doc, List<OrientedXYZBox> openingBoxes, List<OrientedXYZBox> openingBoxesRealHeight, Curve nogggingCenterLine, Curve noggingBottomLine,
           bool missLastTakeNext, Curve noggingTopLine, CurveAndSegmentInfo current, CurveAndSegmentInfo next, ref bool skip, FrameVectorBase fv


, bool tryToLengthenSidingIfLesThenHaftInterectsWithOpening, bool isVerticalNogging, NoggingInfo noggingInfo)
        {
            bool result = false;

            try
            {
                if (openingBoxes != null)
                {
                    // The trimmed copies keep the line ends, which lie at the crossings with the
                    // end members, out of the box tests.
                    Curve tmpLine = ShorthenLineForOpeningItersectionChecking(nogggingCenterLine, doc.Application);

                    Curve tmpBottomLine = ShorthenLineForOpeningItersectionChecking(noggingBottomLine, doc.Application);

                    Curve tmpTopLine = ShorthenLineForOpeningItersectionChecking(noggingTopLine, doc.Application);


                    //Check if inetersects with realy opennings full height and if exlude them from noggings
                    if (openingBoxesRealHeight.Any(x => IsIntersectingOpeningBox(x, tmpLine, tmpBottomLine, tmpTopLine, isVerticalNogging, noggingInfo)))
                    {
                        skip = true;

                        result = true;

                        if (tryToLengthenSidingIfLesThenHaftInterectsWithOpening)
                        {
                            //X-|-A|B-|-Y
                            if (noggingBottomLine != null)
                            {
                                if (!missLastTakeNext)
                                {
                                    if (!openingBoxesRealHeight.Any(x => x.IsIntersecting(tmpBottomLine, true)))
                                    {
                                        skip = false;
                                    }
                                }
                                else
                                {
                                    //X--|-A|B--|-Y
                                    if (!openingBoxes.Any(x => x.IsIntersecting(tmpBottomLine, true)))
                                    {
                                        //X---------A|B---------Y--|ohh
                                        skip = false;
                                    }

                                }

                            }

                            // Non-short-circuit &, but the result is the same: the top line is
                            // only examined while skip is still true after the bottom check.
                            if (noggingTopLine != null & skip)
                            {
                                if (!missLastTakeNext)
                                {
                                    if (!openingBoxesRealHeight.Any(x => x.IsIntersecting(tmpTopLine, true)))
                                    {
                                        skip = false;
                                    }
                                }
                                else
                                {

                                    //X--|-A|B--|-Y
                                    if (!openingBoxes.Any(x => x.IsIntersecting(tmpTopLine, true)))
                                    {
                                        //X---------A|B---------Y--|ohh
                                        skip = false;
                                    }

                                }
                            }

                        }


                        // On a retry, a center line clear of openingBoxes also clears skip.
                        if (missLastTakeNext && skip)
                        {
                            if (!openingBoxes.Any(x => x.IsIntersecting(tmpLine, true)))
                            {

                                skip = false;
                            }
                        }



                        // Both ends on the same opening set skip again, though the sloped-side
                        // test below can still clear it.
                        if (current.IsEqualOpenings(next))
                        {
                            skip = true;
                        }

                        try
                        {
                            // Ends on a sloped opening side (curve parallel to neither LeftToRight
                            // nor BottomToTop) are exempt when the center line is clear of
                            // openingBoxes; result is cleared too so CheckOpeningIntersections
                            // does not skip the candidate again.
                            if ((!string.IsNullOrWhiteSpace(current.OpeningUid) && !VectorUtils.IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(current.C), fv.LeftToRight) && !VectorUtils.IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(current.C), fv.BottomToTop)) || (!string.IsNullOrWhiteSpace(next.OpeningUid) && !VectorUtils.IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(next.C), fv.LeftToRight) && !VectorUtils.IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(next.C), fv.BottomToTop)))
                            {
                                if (!openingBoxes.Any(x => x.IsIntersecting(tmpLine, true)))
                                {

                                    skip = false;

                                    result = false;
                                }
                            }
                        }
                        catch
                        {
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
        /// The center line decides alone, except for vertical noggings whose resolve type
        /// ElementIntersectsBoundingBoxResolveTypeUtils.IsMove accepts: they also need both the
        /// bottom and the top line to hit the box.
        /// </summary>
        private static bool IsIntersectingOpeningBox(OrientedXYZBox box, Curve centerLine, Curve bottomLine, Curve topLine, bool isVerticalNogging, NoggingInfo noggingInfo)
        {
            bool result = box.IsIntersecting(centerLine, true);

            if (isVerticalNogging && result)
            {
                if (ElementIntersectsBoundingBoxResolveTypeUtils.IsMove(noggingInfo.DeleteOtherIntersectedElementsOptions.DeleteOtherElementsThenNoggingIntersectsThemResolveType))
                {
                    result = box.IsIntersecting(bottomLine, true) && box.IsIntersecting(topLine, true);
                }
            }

            return result;
        }


#endregion condition methods



        #region apply methods

        /// <summary>
        /// All three lines stay null unless built. Without an alternating offset they run between
        /// current.Point and next.Point. On an alternating pass with UseAlternatingOffset, the
        /// middle is shifted from currentP along arrayDirection by blockingB + AlternatingOffset
        /// and the ends become where that line meets current.C and next.C; a miss at either end
        /// leaves all three null. Example: blockingB 0.15 and offset 0.1 shift the middle by 0.25,
        /// and the edges sit 0.075 either side.
        /// </summary>
        private static void GetNoggingLines(out Curve nogggingCenterLine, out Curve noggingBottomLine, out Curve noggingTopLine, bool isHorizontalNoggings, FrameDatumPlane datumPlane, NoggingInfo noggingInfo,
            XYZ neededCurveDirection, double blockingB, XYZ arrayDirection, bool alternating, CurveAndSegmentInfo current, CurveAndSegmentInfo next,
            XYZ currentP, XYZ externalNoggingLeftToRightDirection = null)
        {
            nogggingCenterLine = null;
            noggingBottomLine = null;
            noggingTopLine = null;

            XYZ curLeftToRight = arrayDirection;

            if (externalNoggingLeftToRightDirection != null)
            {
                curLeftToRight = externalNoggingLeftToRightDirection;
            }


            if (alternating && noggingInfo.UseAlternatingOffset)
            {
                XYZ newMiddle = currentP + (arrayDirection * (blockingB + noggingInfo.AlternatingOffset));

                Curve alternativeCurve = datumPlane.PushCurveOnPlane(LineUtils.NewLineUnbound(newMiddle, neededCurveDirection), isHorizontalNoggings);


                XYZ pAlt1 = IntersectionUtils.GetIntersectPointFirst(current.C, alternativeCurve);

                if (pAlt1 != null)
                {

                    XYZ pAlt2 = IntersectionUtils.GetIntersectPointFirst(next.C, alternativeCurve);

                    if (pAlt2 != null)
                    {
                        nogggingCenterLine = datumPlane.PushCurveOnPlane(LineUtils.NewLineBound(pAlt1, pAlt2), isHorizontalNoggings);


                        // Edges are offset along curLeftToRight, while the shift above uses
                        // arrayDirection.
                        noggingBottomLine = datumPlane.PushCurveOnPlane(LineUtils.NewLineBound(pAlt1 + curLeftToRight.Negate() * blockingB / 2.0, pAlt2 + curLeftToRight.Negate() * blockingB / 2.0), isHorizontalNoggings);

                        noggingTopLine = datumPlane.PushCurveOnPlane(LineUtils.NewLineBound(pAlt1 + curLeftToRight * blockingB / 2.0, pAlt2 + curLeftToRight * blockingB / 2.0), isHorizontalNoggings);
                    }
                }

            }
            else
            {
                nogggingCenterLine = datumPlane.PushCurveOnPlane(LineUtils.NewLineBound(current.Point, next.Point), isHorizontalNoggings);

                noggingBottomLine = datumPlane.PushCurveOnPlane(LineUtils.NewLineBound(current.Point + curLeftToRight.Negate() * blockingB / 2.0, next.Point + curLeftToRight.Negate() * blockingB / 2.0), isHorizontalNoggings);

                noggingTopLine = datumPlane.PushCurveOnPlane(LineUtils.NewLineBound(current.Point + curLeftToRight * blockingB / 2.0, next.Point + curLeftToRight * blockingB / 2.0), isHorizontalNoggings);
            }
        }

        /// <summary>
        /// Non-siding walls give GetH unless Rotate90, then GetB; other non-siding hosts give GetH
        /// with Rotate90, else GetB; siding configurations keep GetB. An exception inside falls
        /// back to the GetB value read first.
        /// </summary>
        public static double GetBolckingSideWidth(HostObject frameHost, FamilySymbol framingSymbol, NoggingInfo noggingInfo, ConfigurationType ct)
        {
            double v = FramingBeamUtils.GetB(framingSymbol);

            try
            {
                if (!ConfigurationTypeUtils.IsSidingConfiguration(ct))
                {
                    if (frameHost is Wall)
                    {
                        if (!noggingInfo.Rotate90)
                        {
                            v = FramingBeamUtils.GetH(framingSymbol);
                        }
                        else
                        {
                            v = FramingBeamUtils.GetB(framingSymbol);
                        }
                    }
                    else
                    {
                        if (noggingInfo.Rotate90)
                        {
                            v = FramingBeamUtils.GetH(framingSymbol);
                        }
                        else
                        {
                            v = FramingBeamUtils.GetB(framingSymbol);
                        }
                    }
                }
            }
            catch
            {
            }

            return v;
        }

        /// <summary>
        /// Opposite pairing to GetBolckingSideWidth for the same host and Rotate90, without the
        /// siding test: walls give GetB unless Rotate90, other hosts GetH unless Rotate90.
        /// </summary>
        public static double GetBolckingTopWidth(HostObject frameHost, FamilySymbol framingSymbol, NoggingInfo noggingInfo)
        {
            double v = FramingBeamUtils.GetB(framingSymbol);

            try
            {
                if (frameHost is Wall)
                {
                    if (!noggingInfo.Rotate90)
                    {
                        v = FramingBeamUtils.GetB(framingSymbol);
                    }
                    else
                    {
                        v = FramingBeamUtils.GetH(framingSymbol);
                    }
                }
                else
                {
                    if (noggingInfo.Rotate90)
                    {
                        v = FramingBeamUtils.GetB(framingSymbol);

                    }
                    else
                    {
                        v = FramingBeamUtils.GetH(framingSymbol);
                    }
                }
            }
            catch
            {
            }

            return v;
        }

        /// <summary>
        /// Derives arrayDirection, MaxPoint and NoggingLeftToRightDirection from arrayLimits,
        /// builds the measuring line through measuringPoint and runs the row, returning number as
        /// updated through ref. A null arrayLimits or any exception returns the number passed in.
        /// </summary>
        public static int TryAddNogging(FrameDatumPlane datumPlane, FramePolygon framePolygon, double spacing, Document doc, NoggingInfo noggingInfo,
            XYZ neededCurveDirection, List<OrientedXYZBox> openingBoxes, List<OrientedXYZBox> openingBoxesRealHeight,
            CalculatedOuterProfile calculated, List<HorizontalFrameSegment> neededNoggings, double blockingB,
            ArrayNoggingsLimits arrayLimits, Plane tspPlane, XYZ measuringPoint, int number,
            TotalFrame frame, double minLengthOfNogging, FrameAsCurveModel frameCurveModel, CalculatedOuterProfile calculatedForCrossTopBottomToStudCheck, bool allowZeroSpacing,
            bool tryToLengthenSidingIfLesThenHaftInterectsWithOpening, XYZ frameBottomToTopDirection, ref int rowNumber, bool allowOnMaxPoint = false, BelveTra.WorkshopDrawings.Model.TwoBoundingPlanes bouningRangeOfValidShorthenToStud = null)
        {
            // Every stud type that StudTypeUtilities doesn't report as vertical nogging is treated
            // as horizontal.
            bool isHorizontalNoggings = !StudTypeUtilities.IsVerticalNogging(noggingInfo.StudsType);

            try
            {
                XYZ arrayDirection = arrayLimits.ArrayDirection;

                XYZ maxMeasuringPoint = arrayLimits.MaxPoint;

                XYZ measuringPoint1 = measuringPoint;

                // Unbound so crossings across the whole frame are found, and pushed onto the datum
                // plane in the same mode as the nogging lines.
                Curve intersectionLine =
                    datumPlane.PushCurveOnPlane(LineUtils.NewLineUnbound(measuringPoint1, neededCurveDirection), isHorizontalNoggings);

                TryAddNogging(datumPlane, framePolygon, spacing, doc, noggingInfo, neededCurveDirection, openingBoxes, openingBoxesRealHeight, calculated, neededNoggings, blockingB,
                    arrayDirection, tspPlane, maxMeasuringPoint, ref number, frame, minLengthOfNogging, frameCurveModel, calculatedForCrossTopBottomToStudCheck, intersectionLine, measuringPoint1, isHorizontalNoggings, tryToLengthenSidingIfLesThenHaftInterectsWithOpening, frameBottomToTopDirection,
                    ref rowNumber, arrayLimits, allowOnMaxPoint, bouningRangeOfValidShorthenToStud, arrayLimits.NoggingLeftToRightDirection);

            }
            catch
            {
            }


            return number;
        }
        #endregion apply methods



        #region mathematics methods

        /// <summary>
        /// Trims 0.3 from each end. A curve shorter than 0.6 is trimmed so that exactly 2 ×
        /// ShortCurveTolerance remains: a 0.5 curve gets range (0.5 − 2 × tolerance) / 2. A curve
        /// under 2 × ShortCurveTolerance comes back through an as Line cast, and on an exception
        /// the input is returned unchanged.
        /// </summary>
        public static Curve ShorthenLineForOpeningItersectionChecking(Curve curve, Autodesk.Revit.ApplicationServices.Application app)
        {
            try
            {
                double range = 0.3;

                if (curve.Length < range * 2)
                {
                    range = (curve.Length - app.ShortCurveTolerance * 2) / 2;

                    if (range < 0)
                    {
                        return curve as Line;
                    }


                }

                Curve newCurve = curve.LenthenCurve(-range, -range);

                return newCurve;
            }
            catch
            {
            }

            return curve;
        }


        /// <summary>
        /// Same rules as ShorthenLineForOpeningItersectionChecking with a 0.01 trim, so only curves
        /// under 0.02 are reduced to 2 × ShortCurveTolerance.
        /// </summary>
        public static Curve ShorthenLineForOpeningItersectionCheckingOpeningLimits(Curve curve, Autodesk.Revit.ApplicationServices.Application app)
        {
            try
            {
                double range = 0.01;

                if (curve.Length < range * 2)
                {
                    range = (curve.Length - app.ShortCurveTolerance * 2) / 2;

                    if (range < 0)
                    {
                        return curve as Line;
                    }


                }

                Curve newCurve = curve.LenthenCurve(-range, -range);

                return newCurve;
            }
            catch
            {
            }

            return curve;
        }

        /// <summary>
        /// Moves a plate end, or any end with shortenAlways, to the nearest other crossing in
        /// fullVerticalSegments. With a non-empty list the crossing at the end's own point must be
        /// present, or the lookup throws to the caller.
        /// </summary>
        private static CurveAndSegmentInfo SchortenToStud(CurveAndSegmentInfo current, List<CurveAndSegmentInfo> fullVerticalSegments, BelveTra.WorkshopDrawings.Model.TwoBoundingPlanes bouningRangeOfValidShorthenToStud, bool shortenAlways = false)
        {

            if (current.Seg.IsBottomOrTopPlate() | shortenAlways)
            {
                CurveAndSegmentInfo tempCurrent = fullVerticalSegments.Find(x => x.Point.IsAlmostEqualTo(current.Point));

                double diff = double.MaxValue;

                CurveAndSegmentInfo newCurrent = null;

                foreach (var item in fullVerticalSegments)
                {
                    if (!item.Point.IsAlmostEqualTo(tempCurrent.Point))
                    {
                        // A candidate must lie inside the bounds or pass the negated 15.0 / 304.8
                        // tolerance test; with no bounds every candidate qualifies.
                        if (!(bouningRangeOfValidShorthenToStud != null && !bouningRangeOfValidShorthenToStud.IsPointBetweenBounds(item.Point, true)) || bouningRangeOfValidShorthenToStud.IsPointBetweenBoundsWithTolerance( item.Point, -15.0 / 304.8, true))
                        {
                            double miy = item.Point.DistanceTo(tempCurrent.Point);

                            if (miy < diff)
                            {
                                diff = miy;

                                newCurrent = item;
                            }
                        }
                    }
                }

                if (newCurrent != null)
                {
                    // Example: qualifying candidates at 0.4 and 0.2 pick the 0.2 one; if its
                    // segment is tagged TOP or BOTTOM the end stays unchanged rather than falling
                    // back to the 0.4 one.
                    if (newCurrent.Seg.TMP_TAG != "TOP" && newCurrent.Seg.TMP_TAG != "BOTTOM")
                    {
                        current = newCurrent;
                    }


                }
            }

            return current;
        }


        /// <summary>
        /// Distance between the first endpoints of next.C and the given line after projecting both
        /// onto the plane PlaneUtils builds from neededCurveDirection and the origin.
        /// </summary>
        private static double Abs(CurveAndSegmentInfo next, Curve noggingBottomCurve, XYZ neededCurveDirection)
        {

            Plane secondCurvePlane = PlaneUtils.NewPlane(neededCurveDirection, XYZ.Zero);

            XYZ p1 = ProjectionUtils.PointProjectionOnPlane(secondCurvePlane, CurveUtils.GetEndPoint(next.C, 0));

            XYZ p2 = ProjectionUtils.PointProjectionOnPlane(secondCurvePlane, CurveUtils.GetEndPoint(noggingBottomCurve, 0));

            return p1.DistanceTo(p2);
        }

        /// <summary>
        /// Computes a cut height and an end angle for one end of a nogging, delivered through the
        /// cutHeight and angle ref parameters. The cut height comes first from the nearest crossing
        /// on a vertical line through the end, then is refined from crossings along toBottomCurve
        /// for plate or sloped header sill ends; the angle comes from a chosen cut line; and a cut
        /// height of at least blockingB / 2 is reset to 0.
        /// </summary>
        public static XYZ CalculateCutHeightAndAngles(Document doc, CurveAndSegmentInfo intersection, XYZ centerZ, ref double cutHeight, ref double angle, CalculatedOuterProfile calculated, bool currentintersectionIsTopBottom,
            Curve toBottomCurve, Curve centerLine, Line noggingCenterJoinsToThis, TotalFrame frame, XYZ frameBottomToTopDirection, XYZ neededCurveDirection, XYZ arrayDirection, string topBottomTag, double blockingB,
            bool rotateBySlope, StudType studType, bool currentIntersectionIsSlopedHeaderSill, bool isAttachedToOpening)
        {
            //If noog in the bottom - give start cut height values
            //If noog in the top - give end cut height values

            CurveAndSegmentInfo result = null;

            try
            {
                // angle is zeroed first and only the angle block at the end restores oldAngle on
                // failure, so an exception in the earlier steps leaves angle at 0.
                double oldAngle = angle;

                angle = 0;


                Line verticalPlaneCurave = LineUtils.NewLineUnbound(intersection.Point, frameBottomToTopDirection);

                List<CurveAndSegmentInfo> fullHeightSegmentTouches = calculated.GetIntersections(verticalPlaneCurave, false);



                if (fullHeightSegmentTouches != null)
                {
                    // An empty crossing list makes the [0] index throw, ending the method with
                    // angle 0 and cutHeight unchanged until the final clamp.
                    result = fullHeightSegmentTouches.OrderBy(x => x.Point.DistanceTo(intersection.Point)).ToList()[0];

                    XYZ topOrBottomSegment = result.Point;

                    // Both points are projected onto the plane built from StartToEnd and
                    // bottom-to-top before their distance is taken, so the cut height ignores
                    // offsets across that plane.
                    Plane plane = PlaneUtils.NewPlane(frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), frameBottomToTopDirection, XYZ.Zero);

                    XYZ pOnTopBottomPlate = ProjectionUtils.PointProjectionOnPlane(plane, topOrBottomSegment);

                    XYZ pIntersectionWithNogging = ProjectionUtils.PointProjectionOnPlane(plane, centerZ);



                    double df = pOnTopBottomPlate.DistanceTo(pIntersectionWithNogging);

                    cutHeight = df;

                    // The sign is negative when the vector from GetVector(pOnTopBottomPlate,
                    // pIntersectionWithNogging) points to the bottom-to-top side.
                    if (VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(pOnTopBottomPlate, pIntersectionWithNogging), frameBottomToTopDirection, 0))
                    {
                        cutHeight = -cutHeight;
                    }
                }

                try
                {
                    // Unbound so GetIntersections finds crossings along the whole offset line; a
                    // failure is ignored and the line is used as it is.
                    toBottomCurve.MakeUnbound();
                }
                catch
                {

                }


                List<CurveAndSegmentInfo> oneHeightLevelSegments = calculated.GetIntersections(toBottomCurve as Line, false);


                if (currentintersectionIsTopBottom)
                {
                    try
                    {
                        // Plate ends: when every crossing is a plate, or the nearest one is not
                        // tagged "SIDE", the plate branch below is used; otherwise the nearest
                        // "SIDE" crossing drives the cut.
                        bool allTopBottom = oneHeightLevelSegments.All(x => x.Seg.IsBottomOrTopPlate());

                        if (!allTopBottom)
                        {
                            allTopBottom = oneHeightLevelSegments.OrderBy(x => x.Point.DistanceTo(intersection.Point)).FirstOrDefault().Seg.TMP_TAG != "SIDE";
                        }


                        if (!allTopBottom)
                        {
                            CurveAndSegmentInfo oneHeightLevelSegment = oneHeightLevelSegments.FindAll(x => x.Seg.TMP_TAG == "SIDE").OrderBy(x => x.Point.DistanceTo(intersection.Point)).ToList()[0];

                            if (oneHeightLevelSegment != null)
                            {
                                result = oneHeightLevelSegment;

                                // cutHeight becomes the distance, on a vertical line through the
                                // side segment's start point, between the unbound center line and
                                // the end member line, negated when that vector points downward.
                                Line verticalPlaneCurave2 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(oneHeightLevelSegment.C, 0), frameBottomToTopDirection);

                                Curve centerLine2Unbound = CurveUtils.MakeUnbound(centerLine);

                                XYZ pointOnVerticalSegment1 = IntersectionUtils.GetIntersectPointFirst(verticalPlaneCurave2, centerLine2Unbound);

                                Line verticalPlaneCurave3 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(noggingCenterJoinsToThis, 0), noggingCenterJoinsToThis.Direction);


                                XYZ pointOnVerticalSegment2 = IntersectionUtils.GetIntersectPointFirst(verticalPlaneCurave2, verticalPlaneCurave3);


                                double difMinusIfLevelIsAbove = pointOnVerticalSegment1.DistanceTo(pointOnVerticalSegment2);

                                cutHeight = difMinusIfLevelIsAbove;

                                if (VectorUtils.IsVectorsEqual(VectorUtils.GetVector(pointOnVerticalSegment1, pointOnVerticalSegment2), frameBottomToTopDirection.Negate()))
                                {
                                    cutHeight = -cutHeight;
                                }


                                ProfileSegment actuallTopPlateSegment = SegmentsInFameExtensions.SearchAnyPlateSegment(frame, intersection?.Seg?.UID);


                                // With top plates present, cutHeight becomes half the last
                                // connectable top-plate flange divided by the cosine of the
                                // GetMinAngle between StartToEnd and the member line, minus the
                                // distance above. Example: a flange value of 0.2 gives 0.1; at 60°
                                // cos is 0.5, giving 0.2; with a 0.05 distance the cut height is
                                // 0.15.
                                if (frame.GetTopPlateCount(actuallTopPlateSegment) > 0)
                                {
                                    double s_end_move_top_up_down = frame.GetLastConnectableElementFlangeTopPlate(actuallTopPlateSegment, doc, true) / 2;



                                    double c_end_move_top_up_down_result = s_end_move_top_up_down / Math.Cos(AngleUtils.GetMinAngle(frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), noggingCenterJoinsToThis.Direction));

                                    double miinusTempAgain = c_end_move_top_up_down_result - difMinusIfLevelIsAbove;

                                    cutHeight = miinusTempAgain;
                                }

                            }
                        }
                        else
                        {
                            // The nearest crossing's line is extended and intersected with the end
                            // member line; cutHeight is PointUtils.GetDistance along
                            // arrayDirection, negated when the vector from that point to the end
                            // crossing points along arrayDirection. No intersection leaves the
                            // earlier value.
                            if (oneHeightLevelSegments.Count > 0)
                            {
                                CurveAndSegmentInfo  oneHeightLevelSegment = oneHeightLevelSegments.OrderBy(x => x.Point.DistanceTo(intersection.Point)).ToList()[0];



                                if (oneHeightLevelSegment != null)
                                {
                                    Line currentFullSegmentLineUnbounded = oneHeightLevelSegment.C as Line;

                                    Line joinedNoggingLineUnbounded = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(noggingCenterJoinsToThis, 0), noggingCenterJoinsToThis.Direction);

                                    currentFullSegmentLineUnbounded = LineUtils.MakeLineUnbound(currentFullSegmentLineUnbounded);

                                    XYZ pointOnOneLevel = IntersectionUtils.GetIntersectPointFirst(currentFullSegmentLineUnbounded, joinedNoggingLineUnbounded);

                                    if (pointOnOneLevel != null)
                                    {
                                        result = oneHeightLevelSegment;

                                        cutHeight = PointUtils.GetDistance(pointOnOneLevel, intersection.Point, arrayDirection, 0);


                                        if (VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(pointOnOneLevel, intersection.Point), arrayDirection, 0))
                                        {
                                            cutHeight = -cutHeight;
                                        }
                                    }

                                }

                            }
                        }

                    }
                    catch
                    {
                    }
                }


                else if (currentIntersectionIsSlopedHeaderSill)
                {
                    // Sloped header sill ends use the same calculation, but only against crossings
                    // tagged SlopedHeaderSill.
                    oneHeightLevelSegments = calculated.GetIntersections(toBottomCurve as Line, true);


                    oneHeightLevelSegments = oneHeightLevelSegments.Where(x => x.Seg.TMP_TAG == "SlopedHeaderSill")
                        .ToList();

                    if (oneHeightLevelSegments.Any())
                    {
                        CurveAndSegmentInfo oneHeightLevelSegment = oneHeightLevelSegments.OrderBy(x => x.Point.DistanceTo(intersection.Point)).ToList()[0];


                        if (oneHeightLevelSegment != null)
                        {
                            Line currentFullSegmentLineUnbounded = oneHeightLevelSegment.C as Line;

                            Line joinedNoggingLineUnbounded = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(noggingCenterJoinsToThis, 0), noggingCenterJoinsToThis.Direction);

                            currentFullSegmentLineUnbounded = LineUtils.MakeLineUnbound(currentFullSegmentLineUnbounded);

                            XYZ pointOnOneLevel = IntersectionUtils.GetIntersectPointFirst(currentFullSegmentLineUnbounded, joinedNoggingLineUnbounded);

                            if (pointOnOneLevel != null)
                            {
                                result = oneHeightLevelSegment;

                                cutHeight = PointUtils.GetDistance(pointOnOneLevel, intersection.Point, arrayDirection, 0);


                                if (VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(pointOnOneLevel, intersection.Point), arrayDirection, 0))
                                {
                                    cutHeight = -cutHeight;
                                }
                            }

                        }

                    }


                    // The list is then reset to all crossings so the angle step below considers
                    // every member on the line.
                    oneHeightLevelSegments = calculated.GetIntersections(toBottomCurve as Line, true);
                }



                try
                {
                    // All crossings on the offset line, ordered by distance from the end crossing;
                    // an empty list makes First throw, which restores oldAngle.
                    List<DistanceAndSegment<double, CurveAndSegmentInfo>> masCutHeight = oneHeightLevelSegments
                        .Select(intersecting => new IntersectingAndDistance<CurveAndSegmentInfo, double>(intersecting, intersecting.Point.DistanceTo(intersection.Point)))
                        .OrderBy(a => a.distance)
                        .Select(a => new DistanceAndSegment<double, CurveAndSegmentInfo>(a.distance, a.intersecting))
                        .ToList();

                    DistanceAndSegment<double, CurveAndSegmentInfo> intersectingSegment = masCutHeight.First();

                    Curve noggingCutLine = intersectingSegment.Segment.C;

                    // Cut line choice: result, the member the cut height was last measured
                    // against, when that height is under blockingB / 2; else the end member itself
                    // when the nearest crossing is farther than 1.5 × blockingB (0.225 for a 0.15
                    // blocking); else the nearest crossing, unless several tie at that distance
                    // and some crossing is parallel to the end member.
                    if (result != null && !DoubleUtilities.IsMoreOrEqual(Math.Abs(cutHeight), blockingB / 2))
                    {
                        noggingCutLine = result.C;
                    }
                    else
                    {
                        if (intersectingSegment.Distance > blockingB * 1.5)
                        {
                            noggingCutLine = noggingCenterJoinsToThis;
                        }
                        else
                        {
                            if (masCutHeight.Count > 1)
                            {
                                List<DistanceAndSegment<double, CurveAndSegmentInfo>> sameDistanceSlopes = masCutHeight.FindAll(x => DoubleUtilities.IsDoublesEqual(x.Distance, intersectingSegment.Distance));

                                if (sameDistanceSlopes.Count > 1)
                                {
                                    if (masCutHeight.Any(x => VectorUtils.IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(x.Segment.C), VectorUtils.GetVectorOfCurve(noggingCenterJoinsToThis))))
                                    {
                                        //If want to join angled left vertical stud and there is angled right - prefer to keep one diagonal direction
                                        noggingCutLine = noggingCenterJoinsToThis;
                                    }

                                }
                            }
                        }
                    }



                    // The angleOnZPlane from GetAngle is discarded here.
                    angle = GetAngle(neededCurveDirection, noggingCutLine,
                    frameBottomToTopDirection, frame.CommonWallFrameInfo.FrameV.Normal,
                    rotateBySlope, studType, out double angleOnZPlane);
                }
                catch
                {
                    angle = oldAngle;
                }

            }
            catch
            {
            }

            // A cut height of half the blocking width or more is reset to 0: with blockingB 0.15,
            // −0.09 becomes 0 while 0.06 is kept.
            if (DoubleUtilities.IsMoreOrEqual(Math.Abs(cutHeight), blockingB / 2))
            {
                cutHeight = 0;
            }

            return null;
        }

        /// <summary>
        /// BeamCreator.GetSlope gives the slope and angleOnZPlane; when DIAGONAL_NOGGINGS is on and
        /// the stud type isn't vertical nogging, the slope is replaced by GetStartSlopeNewWay with
        /// the given normal, while angleOnZPlane keeps GetSlope's value. A slope whose absolute
        /// value equals 2π or π/2, or any exception, yields 0.
        /// </summary>
        public static double GetAngle(XYZ neededCurveDirection, Curve c, XYZ frameBottomToTopDirection, XYZ normal, bool rotateBySlope, StudType studType, out double angleOnZPlane)
        {
            angleOnZPlane = 0;

            try
            {
                double slope = BeamCreator.GetSlope(VectorUtils.GetVectorOfCurve(c), neededCurveDirection,
                     frameBottomToTopDirection, rotateBySlope, out angleOnZPlane);

                if (DIAGONAL_NOGGINGS && !StudTypeUtilities.IsVerticalNogging(studType))
                {
                    slope = GetStartSlopeNewWay(neededCurveDirection, VectorUtils.GetVectorOfCurve(c), normal, rotateBySlope);
                }

                if (!DoubleUtilities.IsDoublesEqual(Math.Abs(slope), Math.PI * 2)
                    && !DoubleUtilities.IsDoublesEqual(Math.Abs(slope), Math.PI / 2)
                   )
                {
                    return slope;
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Signed angle from currentDirection to nextDirection. The magnitude is
        /// AngleUtils.GetMinAngle between them, with nextDirection crossed with normal when
        /// isTopBottomPlateAngleFromPerpendicular; without rotateBySlope it is recomputed from
        /// copies with Z set to 0. The sign comes from AngleOnPlaneTo around normal, which Revit
        /// measures counterclockwise in the range 0 to 2π. A ±90° result returns 0.
        /// </summary>
        public static double GetStartSlopeNewWay(XYZ currentDirection, XYZ nextDirection, XYZ normal, bool rotateBySlope, bool isTopBottomPlateAngleFromPerpendicular = false, bool specialCase = false)
        {
            XYZ oldNextDirection = nextDirection;

            XYZ newCurrectDirection = currentDirection;

            XYZ rotatedNext = nextDirection;



            if (isTopBottomPlateAngleFromPerpendicular)
            {
                rotatedNext = oldNextDirection.CrossProduct(normal);
            }

            double realAngle = AngleUtils.GetMinAngle(rotatedNext, newCurrectDirection);


            // Both halves of this test reduce to specialCase; nextDirection is then reversed when
            // only its reverse matches the minimum angle.
            if (!isTopBottomPlateAngleFromPerpendicular & specialCase || (specialCase & isTopBottomPlateAngleFromPerpendicular))
            {
                if (isTopBottomPlateAngleFromPerpendicular)
                {
                    if (!DoubleUtilities.IsDoublesEqual(newCurrectDirection.AngleTo(rotatedNext), realAngle))
                    {
                        if (DoubleUtilities.IsDoublesEqual(newCurrectDirection.AngleTo(rotatedNext.Negate()), realAngle))
                        {
                            nextDirection = nextDirection.Negate();
                        }
                    }
                }
                else
                {
                    if (!DoubleUtilities.IsDoublesEqual(newCurrectDirection.AngleTo(nextDirection), realAngle))
                    {
                        if (DoubleUtilities.IsDoublesEqual(newCurrectDirection.AngleTo(nextDirection.Negate()), realAngle))
                        {
                            nextDirection = nextDirection.Negate();
                        }
                    }
                }
            }



            // Taken before any flattening, so the sign uses the full 3D directions even when
            // rotateBySlope is off.
            double dir = newCurrectDirection.AngleOnPlaneTo(nextDirection, normal);


            if (!rotateBySlope)
            {
                oldNextDirection = PointUtils.GetXYZWithZ(oldNextDirection, 0);

                newCurrectDirection = PointUtils.GetXYZWithZ(newCurrectDirection, 0);

                rotatedNext = PointUtils.GetXYZWithZ(nextDirection, 0);
                realAngle = AngleUtils.GetMinAngle(rotatedNext, newCurrectDirection);

                realAngle = AngleUtils.GetMinAngle(rotatedNext, newCurrectDirection);
            }



            // dir > Math.PI + Math.PI / 2 implies dir > Math.PI / 2, so this negates whenever dir
            // exceeds π/2: a dir of 2π/3 gives a negative result, π/3 a positive one.
            if (dir > 0 && dir > Math.PI / 2 || dir > Math.PI + Math.PI / 2)
            {
                realAngle = -realAngle;
            }

            realAngle = SpecialCase90Degree(realAngle);

            return realAngle;
        }



        /// <summary>
        /// A ±90° value per DoubleUtilities.Is90OrMinus90Angle is reported as zero slope.
        /// </summary>
        private static double SpecialCase90Degree(double slope)
        {
            if (DoubleUtilities.Is90OrMinus90Angle(slope))
            {
                slope = 0;
            }

            return slope;
        }

        /// <summary>
        /// Signed end slope. The magnitude starts as AngleUtils.GetRealAngle between the current
        /// vector, crossed with normal when isTopBottomPlateAngleFromPerpendicular, and the next
        /// vector; without rotateBySlope both are flattened to Z = 0 and the current one is crossed
        /// with BasisZ whatever the flag. It is then folded into ±π/2 and flipped by side tests
        /// before the final negation.
        /// </summary>
        public static double GetEndSlopeNewWay(XYZ segCurrentVec, XYZ segNextVec, bool rotateBySlope, XYZ normal, bool isTopBottomPlateAngleFromPerpendicular = false)
        {
            XYZ rotatedSegCurrentVec = segCurrentVec;

            if (isTopBottomPlateAngleFromPerpendicular)
            {
                rotatedSegCurrentVec = segCurrentVec.CrossProduct(normal);
            }

            double realAngle = AngleUtils.GetRealAngle(rotatedSegCurrentVec, segNextVec);


            if (!rotateBySlope)
            {
                segNextVec = PointUtils.GetXYZWithZ(segNextVec, 0);

                segCurrentVec = PointUtils.GetXYZWithZ(segCurrentVec, 0);

                rotatedSegCurrentVec = segCurrentVec.CrossProduct(XYZ.BasisZ);
                realAngle = AngleUtils.GetRealAngle(rotatedSegCurrentVec, segNextVec);
            }


            // negative is true when the angle around normal from segNextVec to the reversed
            // current vector exceeds π.
            bool negative = segNextVec.AngleOnPlaneTo(segCurrentVec.Negate(), normal) > Math.PI;


            // Example: a GetRealAngle of π/3 becomes 2π/3 here; with negative true it folds to
            // π/3, otherwise to −π/3.
            realAngle = Math.PI - realAngle;


            if (negative)
            {
                if (realAngle > Math.PI / 2)
                {
                    realAngle = Math.PI - realAngle;
                }
            }
            else
            {
                if (realAngle > Math.PI / 2)
                {
                    realAngle = -(Math.PI - realAngle);
                }
                else
                {
                    realAngle = -realAngle;
                }
            }


            // Flipped again when segCurrentVec does not point to segNextVec's side per
            // IsVectorPointingToSide, and the value is negated once more on return.
            if (!VectorUtils.IsVectorPointingToSide(segCurrentVec, segNextVec, 0))
            {
                realAngle = -realAngle;
            }

            realAngle = SpecialCase90Degree(realAngle);


            return -realAngle;
        }


        /// <summary>
        /// Measured in the plane whose normal GetStudSlopesMeasuringPlaneNormal builds, from
        /// currentFacing to cutPlaneLine, with ±90° mapped to 0; a missing direction or facing, or
        /// an exception, gives 0.
        /// </summary>
        public static double GetStudSlopeNewWay(XYZ currentDirection, XYZ currentFacing, XYZ cutPlaneLine)
        {
            try
            {
                if (currentDirection != null && currentFacing != null)
                {
                    XYZ normal = GetStudSlopesMeasuringPlaneNormal(currentDirection, currentFacing);

                    double realAngle = GetSlopeWithSign(currentFacing, cutPlaneLine, normal);

                    return SpecialCase90Degree(realAngle);
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Example: direction BasisX and facing BasisY give BasisZ from the cross product, negated
        /// to −BasisZ.
        /// </summary>
        public static XYZ GetStudSlopesMeasuringPlaneNormal(XYZ currentDirection, XYZ currentFacing)
        {
            return currentDirection.CrossProduct(currentFacing).Negate().Normalize();
        }

        /// <summary>
        /// Uses the smaller of the plane angles to cutPlaneLine and to its reverse, so the line's
        /// direction doesn't matter. Angles in the 0 to π/2 range are negated and larger ones
        /// become π minus the angle. Example: 0.5 and 0.5 + π give −0.5; 2.0 and 2.0 + π give π −
        /// 2.0 ≈ 1.14. A null normal or an exception gives 0.
        /// </summary>
        public static double GetSlopeWithSign(XYZ beamCutZeroVector, XYZ cutPlaneLine, XYZ measurePlaneNormal)
        {
            double slope = 0;

            try
            {
                if (measurePlaneNormal != null)
                {
                    slope = new double[] {
                        beamCutZeroVector.AngleOnPlaneTo(cutPlaneLine, measurePlaneNormal),
                        beamCutZeroVector.AngleOnPlaneTo(cutPlaneLine.Negate(), measurePlaneNormal)
                    }.GetMin();

                    if (slope.IsBetween(0, Math.PI / 2))
                    {
                        slope = -slope;
                    }
                    else
                    {
                        slope = Math.PI - slope;
                    }
                }
            }
            catch
            {
            }

            return slope;
        }
        #endregion mathematics methods

        // Pair types of the nogging cut-height search (a crossing and its distance to the nogging
        // intersection, before and after ordering by distance).
        private sealed class IntersectingAndDistance<TSegment, TDistance>
        {
            public readonly TSegment intersecting;
            public readonly TDistance distance;
            public IntersectingAndDistance(TSegment intersecting, TDistance distance) { this.intersecting = intersecting; this.distance = distance; }
        }

        private sealed class DistanceAndSegment<TDistance, TSegment>
        {
            /// <summary>
            /// Distance is the straight-line distance from a crossing to the end crossing, as
            /// computed in CalculateCutHeightAndAngles.
            /// </summary>
            public readonly TDistance Distance;
            public readonly TSegment Segment;
            public DistanceAndSegment(TDistance distance, TSegment segment) { Distance = distance; Segment = segment; }
        }
    }
}
