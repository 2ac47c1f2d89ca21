/*
 * Creates or updates the bottom trimmer stud managers placed under each shared sill segment of a
 * joined opening, using two passes per segment and one manager per side and pass. For each end of
 * the sill line, a short vertical line is wrapped in a manager and handed to a
 * BottomTrimmerJoinedOpeningUpdaterCustom, which places the studs; when the sill bottom is not
 * valid, the manager is deleted instead. Managers are kept in jOpening.BottomTrimmerManagers and
 * matched to new work by list position, so a stored manager is updated in place rather than
 * replaced. The second pass shortens the sill line by the widths of the first pass's managers, so
 * the next trimmers sit inward of them. Stopping the progress bar ends the work with a true
 * result.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Wpf.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using Ac.ProgressBar;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB.Structure;
using static BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpeningCalculationModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    public partial class JoinedOpeningUpdater : InBetweenBase
    {
        readonly Level _frameHostLevel;
        /// <summary>
        /// Passed to every BottomTrimmerJoinedOpeningUpdaterCustom built here.
        /// </summary>
        private readonly WallFramingManager _wallFramingManager;
        private readonly double _coreLayerWidth;
        /// <summary>
        /// Used both for the sill-bottom validity test and by each trimmer updater.
        /// </summary>
        private readonly ProfileIntersectionProvider _intersectManager;
        private JoinedOpeningCalculationModel _calculationModel;
        readonly List<VerticalFrameSegment> _verticalSegmenstForCripples;
        private readonly FamilySymbol _verticalStudFS;
        /// <summary>
        /// The joined opening given to GetOriginalLine when sill lines are rebuilt; the methods
        /// below read this field there, not their jOpening parameter.
        /// </summary>
        private JoinedFrameOpening _jOpening;
        /// <summary>
        /// Returns true only when the user stops the progress bar. Any exception ends the work and
        /// returns false, leaving the managers handled so far as they are. For each shared sill
        /// segment, two passes decide per side whether a manager is placed and which custom trimmer
        /// type it gets, based on the in-between joins at the segment's two ends.
        /// </summary>
        public bool CreateUpdateBottomTrimmers(JoinedFrameOpening jOpening)
        {
            try
            {
                // Must run before counting starts: it creates the list when missing and drops
                // managers beyond the largest count this pool can use.
                InitBottomTrimmersRemoveIfHasMoreThanNeeded(jOpening);

                // Running index into BottomTrimmerManagers: the k-th manager built in this run
                // reuses the k-th stored one. The order of segments, passes and sides must
                // therefore stay the same between runs for updates to reach the right managers.
                int trimmerManagerCount = 0;

                foreach (var sharedSillSegment in jOpening.SillPool.SharedSegments)
                {
                    var sillSegment = sharedSillSegment;

                    // Starts as the full sill line; the second pass replaces it with a shortened
                    // copy.
                    Line originalSillLine = sharedSillSegment.SharedSegment.GetOriginalLine(_frameVectors, _jOpening);

                    // The join whose right item is the first opening sharing this sill sits at the
                    // segment's left end; the join whose left item is the last opening sits at its
                    // right end. A null from Find makes the later property access throw, which
                    // ends the method through the outer catch.
                    var joinLeft = _inBetweens.Find(x => x.InBetween.Right.Item == sharedSillSegment.SharedSegment.SharedSegment.SharedBetween.First());
                    var joinRight = _inBetweens.Find(x => x.InBetween.Left.Item == sharedSillSegment.SharedSegment.SharedSegment.SharedBetween.Last());

                    bool create_left = true;
                    bool create_right = true;

                    // Pass 0 places the first trimmer on each side, and pass 1 places a second one
                    // inward of it.
                    for (int i = 0; i < 2; i++)
                    {
                        // Checked once per pass, so a cancelled run stops between managers and
                        // reports true.
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                            return true;

                        if (i == 1)
                        {
                            try
                            {
                                // First throws when no manager of that side is attached to this
                                // segment; the empty catch then keeps the full sill line for this
                                // pass.
                                var left = jOpening.BottomTrimmerManagers.FindAll(x => x.AttachedToUid == sharedSillSegment.Uid).Where(x => x.LeftStuds.Side == FrameSide.Left).First();
                                var right = jOpening.BottomTrimmerManagers.FindAll(x => x.AttachedToUid == sharedSillSegment.Uid).Where(x => x.LeftStuds.Side == FrameSide.Right).First();

                                double totalWidthLeft = left.GetWidth(Frame, _doc);
                                double totalWidthRight = right.GetWidth(Frame, _doc);

                                originalSillLine = LineUtils.LengthenLine(originalSillLine, -totalWidthLeft, -totalWidthRight);
                            }
                            catch
                            {

                            }
                        }

                        CustomConnectionBase customTrimmerLeft = null;

                        // At the outer left end of the whole joined opening, only pass 0 places a
                        // trimmer, typed from the left setting of the first opening sharing the
                        // sill.
                        if (joinLeft.IsMostLeftInBetweenInJoinedOpening)
                        {
                            create_left = (i == 0);

                            var openingLeft = jOpening.FindFrameOpening(sharedSillSegment.SharedSegment.SharedSegment.SharedBetween.First());

                            customTrimmerLeft = openingLeft.OpeningSettings.CustomBottomTrimmerType.Left;
                        }
                        else
                        {
                            // When either side of the join is a door and the config flag is set,
                            // only pass 0 counts as a real placement, and the type comes from
                            // PickDoorOrWindow.
                            bool answer_left = AnySideOfInBetweenIsDoor(joinLeft.InBetween, jOpening) && joinLeft.Config.BottomTrimmer.DoNotPlaceTwoDifferentTrimmerManagersOnlySingleDoorOrWindow;

                            if (answer_left)
                            {
                                create_left = i == 0;

                                if (LeftSideOfInBetweenIsDoor(joinLeft.InBetween, jOpening))
                                {
                                    customTrimmerLeft = joinLeft.Config.BottomTrimmer.PickDoorOrWindow(false);
                                }
                                else
                                {
                                    customTrimmerLeft = joinLeft.Config.BottomTrimmer.PickDoorOrWindow(true);
                                }
                            }
                            else
                            {
                                // Otherwise, the type depends on whether the left side is a door
                                // and on the pass index.
                                if (LeftSideOfInBetweenIsDoor(joinLeft.InBetween, jOpening))
                                {
                                    customTrimmerLeft = joinLeft.Config.BottomTrimmer.Pick(true, i);
                                }
                                else
                                {
                                    customTrimmerLeft = joinLeft.Config.BottomTrimmer.Pick(false, i);
                                }
                            }

                            // When this side gets no trimmer in this pass, the slot is still
                            // created, but with the picked type's beam count cleared. This keeps
                            // manager count and positions fixed.
                            if (!create_left)
                            {
                                customTrimmerLeft.NullifyBeamCount();
                                create_left = true;
                            }
                        }


                        // Tested against the downward direction. A false result deletes every
                        // manager built for this segment, on both sides, instead of placing its
                        // studs.
                        bool bottomLeftIsValid = IsJoinedSillBottomValid(sharedSillSegment, _intersectManager, _frameVectors.BottomToTop.Negate());

                        if (create_left)
                        {

                            BottomTrimmerStudManagerWithCustomBlock topTrimmerManager;

                            // Reuses the stored manager at this position if there is one. The
                            // object CreateBottomTrimmerManager returns is then discarded, because
                            // the stored manager was updated in place.
                            if (jOpening.BottomTrimmerManagers.Count > trimmerManagerCount)
                            {
                                topTrimmerManager = jOpening.BottomTrimmerManagers[trimmerManagerCount];

                                CreateBottomTrimmerManager(originalSillLine, true, customTrimmerLeft, topTrimmerManager);
                            }
                            else
                            {
                                topTrimmerManager = CreateBottomTrimmerManager(originalSillLine, true, customTrimmerLeft);
                                jOpening.BottomTrimmerManagers.Add(topTrimmerManager);
                            }

                            trimmerManagerCount++;

                            // Tags the manager, so that the second pass can find this segment's
                            // first-pass managers by uid and side.
                            topTrimmerManager.AttachedToUid = sharedSillSegment.Uid;

                            if (bottomLeftIsValid)
                            {
                                var updater = new BottomTrimmerJoinedOpeningUpdaterCustom(_wallFramingManager, _intersectManager, jOpening.OpeningUid, sillSegment);

                                // The left trimmer is built looking along LeftToRight; the right
                                // one below uses the reversed direction.
                                updater.CreateUpdateBottomTrimmerBySide(topTrimmerManager, topTrimmerManager.GetLeftSegment(), _frameVectors.LeftToRight);
                            }
                            else
                            {
                                // The manager object stays in BottomTrimmerManagers, so the
                                // positions of later managers do not shift.
                                FrameDeleter.Delete(topTrimmerManager, _doc);
                            }
                        }

                        CustomConnectionBase customTrimmerRight = null;

                        // Mirror of the left side: at the outer right end, only pass 0 places a
                        // trimmer, typed from the right setting of the last opening sharing the
                        // sill.
                        if (joinRight.IsMostRightInBetweenInJoinedOpening)
                        {
                            create_right = i == 0;

                            var openingLeft = jOpening.FindFrameOpening(sharedSillSegment.SharedSegment.SharedSegment.SharedBetween.Last());

                            customTrimmerRight = openingLeft.OpeningSettings.CustomBottomTrimmerType.Right;
                        }
                        else
                        {
                            bool answer_right = AnySideOfInBetweenIsDoor(joinRight.InBetween, jOpening) && joinRight.Config.BottomTrimmer.DoNotPlaceTwoDifferentTrimmerManagersOnlySingleDoorOrWindow;

                            if (answer_right)
                            {
                                create_right = (i == 0);

                                if (RightSideOfInBetweenIsDoor(joinRight.InBetween, jOpening))
                                {
                                    customTrimmerRight = joinRight.Config.BottomTrimmer.PickDoorOrWindow(false);
                                }
                                else
                                {
                                    customTrimmerRight = joinRight.Config.BottomTrimmer.PickDoorOrWindow(true);
                                }
                            }
                            else
                            {
                                if (RightSideOfInBetweenIsDoor(joinRight.InBetween, jOpening))
                                {
                                    customTrimmerRight = joinRight.Config.BottomTrimmer.Pick(true, i);
                                }
                                else
                                {
                                    customTrimmerRight = joinRight.Config.BottomTrimmer.Pick(false, i);
                                }
                            }

                            // Same as the left side: the slot is kept, but the type's beam count
                            // is cleared.
                            if (!create_right)
                            {
                                customTrimmerRight.NullifyBeamCount();
                                create_right = true;
                            }
                        }

                        if (create_right)
                        {
                            BottomTrimmerStudManagerWithCustomBlock topTrimmerManager;

                            if (jOpening.BottomTrimmerManagers.Count > trimmerManagerCount)
                            {
                                topTrimmerManager = jOpening.BottomTrimmerManagers[trimmerManagerCount];

                                CreateBottomTrimmerManager(originalSillLine, false, customTrimmerRight, topTrimmerManager);
                            }
                            else
                            {
                                topTrimmerManager = CreateBottomTrimmerManager(originalSillLine, false, customTrimmerRight);
                                jOpening.BottomTrimmerManagers.Add(topTrimmerManager);
                            }

                            trimmerManagerCount++;

                            topTrimmerManager.AttachedToUid = sharedSillSegment.Uid;

                            // The single validity result for the segment decides the right side as
                            // well.
                            if (bottomLeftIsValid)
                            {
                                var updater = new BottomTrimmerJoinedOpeningUpdaterCustom(_wallFramingManager, _intersectManager, jOpening.OpeningUid, sillSegment);

                                updater.CreateUpdateBottomTrimmerBySide(topTrimmerManager, topTrimmerManager.GetLeftSegment(), _frameVectors.LeftToRight.Negate());
                            }
                            else
                            {
                                FrameDeleter.Delete(topTrimmerManager, _doc);
                            }
                        }
                    }
                }
            }
            catch { }

            // Reached after all segments, or after a swallowed exception.
            return false;
        }

        /// <summary>
        /// Variant in which each side takes its type from the adjacent opening's settings rather
        /// than from the join configs, and every pass always builds both a left and a right
        /// manager. The return rule is the same: true only on user cancellation.
        /// </summary>
        public bool CreateUpdateBottomTrimmersSpecialCaseAsTopTrimmers(JoinedFrameOpening jOpening)
        {
            try
            {
                InitBottomTrimmersRemoveIfHasMoreThanNeeded(jOpening);

                int trimmerManagerCount = 0;

                foreach (var sharedSillSegment in jOpening.SillPool.SharedSegments)
                {
                    var sillSegment = sharedSillSegment;

                    Line originalSillLine = sharedSillSegment.SharedSegment.GetOriginalLine(_frameVectors, _jOpening);

                    bool bottomLeftIsValid = IsJoinedSillBottomValid(sharedSillSegment, _intersectManager, _frameVectors.BottomToTop.Negate());

                    // The left type comes from the first opening sharing the sill, and the right
                    // type from the last one.
                    var openingLeft = jOpening.FindFrameOpening(sharedSillSegment.SharedSegment.SharedSegment.SharedBetween.First());
                    var openingRight = jOpening.FindFrameOpening(sharedSillSegment.SharedSegment.SharedSegment.SharedBetween.Last());

                    CustomConnectionBase customTrimmerLeft = openingLeft.OpeningSettings.CustomBottomTrimmerType.Left;
                    CustomConnectionBase customTrimmerRight = openingRight.OpeningSettings.CustomBottomTrimmerType.Right;

                    for (int i = 0; i < 2; i++)
                    {
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                            return true;

                        if (i == 1)
                        {
                            // Sum yields 0 when no manager matches, so this cannot throw. All of
                            // this segment's managers on the side are counted, not only the first.
                            double widthLeft = jOpening.BottomTrimmerManagers.FindAll(x => x.AttachedToUid == sharedSillSegment.Uid).Where(x => x.LeftStuds.Side == FrameSide.Left).Sum(x => x.GetWidth(Frame, _doc));
                            double widthRight = jOpening.BottomTrimmerManagers.FindAll(x => x.AttachedToUid == sharedSillSegment.Uid).Where(x => x.LeftStuds.Side == FrameSide.Right).Sum(x => x.GetWidth(Frame, _doc));

                            originalSillLine = LineUtils.LengthenLine(originalSillLine, -widthLeft, -widthRight);

                        }

                        // From the second pass on, the type is replaced by the value CloneXML
                        // returns before its beam count is cleared, so the call is not made on the
                        // object held in the opening settings.
                        if (i > 0)
                        {
                            customTrimmerLeft = ObjectCopier.CloneXML(customTrimmerLeft);
                            customTrimmerLeft.NullifyBeamCount();
                        }

                        if (i > 0)
                        {
                            customTrimmerRight = ObjectCopier.CloneXML(customTrimmerRight);
                            customTrimmerRight.NullifyBeamCount();
                        }

                        // A single updater per pass serves both sides and the shorter-trimmer
                        // check.
                        var updater = new BottomTrimmerJoinedOpeningUpdaterCustom(_wallFramingManager, _intersectManager, jOpening.OpeningUid, sillSegment);

                        // May clear the left or right type's beam count where this segment meets a
                        // neighbouring segment. 0.066 is the sideways shift given to the probe
                        // lines.
                        if (DoNotPlaceShorterBottomTrimmersInTwoSegmentJoin)
                        {
                            DoNotCreateShorterBottomTrimmer(updater, jOpening, sharedSillSegment, originalSillLine, 0.066, sillSegment, ref customTrimmerLeft, ref customTrimmerRight);
                        }

                        BottomTrimmerStudManagerWithCustomBlock topTrimmerManagerLeft;

                        // Reuse by position works as in the other method: the stored manager is
                        // updated and the returned one dropped.
                        if (jOpening.BottomTrimmerManagers.Count > trimmerManagerCount)
                        {
                            topTrimmerManagerLeft = jOpening.BottomTrimmerManagers[trimmerManagerCount];

                            CreateBottomTrimmerManager(originalSillLine, true, customTrimmerLeft, topTrimmerManagerLeft);
                        }
                        else
                        {
                            topTrimmerManagerLeft = CreateBottomTrimmerManager(originalSillLine, true, customTrimmerLeft);
                            jOpening.BottomTrimmerManagers.Add(topTrimmerManagerLeft);
                        }

                        trimmerManagerCount++;

                        topTrimmerManagerLeft.AttachedToUid = sharedSillSegment.Uid;

                        if (bottomLeftIsValid)
                        {
                            updater.CreateUpdateBottomTrimmerBySide(topTrimmerManagerLeft, topTrimmerManagerLeft.GetLeftSegment(), _frameVectors.LeftToRight);
                        }
                        else
                        {
                            FrameDeleter.Delete(topTrimmerManagerLeft, _doc);
                        }

                        BottomTrimmerStudManagerWithCustomBlock topTrimmerManagerRight;

                        if (jOpening.BottomTrimmerManagers.Count > trimmerManagerCount)
                        {
                            topTrimmerManagerRight = jOpening.BottomTrimmerManagers[trimmerManagerCount];

                            CreateBottomTrimmerManager(originalSillLine, false, customTrimmerRight, topTrimmerManagerRight);
                        }
                        else
                        {
                            topTrimmerManagerRight = CreateBottomTrimmerManager(originalSillLine, false, customTrimmerRight);
                            jOpening.BottomTrimmerManagers.Add(topTrimmerManagerRight);
                        }

                        trimmerManagerCount++;

                        topTrimmerManagerRight.AttachedToUid = sharedSillSegment.Uid;

                        // The right side is built looking along the reversed LeftToRight
                        // direction.
                        if (bottomLeftIsValid)
                        {
                            updater.CreateUpdateBottomTrimmerBySide(topTrimmerManagerRight, topTrimmerManagerRight.GetLeftSegment(), _frameVectors.LeftToRight.Negate());
                        }
                        else
                        {
                            FrameDeleter.Delete(topTrimmerManagerRight, _doc);
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// At each joint with a neighbouring sill segment, compares the insert curve a trimmer
        /// would get just inside this segment with the one just inside the neighbour. Each probe
        /// line is shifted moveDelta away from the joint. If the neighbour's curve ends higher
        /// along BottomToTop, this side's type is replaced by a clone with its beam count cleared.
        /// Exceptions are swallowed, leaving whatever was already set.
        /// </summary>
        private void DoNotCreateShorterBottomTrimmer(BottomTrimmerJoinedOpeningUpdaterCustom updater, JoinedFrameOpening jOpening, SharedSegmentAndSill sharedSillSegment, Line originalSillLine, double moveDelta, SharedSegmentAndSill openingSill, ref CustomConnectionBase left, ref CustomConnectionBase right)
        {
            try
            {
                // Matched by reference; a segment not found in the pool is left unchanged.
                int segmentIndex = jOpening.SillPool.SharedSegments.FindIndex(x => x == sharedSillSegment);

                if (segmentIndex == -1)
                    return;

                // Only segments with a previous neighbour have a left joint.
                if (segmentIndex > 0)
                {
                    // This segment's left end is moved rightwards into this segment, and the
                    // previous segment's right end is moved leftwards into that one. With the
                    // joint at x = 5 and LeftToRight along +X, the probes sit at 5.066 and 4.934.
                    var left_segment_joint = updater.GetBottomTrimmerInsertCurveBase(LineUtils.MoveLine(GetTempBottomTrimerLine(originalSillLine, true), _frameVectors.LeftToRight * moveDelta), openingSill, jOpening.OpeningUid);
                    var right_segment_joint = updater.GetBottomTrimmerInsertCurveBase(LineUtils.MoveLine(GetTempBottomTrimerLine(jOpening.SillPool.SharedSegments[segmentIndex - 1].SharedSegment.GetOriginalLine(_frameVectors, _jOpening), false), _frameVectors.LeftToRight.Negate() * moveDelta), openingSill, jOpening.OpeningUid);

                    // A null curve on either side skips the comparison, and the type stays as it
                    // is.
                    if (left_segment_joint != null && right_segment_joint != null)
                    {
                        // End point 1 of each curve is compared along BottomToTop.
                        if (new XYZ_ByDirectionComparer(_frameVectors.BottomToTop).IsGreater(right_segment_joint.GetEndPoint(1), left_segment_joint.GetEndPoint(1)))
                        {
                            left = ObjectCopier.CloneXML(left);
                            left.NullifyBeamCount();
                        }
                    }
                }

                // The last segment has no right neighbour, so there is nothing to compare.
                if (segmentIndex < jOpening.SillPool.SharedSegments.Count - 1)
                {
                    // Mirror of the left joint: this segment's right end is moved leftwards, and
                    // the next segment's left end rightwards.
                    var left_segment_joint = updater.GetBottomTrimmerInsertCurveBase(LineUtils.MoveLine(GetTempBottomTrimerLine(originalSillLine, false), _frameVectors.LeftToRight.Negate() * moveDelta), openingSill, jOpening.OpeningUid);
                    var right_segment_joint = updater.GetBottomTrimmerInsertCurveBase(LineUtils.MoveLine(GetTempBottomTrimerLine(jOpening.SillPool.SharedSegments[segmentIndex + 1].SharedSegment.GetOriginalLine(_frameVectors, _jOpening), true), _frameVectors.LeftToRight * moveDelta), openingSill, jOpening.OpeningUid);

                    if (right_segment_joint != null && left_segment_joint != null)
                    {
                        if (new XYZ_ByDirectionComparer(_frameVectors.BottomToTop).IsGreater(right_segment_joint.GetEndPoint(1), left_segment_joint.GetEndPoint(1)))
                        {
                            right = ObjectCopier.CloneXML(right);
                            right.NullifyBeamCount();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Creates the list on first use. Otherwise it keeps at most four managers per shared
        /// segment minus two, deleting the beams of any surplus manager before removing it. For
        /// example, 3 segments give a maximum of 10, so with 13 stored managers, indices 10 to 12
        /// are removed.
        /// </summary>
        private void InitBottomTrimmersRemoveIfHasMoreThanNeeded(JoinedFrameOpening jOpening)
        {
            if (jOpening.BottomTrimmerManagers == null)
            {
                jOpening.BottomTrimmerManagers = new List<BottomTrimmerStudManagerWithCustomBlock>();
            }
            else
            {
                int max = jOpening.SillPool.SharedSegments.Count * 4 - 2;

                if (jOpening.BottomTrimmerManagers.Count > max)
                {
                    int start = max;
                    int count = jOpening.BottomTrimmerManagers.Count - start;

                    // Beams are deleted while the surplus managers are still in the list, before
                    // RemoveRange drops them.
                    for (int i = start; i < jOpening.BottomTrimmerManagers.Count; i++)
                    {
                        DocumentUtils.DeleteElements(jOpening.BottomTrimmerManagers[i].GetAllBeams(_doc, null), _doc);
                    }

                    jOpening.BottomTrimmerManagers.RemoveRange(start, count);
                }
            }
        }

        /// <summary>
        /// Builds a manager holding one vertical segment at the chosen end of the sill line, marked
        /// with that side. When existing is given, that manager is reworked in place: its type and
        /// side are set, and its segment list is replaced by the new segment. The new segment takes
        /// over the old segment's FramingBeamsMngr, so the beams already placed stay tied to it. A
        /// new manager is returned in both cases.
        /// </summary>
        private BottomTrimmerStudManagerWithCustomBlock CreateBottomTrimmerManager(Line originalSillLine, bool left, CustomConnectionBase customTrimmerType, BottomTrimmerStudManagerWithCustomBlock existing = null)
        {
            Line bottomLeftTrimmerLine = GetTempBottomTrimerLine(originalSillLine, left);

            FrameSide side = FrameSide.Left;
            FrameSide otherSide = FrameSide.Right;

            if (!left)
            {
                side = FrameSide.Right;
                otherSide = FrameSide.Left;
            }

            VerticalFrameSegment profile = new VerticalFrameSegment(bottomLeftTrimmerLine, 0, otherSide); // do not use Segment, it dont have a CoreIndexStudMultipleSelected yet, so dont use Side set here. set after creating Segment

            BottomTrimmerStudManagerWithCustomBlock bottomTrimmerManagerLeft = new BottomTrimmerStudManagerWithCustomBlock(0, customTrimmerType);

            bottomTrimmerManagerLeft.LeftStuds.Segments.Add(profile);
            bottomTrimmerManagerLeft.LeftStuds.Side = side;

            if (existing != null)
            {
                existing.CustomTrimmerType = customTrimmerType;
                // Must read the old segment before Segments.Clear removes it.
                profile.ProfileCurve.FramingBeamsMngr = existing.GetLeftSegment().ProfileCurve.FramingBeamsMngr;
                existing.LeftStuds.Side = side;
                existing.LeftStuds.Segments.Clear();
                existing.LeftStuds.Segments.Add(profile);
            }

            return bottomTrimmerManagerLeft;
        }

        /// <summary>
        /// Returns a vertical line of length 2 that starts at the sill line's start (left) or end
        /// (right) and points along BottomToTop. For example, end point (10, 0, 3) with BottomToTop
        /// (0, 0, 1) gives a line from (10, 0, 3) to (10, 0, 5).
        /// </summary>
        private Line GetTempBottomTrimerLine(Line originalSillLine, bool left)
        {
            XYZ mid = CurveUtils.GetEndPoint(originalSillLine, (left) ? 0 : 1);

            Line bottomTrimmerLine = LineUtils.NewLineBound(mid, mid + _frameVectors.BottomToTop * 2);

            return bottomTrimmerLine;
        }
    }
}
