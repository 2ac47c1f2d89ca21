/*
 * Builds the top cripple (short stud) zones above the headers of a joined opening: for each header
 * segment it works out the stud span, the stud symbol, the manager and the placement data.
 * GetTopCrippleCreationData runs first and turns the header pool into a list of
 * TopCripleCreationData. Headers whose settings ask for virtual-header placement are merged into
 * groups. PrepareForTopCripleCreation then takes one entry at a time, with a counter that indexes
 * jOpening.TopCrippleManagers, so managers are reused in order across updates.
 * CreateTopCrippleManager anchors a manager to the start of the cropped line.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Lengthen;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    public partial class JoinedOpeningUpdater : InBetweenBase
    {
        #region Frame Opening

        /// <summary>
        /// Trims the header line inward by the trimmer widths, then extends it back by half-stud
        /// corrections for any side member the cripples reach over. It reuses or creates the
        /// cripple manager at position counter, optionally aligns it, and returns the placement
        /// data. Calls with counter 0, 1, 2 and so on line up with the order of
        /// jOpening.TopCrippleManagers; a counter past the end appends a new manager.
        /// </summary>
        private void PrepareForTopCripleCreation(JoinedFrameOpening jOpening, TopCripleCreationData topCrippleData,
            int counter, out double length, out FamilySymbol topCrippleSymbol, out CrippleStudManager topCrippleManager,
            out CripplePlacementData placementData)
        {
            var belongMainTrimerses = topCrippleData.TopTrimmerManagers;
            // The outer borders come from the first trimmer (left face) and the last trimmer
            // (right face), so TopTrimmerManagers must be ordered left to right. Both are measured
            // along the frame's left-to-right axis.
            double leftLineBorder = belongMainTrimerses.FirstOrDefault()
                .GetWidth(Frame, _doc, FrameSide.Left);
            double rightLineBorder = belongMainTrimerses.LastOrDefault()
                .GetWidth(Frame, _doc, FrameSide.Right);

            // When headers do not connect to the internal king, the span also loses the distance
            // to the centre of the outermost king on each side. A missing side or king manager
            // simply adds nothing.
            if (!GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(Frame.CommonWallFrameInfo.ToolsSettings,
                GLOBAL_SETTINGS.StandartHeaderStudType))
            {
                var lski = topCrippleData.LeftSide?.LeftKingManager;
                if (lski != null)
                {
                    leftLineBorder += lski.GetDistanceToLastKingCenter(FrameSide.Left);
                }

                var rski = topCrippleData.RightSide?.RightKingManager;
                if (rski != null)
                {
                    rightLineBorder += rski.GetDistanceToLastKingCenter(FrameSide.Right);
                }
            }


            // direction is flipped to point left to right but the line itself is not reversed.
            // direction is only used to turn left-to-right distances into distances along the
            // line, which keeps the conversion signs consistent.
            var direction = topCrippleData.FinalLine.Direction;

            if (!VectorUtils.IsVectorPointingToSide(topCrippleData.FinalLine.Direction, _frameVectors.LeftToRight))
            {
                direction = direction.Negate();
            }

            // Negative lengthen amounts shorten both ends, giving the clear span between the side
            // members.
            var sidesCroppedLine = topCrippleData.FinalLine.LengthenLine(
                -leftLineBorder.ConvertDistanceInSrcVectorToDistanceInDestVector(_frameVectors.LeftToRight, direction),
                -rightLineBorder.ConvertDistanceInSrcVectorToDistanceInDestVector(_frameVectors.LeftToRight, direction));

            // length is the cropped line's length projected back onto the left-to-right axis. It
            // is the span later handed to GetCripplePlacementData, and the side corrections below
            // are added to it in the same measure.
            length = sidesCroppedLine.ApproximateLength
                .ConvertDistanceInSrcVectorToDistanceInDestVectorDestIsSmaller(sidesCroppedLine.Direction,
                    _frameVectors.LeftToRight);

            double areaBeingCroppedFromLeft = 0;
            double areaBeingCroppedFromRight = 0;


            //calculating area being cropped from left & right...

            //calculating area being cropped from left..
            if ((belongMainTrimerses.First().CustomTopTrimmerType).HasCount(FrameSide.Left))
            {
                try
                {
                    // A custom top trimmer type with items on the left wins. Its first item width
                    // is the left overhang, and any failure while building the manager leaves the
                    // overhang at 0.
                    var inBtwx = new CustomTopBottomTrimmerStudManager(belongMainTrimerses.First(),
                        belongMainTrimerses.First().CustomTopTrimmerType,
                        _doc, _frame);

                    areaBeingCroppedFromLeft = inBtwx.GetFirstItemDimension(FrameSide.Left);
                }
                catch
                {
                }
            }
            else if (topCrippleData.LeftSide != null)
            {
                // Without a custom trimmer, the left side's main trimmer is asked for its top
                // pass-through. When it passes through and a left king exists with studs, the
                // king's first stud width is used; otherwise the second out value is used.
                if (topCrippleData.LeftSide.LeftMainTrimmerStudsManager != null)
                {
                    if (topCrippleData.LeftSide.LeftMainTrimmerStudsManager.GetPassThroughDistanceTop(_doc, out _, out var ptHt, GLOBAL_SETTINGS.StandartHeaderStudType, FrameSide.Right))
                    {
                        if (topCrippleData.LeftSide.LeftKingManager != null)
                        {
                            if (topCrippleData.LeftSide.LeftKingManager.HasCount())
                            {
                                areaBeingCroppedFromLeft =
                                    topCrippleData.LeftSide.LeftKingManager.GetFirstItemDimension(FrameSide.Left);
                            }
                        }
                    }
                    else
                    {
                        areaBeingCroppedFromLeft = ptHt;
                    }
                }
                else if (topCrippleData.LeftSide.LeftTrimmerManager != null)
                {
                    // For a plain left trimmer, only a negative pass-through result sets the
                    // overhang, again from the second out value; a positive result leaves 0.
                    if (!topCrippleData.LeftSide.LeftTrimmerManager.GetPassThroughDistanceTop(_doc, out _, out var ptH, GLOBAL_SETTINGS.StandartHeaderStudType, FrameSide.Left))
                    {
                        areaBeingCroppedFromLeft = ptH;
                    }
                }
            }


            //calculating area being cropper from right...
            if ((belongMainTrimerses.Last().CustomTopTrimmerType).HasCount(FrameSide.Right))
            {
                try
                {
                    // Mirror of the left custom-trimmer case, using the last trimmer and its right
                    // side.
                    var inBtwx = new CustomTopBottomTrimmerStudManager(belongMainTrimerses.Last(),
                        belongMainTrimerses.Last().CustomTopTrimmerType,
                        _doc, _frame);

                    areaBeingCroppedFromRight = inBtwx.GetFirstItemDimension(FrameSide.Right);
                }
                catch
                {
                }
            }
            else if (topCrippleData.RightSide != null)
            {
                if (topCrippleData.RightSide.RightMainTrimmerStudsManager != null)
                {
                    double ptH = 0;
                    // The main trimmer is queried on its left face here, while the left case
                    // queried the right face, so each query looks toward the opening. The king's
                    // first width applies only on a positive result.
                    if (topCrippleData.RightSide.RightMainTrimmerStudsManager
                        .GetPassThroughDistanceTop(_doc, out ptH, out var ptHt, GLOBAL_SETTINGS.StandartHeaderStudType, FrameSide.Left))
                    {
                        if (topCrippleData.RightSide.RightKingManager != null)
                        {
                            if (topCrippleData.RightSide.RightKingManager.HasCount())
                            {
                                areaBeingCroppedFromRight =
                                    topCrippleData.RightSide.RightKingManager.GetFirstItemDimension(FrameSide.Right);
                            }
                        }
                    }
                    else
                    {
                        areaBeingCroppedFromRight = ptHt;
                    }
                }
                else if (topCrippleData.RightSide.RightTrimmerManager != null)
                {
                    double ptH = 0;
                    double ptHt = 0;
                    // A plain right trimmer sets the overhang only when the pass-through check
                    // fails, using the second out value.
                    if (!topCrippleData.RightSide.RightTrimmerManager
                        .GetPassThroughDistanceTop(_doc, out ptH, out ptHt, GLOBAL_SETTINGS.StandartHeaderStudType, FrameSide.Left))
                    {
                        areaBeingCroppedFromRight = ptHt;
                    }
                }
            }


            // Falls back to the default vertical stud symbol. When the custom lookup yields
            // null through the ?. chain, the default symbol is kept.
            topCrippleSymbol = _verticalStudFS;
            try
            {
                if (topCrippleData.BiggestOpeningInThisVirtualJoin != null)
                {
                    var customSymbol = topCrippleData.BiggestOpeningInThisVirtualJoin.OpeningSettings
                        ?.TopCrippleBlock?.CustomConnection?.Definition?.GetFirstSymbol(_doc, _coreLayerWidth);
                    if (customSymbol != null)
                    {
                        topCrippleSymbol = customSymbol;
                    }
                }
            }
            catch
            {
            }
            
            // Zero means no side member to reach over. Otherwise the overhang becomes area/2 - (B
            // - area)/2, which equals area - B/2 with B the symbol's width. Example: area 3.5 and
            // B 1.5 give 1.75 + 1.0 = 2.75, so the span grows by 2.75.
            if (!DoubleUtilities.IsDoublesEqual(areaBeingCroppedFromLeft, 0))
            {
                // The symbol must be resolved before this point, because GetB reads the width of
                // the final cripple symbol.
                areaBeingCroppedFromLeft = areaBeingCroppedFromLeft / 2 - (FramingBeamUtils.GetB(topCrippleSymbol) - areaBeingCroppedFromLeft) / 2;

                length += areaBeingCroppedFromLeft;
            }

            if (!DoubleUtilities.IsDoublesEqual(areaBeingCroppedFromRight, 0))
            {
                areaBeingCroppedFromRight = areaBeingCroppedFromRight / 2 - (FramingBeamUtils.GetB(topCrippleSymbol) - areaBeingCroppedFromRight) / 2;

                length += areaBeingCroppedFromRight;
            }
            

            // The line is lengthened by the same corrections so that its geometry agrees with
            // length. Both amounts are converted from the left-to-right axis onto the line
            // direction.
            sidesCroppedLine = sidesCroppedLine.LengthenLine(
                areaBeingCroppedFromLeft.ConvertDistanceInSrcVectorToDistanceInDestVector(_frameVectors.LeftToRight, direction),
                areaBeingCroppedFromRight.ConvertDistanceInSrcVectorToDistanceInDestVector(_frameVectors.LeftToRight, direction));


            // An existing manager at this index is kept so that its identity persists. Only its
            // settings and left side curve are refreshed, and the manager returned by
            // CreateTopCrippleManager is discarded on this path.
            if (jOpening.TopCrippleManagers.Count > counter)
            {
                topCrippleManager = jOpening.TopCrippleManagers[counter];

                CreateTopCrippleManager(sidesCroppedLine, topCrippleData.CrippleSettings,
                    topCrippleManager);
            }
            else
            {
                // A new manager is appended, so it takes index counter only if every earlier index
                // already exists.
                topCrippleManager = CreateTopCrippleManager(sidesCroppedLine, topCrippleData.CrippleSettings);

                jOpening.TopCrippleManagers.Add(topCrippleManager);
            }

            // Free alignment to the nearest left stud runs only when stud alignment is off.
            // Without either option, OffsetFromStart spacing is switched to Centered.
            if (!Frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value)
            {
                if (Frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCriplesWithNearestLeftStud)
                {
                    OpeningCripplesFreeAlligner alligner =

                        new OpeningCripplesFreeAlligner(Frame, _doc);

                    alligner.Allign(topCrippleManager, topCrippleData.BiggestOpeningInThisVirtualJoin);
                }
                else
                {
                    if (topCrippleManager.SpacingType == CrippleSpacingType.OffsetFromStart)
                    {
                        topCrippleManager.SpacingType = CrippleSpacingType.Centered;
                    }
                }
            }

            // Placement uses the corrected length, not the line's true length.
            placementData =
                topCrippleManager.GetCripplePlacementData(length, _frame, _doc);

            try
            {
                // A special case for joined openings may lengthen the zone. If it throws, the
                // placement data from the manager is kept.
                placementData
                    = new LengthenCrippleZoneSpecialCaseTopJoinedOpening(_wallFramingManager.Frame,
                        _wallFramingManager.FrameHost.Document).LengthenTopCrippleZone(topCrippleData, placementData,
                        jOpening, _wallFramingManager);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Turns every shared header segment into creation data. Segments without virtual placement
        /// each give one entry straight away. Virtual ones are merged first and added after them,
        /// so the result lists the non-virtual entries before the merged groups.
        /// </summary>
        public List<TopCripleCreationData> GetTopCrippleCreationData(JoinedFrameOpening jOpening)
        {
            List<TopCripleCreationData> basePooledOpenings = new List<TopCripleCreationData>();
            List<SharedSegmentAndHeader> toJoin = new List<SharedSegmentAndHeader>();

            foreach (var sharedHeaderSegment in jOpening.HeaderPool.SharedSegments)
            {
                bool virtualize = false;

                // Null settings count as non-virtual placement.
                var crippleSettings = PickCrippleSettings(sharedHeaderSegment);

                if (crippleSettings != null)
                {
                    virtualize = crippleSettings.TopCripplesPlacingByVirtualHeader;
                }

                if (virtualize == false)
                {

                    try
                    {
                        // Neighbours come from the openings listed first and last in
                        // SharedBetween, which decide LeftSide and RightSide. Any exception while
                        // building the entry drops this segment alone.
                        TopCripleCreationData creationData = new TopCripleCreationData()
                        {
                            Header = sharedHeaderSegment,
                            SharedSegment = sharedHeaderSegment.SharedSegment,
                            BiggestOpeningInThisVirtualJoin = jOpening.FindBiggestOpening(
                                    sharedHeaderSegment.SharedSegment.SharedSegment.SharedBetween),
                            TopTrimmerManagers = jOpening.TopTrimmerManagers?.
                                FindAll(x => x.AttachedToUid == sharedHeaderSegment.Uid),
                            FinalLine = sharedHeaderSegment.SharedSegment.GetOriginalLine(_frameVectors, _jOpening),
                            ContainedHeaderUids = new List<string>() { sharedHeaderSegment.Uid }
                        };


                        int findLeftOpnIndex = jOpening.OpeningsInJoin.FindIndex(x =>
                            x.OpeningInfo.OpeningUID == sharedHeaderSegment.SharedSegment.SharedSegment.SharedBetween
                                .First());
                        int findRightOpnIndex = jOpening.OpeningsInJoin.FindIndex(x =>
                            x.OpeningInfo.OpeningUID == sharedHeaderSegment.SharedSegment.SharedSegment.SharedBetween
                                .Last());


                        creationData.LeftSide = jOpening
                            .GetLeftRightTrimmersOrKingsOfSingleOpening(findLeftOpnIndex, null, _doc, _frame);
                        creationData.RightSide = jOpening
                            .GetLeftRightTrimmersOrKingsOfSingleOpening(findRightOpnIndex, null, _doc, _frame);

                        var opn = jOpening.FindBiggestOpening(sharedHeaderSegment.SharedSegment.SharedSegment.SharedBetween);

                        // The biggest opening's top cripple settings are copied and the virtual
                        // flag is cleared, so this entry is treated as one header.
                        creationData.CrippleSettings = FrameOpening.GetCrippleData(opn.TopCrippleStudsManager);
                        creationData.CrippleSettings.TopCripplesPlacingByVirtualHeader = false;

                        basePooledOpenings.Add(creationData);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Deferred until every segment is seen, so that neighbouring virtual headers
                    // can be merged together.
                    toJoin.Add(sharedHeaderSegment);
                }
            }

            if (toJoin.Any())
            {
                List<SharedBetweenOpenings<Line>> toJoinSegments = new List<SharedBetweenOpenings<Line>>();

                foreach (var header in toJoin)
                {
                    // Each deferred header is reduced to its profile line plus the opening UIDs it
                    // is shared between. This is the input shape the join routine takes.
                    toJoinSegments.Add(new SharedBetweenOpenings<Line>(header.SharedSegment.SharedSegment.Segment
                        .ProfileCurve.GetLine(), header.SharedSegment.SharedSegment.SharedBetween));
                }

                // A zero tolerance is passed, so only lines that already touch are joined.
                double tol = 0;

                _calculationModel.JoinNeigboursWithTolerance(toJoinSegments, tol,
                    _frameVectors.BottomToTop,
                    true, GLOBAL_SETTINGS.StandartHeaderStudType, true, true);

                // The loop reads toJoinSegments after the join call, so each entry left in it is
                // treated as one virtual group.
                foreach (var virtualJoined in toJoinSegments)
                {
                    List<SharedSegmentAndHeader> joined = new List<SharedSegmentAndHeader>();

                    foreach (var header in toJoin)
                    {
                        // A header belongs to a group when all of its openings appear in the
                        // group's SharedBetween. joined keeps the order of toJoin, which is the
                        // header pool's order.
                        bool contains = header.SharedSegment.SharedSegment.SharedBetween.All(x =>
                            virtualJoined.SharedBetween.Contains(x));

                        if (contains)
                        {
                            joined.Add(header);
                        }
                    }

                    // The first matched header supplies Header and SharedSegment.
                    // ContainedHeaderUids records every merged header so that all of them map to
                    // this one zone.
                    TopCripleCreationData creationData = new TopCripleCreationData()
                    {
                        Header = joined[0],
                        SharedSegment = joined[0].SharedSegment,
                        BiggestOpeningInThisVirtualJoin = jOpening.FindBiggestOpening(virtualJoined.SharedBetween),
                        ContainedHeaderUids = joined.Select(x => x.Uid).ToList(),
                    };

                    // A group of one is built like the non-virtual path, except that its settings
                    // come from PickCrippleSettings(joined).
                    if (joined.Count == 1)
                    {
                        creationData.TopTrimmerManagers = jOpening.TopTrimmerManagers.FindAll(x =>
                            x.AttachedToUid == joined[0].Uid);

                        creationData.FinalLine = joined[0].SharedSegment.GetOriginalLine(_frameVectors, _jOpening);


                        int findLeftOpnIndex = jOpening.OpeningsInJoin.FindIndex(x =>
                            x.OpeningInfo.OpeningUID == joined[0].SharedSegment.SharedSegment.SharedBetween.First());
                        int findRightOpnIndex = jOpening.OpeningsInJoin.FindIndex(x =>
                            x.OpeningInfo.OpeningUID == joined[0].SharedSegment.SharedSegment.SharedBetween.Last());

                        creationData.LeftSide = jOpening
                            .GetLeftRightTrimmersOrKingsOfSingleOpening(findLeftOpnIndex, null, _doc, _frame);
                        creationData.RightSide = jOpening
                            .GetLeftRightTrimmersOrKingsOfSingleOpening(findRightOpnIndex, null, _doc, _frame);
                    }
                    else
                    {
                        // A merged group keeps only its two outer trimmers: the first one attached
                        // to the first header and the last one attached to the last header. The
                        // border widths in PrepareForTopCripleCreation come from these two.
                        creationData.TopTrimmerManagers = new List<TopTrimmerStudManagerWithCustomBlock>();

                        creationData.TopTrimmerManagers.Add(jOpening.TopTrimmerManagers.First(x => x.AttachedToUid == joined[0].Uid));
                        creationData.TopTrimmerManagers.Add(jOpening.TopTrimmerManagers.Last(x => x.AttachedToUid == joined.Last().Uid));

                        // The final line spans from the first header's line to the last header's
                        // line.
                        creationData.FinalLine = LineUtils.JoinLines(joined.First().SharedSegment.GetOriginalLine(_frameVectors, _jOpening), joined.Last().SharedSegment.GetOriginalLine(_frameVectors, _jOpening), _frameVectors.Normal);

                        // The left side comes from the first opening of the first header, and the
                        // right side from the last opening of the last header.
                        int findLeftOpnIndex = jOpening.OpeningsInJoin.FindIndex(x =>
                            x.OpeningInfo.OpeningUID == joined.First().SharedSegment.SharedSegment.SharedBetween.First());
                        int findRightOpnIndex = jOpening.OpeningsInJoin.FindIndex(x =>
                            x.OpeningInfo.OpeningUID == joined.Last().SharedSegment.SharedSegment.SharedBetween.Last());

                        creationData.LeftSide = jOpening
                            .GetLeftRightTrimmersOrKingsOfSingleOpening(findLeftOpnIndex, null, _doc, _frame);
                        creationData.RightSide = jOpening
                            .GetLeftRightTrimmersOrKingsOfSingleOpening(findRightOpnIndex, null, _doc, _frame);
                    }

                    creationData.CrippleSettings = PickCrippleSettings(joined);

                    basePooledOpenings.Add(creationData);
                }
            }

            var ret = basePooledOpenings;

            return ret;
        }
        /// <summary>
        /// The manager is anchored by a 2-unit vertical segment that ends at the line's start point
        /// and hangs below it, used as the left stud segment and opening left curve. If existing is
        /// given, it receives the same settings and left curve but not the stud segment, and the
        /// fresh manager is still returned.
        /// </summary>
        private CrippleStudManager CreateTopCrippleManager(Line originalHeaderLine,
            JoinedCrippleSettings crippleSettings, CrippleStudManager existing = null)
        {
            var pnt1 = originalHeaderLine.GetEndPoint(0);

            var seg = LineUtils.NewLineBound(pnt1 + _frameVectors.BottomToTop.Negate() * 2, pnt1);

            VerticalFrameSegment verticalSidesManagerLeftSegment =
                new VerticalFrameSegment(seg, 0, FrameSide.Left);

            CrippleStudManager topCrippleManager = new CrippleStudManager(0);

            topCrippleManager.OpeningLeftSideCurve = new ProfileCurve(seg);
            topCrippleManager.LeftStuds.Segments.Add(verticalSidesManagerLeftSegment);

            FrameOpeningSettingsApplier.ApplyDefaultToTopCrippleManager(topCrippleManager, crippleSettings);

            if (existing != null)
            {
                FrameOpeningSettingsApplier.ApplyDefaultToTopCrippleManager(existing, crippleSettings);

                existing.OpeningLeftSideCurve = new ProfileCurve(seg);
            }

            return topCrippleManager;
        }


        #endregion
    }

}
