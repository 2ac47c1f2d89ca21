/*
 * Sets where each sill, header and top-support header beam of a joined opening starts and ends, by
 * finding at each side of a shared segment the framing element the beam stops against.
 * SetSillHeaderStartData walks the sill, header and top-support pools and takes each shared
 * segment's first and last in-between as its left and right boundaries. An outermost boundary is
 * resolved through the opening's main trimmer manager and king manager for that side; an inner
 * boundary is resolved through the trimmer set in OtherTrimmerManagers that has the same Uid. The
 * element found is passed to the beam creator as start or end data, and its parameters are copied
 * onto the beams only when it is not null. Inner lookups probe the trimmer groups in a fixed
 * order: Right, Middle, Left for a left boundary, and the mirror for a right one.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Frame;
using FrameElements = BelveTra.Revit.FramingExtensions4D.Frame.FrameElements;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    public partial class JoinedOpeningUpdater : InBetweenBase
    {
        /// <summary>
        /// Each pool loop runs inside an outer try and each segment inside its own try, so an
        /// exception in one segment skips only the rest of that segment and the loop moves on;
        /// nothing is reported.
        /// </summary>
        private void SetSillHeaderStartData(DataClasses.Opening.JoinedFrameOpening jOpening)
        {
            #region sill
            try
            {
                foreach (var item in jOpening.SillPool.SharedSegments)
                {
                    try
                    {
                        // First and Last throw on an empty InBetweens sequence, which the
                        // segment's catch absorbs; a segment with one in-between uses it for both
                        // ends.
                        var leftInB = item.SharedSegment.InBetweens.First();
                        var rightInB = item.SharedSegment.InBetweens.Last();

                        bool isConnectRight = false;
                        double lenRight = 0;
                        double lenLeft = 0;
                        // The sill beams are fetched once, so start data and end data land on the
                        // same instances.
                        var beames = item.Sill.GetAllBeams(_doc, true);
                        // A leftmost boundary sits on the opening's own left trimmers, so the left
                        // trimmer and king managers are used; any other boundary is an in-between
                        // trimmer set.
                        if (leftInB.IsMostLeftInBetweenInJoinedOpening)
                        {
                            var leftInBetweenTrimmer = jOpening.LeftTrimmerManager;
                            var lastConnectedElementLeft = GetLastConnectedElementBottom(leftInBetweenTrimmer, out lenLeft, jOpening.LeftKingManager);
                            // SetStartData is called even when the element is null; only the
                            // parameter copy below is guarded by the null check.
                            beames.ForEach(x => Utils.BeamCreator.SetStartData(x, lastConnectedElementLeft, true, false,false,false,false,true));
                            if (lastConnectedElementLeft != null)
                            {
                                // The right end below copies parameters onto the same beams again,
                                // so when both ends resolve an element the right one is applied
                                // last.
                                beames.ForEach(x => Joins.StartEndDataSetter.CopyParameters(x, lastConnectedElementLeft, false));
                            }
                        }
                        else
                        {
                            // List.Find returns null when no trimmer set has this Uid; the lookup
                            // then throws and the catch skips the rest of this segment, including
                            // its right end.
                            var leftInBetweenTrimmer = jOpening.OtherTrimmerManagers.Find(x => x.Uid == leftInB.Uid);
                            var lastConnectedElementLeft = GetLastConnectedElementBottomLeft(leftInBetweenTrimmer, out lenLeft);
                            beames.ForEach(x => Utils.BeamCreator.SetStartData(x, lastConnectedElementLeft, true, false, false, false, false, true));
                            if (lastConnectedElementLeft != null)
                            {
                                beames.ForEach(x => Joins.StartEndDataSetter.CopyParameters(x, lastConnectedElementLeft, false));
                            }
                        }

                        // Mirror of the left end: an outermost right boundary uses the right
                        // trimmer and king managers, and end data replaces start data.
                        if (rightInB.IsMostRightInBetweenInJoinedOpening)
                        {
                            var rightInBetweenTrimmer = jOpening.RightTrimmerManager;
                            var lastConnectedElementRight = GetLastConnectedElementBottom(rightInBetweenTrimmer, out lenRight, jOpening.RightKingManager);
                            beames.ForEach(x => Utils.BeamCreator.SetEndData(x, lastConnectedElementRight, true, false, false, false, false));

                            if (lastConnectedElementRight != null)
                            {
                                beames.ForEach(x => Joins.StartEndDataSetter.CopyParameters(x, lastConnectedElementRight, false));
                            }
                        }
                        else
                        {
                            var rightInBetweenTrimmer = jOpening.OtherTrimmerManagers.Find(x => x.Uid == rightInB.Uid);
                            // The right-side lookup probes the Left group first, since that group
                            // is the one facing this segment.
                            var lastConnectedElementRight = GetLastConnectedElementBottomRight(rightInBetweenTrimmer, out lenRight);
                            beames.ForEach(x => Utils.BeamCreator.SetEndData(x, lastConnectedElementRight, true, false, false, false, false));

                            if (lastConnectedElementRight != null)
                            {
                                beames.ForEach(x => Joins.StartEndDataSetter.CopyParameters(x, lastConnectedElementRight, false));
                            }
                        }

                    }
                    catch { }

                }
            }
            catch
            { }
            #endregion
            #region header standart
            // Both header loops share one outer try, so an exception while enumerating the header
            // pool also skips the top-support loop.
            try
            {
                foreach (var item in jOpening.HeaderPool.SharedSegments)
                {
                    try
                    {
                        var leftInB = item.SharedSegment.InBetweens.First();
                        var rightInB = item.SharedSegment.InBetweens.Last();
                        // ToList yields the List that SetHeaderStartEndData takes.
                        var beames = item.Header.GetAllBeams(_doc, true).ToList();
                        // HeaderStud selects the header-level settings for every lookup made for
                        // this segment.
                        SetHeaderStartEndData(jOpening, Mark.StudType.HeaderStud, leftInB, beames, rightInB);

                    }
                    catch { }
                }
                foreach (var item in jOpening.TopSupportPool.SharedSegments)
                {
                    try
                    {
                        var leftInB = item.SharedSegment.InBetweens.First();
                        var rightInB = item.SharedSegment.InBetweens.Last();
                        var beames = item.Header.GetAllBeams(_doc, true).ToList();
                        // Top supports reuse the same routine; TopSupportHeaderStud changes the
                        // king choice and the header-level pass checks.
                        SetHeaderStartEndData(jOpening, Mark.StudType.TopSupportHeaderStud, leftInB, beames, rightInB);

                    }
                    catch { }
                }
            }
            catch
            { }
            #endregion
        }

        /// <summary>
        /// It has no try of its own, so any exception reaches the caller's per-segment catch and
        /// leaves the remaining end unset. The extension lengths written to lenLeft and lenRight
        /// are not passed on to the beams here.
        /// </summary>
        private void SetHeaderStartEndData(DataClasses.Opening.JoinedFrameOpening jOpening, Mark.StudType headerStudType, JoinedOpening.InBetweenVerticalOpeningJoin leftInB, List<Autodesk.Revit.DB.FamilyInstance> headerBeams, JoinedOpening.InBetweenVerticalOpeningJoin rightInB)
        {
            double lenRight = 0;
            double lenLeft = 0;

            if (leftInB.IsMostLeftInBetweenInJoinedOpening)
            {
                var leftInBetweenTrimmer = jOpening.LeftTrimmerManager;
                var lastConnectedElementLeft = GetLastConnectedElementTop(leftInBetweenTrimmer, out lenLeft, jOpening.LeftKingManager, headerStudType);
                headerBeams.ForEach(x => Utils.BeamCreator.SetStartData(x, lastConnectedElementLeft, true, false, false, false, false, true));
                if(lastConnectedElementLeft != null)
                {
                    headerBeams.ForEach(x => Joins.StartEndDataSetter.CopyParameters(x, lastConnectedElementLeft, false));
                }
            }
            else
            {
                // When the openings on both sides of an inner in-between are sloped and their
                // headers meet in the center, no trimmer is looked up: start data is set with a
                // null element and the second and third flags on, and nothing is copied.
                if (leftInB.InBetween.LeftAndRightOpeningsAreSlopedAndNotOneHeaderJoinHeadersInCenter)
                {
                    headerBeams.ForEach(x => Utils.BeamCreator.SetStartData(x, null, true, true,true,false,false,true));
                }
                else
                {
                    var leftInBetweenTrimmer = jOpening.OtherTrimmerManagers.Find(x => x.Uid == leftInB.Uid);
                    var lastConnectedElementLeft = GetLastConnectedElementTopLeft(leftInBetweenTrimmer, out lenLeft, headerStudType);
                    headerBeams.ForEach(x => Utils.BeamCreator.SetStartData(x, lastConnectedElementLeft, true, false, false, false, false, true));

                    if (lastConnectedElementLeft != null)
                    {
                        headerBeams.ForEach(x => Joins.StartEndDataSetter.CopyParameters(x, lastConnectedElementLeft, false));
                    }
                }
            }

            // Right end follows the same three cases as the left end, using end data.
            if (rightInB.IsMostRightInBetweenInJoinedOpening)
            {
                var rightInBetweenTrimmer = jOpening.RightTrimmerManager;
                var lastConnectedElementRight = GetLastConnectedElementTop(rightInBetweenTrimmer, out lenRight, jOpening.RightKingManager, headerStudType);
                headerBeams.ForEach(x => Utils.BeamCreator.SetEndData(x, lastConnectedElementRight, true, false, false, false, false));
                if (lastConnectedElementRight != null)
                {
                    headerBeams.ForEach(x => Joins.StartEndDataSetter.CopyParameters(x, lastConnectedElementRight, false));
                }
            }
            else
            {
                if (rightInB.InBetween.LeftAndRightOpeningsAreSlopedAndNotOneHeaderJoinHeadersInCenter)
                {
                    // Sloped center join on the right: a null element with the same flag pattern
                    // as the left case, minus the final flag that SetEndData does not take.
                    headerBeams.ForEach(x => Utils.BeamCreator.SetEndData(x, null, true, true, true, false, false));
                }
                else
                {
                    var rightInBetweenTrimmer = jOpening.OtherTrimmerManagers.Find(x => x.Uid == rightInB.Uid);
                    var lastConnectedElementRight = GetLastConnectedElementTopRight(rightInBetweenTrimmer, out lenRight, headerStudType);
                    headerBeams.ForEach(x =>
                        Utils.BeamCreator.SetEndData(x, lastConnectedElementRight, true, false, false, false, false));
                    if (lastConnectedElementRight != null)
                    {
                        headerBeams.ForEach(x => Joins.StartEndDataSetter.CopyParameters(x, lastConnectedElementRight, false));
                    }
                }
            }
        }

        /// <summary>
        /// Resolves what a sill beam stops against at an outermost boundary. The trimmer manager's
        /// bottom pass check reports whether the sill may pass and yields the last trimmer element
        /// it reached; its distance output is discarded. When passing is allowed and a king beam
        /// can be read, the king replaces that element. lengthen stays 0 unless no king was taken
        /// and the trimmer type allows passing at sill level, in which case it becomes GetB of the
        /// returned element.
        /// </summary>
        private Autodesk.Revit.DB.FamilyInstance GetLastConnectedElementBottom(DataClasses.Opening.MainTrimmerStudManager leftInBetweenTrimmer, out double lengthen, DataClasses.Opening.KingStudManager kingManager)
        {
            lengthen = 0;
            var passThroughLen = 0.0;
            Autodesk.Revit.DB.FamilyInstance lastElement;
            if (leftInBetweenTrimmer.GetPassThroughDistanceBottom(_doc, out passThroughLen, out lastElement, FrameSide.Left))
            {
                Autodesk.Revit.DB.FamilyInstance lastKing = null;
                // First and Last throw on an empty beam list; the catch leaves lastKing null so
                // the trimmer element is kept.
                try
                {
                    // The setting is read for the standard header stud type; when it is on the
                    // first beam of the king segment is taken, otherwise the last.
                    if (GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(Frame.CommonWallFrameInfo.ToolsSettings, GLOBAL_SETTINGS.StandartHeaderStudType))
                    {
                        lastKing = kingManager.GetLeftSegment().GetAllBeams(_doc).First();
                    }
                    else
                        lastKing = kingManager.GetLeftSegment().GetAllBeams(_doc).Last();
                }
                catch { }


                if (lastKing != null)
                {
                    lastElement = lastKing;
                }
                else
                {
                    if (FrameElements.Opening.TrimmerTypeUtils.IsTrimmerAllowingToPassAtSillLevel(leftInBetweenTrimmer.TrimmersType))
                    {
                        lengthen = Classes.Utils.FramingBeamUtils.GetB(lastElement);
                    }
                }

            }
            else
            {
                // Passing refused: the trimmer element is returned as is, with a GetB extension
                // only if its type allows passing at sill level.
                if (FrameElements.Opening.TrimmerTypeUtils.IsTrimmerAllowingToPassAtSillLevel(leftInBetweenTrimmer.TrimmersType))
                {
                    lengthen = Classes.Utils.FramingBeamUtils.GetB(lastElement);
                }
            }
            return lastElement;
        }

        /// <summary>
        /// Header-level twin of GetLastConnectedElementBottom: the pass check, the king setting and
        /// the trimmer-type check all take headerStudType, so standard and top-support headers can
        /// resolve to different elements against the same trimmers.
        /// </summary>
        private Autodesk.Revit.DB.FamilyInstance GetLastConnectedElementTop(DataClasses.Opening.MainTrimmerStudManager leftInBetweenTrimmer, out double lengthen, DataClasses.Opening.KingStudManager kingManager, Mark.StudType headerStudType)
        {
            lengthen = 0;
            var passThroughLen = 0.0;
            Autodesk.Revit.DB.FamilyInstance lastElement;
            if (leftInBetweenTrimmer.GetPassThroughDistanceTop(_doc, out passThroughLen, out lastElement, headerStudType, FrameSide.Left))
            {
                Autodesk.Revit.DB.FamilyInstance lastKing = null;
                try
                {
                    if (GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(Frame.CommonWallFrameInfo.ToolsSettings, headerStudType))
                    {
                        lastKing = kingManager.GetLeftSegment().GetAllBeams(_doc).First();
                    }
                    else
                        lastKing = kingManager.GetLeftSegment().GetAllBeams(_doc).Last();
                }
                catch { }


                if (lastKing != null)
                {
                    lastElement = lastKing;
                }
                else
                {
                    if (FrameElements.Opening.TrimmerTypeUtils.IsTrimmerAllowingToPassAtHeaderLevel(leftInBetweenTrimmer.TrimmersType, headerStudType))
                    {
                        lengthen = Classes.Utils.FramingBeamUtils.GetB(lastElement);
                    }
                }

            }
            else
            {
                if (FrameElements.Opening.TrimmerTypeUtils.IsTrimmerAllowingToPassAtHeaderLevel(leftInBetweenTrimmer.TrimmersType, headerStudType))
                {
                    lengthen = Classes.Utils.FramingBeamUtils.GetB(lastElement);
                }
            }
            return lastElement;
        }

        /// <summary>
        /// Resolves a sill beam's left end against an inner in-between made of Left, Middle and
        /// Right trimmer groups. Groups are probed Right, Middle, Left, and the walk stops at the
        /// first group whose pass check fails. That group's last element is usually the result, but
        /// empty groups can shift it. The result can be null, and lengthen is only set in the
        /// branches noted below.
        /// </summary>
        private Autodesk.Revit.DB.FamilyInstance GetLastConnectedElementBottomLeft(DataClasses.Opening.InBetweenTrimmers leftInBetweenTrimmer, out double lengthen)
        {
            lengthen = 0;
            var passThroughLen = 0.0;
            Autodesk.Revit.DB.FamilyInstance lastElement;
            Autodesk.Revit.DB.FamilyInstance topElement;
            // Right refuses passing: its last element is returned with lengthen 0.
            if (leftInBetweenTrimmer.Right.GetPassThroughDistanceBottom(_doc, out passThroughLen, out lastElement, FrameSide.Left))
            {
                topElement = lastElement;
                Autodesk.Revit.DB.FamilyInstance midLastElement;
                if (leftInBetweenTrimmer.Middle.GetPassThroughDistanceBottom(_doc, out passThroughLen, out midLastElement, FrameSide.Left))
                {
                    topElement = midLastElement;
                    Autodesk.Revit.DB.FamilyInstance leftLastElement;
                    if (leftInBetweenTrimmer.Left.GetPassThroughDistanceBottom(_doc, out passThroughLen, out leftLastElement, FrameSide.Left))
                    {
                        // All three groups pass: the result is null, so the beam gets no element
                        // and no parameter copy, unless Middle has trimmers and Left has none;
                        // then the Middle element is used and lengthen is its GetB value.
                        topElement = null;
                        if (leftInBetweenTrimmer.Middle.HasTrimmers() && !leftInBetweenTrimmer.Left.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(midLastElement);
                            topElement = midLastElement;
                        }
                    }
                    else
                    {
                        // Left refuses: its element is the stop. Example: Right passes, Middle
                        // passes and has trimmers, Left refuses, so Left's element is returned
                        // with lengthen = GetB(Middle's element).
                        topElement = leftLastElement;
                        if (leftInBetweenTrimmer.Middle.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(midLastElement);
                        }
                    }


                }
                else
                {
                    // Middle refuses: an empty Middle falls back to the Right element, extended by
                    // its GetB value when Right has trimmers; a Middle with trimmers is itself the
                    // stop, with lengthen 0.
                    if (!leftInBetweenTrimmer.Middle.HasTrimmers())
                    {
                        topElement = lastElement;
                        if (leftInBetweenTrimmer.Right.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(lastElement);
                        }
                    }
                    else
                    {
                        topElement = midLastElement;
                    }
                }

            }
            else
            {
                topElement = lastElement;
            }
            return topElement;
        }
        /// <summary>
        /// Header-level twin of GetLastConnectedElementBottomLeft with the same branch logic; each
        /// pass check also takes headerStudType, so standard and top-support headers can stop at
        /// different groups.
        /// </summary>
        private Autodesk.Revit.DB.FamilyInstance GetLastConnectedElementTopLeft(DataClasses.Opening.InBetweenTrimmers leftInBetweenTrimmer, out double lengthen, Mark.StudType headerStudType)
        {
            lengthen = 0;
            var passThroughLen = 0.0;
            Autodesk.Revit.DB.FamilyInstance lastElement;
            Autodesk.Revit.DB.FamilyInstance topElement;
            if (leftInBetweenTrimmer.Right.GetPassThroughDistanceTop(_doc, out passThroughLen, out lastElement, headerStudType, FrameSide.Left))
            {
                topElement = lastElement;
                Autodesk.Revit.DB.FamilyInstance midLastElement;
                if (leftInBetweenTrimmer.Middle.GetPassThroughDistanceTop(_doc, out passThroughLen, out midLastElement, headerStudType, FrameSide.Left))
                {
                    topElement = midLastElement;
                    Autodesk.Revit.DB.FamilyInstance leftLastElement;
                    if (leftInBetweenTrimmer.Left.GetPassThroughDistanceTop(_doc, out passThroughLen, out leftLastElement, headerStudType, FrameSide.Left))
                    {
                        // All groups pass: null here makes SetHeaderStartEndData set the start
                        // with no element and copy nothing.
                        topElement = null;
                        if (leftInBetweenTrimmer.Middle.HasTrimmers() && !leftInBetweenTrimmer.Left.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(midLastElement);
                            topElement = midLastElement;
                        }
                    }
                    else
                    {
                        // Left refuses: its element is returned, extended by GetB of the Middle
                        // element when Middle has trimmers.
                        topElement = leftLastElement;
                        if (leftInBetweenTrimmer.Middle.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(midLastElement);
                        }
                    }
                }
                else
                {
                    // Middle refuses: same fallback as the sill case, Right's element when Middle
                    // is empty, otherwise Middle's.
                    if (!leftInBetweenTrimmer.Middle.HasTrimmers())
                    {
                        topElement = lastElement;
                        if (leftInBetweenTrimmer.Right.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(lastElement);
                        }
                    }
                    else
                    {
                        topElement = midLastElement;
                    }
                }

            }
            else
            {
                // Right refuses passing: its own last element is the stop, with lengthen 0.
                topElement = lastElement;
            }
            return topElement;
        }
        /// <summary>
        /// Mirror of GetLastConnectedElementBottomLeft for a segment's right end: the Left group is
        /// probed first, then Middle, then Right, and the has-trimmers checks swap Left and Right
        /// to match.
        /// </summary>
        private Autodesk.Revit.DB.FamilyInstance GetLastConnectedElementBottomRight(DataClasses.Opening.InBetweenTrimmers leftInBetweenTrimmer, out double lengthen)
        {
            lengthen = 0;
            var passThroughLen = 0.0;
            Autodesk.Revit.DB.FamilyInstance lastElement;
            Autodesk.Revit.DB.FamilyInstance topElement;
            if (leftInBetweenTrimmer.Left.GetPassThroughDistanceBottom(_doc, out passThroughLen, out lastElement, FrameSide.Left))
            {
                topElement = lastElement;
                Autodesk.Revit.DB.FamilyInstance midLastElement;
                if (leftInBetweenTrimmer.Middle.GetPassThroughDistanceBottom(_doc, out passThroughLen, out midLastElement, FrameSide.Left))
                {
                    topElement = midLastElement;
                    Autodesk.Revit.DB.FamilyInstance leftLastElement;
                    // In this method leftLastElement receives the Right group's result.
                    if (leftInBetweenTrimmer.Right.GetPassThroughDistanceBottom(_doc, out passThroughLen, out leftLastElement, FrameSide.Left))
                    {
                        // All three pass: null unless Middle has trimmers and Right has none; then
                        // the Middle element is used, extended by its GetB value.
                        topElement = null;
                        if (leftInBetweenTrimmer.Middle.HasTrimmers() && !leftInBetweenTrimmer.Right.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(midLastElement);
                            topElement = midLastElement;
                        }
                    }
                    else
                    {
                        // Right refuses: its element is the stop, extended by GetB of the Middle
                        // element when Middle has trimmers.
                        topElement = leftLastElement;
                        if (leftInBetweenTrimmer.Middle.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(midLastElement);
                        }
                    }


                }
                else
                {
                    // Middle refuses: an empty Middle falls back to the Left element, extended by
                    // its GetB value when Left has trimmers; otherwise Middle's element with
                    // lengthen 0.
                    if (!leftInBetweenTrimmer.Middle.HasTrimmers())
                    {
                        topElement = lastElement;
                        if (leftInBetweenTrimmer.Left.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(lastElement);
                        }
                    }
                    else
                    {
                        topElement = midLastElement;
                    }
                }

            }
            else
            {
                topElement = lastElement;
            }
            return topElement;
        }
        /// <summary>
        /// Header-level twin of GetLastConnectedElementBottomRight, with headerStudType passed to
        /// every pass check; the groups are probed Left, Middle, Right.
        /// </summary>
        private Autodesk.Revit.DB.FamilyInstance GetLastConnectedElementTopRight(DataClasses.Opening.InBetweenTrimmers leftInBetweenTrimmer, out double lengthen, Mark.StudType headerStudType)
        {
            lengthen = 0;
            var passThroughLen = 0.0;
            Autodesk.Revit.DB.FamilyInstance lastElement;
            Autodesk.Revit.DB.FamilyInstance topElement;
            if (leftInBetweenTrimmer.Left.GetPassThroughDistanceTop(_doc, out passThroughLen, out lastElement, headerStudType, FrameSide.Left))
            {
                topElement = lastElement;
                Autodesk.Revit.DB.FamilyInstance midLastElement;
                if (leftInBetweenTrimmer.Middle.GetPassThroughDistanceTop(_doc, out passThroughLen, out midLastElement, headerStudType, FrameSide.Left))
                {
                    topElement = midLastElement;
                    Autodesk.Revit.DB.FamilyInstance leftLastElement;
                    if (leftInBetweenTrimmer.Right.GetPassThroughDistanceTop(_doc, out passThroughLen, out leftLastElement, headerStudType, FrameSide.Left))
                    {
                        // All three pass: null unless Middle has trimmers and Right has none, in
                        // which case the Middle element is returned and extended by its GetB
                        // value.
                        topElement = null;
                        if (leftInBetweenTrimmer.Middle.HasTrimmers() && !leftInBetweenTrimmer.Right.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(midLastElement);
                            topElement = midLastElement;
                        }
                    }
                    else
                    {
                        // Right refuses: its element is returned, extended by GetB of the Middle
                        // element when Middle has trimmers.
                        topElement = leftLastElement;
                        if (leftInBetweenTrimmer.Middle.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(midLastElement);
                        }
                    }


                }
                else
                {
                    // Middle refuses: the Left element when Middle is empty, extended when Left
                    // has trimmers; otherwise the Middle element.
                    if (!leftInBetweenTrimmer.Middle.HasTrimmers())
                    {
                        topElement = lastElement;
                        if (leftInBetweenTrimmer.Left.HasTrimmers())
                        {
                            lengthen = Classes.Utils.FramingBeamUtils.GetB(lastElement);
                        }
                    }
                    else
                    {
                        topElement = midLastElement;
                    }
                }

            }
            else
            {
                // Left refuses passing: its own last element is the stop, with lengthen 0.
                topElement = lastElement;
            }
            return topElement;
        }
    }
}
