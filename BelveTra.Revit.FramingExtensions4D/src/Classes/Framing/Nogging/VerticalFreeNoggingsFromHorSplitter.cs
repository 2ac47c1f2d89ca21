/*
 * Gathers the stud lines that must be split so free vertical noggings can sit between the pieces,
 * and traces split stud beams back to the vertical segments they came from. GetSplitedStudsLines
 * reads two sources in turn. The first is horizontal additional elements flagged
 * SplitCrossedStuds, whose beams are intersected with studs on the frame plane. The second is the
 * frame's explicit stud splits, which also add virtual perpendicular lines to the caller's
 * profile, and splits whose segment no longer resolves are removed. The entries are then
 * de-duplicated per segment UID. The static helpers find a split beam's segment in the frame's
 * Noggings2 list and follow its serialized original-segment UID and beam index back to the
 * vertical segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.FrameElements;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging
{
    public class VerticalFreeNoggingsFromHorSplitter
    {
        private readonly FramingHost _frameHost;
        private readonly TotalFrame _frame;
        private readonly Plane _framePlane;

        public VerticalFreeNoggingsFromHorSplitter(FramingHost frameHost, TotalFrame frame, Plane framePlane)
        {
            _framePlane = framePlane;
            _frameHost = frameHost;
            _frame = frame;
        }

        /// <summary>
        /// True if any horizontal additional element splits crossed studs or the frame has at least
        /// one stud split. A missing manager or split list counts as false, through the
        /// null-conditional chain compared with true.
        /// </summary>
        public static bool HasSplitingHorizontals(TotalFrame frame)
        {
            return frame?.AdditionalElementsManager?.GetAllHorizontal().Any(x=>x.SplitCrossedStuds) == true ||
                   frame?.SplitsOfFrame?.StudSplits?.Splits?.Any() == true;
        }

        /// <summary>
        /// Method returns Stud beams intersected with horizontals
        /// </summary>
        public List<ElementToSplitInfo> GetSplitedStudsLines(ref CalculatedOuterProfile calculatedProfileForSplitingStuds)
        {
            List<ElementToSplitInfo> res=new List<ElementToSplitInfo>();


            try
            {
                // Horizontals are grouped by GroupUid and only the main element of each group is
                // kept, so a group of several horizontals is processed once.
                List<AdditionalElementCreateData> horizontalElementsItems =
                    _frame?.AdditionalElementsManager?.GetAllHorizontal()
                        .Where(x=>x.SplitCrossedStuds)
                        .GroupBy(x => x.GroupUid)
                        .Select(AdditionalHorizontalGroupUpdater.GetMainHorizontalGroupElement).ToList();
                if (horizontalElementsItems?.Count > 0)
                {
                    // Beams of the stud types from GetVerticalAdditionalStudsFroSplit are fetched
                    // once, before the loop, and every horizontal beam is tested against this same
                    // list.
                    List<FamilyInstance> allBeams = _frame.GetBeams(_frameHost.Document, GetVerticalAdditionalStudsFroSplit(), FrameBeamsOptions.GetVerticalStudsSplitLinesOptions());

                    foreach (AdditionalElementCreateData horizontalElementsItem in horizontalElementsItems)
                    {
                        if (horizontalElementsItem.CreatedSegment != null)
                        {
                            foreach (FamilyInstance element in horizontalElementsItem.GetAllBeams(_frameHost.Document, true))
                            {
                                if (element != null)
                                {
                                    Line insertLine = element.GetLocationCurveLine();
                                    List<ElementToSplitInfo>  studSegment = StudUtils.GetIntersectingStudSegments(insertLine, _frame, _frameHost, _framePlane);

                                    res.AddRange(studSegment);

                                    // Intersection is tested on the frame plane, so studs and the
                                    // horizontal count as crossing when their projections meet.
                                    List<FamilyInstance> intersectedWithSplitter = allBeams.FindAll(x => x.GetLocationCurveCurve().IsCurvesIntersectingInAnyWayOnPlane(insertLine, _framePlane));

                                    foreach (FamilyInstance familyInstance in intersectedWithSplitter)
                                    {
                                        // Beams that belong to no segment in the frame are
                                        // skipped. For found ones, the stud type from the lookup
                                        // is recorded with a gap of zero.
                                        VerticalFrameSegment itemSegment = _frame.FindAnySegmentByBeamUid(familyInstance.UniqueId, out StudType studType);
                                        if (itemSegment != null)
                                        {
                                            ItemInJoinVm segmentsCustomJoin = GetSegmentsCustomJoinItemMappedToBeam(itemSegment, familyInstance);
                                            res.Add(new ElementToSplitInfo(familyInstance.GetLocationCurveLine(), itemSegment.UID, familyInstance, 0, studType, segmentsCustomJoin));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Like HasSplitingHorizontals, a missing split list counts as having no splits. A
                // split whose lookup throws is skipped, and the others are still added and
                // de-duplicated below.
                if (_frame?.SplitsOfFrame?.StudSplits?.Splits?.Any() == true)
                {
                    StudSplitter commonStudSplitter = new StudSplitter(_frame, _frameHost.Document);

                    // Walks the list backwards because splits may be removed with RemoveAt inside
                    // the loop; removing at the current index leaves the indices of the entries
                    // not yet visited unchanged.
                    for (int index = _frame.SplitsOfFrame.StudSplits.Splits.Count - 1; index >= 0; index--)
                    {
                        try
                        {
                        StudSplitInstance studSplit = _frame.SplitsOfFrame.StudSplits.Splits[index];

                        // When the split no longer resolves to a segment, it is removed from the
                        // frame's split list at the else below. This changes the frame's stored
                        // data, not only the result.
                        VerticalFrameSegment twoCrippleFramesForNogging = studSplit.GetSegmentToSplit(_frame, _frameHost.Document);
                        if (twoCrippleFramesForNogging != null)
                        {
                            FamilyInstance beam = twoCrippleFramesForNogging.GetAllBeams(_frameHost.Document).FirstOrDefault();
                            if (beam != null)
                            {
                                ItemInJoinVm joinVm = GetSegmentsCustomJoinItemMappedToBeam(twoCrippleFramesForNogging, beam);

                                // When this is true, the entry for the stud is added only after
                                // the virtual lines are generated and the segment is fetched again
                                // below.
                                bool byCombinationOfSlopSegments = studSplit.NeedsToRecalculateOffsetWhenCreating();
                                double nogingSplitGap = studSplit.SplitSettings.Gap;
                                // The gap written to each entry is the frame's SplitStudGap from
                                // its tool settings. This replaces the value just read from the
                                // split's own settings.
                                nogingSplitGap = _frame.CommonWallFrameInfo.ToolsSettings.SplitStudGap;

                                if (!byCombinationOfSlopSegments)
                                {
                                    ElementToSplitInfo info1 =
                                        new ElementToSplitInfo(beam.GetLocationCurveLine(),
                                            StudSplitter.GetStudSegmentUid(twoCrippleFramesForNogging), beam,
                                            nogingSplitGap,
                                            StudType.INVALID, joinVm);

                                    res.Add(info1);
                                }

                                // Appends to the profile the caller passed by ref, so that profile
                                // must be non-null; if it is null, this split throws and is
                                // skipped by the catch.
                                calculatedProfileForSplitingStuds.VerticalAndOpenings.AddRange(commonStudSplitter
                                    .GenerateVirtualPerpendicularLinesToSplitStud(twoCrippleFramesForNogging,
                                        studSplit.SplitSettings, _framePlane, studSplit));


                                if (byCombinationOfSlopSegments)
                                {

                                    // The segment is fetched a second time after the virtual lines
                                    // are generated. If it no longer resolves, the split is
                                    // removed from the frame; if it resolves but has no beam, no
                                    // entry is added and the split is kept.
                                    twoCrippleFramesForNogging = studSplit.GetSegmentToSplit(_frame, _frameHost.Document);


                                    if (twoCrippleFramesForNogging != null)
                                    {


                                        beam = twoCrippleFramesForNogging.GetAllBeams(_frameHost.Document)
                                            .FirstOrDefault();

                                        if (beam != null)
                                        {
                                            ElementToSplitInfo info1 =
                                                new ElementToSplitInfo(beam.GetLocationCurveLine(),
                                                    StudSplitter.GetStudSegmentUid(twoCrippleFramesForNogging),
                                                    beam, nogingSplitGap, StudType.INVALID, joinVm);

                                            res.Add(info1);
                                        }
                                    }
                                    else
                                    {

                                        _frame.SplitsOfFrame.StudSplits.Splits.RemoveAt(index);
                                    }
                                }

                            }
                            else
                            {
                                _frame.SplitsOfFrame.StudSplits.Splits.RemoveAt(index);
                            }
                        }
                        }
                        catch
                        {
                        }
                    }
                }

                IEnumerable<bool> hasDouble = res.GroupBy(x => x.SegmentUID).Select(x => x.Count() > 1);
                if (hasDouble.Any())
                {
                    List<ElementToSplitInfo> resHasDoubleCorrected = new List<ElementToSplitInfo>();

                    // Entries sharing a SegmentUID can come from both sources. For example, a stud
                    // crossed by a horizontal and also split explicitly has two entries.
                    IEnumerable<IGrouping<string, ElementToSplitInfo>> groups = res.GroupBy(x => x.SegmentUID);

                    foreach (IGrouping<string, ElementToSplitInfo> groupedItem in groups)
                    {
                        if (groupedItem.Count() == 1)
                        {
                            resHasDoubleCorrected.AddRange(groupedItem);
                        }
                        else
                        {
                            // Within a shared UID, entries are de-duplicated by SegmentLine using
                            // LineComparer. Two entries with the same line collapse to one, while
                            // entries with different lines are all kept.
                            resHasDoubleCorrected.AddRange(groupedItem.DistinctByExt(x=>x.SegmentLine,new LineComparer()));
                        }
                    }

                    return resHasDoubleCorrected;
                }
                else
                {
                    res = res.DistinctByExt(x => x.SegmentUID).ToList();
                }
            }
            catch (Exception e)
            {
            }

            return res;

        }

        /// <summary>
        /// Finds the custom connection by the intersected beam's UniqueId, binds the beams of the
        /// segment's profile curve to that connection's join items, and returns the item bound to
        /// this beam by element Id. The result is null when there is no connection or no matching
        /// beam, or when any step throws.
        /// </summary>
        private ItemInJoinVm GetSegmentsCustomJoinItemMappedToBeam(VerticalFrameSegment verticalSegment, FamilyInstance otherIntersected)
        {
            ItemInJoinVm res = null;

            try
            {
                CustomConnectionBase customConnectionBySegmentUid = CustomJoins.CustomJoinsConfigurationFinder.GetCustomConnectionBySegmentUid(_frame, otherIntersected.UniqueId);

                if (customConnectionBySegmentUid != null)
                {
                    List<Tuple<FamilyInstance, Tuple<FramingBeam, ItemInJoinVm>>> mapping = CustomJoins.CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(verticalSegment?.ProfileCurve.GetAllFramingBeams(), customConnectionBySegmentUid, _frameHost.Document);
                    Tuple<FamilyInstance, Tuple<FramingBeam, ItemInJoinVm>> t = mapping.Find(x => x.Item1?.Id == otherIntersected.Id);

                    if (t != null)
                    {
                        res = t.Item2.Item2;
                    }
                }
            }
            catch (Exception e)
            {
            }

            return res;
        }

        /// <summary>
        /// A new list is built on each call, so callers may change it without affecting other
        /// callers.
        /// </summary>
        public static List<StudType> GetVerticalAdditionalStudsFroSplit()
        {
            return new List<StudType>
            {
                StudType.TopCrippleStud
                , StudType.BottomCripleStud
                , StudType.KingStud
                , StudType.TrimmerStud
                , StudType.TopTrimmerStud
                , StudType.BottomTrimmerStud
                , StudType.WallEndStud
                , StudType.VerAdditionalElementStud,
                StudType.RidgeStud,

            };
        }


        /// <summary>
        /// Returns null, with beamIndex empty, when the segment is null or lacks the serialized
        /// original-segment UID. The beam index defaults to "0" when its setting is missing or
        /// blank, and is passed with the UID to FindVerticalSegmentBySegmentUid.
        /// </summary>
        public static VerticalFrameSegment GetVerticalOriginalSegmentFromSplitedStudSegemt(TotalFrame frame, Document doc, HorizontalFrameSegment splitedStudSegment, out string beamIndex, List<VerticalFrameSegment> allVerticalRealBeamLines = null )
        {
            beamIndex = string.Empty;
            VerticalFrameSegment originalStudSegment = null;

            if (splitedStudSegment != null)
            {
                if (splitedStudSegment.GetSerializedSetting("SplitedStudOriginalUnsplitedSegmentUID", out string udis))
                {


                    splitedStudSegment.GetSerializedSetting("SplitedStudOriginalUnsplitedSegmentBeamNumberInSegment", out beamIndex);
                    if (string.IsNullOrWhiteSpace(beamIndex))
                    {
                        beamIndex = "0";
                    }
                    originalStudSegment = SearchInFrameUtils.FindVerticalSegmentBySegmentUid(frame, doc, udis, true, true, beamIndex,allVerticalRealBeamLines);
                }
            }

            return originalStudSegment;
        }

        /// <summary>
        /// Overload that discards the beam index and searches without a prepared list of vertical
        /// beam lines.
        /// </summary>
        public static VerticalFrameSegment GetVerticalOriginalSegmentFromSplitedStudInstaceUid(TotalFrame frame, Document doc, string splitedStudBeamUid)
        {
            return GetVerticalOriginalSegmentFromSplitedStudInstaceUid(frame, doc, splitedStudBeamUid, out _);
        }
        /// <summary>
        /// Resolves in two steps. First it finds the split segment whose beams include the given
        /// beam UID, then it follows that segment's serialized settings to the original stud. It
        /// returns null at either failed step.
        /// </summary>
        public static VerticalFrameSegment GetVerticalOriginalSegmentFromSplitedStudInstaceUid(TotalFrame frame, Document doc, string splitedStudBeamUid, out string beamIndex, List<VerticalFrameSegment> allVerticalRealBeamLines=null)
        {
            beamIndex = string.Empty;
            VerticalFrameSegment originalStudSegment = null;

            HorizontalFrameSegment splitedStudSegment = GetSplitedBeamSegmentBySplitedBeamSplitUid(frame, splitedStudBeamUid);

            if (splitedStudSegment != null)
            {
                 originalStudSegment = GetVerticalOriginalSegmentFromSplitedStudSegemt(frame, doc, splitedStudSegment, out beamIndex, allVerticalRealBeamLines);
            }

            return originalStudSegment;
        }

        public static HorizontalFrameSegment GetSplitedBeamSegmentBySplitedBeamSplitUid(TotalFrame frame, string splitedStudBeamUid)
        {
            // Returns null when the frame, its VerticalFreeNoggingManager or Noggings2 is null.
            // Otherwise it returns the first segment whose beam manager holds the UID, or null if
            // none does.
            if (frame?.VerticalFreeNoggingManager?.Noggings2 != null)
            {
                HorizontalFrameSegment splitedStudSegment =
                    frame.VerticalFreeNoggingManager?.Noggings2?.Find(x=>x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(splitedStudBeamUid));

                return splitedStudSegment;
            }

            return null;
        }
    }

}
