/*
 * Builds the header (top) and sill (bottom) line segments that span a group of joined wall
 * openings. For each opening in the join, it takes that opening's top or bottom curve. Each inner
 * side includes its opening-side offset only if the trimmer config between the two neighbours
 * allows it. Adjacent lines are then merged from right to left when they can join and the settings
 * allow it. Each resulting line is wrapped with the in-between joins found at and inside its ends.
 * Its two ends are then moved by pass-through distances from OpeningOpeningJoinController.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using static BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpeningUpdater;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    public class JoinedOpeningCalculationModel
    {
        /// <summary>
        /// Joins between neighbouring openings; GetWithInBetweenInfo searches them by matching
        /// InBetween.Left.Item and InBetween.Right.Item against the SharedBetween entries of each
        /// line.
        /// </summary>
        private readonly List<InBetweenVerticalOpeningJoin> _inBetweens;
        private readonly JoinedFrameOpening _jOpening;
        private readonly FrameVectors _frameVectors;
        private readonly double _coreLayerWidth;
        /// <summary>
        /// Supplies the pair configs (GetConfig, GetJoinConfig) and the frame whose tool settings
        /// feed the pass-through distance calculation.
        /// </summary>
        private readonly JoinedOpeningUpdater _jOpeningUpdater;

        /// <summary>
        /// Fills a pool from GetTopLinesSpanningOpenings; any exception is swallowed, so the pool
        /// returned may be empty or only partly filled.
        /// </summary>
        internal SharedSegmentDatabase CalculateHeaderPool(Document doc, StudType headerStudType)
        {
            SharedSegmentDatabase neededHeaderPool = new SharedSegmentDatabase();

            try
            {
                var topLinesSpanningOpenings = GetTopLinesSpanningOpenings(doc, headerStudType);
                topLinesSpanningOpenings.ForEach(x => neededHeaderPool.AddSharedSegment(x));
            }
            catch { }

            return neededHeaderPool;
        }

        /// <summary>
        /// The steps run in a fixed order: per-opening lines, then merging, then in-between lookup,
        /// then end offsets. The lookup must follow the merge, because a merged line's
        /// SharedBetween list decides which joins sit at its ends.
        /// </summary>
        public List<SharedOpeningSegmentWithInBetweens> GetTopLinesSpanningOpenings(Document doc, StudType headerStudType, bool checkTrimmerConfigForJoinAllowance = true)
        {
            List<SharedBetweenOpenings<Line>> sharedLinesBetweenOpenings = new List<SharedBetweenOpenings<Line>>();

            for (int i = 0; i < _jOpening.OpeningsInJoin.Count; i++)
            {
                FrameOpening fOpening = _jOpening.OpeningsInJoin[i];
                // The outer sides of the first and last openings have no neighbour and always take
                // their offset. For example, with three openings, i=0 asks config(0,1) only for
                // its right side, i=1 asks both pairs, and i=2 asks config(1,2) only for its left
                // side.
                bool includeLeftOffset = i == 0;
                bool includeRightOffset = i == _jOpening.OpeningsInJoin.Count - 1;

                if (!includeLeftOffset)
                {
                    includeLeftOffset = IncludeOpeningSideOffset(_jOpening.OpeningsInJoin, i,
                        true, _jOpeningUpdater, _jOpening);
                }

                if (!includeRightOffset)
                {
                    includeRightOffset = IncludeOpeningSideOffset(_jOpening.OpeningsInJoin, i,
                        false, _jOpeningUpdater, _jOpening);
                }

                // The flags decide, per end, whether the side offset widens the line before any
                // joining happens.
                Line topLine = fOpening.OpeningInfo.GetTopCurveWithBothOpeningOffsets
                    (_frameVectors, fOpening, includeLeftOffset, includeRightOffset, true);

                sharedLinesBetweenOpenings.Add(new SharedBetweenOpenings<Line>(topLine, fOpening.OpeningInfo.OpeningUID));
            }

            // Regular headers join with tolerance 0 and consult the join settings, unless the
            // caller passed false to checkTrimmerConfigForJoinAllowance.
            double joinNeihboursTolerance = 0;

            if (headerStudType == StudType.TopSupportHeaderStud)
            {
                // Top support headers pass double.MaxValue as the tolerance, skip the settings
                // check (dontCheckConfig true) and allow lines of differing direction to join.
                joinNeihboursTolerance = double.MaxValue;
                JoinNeigboursWithTolerance(sharedLinesBetweenOpenings, joinNeihboursTolerance, _frameVectors.BottomToTop, true, headerStudType, true, false);
            }
            else JoinNeigboursWithTolerance(sharedLinesBetweenOpenings, joinNeihboursTolerance, _frameVectors.BottomToTop, true, headerStudType, !checkTrimmerConfigForJoinAllowance, true);

            var inBetweenedJoinOpenings = GetWithInBetweenInfo(sharedLinesBetweenOpenings);

            // Passing true selects the header branch, which also records the top support header
            // connections and distances on each item.
            ApplyTrimmerOffsetsOnLineEnds(inBetweenedJoinOpenings, doc, true);

            return inBetweenedJoinOpenings;
        }

        public JoinedOpeningCalculationModel(JoinedFrameOpening jOpening,
            List<InBetweenVerticalOpeningJoin> inBetweens,
            FrameVectors frameVectors, double coreLayerWidth,
            JoinedOpeningUpdater jOpeningUpdater)
        {
            _coreLayerWidth = coreLayerWidth;
            _frameVectors = frameVectors;
            _jOpening = jOpening;
            _inBetweens = inBetweens;
            _jOpeningUpdater = jOpeningUpdater;
        }

        /// <summary>
        /// Both validity checks currently return true unconditionally.
        /// </summary>
        internal bool IsBottomValid()
        {
            return true;
        }

        internal bool IsTopValid()
        {
            return true;
        }

        /// <summary>
        /// Same as CalculateHeaderPool but for sills: exceptions are swallowed and a possibly empty
        /// or partial pool is returned.
        /// </summary>
        internal SharedSegmentDatabase CalculateSillPool(Document doc)
        {
            SharedSegmentDatabase neededSillPool = new SharedSegmentDatabase();

            try
            {
                var bottomLinesSpanningOpenings = GetBottomLinesSpanningOpenings(doc);
                bottomLinesSpanningOpenings.ForEach(x => neededSillPool.AddSharedSegment(x));
            }
            catch { }

            return neededSillPool;
        }

        /// <summary>
        /// Mirrors GetTopLinesSpanningOpenings for the bottom curves, using the negated BottomToTop
        /// vector as the direction, with top=false for the join check and for the end offsets.
        /// </summary>
        public List<SharedOpeningSegmentWithInBetweens> GetBottomLinesSpanningOpenings(Document doc,
            bool checkTrimmerConfigForJoinAllowance = true)
        {
            List<SharedBetweenOpenings<Line>> sharedLinesBetweenOpenings = new List<SharedBetweenOpenings<Line>>();

            for (int i = 0; i < _jOpening.OpeningsInJoin.Count; i++)
            {
                FrameOpening fOpening = _jOpening.OpeningsInJoin[i];
                bool includeLeftOffset = i == 0;
                bool includeRightOffset = i == _jOpening.OpeningsInJoin.Count - 1;

                if (!includeLeftOffset)
                {
                    includeLeftOffset = IncludeOpeningSideOffset(_jOpening.OpeningsInJoin, i,
                        true, _jOpeningUpdater, _jOpening);
                }

                if (!includeRightOffset)
                {
                    includeRightOffset = IncludeOpeningSideOffset(_jOpening.OpeningsInJoin, i,
                        false, _jOpeningUpdater, _jOpening);
                }

                Line bottomLine = fOpening.OpeningInfo.GetBottomCurveWithBothOpeningOffsets(_frameVectors, fOpening,
                    includeLeftOffset, includeRightOffset, true);

                sharedLinesBetweenOpenings.Add(new SharedBetweenOpenings<Line>(bottomLine, fOpening.OpeningInfo.OpeningUID));
            }

            // Declared with var, so this is an int 0 that converts to the double parameter; sills
            // only join lines that touch under this tolerance.
            var joinNeihboursTolerance = 0;
            // A header stud type is still passed, but the bottom path of IsJoinAllowedBySettings
            // does not read it.
            JoinNeigboursWithTolerance(sharedLinesBetweenOpenings, joinNeihboursTolerance, _frameVectors.BottomToTop.Negate(),
                false, GLOBAL_SETTINGS.StandartHeaderStudType, !checkTrimmerConfigForJoinAllowance, true);

            var inBetweenedJoinOpenings = GetWithInBetweenInfo(sharedLinesBetweenOpenings);

            ApplyTrimmerOffsetsOnLineEnds(inBetweenedJoinOpenings, doc, false);

            return inBetweenedJoinOpenings;
        }

        /// <summary>
        /// For the left side, the config of the pair (index-1, index) is read; for the right side,
        /// the config of the pair (index, index+1). Any exception, such as an index outside the
        /// list or a missing config, falls through to true, so the offset is included by default.
        /// </summary>
        public static bool IncludeOpeningSideOffset(List<FrameOpening> fOpenings, int index,
            bool includeLeft, InBetweenBase jOpeningUpdater, JoinedFrameOpening jOpening)
        {
            try
            {
                if (includeLeft)
                {
                    return jOpeningUpdater.GetConfig
                        (fOpenings[index - 1], fOpenings[index], jOpening, false).Trimmer.IncludeOpeningSideOffsets;
                }

                return jOpeningUpdater.GetConfig
                    (fOpenings[index], fOpenings[index + 1], jOpening, false).Trimmer.IncludeOpeningSideOffsets;
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Wraps each line with its in-between joins in left-to-right order. For SharedBetween
        /// [A,B,C], the list becomes [join with A on the right, A|B, B|C, join with C on the left].
        /// For a single opening [A], it becomes [join with A on the right, join with A on the
        /// left].
        /// </summary>
        private List<SharedOpeningSegmentWithInBetweens> GetWithInBetweenInfo(List<SharedBetweenOpenings<Line>> sharedLinesBetweenOpenings)
        {
            var retVal = new List<SharedOpeningSegmentWithInBetweens>();

            foreach (var bottomLine in sharedLinesBetweenOpenings)
            {
                var inBetweens = new List<Classes.Framing.Update.Openings.JoinedOpening.InBetweenVerticalOpeningJoin>();

                try
                {
                    for (int i = 0; i < bottomLine.SharedBetween.Count; i++)
                    {
                        if (i == 0)
                        {
                            // Find returns null when no join matches, so entries in the list may
                            // be null. ApplyTrimmerOffsetsOnLineEnds then fails for that item and
                            // leaves its segment unchanged.
                            var jHillerInBetween = _inBetweens.Find(x => x.InBetween.Right.Item == bottomLine.SharedBetween[i]);
                            inBetweens.Add(jHillerInBetween);
                        }

                        // This is not an else-if: at i=0 with more than one opening, the else
                        // branch below also adds the pair join (first, second).
                        if (i == bottomLine.SharedBetween.Count - 1)
                        {
                            var jHillerInBetween = _inBetweens.Find(x => x.InBetween.Left.Item == bottomLine.SharedBetween[i]);
                            inBetweens.Add(jHillerInBetween);
                        }
                        else
                        {
                            var jHillerInBetween = _inBetweens.Find(x => x.InBetween.Left.Item == bottomLine.SharedBetween[i] &&
                        x.InBetween.Right.Item == bottomLine.SharedBetween[i + 1]);

                            inBetweens.Add(jHillerInBetween);
                        }
                    }
                }
                catch { }

                var seg = new SharedSegmentDatabase.SharedOpeningSegment();
                seg.SharedBetween = bottomLine.SharedBetween;
                seg.Segment = new FrameOpeningSegment();
                // The segment's profile is the merged line as it stands before any end offsets are
                // applied.
                seg.Segment.ProfileCurve = new ProfileCurve(bottomLine.SharedItem);

                var segWrapped = new SharedOpeningSegmentWithInBetweens(seg, inBetweens);
                retVal.Add(segWrapped);
            }

            return retVal;
        }

        /// <summary>
        /// The first in-between is used for the left end and the last one for the right end. An
        /// exception, such as from an empty list or a null join, skips the rest of that item, so
        /// some of its fields may already be set while its segment has no offsets applied.
        /// </summary>
        private void ApplyTrimmerOffsetsOnLineEnds(
            List<SharedOpeningSegmentWithInBetweens> sharedOpeningSegmentsWithInBetweenInfo, Document doc, bool top)
        {
            foreach (var item in sharedOpeningSegmentsWithInBetweenInfo)
            {
                try
                {
                    InBetweenVerticalOpeningJoin firstIB = item.InBetweens.First();
                    InBetweenVerticalOpeningJoin lastIB = item.InBetweens.Last();

                    double distanceToStopLeft, distanceToStopRight;
                    double distanceToLengthenLeft, distanceToLengthenRight;

                    ToolSettings toolSettings = _jOpeningUpdater.Frame.CommonWallFrameInfo.ToolsSettings;

                    if (top == true)
                    {
                        TwoElementsConnectionType leftConnection, rightConnection;

                        // The boolean argument picks the end: false for the left end with firstIB,
                        // true for the right end with lastIB. The HeaderStud type drives the
                        // distances that are applied to the segment.
                        bool isOnBottom = OpeningOpeningJoinController.GetPassThroughDistanceTop(_frameVectors, firstIB, toolSettings,
                            firstIB.Config, doc, _coreLayerWidth, false, out leftConnection,
                            out distanceToStopLeft, out distanceToLengthenLeft, StudType.HeaderStud);

                        bool rightIsOnBottom = OpeningOpeningJoinController.GetPassThroughDistanceTop(_frameVectors, lastIB, toolSettings,
                            lastIB.Config, doc, _coreLayerWidth, true, out rightConnection,
                            out distanceToStopRight, out distanceToLengthenRight, StudType.HeaderStud);

                        item.LeftConnection = leftConnection;
                        item.RightConnection = rightConnection;


                        double topSupportHeaderLeftDistanceToStop, topSupportHeaderRightDistanceToStop;
                        double topSupportHeaderLeftLengthened, topSupportHeaderRightLengthened;

                        TwoElementsConnectionType topSupportHeaderLeftConnection, topSupportHeaderRightConnection;

                        // A second pair of calls computes separate distances for the top support
                        // header stud type. These are only stored on the item and do not change
                        // the segment geometry below.
                        OpeningOpeningJoinController.GetPassThroughDistanceTop(_frameVectors, firstIB, toolSettings,
                            firstIB.Config, doc, _coreLayerWidth, false, out topSupportHeaderLeftConnection,
                            out topSupportHeaderLeftDistanceToStop, out topSupportHeaderLeftLengthened,
                            StudType.TopSupportHeaderStud);

                        OpeningOpeningJoinController.GetPassThroughDistanceTop(_frameVectors, lastIB, toolSettings,
                            lastIB.Config, doc, _coreLayerWidth, true, out topSupportHeaderRightConnection,
                            out topSupportHeaderRightDistanceToStop, out topSupportHeaderRightLengthened,
                            StudType.TopSupportHeaderStud);

                        // Both top support header connections are set to LeftIsOnBottom, whatever
                        // the calls above returned.
                        topSupportHeaderLeftConnection = TwoElementsConnectionType.LeftIsOnBottom;
                        topSupportHeaderRightConnection = TwoElementsConnectionType.LeftIsOnBottom;

                        item.TopSupportHeaderLeftConnection = topSupportHeaderLeftConnection;
                        item.TopSupportHeaderRightConnection = topSupportHeaderRightConnection;

                        item.TopSupportHeaderLeftLengthened = topSupportHeaderLeftLengthened;
                        item.TopSupportHeaderRightLengthened = topSupportHeaderRightLengthened;

                        item.TopSupportHeaderLeftDistanceToStop = topSupportHeaderLeftDistanceToStop;
                        item.TopSupportHeaderRightDistanceToStop = topSupportHeaderRightDistanceToStop;
                    }
                    else
                    {
                        TwoElementsConnectionType leftConnection, rightConnection;

                        // In the sill path, the out parameters come in a different order:
                        // distances first, then the connection.
                        OpeningOpeningJoinController.GetPassThroughDistanceBottom(
                            _frameVectors, firstIB, toolSettings, firstIB.Config, doc, _coreLayerWidth,
                            false, out distanceToStopLeft, out distanceToLengthenLeft,
                            out leftConnection);

                        OpeningOpeningJoinController.GetPassThroughDistanceBottom(
                            _frameVectors, lastIB, toolSettings, lastIB.Config, doc, _coreLayerWidth,
                            true, out distanceToStopRight, out distanceToLengthenRight,
                            out rightConnection);

                        item.LeftConnection = leftConnection;
                        item.RightConnection = rightConnection;
                    }

                    // These assignments are shared by both branches, so each item keeps its stop
                    // and lengthen values apart from the summed offset.
                    item.LeftLengthened = distanceToLengthenLeft;
                    item.RightLengthened = distanceToLengthenRight;

                    item.LeftDistanceToStop = distanceToStopLeft;
                    item.RightDistanceToStop = distanceToStopRight;

                    // Each end moves by its stop distance plus its lengthen distance. For example,
                    // a stop of 0.1 plus a lengthen of 0.05 gives 0.15 passed to ApplyEndOffsets
                    // for that end.
                    double left = distanceToStopLeft + distanceToLengthenLeft;
                    double right = distanceToStopRight + distanceToLengthenRight;

                    item.SharedSegment.Segment.ApplyEndOffsets(left, right, _frameVectors);
                }
                catch { }
            }
        }

        /// <summary>
        /// Merges the list in place from right to left. RemoveAt(i) only touches indices that have
        /// already been visited. The merged line replaces index i-1, so the next iteration can
        /// merge it again with i-2. For example, three joinable lines collapse first into two (i=2)
        /// and then into one (i=1).
        /// </summary>
        public void JoinNeigboursWithTolerance(List<SharedBetweenOpenings<Line>> lines,
            double joinNeihboursTolerance, XYZ lastInThisVectorIsOriginalOriginIfJoined,
            bool top, StudType headerStudType, bool dontCheckConfig = false, bool joinOnlySameDirectionLines = true)
        {
            for (int i = lines.Count - 1; i > 0; i--)
            {
                SharedBetweenOpenings<Line> fromRight = lines[i];
                SharedBetweenOpenings<Line> fromLeft = lines[i - 1];

                bool canJoin = fromRight.CanJoinWith
                    (fromLeft, joinNeihboursTolerance, lastInThisVectorIsOriginalOriginIfJoined,
                    _frameVectors, joinOnlySameDirectionLines);

                if (canJoin)
                {
                    // When dontCheckConfig is true, the settings lookup is skipped entirely;
                    // otherwise the pair's join config must allow the merge.
                    bool lengthenConfigUsed = dontCheckConfig || IsJoinAllowedBySettings
                        (fromRight, fromLeft, top, headerStudType);

                    if (lengthenConfigUsed)
                    {
                        // The result keeps the original origin of the line that comes last along
                        // the given direction vector, as the parameter name states, and the frame
                        // normal is passed in for the merge.
                        lines[i - 1] = fromRight.JoinWith(fromLeft, lastInThisVectorIsOriginalOriginIfJoined, _frameVectors.Normal);
                        lines.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there is no join config for the pair or when anything throws, so in
        /// those cases the neighbours stay separate. The top check depends on the header stud type,
        /// while the bottom check does not.
        /// </summary>
        private bool IsJoinAllowedBySettings(SharedBetweenOpenings<Line> fromRight,
            SharedBetweenOpenings<Line> fromLeft, bool top, StudType headerStudType)
        {
            try
            {
                var jInBetweenFromLeft = _jOpeningUpdater.GetJoinConfig(fromRight, fromLeft);

                if (jInBetweenFromLeft != null)
                {
                    if (top)
                    {
                        return OpeningOpeningJoinController.IsConfigAllowingToJoinLeftRightOnTop(jInBetweenFromLeft, headerStudType);
                    }

                    return OpeningOpeningJoinController.IsConfigAllowingToJoinLeftRightOnBottom(jInBetweenFromLeft);
                }
            }
            catch { }

            return false;
        }
    }
}
