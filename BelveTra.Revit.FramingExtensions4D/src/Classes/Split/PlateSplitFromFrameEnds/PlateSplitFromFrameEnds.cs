/*
 * Turns frame-end split settings into SegmentSplitInfo records that split top and bottom plates at
 * a chosen stud. ApplyFrameEndsSplitSettings checks the global switch and orders the frame
 * verticals inward from each end that has active splits. It then collects records from both plates
 * of that end. Each item in split mode names a one-based stud, and a record is made only when that
 * stud lies within half the frame width of the end. Plate numbers also account for block items
 * that join several plates.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Utilities.Comparers;

using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds
{
    public class PlateSplitFromFrameEnds
    {
        private readonly WallFramingManager _frameManager;
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        /// <summary>
        /// Created in ApplyFrameEndsSplitSettings before any distance check reads it; the width is
        /// computed once, on first use.
        /// </summary>
        private Lazy<double> _frameWidth;

        public PlateSplitFromFrameEnds (WallFramingManager frameManager)
        {
            _frameManager = frameManager;
            _frame = _frameManager.Frame;
            _doc = _frameManager.FrameHost.Document;
        }

        internal List<SegmentSplitInfo> ApplyFrameEndsSplitSettings ()
        {
            var splits = new List<SegmentSplitInfo>();

            try
            {
                // Nothing is produced when frame end splits are off for this configuration type.
                if (GLOBAL_SETTINGS.IsFrameEndSplitsEnabled(_frame.GetConfigurationType(), _doc))
                {
                    _frameWidth = new Lazy<double>(() => TotalFrameUtils.GetFrameWidth(_doc, _frameManager.Frame.SideSegments, _frameManager.FrameHostProfile, _frameManager.Frame));
                    var verticals = _frameManager.Frame.GetFrameVerticalsForSplitPurposes(_doc);
                    var leftFrameEnd = _frameManager.Frame.GetLeftEndFrameSegment();
                    var rightFrameEnd = _frameManager.Frame.GetRightEndFrameSegment();

                    // Each end is handled only if one of its two plates has an active split; cover
                    // and pad aren't split here.
                    if (leftFrameEnd.ConnectionConfig.PlatesSplitInfo.TopPlate.HasActiveSplits() || leftFrameEnd.ConnectionConfig.PlatesSplitInfo.BottomPlate.HasActiveSplits())
                    {
                        var orderedVerticalsForLeftFrameEnd = OrderVerticals(verticals, leftFrameEnd.ProfileCurve.GetStartPoint(), _frameManager.DatumPlane.LeftToRight);
                        splits.AddRange(GetFrameEndSplits(leftFrameEnd, orderedVerticalsForLeftFrameEnd));
                    }

                    if (rightFrameEnd.ConnectionConfig.PlatesSplitInfo.TopPlate.HasActiveSplits() || rightFrameEnd.ConnectionConfig.PlatesSplitInfo.BottomPlate.HasActiveSplits())
                    {
                        // The reversed direction makes stud positions count from the right end
                        // inward.
                        var orderedVerticalsForRightFrameEnd = OrderVerticals(verticals, rightFrameEnd.ProfileCurve.GetStartPoint(), _frameManager.DatumPlane.LeftToRight.Negate());
                        splits.AddRange(GetFrameEndSplits(rightFrameEnd, orderedVerticalsForRightFrameEnd));
                    }
                }
            }
            catch { }

            return splits;
        }

        private List<SegmentSplitInfo> GetFrameEndSplits(EndFrameSegment frameEnd, List<LineBeamAndSegmentUID> map)
        {
            var splits = new List<SegmentSplitInfo>();

            try
            {
                // Top plate first, then bottom; the flag selects the block definition for
                // joined-plate counts and the split-top or split-bottom setting.
                splits.AddRange(GetFrameEndSplits(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.TopPlate, false, map));
                splits.AddRange(GetFrameEndSplits(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.BottomPlate, true, map));
            }
            catch { }

            return splits;
        }

        private List<SegmentSplitInfo> GetFrameEndSplits(EndFrameSegment frameEnd, PlateSplitShortenSettings plateSettings, bool isBottomPlate, List<LineBeamAndSegmentUID> map)
        {
            var splits = new List<SegmentSplitInfo>();

            try
            {
                // index steps through block items, one per PlateSplitData entry, while plateNumber
                // steps through plates and can run ahead when items join plates.
                int index = 0;
                int plateNumber = 0;

                foreach (var plateSplitInfo in plateSettings.PlateSplitData)
                {
                    var firstPlateNumber = plateNumber;
                    // A block item that joins several plates covers that many plate numbers;
                    // items that are missing or fail to resolve count as a single plate.
                    var joinedPlateCount = GetJoinedPlateCount(index, isBottomPlate);

                    if (plateSplitInfo.HasSplitAndValidStudNumber())
                    {
                        // Example: SplitAtStudPossition 2 reads map[1] and needs at least two
                        // ordered verticals, otherwise the item is skipped.
                        if (map.Count() > plateSplitInfo.SplitAtStudPossition - 1)
                        {                            
                            var lineOfStudSplitting = map[plateSplitInfo.SplitAtStudPossition - 1].SegmentLine;
                            var studSplittingUid = map[plateSplitInfo.SplitAtStudPossition - 1].SegmentBeam.UniqueId;

                            if (IsValidSplitAtStudDistance(frameEnd, lineOfStudSplitting, _frameWidth.Value, _frameManager.DatumPlane.LeftToRight))
                            {
                                var splitIsFromLeftFrameEnd = frameEnd.Side == FrameSide.Left;
                                var split = CreateSplitFromFrameEndSplitSettings(lineOfStudSplitting, studSplittingUid, plateSplitInfo, splitIsFromLeftFrameEnd, isBottomPlate, plateNumber);                                
                                splits.Add(split);

                                try
                                {
                                    // A block item that joins several plates gets one split per
                                    // plate. Example: a count of 3 adds two more splits, giving
                                    // plate numbers n, n+1 and n+2, all at the same stud.
                                    for (int i = 0; i < joinedPlateCount - 1; i++)
                                    {
                                        plateNumber++;
                                        splits.Add(CreateSplitFromFrameEndSplitSettings(lineOfStudSplitting, studSplittingUid, plateSplitInfo, splitIsFromLeftFrameEnd, isBottomPlate, plateNumber));
                                    }
                                }
                                catch { }
                            }
                        }
                    }

                    // This advances past all of the item's plates even when no split was made, so
                    // numbering stays aligned with the block items.
                    plateNumber = Math.Max(plateNumber, firstPlateNumber + joinedPlateCount - 1);
                    // Example: starting at plate 0 with a count of 3 and no split, the Max gives 2
                    // and the increment below gives 3, the next item's first number.
                    index++;
                    plateNumber++;
                }
            }
            catch { }

            return splits;
        }

        /// <summary>
        /// Reads the join count of block item index from the default frame info; any failure, such
        /// as an index past the last item, gives 1.
        /// </summary>
        private int GetJoinedPlateCount(int index, bool isBottomPlate)
        {
            try
            {
                if (isBottomPlate)
                    return _frameManager.Frame.DefaultFrameInfo.BottomPlateSettings.Block.Definition.Items[index].JoinItemDefinition.Count;

                return _frameManager.Frame.DefaultFrameInfo.TopPlateSettings.Block.Definition.Items[index].JoinItemDefinition.Count;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// True when the stud line's midpoint lies closer than half the frame width to the end's
        /// start point, measured with the given direction. Example: width 4 accepts 1.9 and rejects
        /// 2.0. Called for left and right ends alike.
        /// </summary>
        public static bool IsValidSplitAtStudDistance(EndFrameSegment leftEnd, Line studSplittingLine, double frameWidth, XYZ leftToRight)
        {
            var startToMiddleDistance = leftEnd.ProfileCurve.GetStartPoint().GetDistance(studSplittingLine.GetMiddlePointOfCurve(), leftToRight);

            return startToMiddleDistance < (frameWidth / 2);
        }

        /// <summary>
        /// Builds one split record: the plane is normal to left-to-right and passes through the
        /// stud line's start point, and the settings add stud id, plate number, top or bottom flag,
        /// end side and the serialized item. A null line returns an empty record.
        /// </summary>
        private SegmentSplitInfo CreateSplitFromFrameEndSplitSettings(Line studSplittingLine, string studSplittingUid, FrameJoinSplitData frameEndSplitData, bool splitIsFromLeftFrameEnd, bool splitBottom, int plateNumber)
        {
            var result = new SegmentSplitInfo();

            if (studSplittingLine != null)
            {
                result.SplitPlateType = SplitPlateTypes.OneWithNumber;
                result.SplitReason = SplitReasons.TopBottomPlateSplit;
                result.SplitPlane = new FrameDatumPlane(_frameManager.FrameHost, PlaneUtils.NewPlane(_frameManager.DatumPlane.LeftToRight, CurveUtils.GetEndPoint(studSplittingLine, 0)));
                result.Settings.Add(SettingsConstants.SplitingStudUID, studSplittingUid);
                result.Settings.Add(SettingsConstants.PlateNumber, plateNumber);
                result.Settings.Add(splitBottom ? SettingsConstants.SplitBottom : SettingsConstants.SplitTop, true);
                result.Settings.Add(SettingsConstants.SplitIsFromLeftWallEnd, splitIsFromLeftFrameEnd);
                result.SetSerializedSetting(SettingsConstants.SplitFromFrameEndSettings, frameEndSplitData);                
            }

            return result;
        }

        /// <summary>
        /// Keys each vertical by GetDistanceInVerctorWithSign from startPoint to its line midpoint
        /// along vector, groups equal keys with DoubleEqualityComparer, sorts ascending and keeps
        /// the first vertical per group. Example: distances 0.5, 0.5 and 1.2 give two entries, so
        /// position 2 is the vertical at 1.2.
        /// </summary>
        public static List<LineBeamAndSegmentUID> OrderVerticals(List<LineBeamAndSegmentUID> frameVerticals, XYZ startPoint, XYZ vector)
        {
            var verticalsMap = frameVerticals.GroupBy(vertical => startPoint.GetDistanceInVerctorWithSign(vertical.SegmentLine.GetMiddlePointOfCurve(), vector), new DoubleEqualityComparer())
                                               .OrderBy(x => x.Key)
                                               .Select(group => group.FirstOrDefault())
                                               .ToList();
            return verticalsMap;
        }
    }
}
