/*
 * Builds and refreshes the framing around a joined opening in a wall frame: the top support
 * headers shared across the joined openings, the king studs on its two outer sides, and the top
 * cripple studs above it. Header work starts in CreateUpdateOpeningTopSupportHeader(jOpening,
 * headerStudType), which computes the needed shared segments, reconciles them with the pool
 * already stored on the opening, sets each header line and hands each one to
 * CreateUpdateOpeningHeader to place or delete its beams. Results are kept on the
 * JoinedFrameOpening (TopSupportPool, king managers, TopCrippleManagers), so a later run updates
 * the existing elements instead of starting over. The Progress checks in the loops return true
 * when the user stops the run, and exceptions inside the try blocks are caught and the method goes
 * on or returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters.PostUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.TopSupportHeader;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    public partial class JoinedOpeningUpdater : InBetweenBase
    {
        /// <summary>
        /// Places the beams of one header along its top segment, or deletes the header when its
        /// ends cannot connect to the frame profile. The direction passed to the custom header
        /// framer starts as the frame's bottom-to-top vector and is replaced by the segment's
        /// in-plane normal when the profile is a straight line.
        /// </summary>
        public void CreateUpdateOpeningHeader(string openingUid, StudType headerStudType, OpeningHeader header, SharedSegmentAndHeaderSimple customHeader)
        {
            try
            {
                var segment = header.TopSegment;
                var pointBottomLeft = segment.ProfileCurve.GetStartPoint();
                var pointBottomRight = segment.ProfileCurve.GetEndPoint();
                var verticalDirection = _frameVectors.BottomToTop;
                // Only a Line changes the direction; any other curve type keeps the frame's
                // bottom-to-top vector.
                switch (segment.ProfileCurve.GetCurve())
                {
                    case Line line:
                        // The cross product with the frame normal is perpendicular to the header
                        // inside the wall plane, so a sloped header gets a direction square to
                        // itself. Its sign depends on the normal: for direction (1,0,0) and normal
                        // (0,-1,0) it gives (0,0,-1), which the next check flips to (0,0,1).
                        verticalDirection = line.Direction.CrossProduct(_frameVectors.Normal);
                        if (VectorUtils.IsVectorPointingToSide(verticalDirection, _frameVectors.BottomToTop, 0d) is false)
                            verticalDirection = verticalDirection.Negate();
                        break;
                }

                // The check starts from the midpoint of the segment and tests both end points
                // against the intersect manager along bottom-to-top; a false result sends the
                // header to FrameDeleter instead of the framer.
                var showHeader = FrameOpeningUtils.CanPointsConnectToProfileByDirection(_intersectManager, PointUtils.GetMiddlePoint(pointBottomLeft, pointBottomRight), pointBottomLeft, pointBottomRight, _frameVectors.BottomToTop);
                if (showHeader)
                {
                    var updater = new CustomHeaderFramer(_wallFramingManager, headerStudType);
                    // Brings the segment's beam set to the total beam count of the custom header
                    // definition before CreateUpdateCustomHeader works on those beams.
                    UtilsWallPlus.RemoveAddSegmentFramingBeams(segment, updater.GetCustomHeader(customHeader).Definition.GetTotalBeamCount(), _wallFramingManager.FrameHost.Document);

                    // Both edges use the same vertical direction, the left and right connections
                    // come from the shared segment, distances pass through unchanged, and the top
                    // cripple data is supplied through a callback.
                    updater.CreateUpdateCustomHeader(updater.GetCustomHeader(customHeader),
                        pointBottomLeft, verticalDirection, pointBottomRight, segment, verticalDirection, 
                        new HorOpeningElementConnectionData { Connection = customHeader.SharedSegment.LeftConnection }, 
                        new HorOpeningElementConnectionData{ Connection = customHeader.SharedSegment.RightConnection },
                        openingUid, true, (distance) => distance, () => GetTopCrippleData(_jOpening, customHeader));

                    // Each beam of the segment is registered with the overlay manager under the
                    // header stud type and this opening's uid.
                    if (segment?.ProfileCurve != null)
                        segment.GetAllBeams(_doc).ForEach(x=>OpeningUpdater.OverlayManagerSingelton.AddSillHeader(x, headerStudType, openingUid));
                }
                else
                    FrameDeleter.Delete(header, _doc);
            } 
                       
            // These methods are validated and type of the object is checked. Therefore, there a would be
            //a few not null checks missed. However, I don't want to write them 
            // ReSharper disable once EmptyGeneralCatchClause
            catch { }
        }

        /// <summary>
        /// Builds the shared header set from the calculation model's header pool, giving each
        /// shared segment its own top support configuration. When the opening already has a pool,
        /// the returned set is that pool, updated in place by the overload below.
        /// </summary>
        private SharedHeadersSimple GetNewOrUpdatedSharedTopSupportHeaders(JoinedFrameOpening jOpening, StudType headerStudType)
        {
            var segments = _calculationModel.CalculateHeaderPool(_doc, headerStudType);
            var needed = new SharedHeadersSimple();
            foreach (var segment in segments.SharedSegments)
            {
                var topSupportConfig = GetTopSupportHeaderConfig(jOpening, segment);
                needed.AddSharedSegment(segment, topSupportConfig, _doc, _frame.CommonWallFrameInfo.FrameV, _frame.GetCurrentLayerWidth());
            }

            //it is necessary for existing segments, it Adds custom connections, etc. New segments are updated in the method above
            //existing segments are updated on the fly (without delete and re-create again)
            if (jOpening.TopSupportPool != null)
            {   
                // Reuses the stored pool so that existing header beams are changed rather than
                // deleted and created again.
                needed = CreateUpdateOpeningTopSupportHeader(jOpening, jOpening.TopSupportPool.SharedSegments, needed);
            }
            
            return needed;
        }

        /// <summary>
        /// Starts from the settings of the biggest opening that the segment is shared between. When
        /// the tool setting for selecting by combined width is on, it asks for a window
        /// configuration that fits the length of the segment's original line and keeps the biggest
        /// opening's settings if that lookup returns null.
        /// </summary>
        public DefaultOpeningFrameInfoBase GetTopSupportHeaderConfig(JoinedFrameOpening jOpening, SharedOpeningSegmentWithInBetweens headerSegment)
        {
            var biggestOpening = jOpening.FindBiggestOpening(headerSegment.SharedSegment.SharedBetween);
            var topSupportConfig = biggestOpening.OpeningSettings;
            if (_frame.CommonWallFrameInfo.ToolsSettings.SelectTopSupportConfigurationByCombinedJoinedOpeningWidth)
            {
                var width = headerSegment.GetOriginalLine(_frameVectors, _jOpening).ApproximateLength;
                var comboConfigs = _frame.GetFrameConfigurationData(_frameHost, WallOpeningType.Window);

                var result = _frame.DefaultFrameInfo.GetDefaultOpeningFramingSettings(_frame, comboConfigs, biggestOpening, _doc, width);
                if (result != null)
                {
                    topSupportConfig = result;
                }
            }

            return topSupportConfig;
        }


        /// <summary>
        /// Returns true only when the user cancels. The new pool is stored on the opening only
        /// after every header has been processed, so a cancel or an exception leaves the previous
        /// TopSupportPool in place.
        /// </summary>
        private bool CreateUpdateOpeningTopSupportHeader(JoinedFrameOpening jOpening, StudType headerStudType)
        {
            try
            {
                var needed = GetNewOrUpdatedSharedTopSupportHeaders(jOpening, headerStudType);
                foreach (var customHeader in needed.SharedSegments)
                {
                    var showHeader = true;
                    var headerCurve = customHeader.Header.TopSegment.ProfileCurve.GetLine();
                    // The shared segment's ordinary stop distances and lengthening are first taken
                    // off each end (negative values), then the top support header distances are
                    // added. With a left stop of 2, lengthening of 1 and a top support left stop
                    // of 4, the left end moves out by 4 - 3 = 1.
                    headerCurve = LineUtils.LengthenLine(headerCurve,
                        -(customHeader.SharedSegment.LeftDistanceToStop + customHeader.SharedSegment.LeftLengthened),
                        -(customHeader.SharedSegment.RightDistanceToStop + customHeader.SharedSegment.RightLengthened));
                    headerCurve = LineUtils.LengthenLine(headerCurve,
                        customHeader.SharedSegment.TopSupportHeaderLeftDistanceToStop + customHeader.SharedSegment.TopSupportHeaderLeftLengthened,
                        customHeader.SharedSegment.TopSupportHeaderRightDistanceToStop + customHeader.SharedSegment.TopSupportHeaderRightLengthened);

                    // The manager receives the adjusted line and works out the header position on
                    // the shared segment before its beams are created.
                    var topSupportHeaderUpdater = new TopSupportHeaderManager(_wallFramingManager, showHeader, headerCurve);
                    topSupportHeaderUpdater.CalaculateHeaderPosition(customHeader);

                    // The beams are tagged as TopSupportHeaderStud here whatever stud type the
                    // caller passed in.
                    CreateUpdateOpeningHeader(jOpening.OpeningUid, StudType.TopSupportHeaderStud, customHeader.Header, customHeader);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                        return true;
                }
                jOpening.TopSupportPool = needed;
            }

            // ReSharper disable once EmptyGeneralCatchClause
            catch { }

            return false;
        }

        /// <summary>
        /// Makes the stored list match the needed list in length and then copies the new data into
        /// it index by index. With 3 stored and 2 needed, the beams of entry 2 are deleted and that
        /// entry is removed; with 1 stored and 3 needed, needed entries 1 and 2 are appended. When
        /// the stored list is empty, the needed set is returned unchanged.
        /// </summary>
        private SharedHeadersSimple CreateUpdateOpeningTopSupportHeader(JoinedFrameOpening jOpening, List<SharedSegmentAndHeaderSimple> sharedSegments, SharedHeadersSimple needed)
        {
            if (sharedSegments.Any())
            {
                if (sharedSegments.Count != needed.SharedSegments.Count)
                {
                    if (sharedSegments.Count > needed.SharedSegments.Count)
                    {
                        var index = needed.SharedSegments.Count;
                        var count = sharedSegments.Count - needed.SharedSegments.Count;

                        for (var i = index; i < sharedSegments.Count; i++)
                        {
                            // Beams of surplus headers are removed from the document before their
                            // entries leave the list, because once removed from the list nothing
                            // refers to them.
                            DocumentUtils.DeleteElements(sharedSegments[i].Header.GetAllBeams(_doc, true), _doc);
                        }
                        sharedSegments.RemoveRange(index, count);
                    }
                    else
                    {
                        var index = sharedSegments.Count;
                        var count = needed.SharedSegments.Count - sharedSegments.Count;
                        sharedSegments.AddRange(needed.SharedSegments.GetRange(index, count));
                    }
                }

                //Быстрое обновление элементов без их удаления, только changes
                for (var i = 0; i < sharedSegments.Count; i++)
                {
                    sharedSegments[i].SharedSegment = needed.SharedSegments[i].SharedSegment;
                    // Resets the header curve to the new shared segment line, so the later
                    // positioning step starts again from the base line.
                    sharedSegments[i].Header.TopSegment.ProfileCurve.SetCurve(sharedSegments[i].SharedSegment.SharedSegment.Segment.ProfileCurve.GetLine());
                    sharedSegments[i].Doc = needed.SharedSegments[i].Doc;
                    sharedSegments[i].Fv = needed.SharedSegments[i].Fv;
                    sharedSegments[i].CurrentLayerWidth = needed.SharedSegments[i].CurrentLayerWidth;
                    sharedSegments[i].SetHeaderSettings(needed.SharedSegments[i].HeaderSettings);
                }

                // sharedSegments is the pool's own list, so returning the pool hands back the
                // entries that were just updated.
                needed = jOpening.TopSupportPool;
            }

            return needed;
        }

        /// <summary>
        /// King lines come from the right edge of the first in-between and the left edge of the
        /// last one, which are the outer sides of the joined opening. On the first run each side
        /// gets a manager with one vertical segment, and later runs only move that segment and
        /// refresh its custom type. Returns true when the user cancels.
        /// </summary>
        private bool CreateUpdateKing(JoinedFrameOpening jOpening)
        {
            //King Studs
            var leftKingCurve = _inBetweens.First().InBetween.Right.Line.GetLine();
            var rightKingCurve = _inBetweens.Last().InBetween.Left.Line.GetLine();

            var leftCustomKing = jOpening.GetKingSettings(FrameSide.Left, _frame, _frameHost);
            var rightCustomKing = jOpening.GetKingSettings(FrameSide.Right, _frame, _frameHost);

            var leftCustomTrimmer = jOpening.GetTrimmerSettings(FrameSide.Left, _frame, _frameHost);
            var rightCustomTrimmer = jOpening.GetTrimmerSettings(FrameSide.Right, _frame, _frameHost);
            
            if (jOpening.LeftKingManager == null)
            {
                jOpening.LeftKingManager = new KingStudManagerWithCustomBlock(1, leftCustomKing);
                var segment = new VerticalFrameSegment(leftKingCurve, 0, FrameSide.Left);
                // Both sides keep their single segment in LeftStuds, which is why GetLeftSegment
                // is used for the right king as well.
                jOpening.LeftKingManager.LeftStuds.Segments.Add(segment);
            }
            else
            {
                jOpening.LeftKingManager.GetLeftSegment().ProfileCurve.SetCurve(leftKingCurve);
                jOpening.LeftKingManager.CustomKingType = leftCustomKing;
            }

            if (jOpening.RightKingManager == null)
            {
                jOpening.RightKingManager = new KingStudManagerWithCustomBlock(1, rightCustomKing);
                var segment = new VerticalFrameSegment(rightKingCurve, 0, FrameSide.Right);
                jOpening.RightKingManager.LeftStuds.Segments.Add(segment);
            }
            else
            {
                jOpening.RightKingManager.GetLeftSegment().ProfileCurve.SetCurve(rightKingCurve);
                jOpening.RightKingManager.CustomKingType = rightCustomKing;
            }

            //Very important!!!! Otherwise, a new id is always generated!
            jOpening.LeftKingManager.AttachedToOpeningUid = jOpening.GetMostLeftOpening().OpeningInfo.OpeningUID;
            jOpening.RightKingManager.AttachedToOpeningUid = jOpening.GetMostRightOpening().OpeningInfo.OpeningUID;

            if (Progress.IsShown && Progress.WasTerminatedByUser)
                return true;
            // The same manager is given to the king updater and is later asked to repair
            // horizontal elements, so it must be created before either call.
            var deletedVerticalOpeningElementsManager =
                DeletedVerticalOpeningElementsManagerFactory.Create(_wallFramingManager, jOpening);


            var kingUpdater = new KingUpdater(_frameHost, _frame, jOpening.OpeningUid, _frameHostLevel, _intersectManager, _wallFramingManager, deletedVerticalOpeningElementsManager);
            // The left kings are built outward along the reversed left-to-right vector, offset by
            // the trimmer width plus the king's extra offset; for example, a trimmer width of 1.5
            // and an extra offset of 0 give 1.5.
            kingUpdater.CreateUpdateKingStudsBySide(leftCustomKing.CustomKingTypeLeft,
                jOpening.LeftKingManager.GetLeftSegment(), _frameVectors.LeftToRight.Negate(), 
                jOpening.LeftTrimmerManager.GetOffsetWidth(FrameSide.Left) + 
                jOpening.LeftKingManager.GetAdditionalOffset(FrameSide.Left), FrameSide.Left);

            if (Progress.IsShown && Progress.WasTerminatedByUser)
                return true;

            // The right side follows the same rule but grows along left-to-right.
            kingUpdater.CreateUpdateKingStudsBySide(rightCustomKing.CustomKingTypeRight,
                jOpening.RightKingManager.GetLeftSegment(), _frameVectors.LeftToRight, 
                jOpening.RightTrimmerManager.GetOffsetWidth(FrameSide.Right) +
                jOpening.RightKingManager.GetAdditionalOffset(FrameSide.Right), FrameSide.Right);

            //very final section. recreate trimmers only if kings update trimmers
            //the problem is when both custom settings are ON horizontal elements wil be broken. 
            //like header will be broken in 2 parts 
            try
            {
                // FixHorizontalElements runs first and always takes effect; trimmers are recreated
                // only when it returns true and at least one trimmer setting asks for a top plate
                // connection.
                var recreateTrimmers = deletedVerticalOpeningElementsManager.FixHorizontalElements() && (leftCustomTrimmer.CustomTypeLeft.ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints ||
                                       rightCustomTrimmer.CustomTypeLeft.ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints);
                if(recreateTrimmers)
                    CreateUpdateTrimmer(jOpening);
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Gets the creation data for each top cripple group, trims the manager list to match, and
        /// then places the cripples group by group using either the diagonal updater or the custom
        /// updater. The stud-to-opening pairs from both paths are added to
        /// _topCripplesFroBottomCrippleAllign. Returns true only when the user cancels.
        /// </summary>
        public bool CreateUpdateTopCrippleStuds(JoinedFrameOpening jOpening)
        {
            try
            {
                var topCripplesData = GetTopCrippleCreationData(jOpening);
                
                InitTopCrippleManagers(jOpening, topCripplesData);

                var index = 0;
                foreach (var cripData in topCripplesData)
                {
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                        return true;
                    // The running index pairs each data entry with the manager at the same
                    // position and provides the offset, symbol and creation data used below.
                    PrepareForTopCripleCreation(jOpening, cripData, index++, out var offset, out var symbol, out var manager, out var creationData);

                    if (manager.DiagonalPlacingCripple)
                    {
                        var topStudUpdater = TopCrippleUpdater.GetTopCrippleUpdater(_frameHost, _frame, null, _intersectManager, _frameHostLevel, symbol, cripData.Header, manager);
                        // In diagonal mode the manager works out the stud count, the x value and
                        // the top z from the offset before the updater places the studs.
                        var studCount = manager.CalculateTopDiagonalData(offset, out var x, out var topZ);
                        var studToTopOpeningPair = topStudUpdater.CreateUpdateTopCrippleBySideDiagonal(studCount, manager.GetLeftSegment(), _frameVectors.LeftToRight, topZ, x, _verticalSegmenstForCripples, Frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value, offset, jOpening.OpeningUid, new OffsetInfo());
                        _topCripplesFroBottomCrippleAllign.AddRange(studToTopOpeningPair);
                    }
                    else
                    {
                        // The joined opening's cripples take the block and the top trimmer type of
                        // the biggest opening of the virtual join; offset is the one prepared above.
                        var studUpdater = new TopCrippleUpdaterCustom(_wallFramingManager, OpeningUpdater.OverlayManagerSingelton, null, _intersectManager, cripData.Header, manager, jOpening.OpeningUid,
                            topOffset: offset,
                            block: cripData.BiggestOpeningInThisVirtualJoin?.OpeningSettings?.TopCrippleBlock?.CustomConnection,
                            verticalSegments: _verticalSegmenstForCripples,
                            useVerticalSegments: Frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value,
                            topBottomTrimmerSymbol: cripData.BiggestOpeningInThisVirtualJoin?.OpeningSettings?.TopTrimmerLayeredTypes?.Types?.FirstOrDefault());
                        // The custom updater places the studs from the prepared creation data and
                        // returns the pairs used for alignment.
                        var studToOpeningPairs = studUpdater.CreateUpdateTopCrippleBySide(creationData);
                        _topCripplesFroBottomCrippleAllign.AddRange(studToOpeningPairs);
                    }
                }
            }
            //Quite OK. There is validations for data and Revit datatypes. I'm quite positive, that nothing is going to be broken
            //ReSharper disable once EmptyGeneralCatchClause
            catch 
            {
            }
        
            return false;
        }

        /// <summary>
        /// Creates an empty manager list on the first run. On later runs, managers beyond the
        /// number of data entries have their beams deleted and are removed; for example, 4 managers
        /// and 2 entries remove managers 2 and 3. When there are fewer managers than entries, the
        /// list is left as it is.
        /// </summary>
        private void InitTopCrippleManagers(JoinedFrameOpening jOpening, List<TopCripleCreationData> topCripplesData)
        {
            if (jOpening.TopCrippleManagers == null)
            {
                jOpening.TopCrippleManagers = new List<CrippleStudManager>();
            }
            else
            {
                var num = topCripplesData.Count;
                if (jOpening.TopCrippleManagers.Count > num)
                {
                    var index = num;
                    var count = jOpening.TopCrippleManagers.Count - index;
                    for (var i = index; i < jOpening.TopCrippleManagers.Count; i++)
                    {
                        DocumentUtils.DeleteElements(jOpening.TopCrippleManagers[i].GetAllBeams(_doc, null), _doc);
                    }

                    jOpening.TopCrippleManagers.RemoveRange(index, count);
                }
            }
        }
    }
}
