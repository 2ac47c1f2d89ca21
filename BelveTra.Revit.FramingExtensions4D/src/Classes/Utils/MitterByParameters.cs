/*
 * Fills in the cut slopes, flange widths, flange types and end flags of a chain of profile
 * segments, writing them straight onto the segments. FillMiterByParameterValues walks the left
 * list front to back. It then joins the last left segment to the last right segment and walks the
 * right list from last to first. At each joint, GetEndSlope and GetStartSlope give the two sides
 * of the cut; at the outer ends, the NewWay helpers cut against the frame's bottom-to-top
 * direction. UseMiterWhenOneOfTheSegmentsHasMinLengthRemovedBeams picks, per joint, between the
 * half-pitch split and the NewWay geometry. Segments cut by an opening are given the -99 flange
 * marker and their own pitch, over any earlier values.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Stateless apart from one static scratch vector; every result is written into the
    /// ProfileSegment objects the caller passes in.
    /// </summary>
    public static class MitterByParameters
    {
        /// <summary>
        /// Scratch vector written and read only inside GetStartSlopeNewWay: the neighbour direction
        /// crossed with world Z. It is shared by every call, so each call overwrites it.
        /// </summary>
        static XYZ slopeToPlaneWithNormal;
        /// <summary>
        /// setMostLeftandRightFlangeCallback gives the flange at the outer ends of the wall: true
        /// for a start, false for an end. defaultFlange is used at every inner joint. The passed
        /// rotateBySlope reaches GetRealPitch, but the NewWay helpers recompute it per segment.
        /// </summary>
        public static void FillMiterByParameterValues<T>(XYZ bottomToTopDirection, bool isertRidges, double defaultFlange,
            Func<bool, ProfileSegment, double> setMostLeftandRightFlangeCallback, TotalFrame frame, bool rotateBySlope, List<T> leftSegments, List<T> rightSegments, bool bottom, bool miterPlates,

            bool applyMitterOffToWallToolMitterTopBottomPlates) where T : ProfileSegment
        {
            // Any exception stops the fill and is swallowed. Segments already visited keep their
            // new values, and the rest keep whatever they had before.
            try
            {
                // Null lists are replaced by local empty lists so the counts below can be read
                // without null checks; the caller's references are not changed.
                if (leftSegments == null)
                {
                    leftSegments = new List<T>();
                }
                if (rightSegments == null)
                {
                    rightSegments = new List<T>();
                }


                // The setter is chosen from the same flags the caller passes. It is used only at
                // joints where one side has a perpendicular pitch.
                ILeftRightSetter leftRightSetter = LeftRightSetterFactory.Create(bottom, rotateBySlope, bottomToTopDirection, miterPlates, isertRidges, applyMitterOffToWallToolMitterTopBottomPlates);

                if (leftSegments.Count > 0)
                {
                    for (int i = 0; i < leftSegments.Count; i++)
                    {
                        var currentLeftSeg = leftSegments[i];

                        // Opening flags are copied to the end flags first; the opening block at
                        // the bottom of the loop then overrides flange and slope for the same
                        // ends.
                        if (currentLeftSeg.StartIsCuttedByOpening)
                        {
                            currentLeftSeg.IsEndLeft = true;
                        }
                        if (currentLeftSeg.EndIsCuttedByOpening)
                        {
                            currentLeftSeg.IsEndRight = true;
                        }

                        // Seeds both slopes of the first segment with its own pitch. The start
                        // slope is overwritten by the i == 0 block further down, and the end slope
                        // is overwritten by the joint branch when a second segment exists.
                        if (i == 0)
                        {
                            currentLeftSeg.SlopeP0 = currentLeftSeg.GetRealPitch(rotateBySlope, bottomToTopDirection);
                            currentLeftSeg.SlopeP1 = currentLeftSeg.GetRealPitch(rotateBySlope, bottomToTopDirection);
                        }

                        // Inner joint between this left segment and the one after it. Both flanges
                        // start at the default here; for i == 0 the start flange is replaced later
                        // by the callback.
                        if (i + 1 < leftSegments.Count)
                        {
                            currentLeftSeg.StartFlange = defaultFlange;
                            currentLeftSeg.EndFlange = defaultFlange;
                            currentLeftSeg.StartFlangeType = currentLeftSeg.EndFlangeType = StartFlangeType.External;

                            var next = leftSegments[i + 1];

                            // One flag per joint decides, via GetEndSlope and GetStartSlope,
                            // whether the half-pitch split or the NewWay geometry is used for both
                            // sides.
                            var miterWithOfText = UseMiterWhenOneOfTheSegmentsHasMinLengthRemovedBeams(frame, currentLeftSeg, next, miterPlates, bottom);

                            // The end of the current segment and the start of the next are set in
                            // the same pass. When the next segment becomes current, only its end
                            // slope is recomputed, so the start slope set here stays unless an
                            // opening or a perpendicular pitch changes it.
                            currentLeftSeg.SlopeP1 = GetEndSlope(rotateBySlope, frame, currentLeftSeg, next, bottomToTopDirection, miterWithOfText);
                            next.SlopeP0 = GetStartSlope(rotateBySlope, frame, next, currentLeftSeg, bottomToTopDirection, miterWithOfText);


                            // The Z-plane slopes take each neighbour's curve vector as the cut
                            // direction, in the same argument order for both sides of the joint.
                            currentLeftSeg.SlopeP1onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1((next.ProfileCurve.GetVector()), currentLeftSeg.ProfileCurve.GetVector());
                            next.SlopeP0onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1((currentLeftSeg.ProfileCurve.GetVector()), next.ProfileCurve.GetVector());

                            // A perpendicular pitch on the current segment: with ridges, the next
                            // start falls back to its own pitch instead of the split, and the
                            // setter then gets the final word on the pair.
                            if (ProfileSegment.CurrentPitchIsPerpendicular(currentLeftSeg.GetRealPitch(rotateBySlope, bottomToTopDirection)))
                            {
                                if (isertRidges)
                                {
                                    next.SlopeP0 = next.GetRealPitch(rotateBySlope, bottomToTopDirection);
                                }
                                leftRightSetter.CurrentIsPerpendicularSetNext(currentLeftSeg, next);
                            }
                            // Checked after the current-segment case, so when both pitches are
                            // perpendicular the setter's NextIsPerpendicularSetCurrent call runs
                            // last.
                            if (ProfileSegment.CurrentPitchIsPerpendicular(next.GetRealPitch(rotateBySlope, bottomToTopDirection)))
                            {
                                if (isertRidges)
                                {
                                    currentLeftSeg.SlopeP1 = currentLeftSeg.GetRealPitch(rotateBySlope, bottomToTopDirection);
                                }
                                leftRightSetter.NextIsPerpendicularSetCurrent(currentLeftSeg, next);
                            }

                        }
                        else
                        {
                            // Last left segment, with no left neighbour after it. With more than
                            // one left segment this is where its start flange is set; a lone
                            // segment is handled in the i == 0 block.
                            if (i != 0)
                            {
                                // The start here meets the previous left segment, but the type
                                // is Self. The joint branch sets only the previous segment's own
                                // flanges, so the start is set here, with or without right
                                // segments.
                                currentLeftSeg.StartFlange = defaultFlange;
                                currentLeftSeg.StartFlangeType = StartFlangeType.Self;
                                // No right segments means this last left segment also ends the
                                // wall on the right. Its end is cut against the bottom-to-top
                                // direction as if a vertical neighbour followed.
                                if (rightSegments != null && rightSegments.Count == 0)
                                {

                                    currentLeftSeg.EndFlange = setMostLeftandRightFlangeCallback(false, currentLeftSeg);
                                    currentLeftSeg.EndFlangeType = StartFlangeType.External;


                                    // bottomToTopDirection stands in as the neighbour vector, so
                                    // the end is cut relative to the frame's vertical direction
                                    // and not to another segment.
                                    currentLeftSeg.SlopeP1 = GetEndSlopeNewWay(rotateBySlope, frame, currentLeftSeg, bottomToTopDirection, bottomToTopDirection);
                                    currentLeftSeg.SlopeP1onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(bottomToTopDirection, currentLeftSeg.ProfileCurve.GetVector());
                                    currentLeftSeg.IsEndRight = true;

                                    // The vertical-end slope is turned into a miter slope only
                                    // when the side-stud miter setting is on and the right end
                                    // frame segment is not in a triangle end.
                                    if (!frame.GetRightEndFrameSegment().IsInTriangleEnd && frame.CommonWallFrameInfo.ToolsSettings.MitterSideStudPlates.Value)
                                    {
                                        currentLeftSeg.SlopeP1 = BeamCreator.GetMiterSlopeWithVertical(currentLeftSeg.SlopeP1);
                                    }
                                }
                            }
                        }
                        // Runs after the joint branch on purpose: for the first segment it
                        // replaces the seeded start slope and the default start flange with the
                        // left-end values.
                        if (i == 0)
                        {
                            currentLeftSeg.SlopeP0 = GetStartSlopeNewWay(rotateBySlope, frame, currentLeftSeg, bottomToTopDirection, bottomToTopDirection);
                            currentLeftSeg.SlopeP0onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(bottomToTopDirection, currentLeftSeg.ProfileCurve.GetVector());
                            currentLeftSeg.IsEndLeft = true;

                            if (!frame.GetLeftEndFrameSegment().IsInTriangleEnd && frame.CommonWallFrameInfo.ToolsSettings.MitterSideStudPlates.Value)
                            {
                                currentLeftSeg.SlopeP0 = BeamCreator.GetMiterSlopeWithVertical(currentLeftSeg.SlopeP0);
                            }

                            // A single left segment with no right segments is both ends of the
                            // wall, so its end gets the same vertical cut and callback flange as
                            // the start.
                            if (leftSegments.Count == 1 && rightSegments != null && rightSegments.Count == 0)
                            {
                                currentLeftSeg.SlopeP1 = GetEndSlopeNewWay(rotateBySlope, frame, currentLeftSeg, bottomToTopDirection, bottomToTopDirection);
                                currentLeftSeg.SlopeP1onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(bottomToTopDirection, currentLeftSeg.ProfileCurve.GetVector());

                                currentLeftSeg.EndFlange = setMostLeftandRightFlangeCallback(false, currentLeftSeg);
                                currentLeftSeg.EndFlangeType = StartFlangeType.External;
                                currentLeftSeg.IsEndRight = true;

                                if (!frame.GetRightEndFrameSegment().IsInTriangleEnd && frame.CommonWallFrameInfo.ToolsSettings.MitterSideStudPlates.Value)
                                {
                                    currentLeftSeg.SlopeP1 = BeamCreator.GetMiterSlopeWithVertical(currentLeftSeg.SlopeP1);
                                }

                            }
                            // The callback flange is assigned after the joint branch, so it wins
                            // over defaultFlange for the first segment even when more segments
                            // follow.
                            currentLeftSeg.StartFlange = setMostLeftandRightFlangeCallback(true, currentLeftSeg);
                            currentLeftSeg.StartFlangeType = StartFlangeType.External;


                            // Repeats the end flange assignment for the single-segment case; it
                            // also covers a null right list, which cannot occur here because nulls
                            // were replaced above.
                            if (leftSegments.Count == 1 && (rightSegments == null || rightSegments.Count <= 0))
                            {
                                currentLeftSeg.EndFlange = setMostLeftandRightFlangeCallback(false, currentLeftSeg);
                                currentLeftSeg.EndFlangeType = StartFlangeType.External;
                            }
                        }
                        // Opening cuts come last in each pass so that they override joint and end
                        // values: -99 marks the flange, and the slope returns to the segment's own
                        // pitch. The join with the right list reads this -99 marker back.
                        if (currentLeftSeg.StartIsCuttedByOpening)
                        {
                            currentLeftSeg.StartFlange = -99;
                            currentLeftSeg.StartFlangeType = StartFlangeType.External;
                            currentLeftSeg.SlopeP0 = currentLeftSeg.GetRealPitch(rotateBySlope, bottomToTopDirection);
                        }
                        if (currentLeftSeg.EndIsCuttedByOpening)
                        {
                            currentLeftSeg.EndFlange = -99;
                            currentLeftSeg.EndFlangeType = StartFlangeType.External;
                            currentLeftSeg.SlopeP1 = currentLeftSeg.GetRealPitch(rotateBySlope, bottomToTopDirection);
                        }
                    }
                }
                // The right list is walked from its last element to element 0. The last element
                // follows the last left segment, and element 0 ends the wall on the right.
                if (rightSegments != null && rightSegments.Count > 0)
                {
                    if (leftSegments.Count > 0)
                    {
                        // rstar is the first right segment along the profile, and lend is the last
                        // left one; together they form the joint between the two lists.
                        var rstar = rightSegments.Last();
                        var lend = leftSegments.Last();

                        // Each side of this joint is cut only if its own end is not at an opening.
                        // An opening cut keeps the pitch that the left loop or the right loop sets
                        // for that end.
                        if (!lend.EndIsCuttedByOpening)
                        {
                            var miterWithOfText = UseMiterWhenOneOfTheSegmentsHasMinLengthRemovedBeams(frame, lend, rstar, miterPlates, bottom);

                            lend.SlopeP1 = GetEndSlope(rotateBySlope, frame, lend, rstar, bottomToTopDirection, miterWithOfText);
                            lend.SlopeP1onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1((rstar.ProfileCurve.GetVector()), lend.ProfileCurve.GetVector());
                        }
                        if (!rstar.StartIsCuttedByOpening)
                        {
                            var miterWithOfText = UseMiterWhenOneOfTheSegmentsHasMinLengthRemovedBeams(frame, rstar, lend, miterPlates, bottom);

                            rstar.SlopeP0 = GetStartSlope(rotateBySlope, frame, rstar, lend, bottomToTopDirection, miterWithOfText);
                            rstar.SlopeP0onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(lend.ProfileCurve.GetVector(), rstar.ProfileCurve.GetVector());
                        }

                        // The flanges at this joint are always default and External, even at an
                        // opening end; for rstar, the right loop's opening block then sets -99
                        // again.
                        rstar.StartFlange = defaultFlange;
                        lend.EndFlange = defaultFlange;
                        lend.EndFlangeType = rstar.StartFlangeType = StartFlangeType.External;


                        // A -99 start on lend means its start was cut by an opening. It is
                        // replaced here by the default flange with type Self, once the left list
                        // is known to continue into the right list.
                        if (DoubleUtilities.IsDoublesEqual(lend.StartFlange, -99))
                        {
                            lend.StartFlange = defaultFlange;
                            lend.StartFlangeType = StartFlangeType.Self;
                        }

                        // The perpendicular checks run in reverse order compared with the loops:
                        // rstar first, then lend, so the CurrentIsPerpendicularSetNext call runs
                        // last when both qualify.
                        if (ProfileSegment.CurrentPitchIsPerpendicular(rstar.GetRealPitch(rotateBySlope, bottomToTopDirection)))
                        {
                            if (isertRidges)
                            {
                                lend.SlopeP1 = lend.GetRealPitch(rotateBySlope, bottomToTopDirection);
                            }
                            leftRightSetter.NextIsPerpendicularSetCurrent(lend, rstar);
                        }
                        if (ProfileSegment.CurrentPitchIsPerpendicular(lend.GetRealPitch(rotateBySlope, bottomToTopDirection)))
                        {
                            if (isertRidges)
                            {
                                rstar.SlopeP0 = rstar.GetRealPitch(rotateBySlope, bottomToTopDirection);
                            }
                            leftRightSetter.CurrentIsPerpendicularSetNext(lend, rstar);
                        }
                    }

                    // Index i - 1 is the segment that follows i along the profile, because the
                    // right list is stored in reverse order.
                    for (int i = rightSegments.Count - 1; i >= 0; i--)
                    {
                        var currentRightSeg = rightSegments[i];

                        if (currentRightSeg.StartIsCuttedByOpening)
                        {
                            currentRightSeg.IsEndLeft = true;
                        }
                        if (currentRightSeg.EndIsCuttedByOpening)
                        {
                            currentRightSeg.IsEndRight = true;
                        }

                        // Inner joint between this right segment and its successor along the
                        // profile (index i - 1). The logic matches the left loop, with the list
                        // walked backwards.
                        if (i - 1 >= 0)
                        {
                            currentRightSeg.StartFlange = defaultFlange;
                            currentRightSeg.EndFlange = defaultFlange;
                            currentRightSeg.StartFlangeType = currentRightSeg.EndFlangeType = StartFlangeType.External;

                            var next = rightSegments[i - 1];

                            var miterWithOfText = UseMiterWhenOneOfTheSegmentsHasMinLengthRemovedBeams(frame, currentRightSeg, next, miterPlates, bottom);

                            currentRightSeg.SlopeP1 = GetEndSlope(rotateBySlope, frame, currentRightSeg, next, bottomToTopDirection, miterWithOfText);
                            next.SlopeP0 = GetStartSlope(rotateBySlope, frame, next, currentRightSeg, bottomToTopDirection, miterWithOfText);

                            currentRightSeg.SlopeP1onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1((next.ProfileCurve.GetVector()), currentRightSeg.ProfileCurve.GetVector());
                            next.SlopeP0onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1((currentRightSeg.ProfileCurve.GetVector()), next.ProfileCurve.GetVector());



                            next.StartFlange = defaultFlange;
                            next.StartFlangeType = StartFlangeType.Self;

                            if (ProfileSegment.CurrentPitchIsPerpendicular(currentRightSeg.GetRealPitch(rotateBySlope, bottomToTopDirection)))
                            {
                                if (isertRidges)
                                {
                                    next.SlopeP0 = next.GetRealPitch(rotateBySlope, bottomToTopDirection);
                                }
                                leftRightSetter.CurrentIsPerpendicularSetNext(currentRightSeg, next);
                            }
                            if (ProfileSegment.CurrentPitchIsPerpendicular(next.GetRealPitch(rotateBySlope, bottomToTopDirection)))
                            {
                                if (isertRidges)
                                {
                                    currentRightSeg.SlopeP1 = currentRightSeg.GetRealPitch(rotateBySlope, bottomToTopDirection);
                                }
                                leftRightSetter.NextIsPerpendicularSetCurrent(currentRightSeg, next);
                            }

                        }
                        // Element 0 is the right end of the wall. Like a lone left segment, its
                        // end is cut against the bottom-to-top direction and takes the callback
                        // flange for an end.
                        if (i == 0)
                        {
                            currentRightSeg.SlopeP1 = GetEndSlopeNewWay(rotateBySlope, frame, currentRightSeg, bottomToTopDirection, bottomToTopDirection);
                            currentRightSeg.SlopeP1onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(bottomToTopDirection, currentRightSeg.ProfileCurve.GetVector());
                            currentRightSeg.EndFlange = setMostLeftandRightFlangeCallback(false, currentRightSeg);
                            currentRightSeg.EndFlangeType = StartFlangeType.External;
                            currentRightSeg.IsEndRight = true;
                            if (!frame.GetRightEndFrameSegment().IsInTriangleEnd && frame.CommonWallFrameInfo.ToolsSettings.MitterSideStudPlates.Value)
                            {
                                currentRightSeg.SlopeP1 = BeamCreator.GetMiterSlopeWithVertical(currentRightSeg.SlopeP1);
                            }
                        }

                        // Same opening override as in the left loop, applied after the joint and
                        // end values of this pass.
                        if (currentRightSeg.StartIsCuttedByOpening)
                        {
                            currentRightSeg.StartFlange = -99;
                            currentRightSeg.StartFlangeType = StartFlangeType.External;
                            currentRightSeg.SlopeP0 = currentRightSeg.GetRealPitch(rotateBySlope, bottomToTopDirection);
                        }
                        if (currentRightSeg.EndIsCuttedByOpening)
                        {
                            currentRightSeg.EndFlange = -99;
                            currentRightSeg.EndFlangeType = StartFlangeType.External;
                            currentRightSeg.SlopeP1 = currentRightSeg.GetRealPitch(rotateBySlope, bottomToTopDirection);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the incoming miter flag in all cases except one: mitering is on,
        /// DoNotMiterPlatesIfNoBeams is set, both segments have defined beams for the plate's stud
        /// type, and the plate limits reject either segment's curve. In that case it returns false.
        /// If either segment has no defined beams, miter is returned unchanged.
        /// </summary>
        static bool UseMiterWhenOneOfTheSegmentsHasMinLengthRemovedBeams<T>(TotalFrame frame, T currentSegment, T nextSegment, bool miter, bool bottom) where T : ProfileSegment
        {
            try
            {
                // The bottom flag selects the BottomStud settings, and otherwise TopStud, for both
                // the beam lookup and the plate limits.
                if (miter)
                {
                    if (frame.CommonWallFrameInfo.ToolsSettings.DoNotMiterPlatesIfNoBeams)
                    {
                        StudType studType = StudType.TopStud;

                        if (bottom)
                        {
                            studType = StudType.BottomStud;
                        }


                        var currentstudTypePlateBeam = PlateSegmentSeparateBlock.GetSegmentPlateSetting(currentSegment, frame, studType);
                        var nextStudTypePlateBeam = PlateSegmentSeparateBlock.GetSegmentPlateSetting(nextSegment, frame, studType);
                        var currentStudTypeDefinedBeam = currentstudTypePlateBeam.Block.HasDefinedBeams();
                        var nextStudTypeDefinedBeam = nextStudTypePlateBeam.Block.HasDefinedBeams();

                        // The limits are built and queried only when both segments define beams;
                        // each curve is tested on its own, so one rejected curve is enough to turn
                        // mitering off.
                        if (currentStudTypeDefinedBeam && nextStudTypeDefinedBeam)
                        {
                            var topPlate = HorizontalVerticalPlateLimits.Create(frame, studType);
                            var cAllow = topPlate.IsSegmentAllowed(currentSegment.ProfileCurve.GetCurve());
                            var nAllow = topPlate.IsSegmentAllowed(nextSegment.ProfileCurve.GetCurve());
                            if (!cAllow || !nAllow)
                            {
                                return false;
                            }
                        }

                    }
                }
            }
            catch
            {

            }
            // Also reached after a swallowed exception, so a lookup failure keeps the caller's
            // miter flag.
            return miter;
        }

        /// <summary>
        /// Slope at the start of segNext, where it meets segCurrent. The NewWay geometry is used
        /// only when mitering is off for this joint and
        /// ApplyMitterOffToWallToolMitterTopBottomPlates is set. A null frame always falls through
        /// to the half-pitch split.
        /// </summary>
        public static double GetStartSlope(bool rotateBySlope, TotalFrame totalWallFrame, ProfileSegment segNext, ProfileSegment segCurrent, XYZ bottomToTopDirection, bool mitterPlates)
        {
            if (totalWallFrame != null)
            {
                if (!mitterPlates && totalWallFrame.CommonWallFrameInfo.ToolsSettings.ApplyMitterOffToWallToolMitterTopBottomPlates)
                {
                    {
                        return MitterByParameters.GetStartSlopeNewWay(rotateBySlope, totalWallFrame, segNext, segCurrent, bottomToTopDirection);
                    }
                }
            }

            // Equals (pNext − pCurrent) / 2. With pitches 0.1 on the current segment and 0.5 on
            // the next: 0.5 − (0.1 + 0.5) / 2 = 0.2.
            return segNext.GetRealPitch(rotateBySlope, bottomToTopDirection)
                - (segCurrent.GetRealPitch(rotateBySlope, bottomToTopDirection) + segNext.GetRealPitch(rotateBySlope, bottomToTopDirection))
                / 2;
        }

        /// <summary>
        /// Mirror of GetStartSlope for the end of segCurrent where segNext begins; it uses the same
        /// mitering and setting gate.
        /// </summary>
        public static double GetEndSlope(bool rotateBySlope, TotalFrame frame, ProfileSegment segCurrent, ProfileSegment segNext, XYZ bottomToTopDirection, bool mitterPlates)
        {
            if (frame != null)
            {
                if (!mitterPlates && frame.CommonWallFrameInfo.ToolsSettings.ApplyMitterOffToWallToolMitterTopBottomPlates)
                {
                    {

                        return GetEndSlopeNewWay(rotateBySlope, frame, segCurrent, segNext, bottomToTopDirection);
                    }
                }
            }

            // Equals (pCurrent − pNext) / 2. With the same pitches, 0.1 − 0.3 = −0.2, the negative
            // of the matching start slope, so the two cuts at a joint share one split.
            return segCurrent.GetRealPitch(rotateBySlope, bottomToTopDirection)
                - (segCurrent.GetRealPitch(rotateBySlope, bottomToTopDirection) + segNext.GetRealPitch(rotateBySlope, bottomToTopDirection))
                / 2;
        }


        /// <summary>
        /// Uses the neighbour segment's curve vector; callers at the wall ends use the vector
        /// overload with bottomToTopDirection instead.
        /// </summary>
        public static double GetEndSlopeNewWay(bool rotateBySlope, TotalFrame frame, ProfileSegment segCurrent, ProfileSegment segNext, XYZ bottomToTopDirection)
        {
            return GetEndSlopeNewWay(rotateBySlope, frame, segCurrent, segNext.ProfileCurve.GetVector(), bottomToTopDirection);
        }

        /// <summary>
        /// Signed end-cut angle between the current segment and a neighbour direction, measured in
        /// the wall frame. The rotateBySlope argument is replaced by the frame's own answer for
        /// this segment, and bottomToTopDirection is not read.
        /// </summary>
        public static double GetEndSlopeNewWay(bool rotateBySlope, TotalFrame frame, ProfileSegment segCurrent, XYZ segNextVec, XYZ bottomToTopDirection)
        {
            var currentVec = segCurrent.ProfileCurve.GetVector();
            var slopeOne = currentVec.CrossProduct(frame.CommonWallFrameInfo.FrameV.Normal);

            var slope = AngleUtils.GetRealAngle(slopeOne, segNextVec);
            // Overwrites the incoming flag, so the geometric branch depends only on
            // frame.IsRotateBySlope for segCurrent.
            rotateBySlope = frame.IsRotateBySlope(segCurrent, false);
            // A segment with a face-plane normal and no slope rotation returns right away from the
            // cut-plane helper, skipping the sign folding below.
            if (!(segCurrent.CurveFacePlane?.Plane?.Normal is null))
            {
                if (!rotateBySlope)
                {
                    // (current × Z) × current lies in the vertical plane through the segment and
                    // is perpendicular to it; this is the plane the neighbour is measured against.
                    var planeNormal = currentVec.CrossProduct(XYZ.BasisZ).Normalize().CrossProduct(currentVec).Normalize();

                    var nextFromRevProjectile = segNextVec.CrossProduct(XYZ.BasisZ).Normalize();

                    return AngleUtils.GetMinSlopeWithSignToCutPlane(currentVec, nextFromRevProjectile, planeNormal);
                }
            }
            else
            {
                // Without a face plane and without slope rotation, both vectors are flattened to Z
                // = 0 and the angle is taken again in plan.
                if (!rotateBySlope)
                {
                    segNextVec = segNextVec.GetXYZWithZ(0);
                    currentVec = currentVec.GetXYZWithZ(0);
                    slopeOne = currentVec.CrossProduct(XYZ.BasisZ);
                    slope = AngleUtils.GetRealAngle(slopeOne, segNextVec);
                }
            }
            // A zero angle means the segment and the neighbour are aligned; the folding below is
            // skipped and 0 is returned.
            if (slope.IsZero())
            {
                return slope;
            }
            // The winding of the neighbour relative to the reversed current vector, around the
            // frame normal, picks which way the angle is folded.
            bool angleGreaterThenPi = segNextVec.AngleOnPlaneTo(currentVec.Negate(), frame.CommonWallFrameInfo.FrameV.Normal) > Math.PI;
            // The angle is first turned into its supplement and then folded. For example, 0.3
            // becomes about 2.84, which folds to 0.3 when the winding exceeds π and to about −0.3
            // otherwise.
            slope = Math.PI - slope;
            if (angleGreaterThenPi)
            {

                if (slope > Math.PI / 2)
                {
                    slope = Math.PI - slope;
                }
            }
            else
            {
                if (slope > Math.PI / 2)
                {
                    slope = -Math.PI + slope;
                }
                else
                {
                    slope = -slope;
                }

            }

            // The side test can flip the sign once more, and the result is negated on return. With
            // the example above and a passing side test, the returned angle is −0.3 or 0.3.
            if (!VectorUtils.IsVectorPointingToSide(currentVec, segNextVec))
            {
                slope = -slope;
            }
            // The final negation makes this an end cut; GetStartSlopeNewWay returns its value
            // without it.
            return -slope;
        }


        /// <summary>
        /// Start-side counterpart that takes the preceding segment's vector; the wall-end callers
        /// pass bottomToTopDirection through the vector overload instead.
        /// </summary>
        public static double GetStartSlopeNewWay(bool rotateBySlope, TotalFrame frame, ProfileSegment segNext, ProfileSegment segCurrent, XYZ bottomToTopDirection)
        {
            var currentVec = segCurrent.ProfileCurve.GetVector();

            return GetStartSlopeNewWay(rotateBySlope, frame, segNext, currentVec, bottomToTopDirection);
        }

        /// <summary>
        /// Signed start-cut angle for segNext against the preceding direction, built like
        /// GetEndSlopeNewWay but with the roles of the two vectors swapped.
        /// </summary>
        public static double GetStartSlopeNewWay(bool rotateBySlope, TotalFrame frame, ProfileSegment segNext, XYZ segCurrentVec, XYZ bottomToTopDirection)
        {
            // As in the end version, the incoming flag is replaced by the frame's answer, here for
            // segNext.
            rotateBySlope = frame.IsRotateBySlope(segNext, false);
            var nextVec = segNext.ProfileCurve.GetVector();
            var slopeOne = nextVec.CrossProduct(frame.CommonWallFrameInfo.FrameV.Normal);

            var slope = AngleUtils.GetRealAngle(slopeOne, segCurrentVec);
            if (!(segNext.CurveFacePlane?.Plane?.Normal is null))
            {
                if (!rotateBySlope)
                {
                    var planeNormal = nextVec.CrossProduct(XYZ.BasisZ).Normalize().CrossProduct(nextVec).Normalize();

                    // The neighbour direction turned horizontal and perpendicular (current × Z) is
                    // stored in the static field and passed straight to the cut-plane helper.
                    slopeToPlaneWithNormal = segCurrentVec.CrossProduct(XYZ.BasisZ).Normalize();

                    return AngleUtils.GetMinSlopeWithSignToCutPlane(nextVec, slopeToPlaneWithNormal, planeNormal);
                }
            }
            else
            {
                if (!rotateBySlope)
                {
                    nextVec = nextVec.GetXYZWithZ(0);
                    segCurrentVec = segCurrentVec.GetXYZWithZ(0);
                    slopeOne = nextVec.CrossProduct(XYZ.BasisZ);
                    slope = AngleUtils.GetRealAngle(slopeOne, segCurrentVec);
                }
            }
            if (slope.IsZero())
            {
                return slope;
            }
            // Unlike the end version, there is no initial supplement. When the winding exceeds π,
            // the supplement is taken without folding, so 0.3 becomes about 2.84; otherwise angles
            // above π/2 have π subtracted and smaller ones are negated.
            bool angleGreaterThenPi = nextVec.AngleOnPlaneTo(segCurrentVec.Negate(), frame.CommonWallFrameInfo.FrameV.Normal) > Math.PI;
            if (angleGreaterThenPi)
            {
                slope = Math.PI - slope;
            }
            else
            {
                if (slope > Math.PI / 2)
                {
                    slope = -Math.PI + slope;
                }
                else
                {

                    slope = -slope;
                }

            }

            // The side test uses the neighbour as the first argument, the reverse of the end
            // version.
            if (!VectorUtils.IsVectorPointingToSide(segCurrentVec, nextVec))
            {
                slope = -slope;
            }

            // Returned as is, with no final negation, unlike GetEndSlopeNewWay.
            return slope;
        }

        /// <summary>
        /// Passes through AngleUtils.IsAngle90 for top plates and returns the opposite answer for
        /// bottom plates.
        /// </summary>
        public static bool IsAngle90(double angle, bool isBottom)
        {
            bool lessThen90 = AngleUtils.IsAngle90(angle);
            if (isBottom)
            {
                lessThen90 = !lessThen90;
            }
            return lessThen90;
        }
    }
}
