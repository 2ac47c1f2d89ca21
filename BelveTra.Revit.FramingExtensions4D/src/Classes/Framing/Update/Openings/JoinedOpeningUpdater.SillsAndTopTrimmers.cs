/*
 * Keeps the sills, top trimmers and headers of a joined opening, and their beams, in step with
 * freshly calculated shared segments. Sill and header pools are recalculated from the calculation
 * model and then merged by index into the pools stored on the joined opening. Existing entries and
 * their beams are reused, surplus entries have their beams deleted, and missing entries are
 * appended. The header pass stores the merged pool on the opening, and the top trimmer and
 * diagonal brace passes then read that stored HeaderPool, so they rely on it having been set
 * first. Loops stop early when the user cancels the progress bar, and several methods catch and
 * discard every exception, so a failure ends them silently.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using Ac.ProgressBar;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    public partial class JoinedOpeningUpdater : InBetweenBase
    {
        #region Sills
        /// <summary>
        /// Builds the sill pool for the joined opening. Each calculated shared segment takes its
        /// sill settings from the biggest opening among those it is shared between. If the opening
        /// already holds a non-empty pool, that pool is resized, refreshed in place and returned,
        /// so earlier sill entries keep their identity and beams. Otherwise the freshly built pool
        /// is returned.
        /// </summary>
        private SharedSills GetNewOrUpdatedSharedSills(JoinedFrameOpening jOpening)
        {
            // The calculation model gives the current split of the bottom edge into shared
            // segments. Index i of this result is later matched to index i of the stored pool.
            SharedSegmentDatabase calculatedSillPool = _calculationModel.CalculateSillPool(_doc);
            var needed = new SharedSills();
            foreach (SharedOpeningSegmentWithInBetweens splitSegment in calculatedSillPool.SharedSegments)
            {
                FrameOpening biggestOpening = jOpening.FindBiggestOpening(splitSegment.SharedSegment.SharedBetween);
                DefaultOpeningFrameInfoBase biggestOpeningSett = biggestOpening.OpeningSettings;
                needed.AddSharedSegment(splitSegment, biggestOpeningSett, _doc, _frameVectors, _coreLayerWidth);
            }
            // A null or empty stored pool skips the merge entirely, and the freshly built entries
            // are returned as they are.
            if (jOpening.SillPool != null && jOpening.SillPool.SharedSegments.Any())
            { //Uquals old count if not -> update
                if (jOpening.SillPool.SharedSegments.Count != needed.SharedSegments.Count)
                {
                    // Surplus case. With 3 stored entries and 2 needed, startIndex is 2, the beams
                    // of entry 2 are deleted from the document, and RemoveRange(2, 1) drops it.
                    // Beams are deleted first because the list stops reaching them once the entry
                    // is removed.
                    if (jOpening.SillPool.SharedSegments.Count > needed.SharedSegments.Count)
                    {
                        int startIndex = needed.SharedSegments.Count;
                        //Delete Sill empty spaces
                        int itemsToDeleteCount = jOpening.SillPool.SharedSegments.Count - needed.SharedSegments.Count;
                        for (int i = startIndex; i < jOpening.SillPool.SharedSegments.Count; i++)
                        {
                            //Delete beams
                            DocumentUtils.DeleteElements(jOpening.SillPool.SharedSegments[i].Sill.GetAllBeams(_doc, true), _doc);
                        }

                        //remove item from listpool
                        jOpening.SillPool.SharedSegments.RemoveRange(startIndex, itemsToDeleteCount);
                    }
                    else
                    {
                        // Growth case. With 1 stored entry and 3 needed, entries 1 and 2 of the
                        // fresh pool are appended, so the new slots bring freshly built sills.
                        int startIndex = jOpening.SillPool.SharedSegments.Count;
                        int itemsToCreateCount = needed.SharedSegments.Count - jOpening.SillPool.SharedSegments.Count;
                        jOpening.SillPool.SharedSegments.AddRange(needed.SharedSegments.GetRange(startIndex, itemsToCreateCount));
                    }
                }
                // After resizing, both lists have the same count, so indexing needed by i stays in
                // range. Each stored entry takes the new segment and has its sill bottom curve
                // reset to that segment's line. Doc, frame vectors and settings are copied across,
                // so the stored sill objects survive with current geometry.
                for (int i = 0; i < jOpening.SillPool.SharedSegments.Count; i++)
                {
                    jOpening.SillPool.SharedSegments[i].SharedSegment = needed.SharedSegments[i].SharedSegment;
                    jOpening.SillPool.SharedSegments[i].Sill.BottomSegment.ProfileCurve.SetCurve(jOpening.SillPool.SharedSegments[i].SharedSegment.SharedSegment.Segment.ProfileCurve.GetLine());
                    jOpening.SillPool.SharedSegments[i].Doc = needed.SharedSegments[i].Doc;
                    jOpening.SillPool.SharedSegments[i].Fv = needed.SharedSegments[i].Fv;
                    jOpening.SillPool.SharedSegments[i].SetSillSettings(needed.SharedSegments[i].SillSettings);
                }
                // The stored pool is returned, so the caller keeps working on the object held by
                // jOpening.
                needed = jOpening.SillPool;
            }
            return needed;
        }

        /// <summary>
        /// Creates or refreshes the beams of one shared sill. If the sill's bottom line cannot
        /// reach a profile below, the sill frame is deleted instead. A missing bottom segment or
        /// curve does nothing, and any exception is swallowed.
        /// </summary>
        public void CreateUpdateOpeningSill(SharedSegmentAndSill openingSill, string openingUid)
        {
            try
            {
                BottomFrameOpeningSegment singleSillBottom = openingSill.Sill.BottomSegment;
                if (singleSillBottom?.ProfileCurve != null)
                {
                    // The downward direction serves both the validity check and the custom sill
                    // framer call.
                    XYZ vectorToBottom = _frameVectors.BottomToTop.Negate();
                    bool isSillOkToCreate = IsJoinedSillBottomValid(openingSill, _intersectManager, vectorToBottom);
                    if (isSillOkToCreate)
                    {
                        // Lengthen amounts are the doubled magnitudes of the segment's
                        // lengthening. For example, a LeftLengthened of -0.25 or 0.25 both give
                        // 0.5.
                        double lengthenLeft = Math.Abs(openingSill.SharedSegment.LeftLengthened * 2);
                        double lengthenRight = Math.Abs(openingSill.SharedSegment.RightLengthened * 2);

                        XYZ startPoint = singleSillBottom.ProfileCurve.GetStartPoint();
                        XYZ endPoint = singleSillBottom.ProfileCurve.GetEndPoint();

                        var sillConnLeft = new HorOpeningElementConnectionData
                        {
                            Lengthen = lengthenLeft,
                            Connection = openingSill.SharedSegment.LeftConnection
                        };

                        var sillConnRight = new HorOpeningElementConnectionData
                        {
                            Lengthen = lengthenRight,
                            Connection = openingSill.SharedSegment.RightConnection
                        };
                        // Runs with the total beam count of the sill's custom connection
                        // definition before the framer places anything. The segment's beams are
                        // therefore matched to the definition first.
                        UtilsWallPlus.RemoveAddSegmentFramingBeams(singleSillBottom, openingSill.SillSettings.CustomConnection.Definition.GetTotalBeamCount(), _wallFramingManager.FrameHost.Document);
                        var customLintelUpdater = new CustomSillFramer(_wallFramingManager);
                        customLintelUpdater.CreateUpdateCustomSill(openingSill.SillSettings.CustomConnection,
                            startPoint, vectorToBottom, endPoint, singleSillBottom, _frameVectors.BottomToTop,
                            sillConnLeft, sillConnRight, openingUid, true, null);
                    }
                    else
                    {
                        // An invalid sill is removed as a whole frame rather than left without
                        // support below.
                        FrameDeleter.Delete(openingSill.Sill, _doc);
                    }
                }
            }
            catch{}
        }

        /// <summary>
        /// A null sill, bottom segment or curve is treated as valid and returns true. Otherwise the
        /// result says whether the middle point and both ends of the bottom line can connect to an
        /// intersecting profile in the given downward direction.
        /// </summary>
        public static bool IsJoinedSillBottomValid(SharedSegmentAndSill openingSill, ProfileIntersectionProvider intersectManager, XYZ vectorToBottom)
        {
            BottomFrameOpeningSegment singleSillBotom = openingSill?.Sill?.BottomSegment;
            if (singleSillBotom?.ProfileCurve != null)
            {
                XYZ startPoint = singleSillBotom.ProfileCurve.GetStartPoint();
                XYZ endPoint = singleSillBotom.ProfileCurve.GetEndPoint();
                bool canPointsConnGoDown = FrameOpeningUtils.CanPointsConnectToProfileByDirection(intersectManager, PointUtils.GetMiddlePoint(startPoint, endPoint), startPoint, endPoint, vectorToBottom);
                return canPointsConnGoDown;
            }
            else return true;
        }
        #endregion

        #region Top trimmers

        /// <summary>
        /// Creates or refreshes two top trimmer managers per stored header, one at each end.
        /// Returns true only when the user cancels through the progress bar. Normal completion and
        /// a swallowed exception both return false.
        /// </summary>
        public bool CreateUpdateTopTrimmers(JoinedFrameOpening jOpening, bool doNotPlaceShorterTopTrimmerInSegmentsJoin)
        {
            try
            {
                int periodIndex;
                // A null list is replaced by an empty one. Otherwise any managers beyond two per
                // header are trimmed, with their beams deleted first. For example, 3 headers need
                // 6 managers, so a stored list of 8 loses entries 6 and 7. Growth is handled in
                // the loop below by appending.
                if(jOpening.TopTrimmerManagers == null)
                    jOpening.TopTrimmerManagers = new List<TopTrimmerStudManagerWithCustomBlock>();
                else
                {
                    int countNeeded = jOpening.HeaderPool.SharedSegments.Count * 2;
                    if (jOpening.TopTrimmerManagers.Count > countNeeded)
                    {
                        int startIndex = countNeeded;
                        int count = jOpening.TopTrimmerManagers.Count - startIndex;
                        for (int i = startIndex; i < jOpening.TopTrimmerManagers.Count; i++)
                        {
                            DocumentUtils.DeleteElements(jOpening.TopTrimmerManagers[i].GetAllBeams(_doc, null), _doc);
                        }

                        jOpening.TopTrimmerManagers.RemoveRange(startIndex, count);

                    }
                }
                // periodIndex walks the manager list in pairs: header k uses slot 2k for its left
                // trimmer and slot 2k+1 for its right one.
                periodIndex = 0;
                foreach (var openingHeader in jOpening.HeaderPool.SharedSegments)
                {
                    SharedSegmentAndHeader localHeader = openingHeader;
                    var originalHeaderLine = openingHeader.SharedSegment.GetOriginalLine(_frameVectors, _jOpening);
                    // These flags tell whether the header's shared segment includes the outermost
                    // opening on each side. The outermost openings are looked up on the _jOpening
                    // field.
                    bool isFirstLeftValid = (openingHeader.SharedSegment.SharedSegment.SharedBetween.Contains(_jOpening.GetMostLeftOpening().OpeningInfo.OpeningUID));
                    bool isAtRightValid = (openingHeader.SharedSegment.SharedSegment.SharedBetween.Contains(_jOpening.GetMostRightOpening().OpeningInfo.OpeningUID));

                    // The left trimmer takes its settings from the first opening the segment is
                    // shared between, and the right trimmer from the last. When only one opening
                    // shares the segment, both sides use the same settings.
                    var left = jOpening.FindFrameOpening(openingHeader.SharedSegment.SharedSegment.SharedBetween.First());
                    var right = jOpening.FindFrameOpening(openingHeader.SharedSegment.SharedSegment.SharedBetween.Last());
                    TopTrimmerStudManagerWithCustomBlock tmLeft;
                    // An existing slot is rewired in place, and the new manager returned by
                    // CreateTopTrimmerManager is discarded. Otherwise a new manager is appended.
                    // Headers are visited in order, so appends keep the list in slot order.
                    if (jOpening.TopTrimmerManagers.Count > periodIndex)
                    {
                        tmLeft = jOpening.TopTrimmerManagers[periodIndex];
                        CreateTopTrimmerManager(originalHeaderLine, left.OpeningSettings, true, tmLeft);
                    }
                    else
                    {
                        tmLeft = CreateTopTrimmerManager(originalHeaderLine, left.OpeningSettings, true);
                        jOpening.TopTrimmerManagers.Add(tmLeft);
                    }
                    periodIndex++;
                    // Links the manager to the header entry it serves.
                    tmLeft.AttachedToUid = openingHeader.Uid;
                    TopTrimmerStudManagerWithCustomBlock tmRight;
                    if (jOpening.TopTrimmerManagers.Count > periodIndex)
                    {
                        tmRight = jOpening.TopTrimmerManagers[periodIndex];
                        CreateTopTrimmerManager(originalHeaderLine, right.OpeningSettings, false, tmRight);
                    }
                    else
                    {
                        tmRight = CreateTopTrimmerManager(originalHeaderLine, right.OpeningSettings, false);
                        jOpening.TopTrimmerManagers.Add(tmRight);
                    }
                    periodIndex++;
                    tmRight.AttachedToUid = openingHeader.Uid;

                    // Each side is cleared independently when the header does not span the
                    // outermost opening on that side.
                    if (PlaceTopTrimmersOnlyOnMostLeftAndRightOpening)
                    {
                        if (!isFirstLeftValid)
                        {
                            tmLeft.CustomTopTrimmerType.NullifyBeamCount(FrameSide.Left);
                        }
                        if (!isAtRightValid)
                        {
                            tmRight.CustomTopTrimmerType.NullifyBeamCount(FrameSide.Right);
                        }
                    }

                    // Cancellation is checked before each side's update. Returning here leaves the
                    // remaining sides and headers unprocessed.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }
                    // Each side gets its own updater. The right manager also passes its stud
                    // through GetLeftSegment, because CreateTopTrimmerManager always stores the
                    // single segment in LeftStuds. The push direction is reversed for the right
                    // side.
                    var topTrimmerUpdater = new TopTrimmerJoinedOpeningUpdaterCustom(_wallFramingManager, _intersectManager);
                    topTrimmerUpdater.Update(
                        tmLeft.GetLeftSegment(), tmLeft.CustomTopTrimmerType.Left,
                        _frameVectors.LeftToRight, 0, jOpening.OpeningUid, localHeader);
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }
                    topTrimmerUpdater = new TopTrimmerJoinedOpeningUpdaterCustom(_wallFramingManager, _intersectManager);
                    topTrimmerUpdater.Update(
                        tmRight.GetLeftSegment(), tmRight.CustomTopTrimmerType.Right,
                        _frameVectors.LeftToRight.Negate(), 0, jOpening.OpeningUid, localHeader);
                }
            }
            catch{}
            return false;
        }

        /// <summary>
        /// Builds a manager holding one vertical segment along a short temporary line at the left
        /// or right end of the header. When existing is given, it is updated to the new trimmer
        /// type, side and segment. A new manager is still returned either way.
        /// </summary>
        private TopTrimmerStudManagerWithCustomBlock CreateTopTrimmerManager(Line originalHeaderLine, DefaultOpeningFrameInfoBase topTrimmerSettings, bool left, TopTrimmerStudManagerWithCustomBlock existing = null)
        {
            var tempHeaderLine = GetTempTopTrimmerLine(originalHeaderLine, left);
            // placement is the side of the stud group, and the segment itself gets the opposite
            // side. A left trimmer therefore has placement Left and segment side Right.
            var placement = FrameSide.Left;
            var sidePlcm = FrameSide.Right;
            if (!left)
            {
                placement = FrameSide.Right;
                sidePlcm = FrameSide.Left;
            }
            //temp
            var segmentLeft = new VerticalFrameSegment(tempHeaderLine, 0, sidePlcm);
            var tm = new TopTrimmerStudManagerWithCustomBlock(0, topTrimmerSettings.CustomTopTrimmerType);
            tm.LeftStuds.Segments.Add(segmentLeft);
            tm.LeftStuds.Side = placement;
            if (existing != null)
            {
                existing.CustomTopTrimmerType = topTrimmerSettings.CustomTopTrimmerType;
                // The new segment inherits the old segment's framing beam manager, so beams
                // already in the document stay attached. This must run before the Clear below,
                // because GetLeftSegment reads the old segment from LeftStuds.
                segmentLeft.ProfileCurve.FramingBeamsMngr = existing.GetLeftSegment().ProfileCurve.FramingBeamsMngr;
                existing.LeftStuds.Side = placement;
                existing.LeftStuds.Segments.Clear();
                existing.LeftStuds.Segments.Add(segmentLeft);
            }

            return tm;
        }

        /// <summary>
        /// Creates new line moved by length to one direction. Used to draw trimmers.
        /// </summary>
        /// <param name="originalHeaderLine">Current segment line</param>
        /// <param name="left">Which side to grab.</param>
        /// <returns>Returns new temporary line</returns>
        private Line GetTempTopTrimmerLine(Line originalHeaderLine, bool left)
        {
            // End index 0 is the header line's start point and index 1 its end point.
            XYZ start = CurveUtils.GetEndPoint(originalHeaderLine, 0);
            if (!left)
            {
                start = CurveUtils.GetEndPoint(originalHeaderLine, 1);
            }
            // The line runs from 2 units below the chosen end up to that end, along BottomToTop.
            // For example, an end at z = 10 with BottomToTop (0,0,1) gives a line from z = 8 to z
            // = 10.
            Line tempLine = LineUtils.NewLineBound(start + _frameVectors.BottomToTop.Negate() * 2, start);
            return tempLine;
        }

        #endregion

        #region Bottom trimmers

        /// <summary>
        /// Picks bottom trimmer settings from the configs in the join, ignoring configs whose name
        /// is null, empty or whitespace. The first WindowToWindow config wins, then the first
        /// config of any other join type. The result is null when none qualifies or when an
        /// exception occurs, such as a null sequence passed to Where.
        /// </summary>
        private static JoinedBottomTrimmer PickBottomTrimmerSettingsForSillIfToPlaceBottomCripples(IEnumerable<JoinedOpeningConfig> allConfigsInJoin)
        {
            JoinedBottomTrimmer trimmerSett;
            try
            {
                var w2w = allConfigsInJoin.Where(x => !string.IsNullOrWhiteSpace(x.ConfigurationName))
                    .FirstOrDefault(x => x.JoinType == OpeningOpeningJoinType.WindowToWindow);
                if (w2w != null)
                {
                    trimmerSett = w2w.BottomTrimmer;
                }
                else
                {
                    var d2d = allConfigsInJoin.Where(x => !string.IsNullOrWhiteSpace(x.ConfigurationName))
                        .FirstOrDefault(x => x.JoinType != OpeningOpeningJoinType.WindowToWindow);
                    if (d2d != null)
                    {
                        trimmerSett = d2d.BottomTrimmer;
                    }
                    else
                    {
                        trimmerSett = null;
                    }
                }
            }
            catch
            {
                trimmerSett = null;
            }
            return trimmerSett;
        }

        /// <summary>
        /// Creates or updates one trimmer layer using a fresh TrimmerUpdater per call. The updater
        /// first receives sloped data derived from the header, the sill and the host's frame
        /// vectors. isMainRight chooses the right custom type, otherwise the left one is used, and
        /// a new default OpeningOffsets is passed each time.
        /// </summary>
        public void UpdateSingleTrimmerLayer(VerticalFrameSegment segment,
            SingleTrimmerStudManager trimmerLayerManager,
            SharedSegmentAndHeader openingHeader, SharedSegmentAndSill openingSill, XYZ pushVector, string openingUid,
            double offset = 0, bool rotate90 = false, bool isMainRight = false)
        {
            var updater = new TrimmerUpdater(_wallFramingManager, _frameHost, Frame, _frameHostLevel, _intersectManager);
            updater.SetSlopedData(SlopedHeaderSillData.GetSlopedData(openingHeader, openingSill, _frameHost.Fv));
            if (isMainRight)
            {
                updater.CreateUpdateTrimmerBySide(trimmerLayerManager.CustomTrimmerType.CustomTypeRight, trimmerLayerManager,
                    segment, openingHeader, openingSill, pushVector, offset, openingUid, new OpeningOffsets());
            }
            else
            {
                updater.CreateUpdateTrimmerBySide(trimmerLayerManager.CustomTrimmerType.CustomTypeLeft, trimmerLayerManager,
                    segment, openingHeader, openingSill, pushVector, offset, openingUid, new OpeningOffsets());
            }
        }

        #endregion

        #region Header

        /// <summary>
        /// Merges the header pool, then creates or updates each header, always with
        /// StudType.HeaderStud; headerStudType only affects the pool calculation. HeaderPool is
        /// assigned only after the loop completes. On cancellation, which returns true, or on a
        /// swallowed exception, the reference stays unchanged, although the merge has already
        /// changed the stored list in place.
        /// </summary>
        bool CreateUpdateOpeningHeader(JoinedFrameOpening jOpening, StudType headerStudType)
        {
            try
            {
                SharedHeaders needed = GetNewOrUpdatedSharedHeaders(jOpening, headerStudType);

                foreach (SharedSegmentAndHeader openingHeader in needed.SharedSegments)
                {
                    CreateUpdateOpeningHeader(jOpening.OpeningUid, StudType.HeaderStud, openingHeader.Header,
                        openingHeader);
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }
                }
                jOpening.HeaderPool = needed;
            }
            catch{}
            return false;
        }
        /// <summary>
        /// A second pass that reruns header creation only for headers whose custom connection
        /// definition contains a diagonal brace group item. It is skipped entirely when the
        /// calculation model reports the top as invalid, and it iterates the pool already stored on
        /// jOpening.
        /// </summary>
        bool CreateUpdateOpeningHeaderDiagonalBraces(JoinedFrameOpening jOpening)
        {
            try
            {
                if (_calculationModel.IsTopValid())
                {
                    foreach (SharedSegmentAndHeader openingHeader in jOpening.HeaderPool.SharedSegments)
                    {
                        var action = openingHeader.HeaderSettings.CustomConnection.Definition.Items
                            .Any(x => x.JoinItemDefinition.IsDiagonalBraceGroup);
                        if (action)
                        {
                            CreateUpdateOpeningHeader(jOpening.OpeningUid, StudType.HeaderStud, openingHeader.Header, openingHeader);
                            if (Progress.IsShown && Progress.WasTerminatedByUser)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch{}
            return false;
        }

        /// <summary>
        /// Works like the sill version, but settings come from jOpening.GetHeaderConfiguration for
        /// each segment. Frame vectors and layer width are taken from _frame rather than the cached
        /// fields.
        /// </summary>
        private SharedHeaders GetNewOrUpdatedSharedHeaders(JoinedFrameOpening jOpening, StudType headerStudType)
        {
            SharedSegmentDatabase calculatedHeaderPool = _calculationModel.CalculateHeaderPool(_doc, headerStudType);
            var needed = new SharedHeaders();
            foreach (SharedOpeningSegmentWithInBetweens splitSegment in calculatedHeaderPool.SharedSegments)
            {
                DefaultOpeningFrameInfoBase headerSett = jOpening.GetHeaderConfiguration(splitSegment, _frame, _frameHost);
                needed.AddSharedSegment(splitSegment, headerSett, _doc, _frame.CommonWallFrameInfo.FrameV, _frame.GetCurrentLayerWidth());
            }
            if (jOpening.HeaderPool != null &&
                jOpening.HeaderPool.SharedSegments.Any())
            {
                // The merge edits the stored list in place. The next line then makes the stored
                // pool the result regardless of what the merge returned.
                needed = CreateUpdateOpeningHeader(jOpening, jOpening.HeaderPool.SharedSegments, needed);
                needed = jOpening.HeaderPool;
            }
            return needed;
        }

        /// <summary>
        /// Resizes the stored header list to the needed count, then copies segment, top curve, doc,
        /// vectors, layer width and settings into each entry by index, as the sill merge does. For
        /// example, 2 stored and 4 needed appends needed entries 2 and 3. A non-empty list returns
        /// jOpening.HeaderPool, and an empty one returns needed unchanged.
        /// </summary>
        private SharedHeaders CreateUpdateOpeningHeader(JoinedFrameOpening jOpening,
            List<SharedSegmentAndHeader> sharedSegments, SharedHeaders needed)
        {
            if (sharedSegments.Any())
            {
                if (!(sharedSegments.Count() == needed.SharedSegments.Count))
                {
                    if (sharedSegments.Count > needed.SharedSegments.Count)
                    {
                        int startIndex = needed.SharedSegments.Count;
                        //Delete Header empty spaces
                        int itemsToDeleteCount = sharedSegments.Count - needed.SharedSegments.Count;
                        // Beams of surplus headers are deleted from the document before their
                        // entries leave the list. After the removal nothing here can reach them.
                        for (int i = startIndex; i < sharedSegments.Count; i++)
                        {
                            //Delete beams
                            DocumentUtils.DeleteElements(sharedSegments[i].Header.GetAllBeams(_doc, true), _doc);
                        }

                        //remove item from listpool
                        sharedSegments.RemoveRange(startIndex, itemsToDeleteCount);
                    }
                    else
                    {
                        int startIndex = sharedSegments.Count;
                        int itemsToCreateCount = needed.SharedSegments.Count - sharedSegments.Count;
                        sharedSegments.AddRange(needed.SharedSegments.GetRange(startIndex, itemsToCreateCount));
                    }
                }
                // Both lists now have the same count, so needed can be indexed by i.
                for (int i = 0; i < sharedSegments.Count; i++)
                {
                    sharedSegments[i].SharedSegment = needed.SharedSegments[i].SharedSegment;
                    sharedSegments[i].Header.TopSegment.ProfileCurve.SetCurve(sharedSegments[i].SharedSegment.SharedSegment.Segment.ProfileCurve.GetLine());
                    sharedSegments[i].Doc = needed.SharedSegments[i].Doc;
                    sharedSegments[i].Fv = needed.SharedSegments[i].Fv;
                    sharedSegments[i].CurrentLayerWidth = needed.SharedSegments[i].CurrentLayerWidth;
                    sharedSegments[i].SetHeaderSettings(needed.SharedSegments[i].HeaderSettings);
                }
                needed = jOpening.HeaderPool;
            }
            return needed;
        }


        #endregion

    }
}
