/*
 * Turns a joined opening into an ordered list of vertical segments for the pass checks.
 * PairOpenings sorts the openings in place and pairs neighbours. For each pair, IsZeroGap decides
 * whether the facing edges touch, the edge curves are taken with or without side offsets to match,
 * and their overlap becomes the Common curve. The first pair also adds a left boundary segment and
 * the last pair a right one, each tagged with king offsets from the outermost kings manager. For
 * openings A, B, C this gives: left boundary, A|B, B|C, right boundary.
 */
#region Namespaces

using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

#endregion Namespaces

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening
{
    public static class OpeningJoinAnalyzer
    {
        #region Public Methods

        /// <summary>
        /// Any exception ends the loop and returns the segments collected so far. A join with fewer
        /// than two openings yields no pairs and an empty list.
        /// </summary>
        public static List<CommonVerticalSegmentsBetweenJoinedOpenings> AnalyzeJoins(JoinedFrameOpening jOpening, FrameVectors frameVectors, Document doc,
            InBetweenBase jUpdater, DataClasses.TotalFrame frame, FramingHost frameHost)
        {
            List<CommonVerticalSegmentsBetweenJoinedOpenings> result = new List<CommonVerticalSegmentsBetweenJoinedOpenings>();
            try
            {
                List<Tuple<FrameOpening, FrameOpening>> pairedOpenings = PairOpenings(jOpening, frameVectors);

                for (int i = 0; i < pairedOpenings.Count; i++)
                {
                    var pairedOpening = pairedOpenings[i];
                    Line left;
                    Line right;
                    // The out arguments are passed in the opposite order to the parameter names.
                    // As a result, left holds the first opening's right edge and right holds the
                    // second opening's left edge.
                    bool zeroGap = IsZeroGap(pairedOpening, frameVectors, out right, out left);

                    // With a real gap, the edge curves are rebuilt using the join config's
                    // IncludeOpeningSideOffsets, replacing the offset-free curves used for the gap
                    // test.
                    if (!zeroGap)
                    {
                        left = pairedOpening.Item1.OpeningInfo.GetRightCurveWithOpeningOffset(frameVectors, pairedOpening.Item1, jUpdater.GetConfig(pairedOpening.Item1, pairedOpening.Item2, jOpening, false).Trimmer.IncludeOpeningSideOffsets, true);
                        right = pairedOpening.Item2.OpeningInfo.GetLeftCurveWithOpeningOffset(frameVectors, pairedOpening.Item2, jUpdater.GetConfig(pairedOpening.Item1, pairedOpening.Item2, jOpening, false).Trimmer.IncludeOpeningSideOffsets, true);
                    }

                    // Overlap of the two facing edges in the frame plane. A null result means this
                    // pair adds no center segment.
                    Line common = LineUtils.GetCommonLine(left, right, frameVectors.Normal, frameVectors.LeftToRight, false);

                    if (i == 0)
                    {
                        // Left boundary: Left and Common are sentinels without curves, and Right
                        // is the first pair's first opening with its left edge and side offsets
                        // included.
                        CommonVerticalSegmentsBetweenJoinedOpenings seg = new CommonVerticalSegmentsBetweenJoinedOpenings
                        {
                            Left = new ItemAndSerializedCurve<string>("-LEFT_SIDE_OF_JOINED_OPENING-", null),
                            Common = new ItemAndSerializedCurve<string>("-LEFT_SIDE_OF_JOINED_OPENING-", null),
                            Right = new ItemAndSerializedCurve<string>(pairedOpening.Item1.OpeningInfo.OpeningUID, new SerializableCurve(pairedOpening.Item1.OpeningInfo.GetLeftCurveWithOpeningOffset(frameVectors, pairedOpening.Item1, true, true))),
                            GapWidth = 0
                        };
                        double kingOffset = jOpening.GetMostLeftOpening().GetKingPassTrough(doc, FramingExtensions4D.Frame.FrameSide.Left, GLOBAL_SETTINGS.StandartHeaderStudType, jUpdater.Frame);
                        double kingOffsetToTopSupportHeader = jOpening.GetMostLeftOpening().GetKingPassTrough(doc, FramingExtensions4D.Frame.FrameSide.Left, StudType.TopSupportHeaderStud, jUpdater.Frame);
                        var kingsManager = jOpening.GetMostLeftKingManagerWhenKingsMightNotExist(doc, frame, frameHost);

                        kingOffset = FrameOpening.GetKingPassTrough(kingsManager, doc, FramingExtensions4D.Frame.FrameSide.Left, GLOBAL_SETTINGS.StandartHeaderStudType, jUpdater.Frame);
                        kingOffsetToTopSupportHeader = FrameOpening.GetKingPassTrough(kingsManager, doc, FramingExtensions4D.Frame.FrameSide.Left, StudType.TopSupportHeaderStud, jUpdater.Frame);

                        // King offsets are stored on the Left sentinel, where GetAdditionalOffset
                        // reads them back.
                        seg.Left.AddTag("KING_OFFSET_FROM_TRIMMER_OR_OPENING_SIDE", kingOffset);
                        seg.Left.AddTag("KING_OFFSET_FROM_TRIMMER_OR_OPENING_SIDE_FOR_TOP_SUPPORT_HEADER", kingOffsetToTopSupportHeader);

                        result.Add(seg);
                    }

                    //gap for header
                    if (common != null)
                    {
                        // Each side slot is keyed by its opening UID and Common by -CommonCENTER-.
                        // GapWidth uses the start points of the two edges along LeftToRight.
                        CommonVerticalSegmentsBetweenJoinedOpenings seg = new CommonVerticalSegmentsBetweenJoinedOpenings
                        {
                            Left = new ItemAndSerializedCurve<string>(pairedOpening.Item1.OpeningInfo.OpeningUID, new SerializableCurve(left)),
                            Common = new ItemAndSerializedCurve<string>("-CommonCENTER-", new SerializableCurve(common)),
                            Right = new ItemAndSerializedCurve<string>(pairedOpening.Item2.OpeningInfo.OpeningUID, new SerializableCurve(right)),
                            GapWidth = PointUtils.GetDistance(CurveUtils.GetEndPoint(left, 0), CurveUtils.GetEndPoint(right, 0), frameVectors.LeftToRight, 0)
                        };

                        //на левой и правой сторонах страницы откосы, с л и перемычка не одна, а две - надо разговаривать с перемычкой
                        seg.LeftAndRightOpeningsAreSlopedAndNotOneHeaderJoinHeadersInCenter = pairedOpening.Item1.OpeningInfo.OpeningTopIsSloped(frameVectors) && pairedOpening.Item2.OpeningInfo.OpeningTopIsSloped(frameVectors);

                        if (seg.LeftAndRightOpeningsAreSlopedAndNotOneHeaderJoinHeadersInCenter)
                        {
                            if (!OpeningOpeningJoinController.CanPassThroughTop(jUpdater.GetConfig(pairedOpening.Item1, pairedOpening.Item2, jOpening, false).Trimmer, StudType.HeaderStud))
                            {
                                seg.LeftAndRightOpeningsAreSlopedAndNotOneHeaderJoinHeadersInCenter = false;
                            }
                        }

                        result.Add(seg);
                    }

                    if (i == pairedOpenings.Count - 1)
                    {
                        // Right boundary mirrors the left one. The last pair's second opening
                        // supplies Left with its right edge, and the king offsets are tagged on
                        // the Right sentinel.
                        CommonVerticalSegmentsBetweenJoinedOpenings seg = new CommonVerticalSegmentsBetweenJoinedOpenings
                        {
                            Left = new ItemAndSerializedCurve<string>(pairedOpening.Item2.OpeningInfo.OpeningUID, new SerializableCurve(pairedOpening.Item2.OpeningInfo.GetRightCurveWithOpeningOffset(frameVectors, pairedOpening.Item2, true, true))),
                            Common = new ItemAndSerializedCurve<string>("-RIGHT_SIDE_OF_JOINED_OPENING-", null),
                            Right = new ItemAndSerializedCurve<string>("-RIGHT_SIDE_OF_JOINED_OPENING-", null),
                            GapWidth = 0
                        };

                        double kingOffset = jOpening.GetMostRightOpening().GetKingPassTrough(doc, FramingExtensions4D.Frame.FrameSide.Right, GLOBAL_SETTINGS.StandartHeaderStudType, jUpdater.Frame);
                        double kingOffsetToTopSupportHeader = jOpening.GetMostRightOpening().GetKingPassTrough(doc, FramingExtensions4D.Frame.FrameSide.Right, StudType.TopSupportHeaderStud, jUpdater.Frame);

                        var kingsManager = jOpening.GetMostRightKingManagerWhenKingsMightNotExist(doc, frame, frameHost);

                        kingOffset = FrameOpening.GetKingPassTrough(kingsManager, doc, FramingExtensions4D.Frame.FrameSide.Right, GLOBAL_SETTINGS.StandartHeaderStudType, jUpdater.Frame);
                        kingOffsetToTopSupportHeader = FrameOpening.GetKingPassTrough(kingsManager, doc, FramingExtensions4D.Frame.FrameSide.Right, StudType.TopSupportHeaderStud, jUpdater.Frame);

                        seg.Right.AddTag("KING_OFFSET_FROM_TRIMMER_OR_OPENING_SIDE", kingOffset);
                        seg.Right.AddTag("KING_OFFSET_FROM_TRIMMER_OR_OPENING_SIDE_FOR_TOP_SUPPORT_HEADER", kingOffsetToTopSupportHeader);

                        result.Add(seg);
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Both edges are taken without side offsets. Returns true when the signed distance from
        /// the first opening's right-edge start to the second opening's left-edge start, along
        /// LeftToRight, is zero or less. Example: touching edges give 0 and count as a zero gap.
        /// </summary>
        private static bool IsZeroGap(Tuple<FrameOpening, FrameOpening> pairedOpening, FrameVectors frameVectors, out Line left, out Line right)
        {
            right = pairedOpening.Item1.OpeningInfo.GetRightCurveWithOpeningOffset(frameVectors, pairedOpening.Item1, false, true);
            left = pairedOpening.Item2.OpeningInfo.GetLeftCurveWithOpeningOffset(frameVectors, pairedOpening.Item2, false, true);
            bool less = PointUtils.GetDistanceInVerctorWithSign(CurveUtils.GetEndPoint(right, 0), CurveUtils.GetEndPoint(left, 0), frameVectors.LeftToRight).IsLessOrEqual(0);
            return less;
        }

        /// <summary>
        /// Sorts OpeningsInJoin along the negated LeftToRight vector and writes the sorted list
        /// back onto jOpening, so later callers see the new order. Each opening is then paired with
        /// its successor, giving n-1 pairs for n openings.
        /// </summary>
        private static List<Tuple<FrameOpening, FrameOpening>> PairOpenings(JoinedFrameOpening jOpening, FrameVectors frameVectors)
        {
            List<Tuple<FrameOpening, FrameOpening>> result = new List<Tuple<FrameOpening, FrameOpening>>();
            jOpening.OpeningsInJoin = FrameOpeningUtils.SortFrameOpenings(jOpening.OpeningsInJoin, frameVectors.LeftToRight.Negate());

            for (int i = 1; i < jOpening.OpeningsInJoin.Count; i++)
            {
                result.Add(new Tuple<FrameOpening, FrameOpening>(jOpening.OpeningsInJoin[i - 1], jOpening.OpeningsInJoin[i]));
            }

            return result;
        }
        #endregion Public Methods
    }
}
