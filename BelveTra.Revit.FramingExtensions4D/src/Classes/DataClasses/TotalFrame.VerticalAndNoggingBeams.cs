/*
 * Collects the Revit family instances that make up the parts of a frame and picks out extreme
 * beams among them. Most getters walk one part of the frame state (additional vertical studs and
 * blocks, side segments, top plate and cover, nogging managers, bracing managers, openings). They
 * call GetAllBeams with the document on each segment and append the results to a fresh list.
 * Errors are swallowed by empty catch blocks, so callers get whatever was gathered before the
 * failure, often an empty list or null. The top and bottom finders rank plate beam end points
 * along a host direction rather than by raw Z, while the nogging helpers rank by start point Z and
 * then return every segment sharing the winner's left and right UIDs.
 */
using Autodesk.Revit.DB;
using System.Linq;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using System;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;


namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Класс описывает балки рамы, которые нужно создать
    /// </summary>
    public partial class TotalFrame
    {
        #region Vertical
        /// <summary>
        /// Reads the vertical additional elements of the frame argument, not of this instance, and
        /// gathers beams only from items whose created segment has a profile curve. An exception
        /// inside the loop ends it and keeps the beams found so far. With includeVerticalBlocks
        /// set, the block beams are fetched at once and appended through Concat, so the result is a
        /// deferred sequence over two lists; without it the list itself is returned.
        /// </summary>
        public IEnumerable<FamilyInstance> GetAdditionalVerticalBeams(Document doc,  TotalFrame frame, bool includeVerticalBlocks = true)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();
            try
            {
                if (frame.AdditionalElementsManager?.Vertical != null)
                {
                    foreach (AdditionalVerticalCreateData item in frame.AdditionalElementsManager.Vertical)
                    {
                        if (!(item.CreatedSegment?.ProfileCurve is null))
                        {
                            beams.AddRange(item.CreatedSegment.GetAllBeams(doc));
                        }
                    }
                }
            }
            catch
            {
            }
            if (includeVerticalBlocks)
            {
                return beams.Concat(GetAdditionalVerticalBlockBeams(doc, frame));
            }
            else
                return beams;
        }
        /// <summary>
        /// Both the null checks and the exception handling fall back to a new empty list, so this
        /// method does not return null.
        /// </summary>
        public IEnumerable<FamilyInstance> GetAdditionalVerticalBlockBeams(Document doc,  TotalFrame frame)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();
            try
            {

                // If the blocks manager is null, the member access throws and the catch keeps the
                // initial empty list; a null result from GetAllBeams is also replaced by that list
                // through the ?? operator.
                beams = frame.AdditionalElementsManager
                    ?.AdditionalVerticalBlocksManager.GetAllBeams(doc) ?? beams;
            }
            catch
            {
            }
            // When the elements manager is null, the null-conditional call yields null and the
            // empty list is kept.
            return beams;
        }
        /// <summary>
        /// Groups this frame's vertical additional elements by GroupUid and builds one
        /// AdditionlStudGroup per group, passing the member with the smallest NumberInGroup as the
        /// first segment together with the whole group. For example, members numbered 2, 0 and 1
        /// under one GroupUid give a group whose first segment is the one numbered 0; on equal
        /// numbers FirstOrDefault takes the earliest in source order. Items with a null GroupUid
        /// fall into one shared group, since GroupBy accepts null keys.
        /// </summary>
        public List<AdditionlStudGroup> GetAditionalStudGroups()
        {
            List<AdditionlStudGroup> groups = new List<AdditionlStudGroup>();
            AdditionalVerticalCreateData firstSegment;
            try
            {
                if (AdditionalElementsManager?.Vertical != null)
                {
                    foreach (IGrouping<string, AdditionalVerticalCreateData> group in AdditionalElementsManager.Vertical.GroupBy(x => x.GroupUid))
                    {
                        // Reset per group so a failure in the inner try passes null rather than
                        // the previous group's first segment.
                        firstSegment = null;
                        try
                        {
                            int minNumber = group.Min(x => x.NumberInGroup);
                            firstSegment = group.FirstOrDefault(x => x.NumberInGroup == minNumber);
                        }
                        catch 
                        {
                        }
                        // The group is added even when its first segment could not be found, in
                        // which case null is passed.
                        groups.Add(new AdditionlStudGroup(firstSegment, group));
                    }
                }
            }
            catch 
            {
            }
            return groups;
        }
        /// <summary>
        /// Same grouping as GetAditionalStudGroups but over VerticalSupportStuds, producing
        /// SupportStudGroup objects whose first segment is again the member with the lowest
        /// NumberInGroup.
        /// </summary>
        public List<SupportStudGroup> GetAditionalSupportStudGroups()
        {
            List<SupportStudGroup> groups = new List<SupportStudGroup>();
            AdditionalVerticalAdditionalStudCreateData firstSegment;
            try
            {
                if (AdditionalElementsManager?.VerticalSupportStuds != null)
                {
                    foreach (IGrouping<string, AdditionalVerticalAdditionalStudCreateData> group in AdditionalElementsManager.VerticalSupportStuds.GroupBy(x => x.GroupUid))
                    {
                        // Cleared per group so a failed lookup passes null instead of the earlier
                        // group's value.
                        firstSegment = null;
                        try
                        {
                            int minNumber = group.Min(x => x.NumberInGroup);
                            firstSegment = group.FirstOrDefault(x => x.NumberInGroup == minNumber);
                        }
                        catch
                        {
                        }
                        groups.Add(new SupportStudGroup(firstSegment, group));
                    }
                }
            }
            catch
            {
            }
            return groups;
        }
        /// <summary>
        /// Works like GetAdditionalVerticalBeams without blocks, but over the support studs of the
        /// passed frame. Items without a created segment or whose segment has no profile curve are
        /// skipped, and an exception keeps what was collected up to that point.
        /// </summary>
        public List<FamilyInstance> GetAdditionalVerticalSupportBeams(Document doc,  TotalFrame totalWallFrame)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();
            try
            {
                if (totalWallFrame.AdditionalElementsManager != null)
                {
                    if (totalWallFrame.AdditionalElementsManager.VerticalSupportStuds != null)
                    {
                        foreach (AdditionalVerticalAdditionalStudCreateData item in totalWallFrame.AdditionalElementsManager.VerticalSupportStuds)
                        {
                            if (!(item.CreatedSegment?.ProfileCurve is null))
                            {
                                beams.AddRange(item.CreatedSegment.GetAllBeams(doc));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return beams;
        }
        #endregion


        #region SIDE
        /// <summary>
        /// Concatenates the beams of every side end-frame segment in list order; a null
        /// SideSegments gives an empty list, and a throwing segment stops the loop with the earlier
        /// beams kept.
        /// </summary>
        public List<FamilyInstance> GetAllSideSegmentsBeams(Document doc)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();
            try
            {
                if (!(SideSegments is null))
                {
                    foreach (EndFrameSegment item in this.SideSegments)
                    {
                        allBeams.AddRange(item.GetAllBeams(doc));
                    }
                }
            }
            catch
            {
            }
            return allBeams;
        }
        #endregion


        #region BOTTOM
        /// <summary>
        /// Returns lowest located main bottom beam according to FrameHostBottomToTop direction (like wall hosts)
        /// </summary>
        public FamilyInstance GetBottomProfileMostLowestZBeam(Document doc, out XYZ point, XYZ FrameHostBottomToTopDirection)
        {
            FamilyInstance beam = null;
            point = null;
            try
            {
                // Passes true to GetAllBottomPlateBeams; the method returns null with a null point
                // when the list is null or empty, when no end point qualifies, or when anything
                // throws.
                List<FamilyInstance> beams = GetAllBottomPlateBeams(doc, true);
                if (!(beams is null))
                {
                    beam = FindBeamWithLowestZ(beams, out point, FrameHostBottomToTopDirection);
                }
            }
            catch
            {
            }
            return beam;
        }

        #endregion


        #region TOP
        /// <summary>
        /// Ranks all top plate beams, cover beams included because includeCover is true, and
        /// returns the one whose end point lies farthest along the bottom-to-top direction, with
        /// that end point in topBiggestZPoint; both stay null when nothing is found or an error
        /// occurs.
        /// </summary>
        internal FamilyInstance GetTopProfileMostBiggestZBeam(Document doc, out XYZ topBiggestZPoint, XYZ FrameHostBottomToTopDirection)
        {
            FamilyInstance beam = null;
            topBiggestZPoint = null;
            try
            {
                List<FamilyInstance> beams = GetAllTopPlateBeams(doc, true);
                if (!(beams is null))
                {
                    beam = FindBeamWithBiggestZ(beams, out topBiggestZPoint, FrameHostBottomToTopDirection);
                }
            }
            catch
            {
            }
            return beam;
        }
        #endregion


        #region TOP_BOTTOM_PROFILE_BEAM_BIGGEST_LOWEST_Z
        /// <summary>
        /// Measures both end points of each beam's location curve by projecting them onto the line
        /// built from the origin and the host direction, then taking the distance from a reference
        /// point at the direction scaled by -1000. The largest distance wins, which for projections
        /// ahead of the reference point means the end point farthest along the direction. Example
        /// with direction (0,0,1): the reference is (0,0,-1000), and end points at Z 3 and 10 give
        /// distances 1003 and 1010, so the Z 10 end point and its beam are returned.
        /// </summary>
        private FamilyInstance FindBeamWithBiggestZ(
            List<FamilyInstance> allBeams, 
            out XYZ topBiggestZPoint, 
            XYZ FrameHostBottomToTopDirection)
        {
            FamilyInstance result = null;
            double biggest = double.MinValue;
            topBiggestZPoint = null;
            try
            {
                Line line = LineUtils.NewLineUnbound(XYZ.Zero, FrameHostBottomToTopDirection);
                XYZ opposday = XYZ.Zero + (FrameHostBottomToTopDirection.Negate() * 1000);

                if (!(allBeams is null))
                {
                    foreach (FamilyInstance item in allBeams)
                    {
                        try
                        {
                            Curve profile = LocationUtils.GetLocationCurveCurve(item);
                            if (!(profile is null))
                            {
                                XYZ beam0 = CurveUtils.GetEndPoint(profile, 0);
                                XYZ beam1 = CurveUtils.GetEndPoint(profile, 1);
                                // An end point whose projection throws keeps double.MinValue,
                                // which can never exceed the running best, so it is ignored.
                                double beam0dist = double.MinValue;
                                double beam1dist = double.MinValue;
                                try
                                {
                                    beam0dist = ProjectionUtils.GetPointProjected(line, beam0).DistanceTo(opposday);
                                }
                                catch
                                {
                                }
                                try
                                {
                                    beam1dist = ProjectionUtils.GetPointProjected(line, beam1).DistanceTo(opposday);
                                }
                                catch
                                {
                                }
                                // Strict comparisons keep the first beam and end point to reach a
                                // given distance on ties; the start point is checked before the
                                // end point.
                                if (beam0dist > biggest)
                                {
                                    biggest = beam0dist;
                                    topBiggestZPoint = beam0;
                                    result = item;
                                }
                                if (beam1dist > biggest)
                                {
                                    biggest = beam1dist;
                                    topBiggestZPoint = beam1;
                                    result = item;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Mirrors FindBeamWithBiggestZ but places the reference point at the direction scaled by
        /// +1000, so the end point with the largest distance from it lies lowest along the
        /// direction. Example with direction (0,0,1): the reference is (0,0,1000), and end points
        /// at Z 3 and 10 give distances 997 and 990, so the Z 3 end point wins. The running value
        /// starts at double.MinValue and only grows, because it holds the best distance rather than
        /// a Z value.
        /// </summary>
        private FamilyInstance FindBeamWithLowestZ(
            List<FamilyInstance> allBeams,
            out XYZ pont,
            XYZ frameHostBottomToTopDirection)
        {
            FamilyInstance result = null;
            double lowest = double.MinValue;
            pont = null;
            try
            {
                Line line = LineUtils.NewLineUnbound(XYZ.Zero, frameHostBottomToTopDirection);
                XYZ opposday = XYZ.Zero + (frameHostBottomToTopDirection * 1000);

                if (!(allBeams is null))
                {
                    foreach (FamilyInstance item in allBeams)
                    {
                        try
                        {
                            Curve profile = LocationUtils.GetLocationCurveCurve(item);
                            if (!(profile is null))
                            {
                                XYZ beam0 = CurveUtils.GetEndPoint(profile, 0);
                                XYZ beam1 = CurveUtils.GetEndPoint(profile, 1);
                                // Failed projections leave double.MinValue and never replace the
                                // current best.
                                double beam0dist = double.MinValue;
                                double beam1dist = double.MinValue;
                                try
                                {
                                    beam0dist = ProjectionUtils.GetPointProjected(line, beam0).DistanceTo(opposday);
                                }
                                catch
                                {
                                }
                                try
                                {
                                    beam1dist = ProjectionUtils.GetPointProjected(line, beam1).DistanceTo(opposday);
                                }
                                catch
                                {
                                }
                                if (beam0dist > lowest)
                                {
                                    lowest = beam0dist;
                                    pont = beam0;
                                    result = item;
                                }
                                if (beam1dist > lowest)
                                {
                                    lowest = beam1dist;
                                    pont = beam1;
                                    result = item;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }
        #endregion


        #region TOP
        /// <summary>
        /// Collects top plate beams in a fixed order: every segment of the left profile group, then
        /// the right group, then the cover beams when includeCover is set. Either profile group may
        /// be null and is then skipped; an exception ends collection with the beams gathered so
        /// far.
        /// </summary>
        public List<FamilyInstance> GetAllTopPlateBeams(Document doc, bool includeCover = true)
        {
            List<FamilyInstance> allTopBeams = new List<FamilyInstance>();
            try
            {
                if (!(TopLeftProfileSegmentGroup is null))
                {
                    TopLeftProfileSegmentGroup.Segments.ForEach(x => allTopBeams.AddRange(x.GetAllBeams(doc)));
                }
                if (!(TopRightProfileSegmentGroup is null))
                {
                    TopRightProfileSegmentGroup.Segments.ForEach(x => allTopBeams.AddRange(x.GetAllBeams(doc)));
                }
                // The non-short-circuit & evaluates both operands, but both are plain booleans, so
                // the outcome matches &&.
                if ((!(TopCover is null)) & includeCover)
                {
                    allTopBeams.AddRange(GetAllTopCoverBeams(doc));
                }
            }
            catch
            {
            }
            return allTopBeams;
        }
        /// <summary>
        /// Gathers the top cover beams with the right segment group first and then the left, the
        /// reverse of the order used for the top plate groups. An exception in the right group also
        /// skips the left group, since both sit in the same inner try.
        /// </summary>
        public List<FamilyInstance> GetAllTopCoverBeams(Document doc)
        {
            List<FamilyInstance> allTopBeams = new List<FamilyInstance>();
            try
            {
                if (!(TopCover is null))
                {
                    try
                    {
                        if (!(TopCover.RightSegmentGroup is null))
                        {
                            TopCover.RightSegmentGroup.Segments.ForEach(x => allTopBeams.AddRange(x.GetAllBeams(doc)));
                        }
                        if (!(TopCover.LeftSegmentGroup is null))
                        {
                            TopCover.LeftSegmentGroup.Segments.ForEach(x => allTopBeams.AddRange(x.GetAllBeams(doc)));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return allTopBeams;
        }
        #endregion


        #region NOGGINGS
        /// <summary>
        /// Finds the nogging segment with the highest beam start point among the managers from
        /// GetNoggingManagers(true, false, false, false). It then returns the beams of every
        /// segment sharing that segment's LeftUID and RightUID. For example, if the winner has
        /// LeftUID "a" and RightUID "b", all segments with LeftUID "a" and RightUID "b" contribute,
        /// the winner included. The result is empty when no manager is non-null, no segment yields
        /// a beam, or something throws.
        /// </summary>
        internal List<FamilyInstance> GetNoggingsBiggestZ(Document doc)
        {
            List<FamilyInstance> biggestNoggings = new List<FamilyInstance>();
            double biggestZ;
            try
            {
                List<NoggingsManager> allFromZero =  GetNoggingManagers(true, false, false, false);
                // The Any check only decides whether to search; GetAllNoggingSegments fetches the
                // managers again with the same flags.
                if (allFromZero.Any(nm => nm != null))
                {
                    List<HorizontalFrameSegment> allZeroSegments = GetAllNoggingSegments();
                    HorizontalFrameSegment biggesNogging = GetNoggingBiggestZ(doc, allZeroSegments, out biggestZ);
                    if (biggesNogging != null)
                    {
                        List<HorizontalFrameSegment> onBiggestZNoggings = allZeroSegments
                            .FindAll(x => (x.LeftUID == biggesNogging.LeftUID && x.RightUID == biggesNogging.RightUID))
                            .ToList();
                        if (onBiggestZNoggings.Any())
                        {
                            onBiggestZNoggings.ForEach(x => biggestNoggings.AddRange(x.GetAllBeams(doc)));
                        }
                    }
                }
            }
            catch
            {
            }
            return biggestNoggings;
        }
        /// <summary>
        /// Flattens the Noggings and Noggings2 of each manager from GetNoggingManagers(true, false,
        /// false, false) into one list, each manager's Noggings ahead of its Noggings2. The
        /// optional filter receives that manager list, and its return value replaces it, so a
        /// caller can narrow or reorder the managers before flattening. There is no try/catch here,
        /// so exceptions from the manager lookup or the filter reach the caller.
        /// </summary>
        public List<HorizontalFrameSegment> GetAllNoggingSegments(Func<List<NoggingsManager>, List<NoggingsManager>> filterNoggingManagers = null)
        {
            List<HorizontalFrameSegment> allNoggingSegments = new List<HorizontalFrameSegment>();

            List<NoggingsManager> noggingManagers = GetNoggingManagers(true, false, false, false);
            if (filterNoggingManagers != null)
            {
                noggingManagers = filterNoggingManagers(noggingManagers);
            }

            foreach (NoggingsManager man in noggingManagers)
            {
                if (NoggingsManagerUtils.HasNoggings(man))
                {
                    allNoggingSegments.AddRange(man.Noggings);
                }
                if (NoggingsManagerUtils.HasNoggings2(man))
                {
                    allNoggingSegments.AddRange(man.Noggings2);
                }
            }
            return allNoggingSegments;
        }
        /// <summary>
        /// Performs the same flattening as GetAllNoggingSegments over the managers from
        /// GetNoggingManagers(false, false, false, true), with no filter hook.
        /// </summary>
        public List<HorizontalFrameSegment> GetAllVerticalNoggingSegments()
        {
            List<HorizontalFrameSegment> allNoggingSegments = new List<HorizontalFrameSegment>();

            List<NoggingsManager> noggingManagers = GetNoggingManagers(false, false, false, true);
            foreach (NoggingsManager man in noggingManagers)
            {
                if (NoggingsManagerUtils.HasNoggings(man))
                {
                    allNoggingSegments.AddRange(man.Noggings);
                }
                if (NoggingsManagerUtils.HasNoggings2(man))
                {
                    allNoggingSegments.AddRange(man.Noggings2);
                }
            }
            return allNoggingSegments;
        }
        /// <summary>
        /// Scans every beam of every segment that has a profile curve and keeps the segment whose
        /// beam start point, end point 0 of the location curve, has the greatest Z. Z values within
        /// DoubleUtilities tolerance count as equal. On such a tie the new segment replaces the
        /// stored one only when the vector from the stored point to the new start point is not
        /// almost equal to that beam's own curve vector. biggestZ stays double.MinValue and the
        /// result null when no beam qualifies; an exception on one beam skips only that beam.
        /// </summary>
        private HorizontalFrameSegment GetNoggingBiggestZ(Document doc, List<HorizontalFrameSegment> noggings, out double biggestZ)
        {
            HorizontalFrameSegment result = null;
            XYZ pointOfBiggestZ = null;
            biggestZ = double.MinValue;
            foreach (HorizontalFrameSegment item in noggings)
            {
                if (!(item is null))
                {
                    if (!(item.ProfileCurve is null))
                    {
                        List<FamilyInstance> beams = item.GetAllBeams(doc);
                        if (!(beams is null))
                        {
                            foreach (FamilyInstance beam in beams)
                            {
                                try
                                {
                                    if (!(beam is null))
                                    {
                                        Curve profile = LocationUtils.GetLocationCurveCurve(beam);
                                        if (!(profile is null))
                                        {
                                            XYZ beam0 = CurveUtils.GetEndPoint(profile, 0);
                                            XYZ beam1 = CurveUtils.GetEndPoint(profile, 1);
                                            // Example: start Z values 2.0, 3.5 and 3.5 first store
                                            // 2.0, then 3.5 from the second beam; the third beam
                                            // takes over only if the step from the second start
                                            // point to its own start does not match its curve
                                            // vector.
                                            if (beam0.Z > biggestZ || DoubleUtilities.IsDoublesEqual(beam0.Z, biggestZ))
                                            {
                                                if (DoubleUtilities.IsDoublesEqual(beam0.Z, biggestZ))
                                                {
                                                    if (!VectorUtils.GetVector(pointOfBiggestZ, beam0).IsAlmostEqualTo(VectorUtils.GetVectorOfCurve(profile)))
                                                    {
                                                        result = item;
                                                        pointOfBiggestZ = beam0;
                                                        biggestZ = beam0.Z;
                                                    }
                                                }
                                                else
                                                {
                                                    result = item;
                                                    pointOfBiggestZ = beam0;
                                                    biggestZ = beam0.Z;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        #endregion


        #region GET_ALL_BRACING_BEAMS
        /// <summary>
        /// Returns the bracing manager's beam list as it comes back from GetAllBeams; when the
        /// manager is null or the call throws, a new empty list is returned instead.
        /// </summary>
        public List<FamilyInstance> GetBracingBeams(Document doc)
        {
            try
            {
                if (!(BracingManager is null))
                {
                  return BracingManager.GetAllBeams(doc);
                }
            }
            catch
            {
            }
            return new List<FamilyInstance>();
        }
        #endregion




        #region GET_ALL_BRACING_GROUP_BEAMS
        /// <summary>
        /// Same as GetBracingBeams, but for the bracing group manager.
        /// </summary>
        public List<FamilyInstance> GetBracingGroupBeams(Document doc)
        {
            try
            {
                if (!(BracingGroupManager is null))
                {
                    return BracingGroupManager.GetAllBeams(doc);
                }
            }
            catch
            {
            }
            return new List<FamilyInstance>();
        }
        #endregion


        #region GET_NEXT_PROFILE_SEGMENT_UID
        /// <summary>
        /// When the uid names a segment of the left top profile group, this returns the UID of the
        /// last segment in the right group; when it names one in the right group, it returns the
        /// UID of the last segment in the left group. For example, a uid found on the left while
        /// the right group holds R1 and R2 yields R2's UID. The left group is searched first. Null
        /// comes back when the uid is in neither group, or when the opposite group is null or empty
        /// and the lookup throws.
        /// </summary>
        internal string SearchNextTopProfileSegment(string uid)
        {
            try
            {
                TopProfileSegment leftSegment = ProfileSegmentUtils.FindLeft(TopLeftProfileSegmentGroup, uid);
                if (leftSegment != null)
                {
                    return (TopRightProfileSegmentGroup.Segments).Last().UID;
                }
                TopProfileSegment rightSegment = ProfileSegmentUtils.FindRight(TopRightProfileSegmentGroup, uid);
                if (rightSegment != null)
                {
                    return (TopLeftProfileSegmentGroup.Segments).Last().UID;
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Bottom-profile counterpart of SearchNextTopProfileSegment, using the bottom left and
        /// right groups with the same left-first search and null fallback.
        /// </summary>
        internal string SearchNextBottomProfileSegment(string uid)
        {
            try
            {
                BottomProfileSegment leftSegment = ProfileSegmentUtils.FindLeft(BottomLeftProfileSegmentGroup, uid);
                if (leftSegment != null)
                {
                    return (BottomRightProfileSegmentGroup.Segments).Last().UID;
                }
                BottomProfileSegment rightSegment = ProfileSegmentUtils.FindRight(BottomRightProfileSegmentGroup, uid);
                if (rightSegment != null)
                {
                    return (BottomLeftProfileSegmentGroup.Segments).Last().UID;
                }
            }
            catch
            {
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Возвращает все перемычки
        /// </summary>
        internal List<OpeningHeader> GetAllOpeningHeaders()
        {
            // For a joined opening, the header of every shared segment in the joined opening's
            // header pool is added; otherwise the opening's single OpeningHeader is added. Headers
            // follow the order of FrameOpenings, and an exception stops the walk with the earlier
            // headers kept.
            List<OpeningHeader> headers = new List<OpeningHeader>();
            try
            {
                if (HasFrameOpenings())
                {
                    foreach (FrameOpening item in FrameOpenings)
                    {
                        if (item.IsJoinedOpening())
                        {
                            item.JoinedOpening.HeaderPool
                                .SharedSegments
                                .ForEach(x => headers.Add(x.Header));
                        }
                        else
                        {
                            headers.Add(item.OpeningHeader);
                        }
                    }
                }
            }
            catch
            {
            }
            return headers;
        }
        /// <summary>
        /// Возвращает все поддерживающие подголовники
        /// </summary>
        internal List<OpeningHeader> GetAllOpeningTopSupportHeaders()
        {
            // Same walk as GetAllOpeningHeaders, but it reads the top support pool of joined
            // openings and the TopSupportHeader of the others.
            List<OpeningHeader> headers = new List<OpeningHeader>();
            try
            {
                if (HasFrameOpenings())
                {
                    foreach (FrameOpening item in FrameOpenings)
                    {
                        if (item.IsJoinedOpening())
                        {
                            item.JoinedOpening.TopSupportPool
                                .SharedSegments
                                .ForEach(x => headers.Add(x.Header));
                        }
                        else
                        {
                            headers.Add(item.TopSupportHeader);
                        }
                    }
                }
            }
            catch
            {
            }
            return headers;
        }
    }
}
