/*
 * Keeps the horizontal additional nogging groups of a wall frame in step with their stored create
 * data: entries without a group UID first get their own UID, groups whose main entry is flagged
 * for deletion are removed, and every remaining group is resized to its main entry's Number and
 * rebuilt segment by segment. A group is the set of entries sharing a GroupUid, and its main entry
 * is the one with the lowest NumberInGroup. Entries to drop are gathered in a shared deleteThese
 * list and removed from the frame's Horizontal list only after all groups are processed, and only
 * if the user did not cancel through the progress bar. Top supports that intersect external
 * additional horizontal beams are then deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Features;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal.AddExternalAsAdditonal;
using Ac.ProgressBar;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal
{
    /// <summary>
    /// Instance methods work on the document and wall framing manager taken from the given
    /// FramingUpdater; the static helpers need only a frame and document and are also called from
    /// the horizontal noggings cutter.
    /// </summary>
    public class AdditionalHorizontalGroupUpdater
    {
        #region private

        private readonly Document _doc;
        private readonly WallFramingManager _frameManager;

        private readonly FramingUpdater _framingUpdater;

        #endregion

        #region constructor

        /// <summary>
        /// The framing manager and the document both come from the updater, so the updater's
        /// manager must already have a FrameHost; all three fields refer to that one frame.
        /// </summary>
        public AdditionalHorizontalGroupUpdater(FramingUpdater framingUpdater)
        {
            _framingUpdater = framingUpdater;
            _frameManager = _framingUpdater._frameManager;
            _doc = _frameManager.FrameHost.Document;
        }

        #endregion

        #region public

        /// <summary>
        /// Full update of every horizontal group of totalWallFrame; nothing happens when the
        /// Horizontal list is null. Exceptions are caught and ignored here, so callers see no
        /// error.
        /// </summary>
        public void UpdateHorizontalAdditionalElements(TotalFrame totalWallFrame,
            WallFramingManager wallFramingMngr,
            List<OrientedXYZBox> openingBoxes)
        {
            try
            {
                if (totalWallFrame.AdditionalElementsManager.Horizontal != null)
                {
                    // Must run before grouping: it gives each ungrouped entry its own UID, so such
                    // entries become separate one-entry groups instead of sharing a blank key.
                    InitEmptyHorizontalAdditionalGroupValues(totalWallFrame);

                    // First pass only removes groups whose main entry has DeleteGroup set; their
                    // beams and list entries go immediately.
                    foreach (IGrouping<string, AdditionalElementCreateData> group in totalWallFrame.AdditionalElementsManager.Horizontal.GroupBy(x => x.GroupUid))
                        DeleteAdditionalHorizontalGroupIfDeleteNeeded(totalWallFrame, group, _doc);

                    List<AdditionalElementCreateData> deleteThese = new List<AdditionalElementCreateData>();

                    // Grouping again after the deletion pass, so entries removed above are not
                    // included.
                    foreach (IGrouping<string, AdditionalElementCreateData> group in
                        totalWallFrame.AdditionalElementsManager.Horizontal.GroupBy(x => x.GroupUid))
                    {
                        // A true result means the user cancelled via the progress bar; the method
                        // returns at once, so entries collected in deleteThese stay in the list
                        // and the top-support check is skipped.
                        if (UpdateAdditionalHorizontalGroup(totalWallFrame, wallFramingMngr, openingBoxes,
                            group, deleteThese))
                            return;
                    }

                    // Removal happens only after all groups are processed; the group update and
                    // SyncCount only add entries to deleteThese.
                    deleteThese.ForEach(x => totalWallFrame.AdditionalElementsManager.Horizontal.Remove(x));

                    // Runs on the horizontal additional beams present in the frame after all
                    // create and delete steps.
                    new DeleteTopSupportIfItersectsExternalAdditionalHorizontalElements().
                        Delete(_frameManager.Frame.GetAdditionalHorizontalBeams(_frameManager.FrameHost.Document,
                            _frameManager.Frame));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Updates the single group identified by groupUid with the same steps as the full update,
        /// plus a short-nogging update for that group. Because blank UIDs are replaced first, a
        /// blank groupUid matches no entries; an empty group yields no main entry, so it is neither
        /// deleted nor resized.
        /// </summary>
        public void UpdateSingleAdditionalHorizontalAdditionalElement(string groupUid, TotalFrame frame,
            WallFramingManager wallFramingMngr,
            List<OrientedXYZBox> openingBoxes)
        {
            try
            {
                InitEmptyHorizontalAdditionalGroupValues(frame);

                // Entries are gathered with FindAll and wrapped in MyGrouping so the
                // IGrouping-based helpers below can take them.
                List<AdditionalElementCreateData> group =
                    frame.AdditionalElementsManager.Horizontal.FindAll(x => x.GroupUid == groupUid);

                MyGrouping<string, AdditionalElementCreateData> myGroup =
                    new MyGrouping<string, AdditionalElementCreateData>(groupUid, group);

                // True only when the main entry has DeleteGroup set; its beams and entries are
                // then already removed and nothing else runs.
                if (!DeleteAdditionalHorizontalGroupIfDeleteNeeded(frame, myGroup, _doc))
                {
                    List<AdditionalElementCreateData> deleteThese = new List<AdditionalElementCreateData>();

                    // True means the user cancelled; as in the full update, pending removals and
                    // later steps are skipped.
                    if (UpdateAdditionalHorizontalGroup(frame, wallFramingMngr, openingBoxes,
                            myGroup, deleteThese))
                        return;

                    deleteThese.ForEach(x => frame.AdditionalElementsManager.Horizontal.Remove(x));

                    // Runs only after this group's entries have been rebuilt and its dropped
                    // entries removed from the list.
                    HorizontalAdditionalNoggingCustomUpdater.ShortUpdate(_frameManager, groupUid);

                    new DeleteTopSupportIfItersectsExternalAdditionalHorizontalElements().
                        Delete(_frameManager.Frame.GetAdditionalHorizontalBeams(_frameManager.FrameHost.Document,
                            _frameManager.Frame));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds one group and returns true only when the user cancelled through the progress
        /// bar; any other outcome, including a caught exception, returns false. Each segment takes
        /// one of three paths: short bays through AdditionalHorizontalShortNoggingsCreator,
        /// external elements by re-fitting their existing beam, and long noggings by removing old
        /// beams and creating them again between the main entry's start and end segments.
        /// </summary>
        private bool UpdateAdditionalHorizontalGroup(TotalFrame frame,
            WallFramingManager frameManager,
            List<OrientedXYZBox> openingBoxes,
            IGrouping<string, AdditionalElementCreateData> group,
            List<AdditionalElementCreateData> deleteThese)
        {
            try
            {
                // Chosen before SyncCount renumbers the group; renumbering keeps the order, so
                // this entry stays the lowest. It is null for an empty group, and the later
                // dereferences then end in this method's catch.
                AdditionalElementCreateData mainGroupSegment = GetMainHorizontalGroupElement(group);

                MyGrouping<string, AdditionalElementCreateData> modifiedGroup =
                    new MyGrouping<string, AdditionalElementCreateData>(group.Key, group);

                // Returns the group to iterate, trimmed or filled up to the main entry's Number;
                // unchanged when the count already matches or the key is blank.
                modifiedGroup = SyncCount(frameManager, openingBoxes, group, deleteThese, mainGroupSegment, modifiedGroup);

                AdditionalHorizontalShortNoggingsCreator shortCreator = null;

                // One short-bay creator is shared by every segment of the group; it stays null for
                // AddedAsExternalElement entries, which then go down one of the other paths.
                if (mainGroupSegment.NoggingSettings.Settings.IsShortBays() &&
                    mainGroupSegment.HorizontalAdditionalElementType !=
                    AdditionalHorizontalElementType.AddedAsExternalElement /* IS PERFORMED ONLY INSIDE OF WF */)
                    shortCreator = new AdditionalHorizontalShortNoggingsCreator(frameManager.FrameHost, frameManager,
                        _framingUpdater);

                foreach (AdditionalElementCreateData currentSegment in modifiedGroup)
                {
                    // With a blank key every segment acts as its own main entry; otherwise its
                    // offsets are recalculated relative to the group's main entry before any beams
                    // are rebuilt.
                    if (string.IsNullOrWhiteSpace(group.Key))
                        mainGroupSegment = currentSegment;
                    else
                        AditionalElementCreator.CalculateOffsetsHorizontal
                            (mainGroupSegment, currentSegment);

                    if (shortCreator != null)
                    {
                        // Short-bay segments skip the start and end validity checks of the long
                        // path below.
                        shortCreator.Update(mainGroupSegment, currentSegment, ref deleteThese);
                    }
                    else if (mainGroupSegment.HorizontalAdditionalElementType.IsExternal())
                    {
                        currentSegment.CreatedSegment.RemoveAddSegmentFramingBeams(1, _doc);

                        // Only the first beam of the segment is re-fitted; if there is none, the
                        // null-conditional chain yields null and UpdateAdditionalExternal does
                        // nothing.
                        UpdateAdditionalExternal(frameManager, currentSegment?.CreatedSegment
                            ?.GetAllBeams(_doc)?.FirstOrDefault(), currentSegment);
                    }
                    else
                    {
                        // Prepares the segment for recreation: the main entry's block definition
                        // beam count is passed to the beam removal, and nested elements are
                        // removed before CreateUpdate runs.
                        currentSegment.CreatedSegment.RemoveAddSegmentFramingBeams(
                            mainGroupSegment.NoggingSettings.Block.Block.Definition.GetTotalBeamCount(),
                            _doc);
                        currentSegment.RemoveNested(_doc);

                        // Cancellation is checked once per long segment, after its old beams are
                        // removed; returning true makes callers skip the remaining groups and the
                        // pending removals.
                        if (Progress.IsShown)
                        {
                            if (Progress.WasTerminatedByUser)
                                return true;
                        }

                        bool shouldDeleteGroup = false;

                        // A long nogging spans between the main entry's start and end segments; if
                        // either is missing, or its beam no longer resolves to a FamilyInstance,
                        // the segment is treated as failed.
                        if (mainGroupSegment.StartSegment != null && mainGroupSegment.EndSegment != null)
                        {
                            // These beams might be deleted by user and code may crash.
                            // So, before creating new beam - check whether these reference segments are valid.
                            Element startBeamElement = mainGroupSegment.StartSegment.GetSegmentBeamAndRefreshInfo
                                (_doc, _frameManager);
                            Element endBeamElement = mainGroupSegment.EndSegment.GetSegmentBeamAndRefreshInfo
                                (_doc, _frameManager);

                            if (startBeamElement is FamilyInstance startBeamInstance &&
                                endBeamElement is FamilyInstance endBeamInstance)
                            {
                                // Element is still valid - fine, recalculate verticals' positions
                                currentSegment.StartSegment.GetSegmentBeamAndRefreshInfo(_doc, _frameManager);
                                currentSegment.EndSegment.GetSegmentBeamAndRefreshInfo(_doc, _frameManager);

                                Line insertLine = AdditionalHorizontalLongNoggingsCreator
                                    .GetHorizontalAdditionalInsertLine(mainGroupSegment, currentSegment,
                                        frameManager);

                                // A null insert line also counts as a failed segment.
                                if (insertLine != null)
                                {
                                    // Any opening box crossing the insert line fails the segment
                                    // instead of creating it; with no boxes the nogging is always
                                    // created.
                                    if (openingBoxes != null && openingBoxes.Count > 0 &&
                                        openingBoxes.Any(x => x.IsIntersecting(insertLine, true)))
                                    {
                                        // delete short bay
                                        shouldDeleteGroup = true;
                                    }
                                    else
                                    {
                                        AdditionalHorizontalLongNoggingsCreator creator =
                                            new AdditionalHorizontalLongNoggingsCreator(frame, frameManager.FrameHost,
                                                frameManager, openingBoxes);
                                        // Number 1 is passed here, whereas SyncCount passes each
                                        // copy's position when it creates copies.
                                        creator.CreateUpdate(currentSegment, mainGroupSegment, 1, frameManager);
                                    }
                                }
                                else
                                {
                                    shouldDeleteGroup = true;
                                }
                            }
                            else
                            {
                                shouldDeleteGroup = true;
                            }
                        }
                        else
                        {
                            shouldDeleteGroup = true;
                        }

                        // For ordinary entries, a failed segment is removed from the list only
                        // when the key is blank or the original group, counted before SyncCount,
                        // has a single entry, so a failed copy in a larger group keeps its data.
                        // For AddedAsExternalElement, the StudInfo records of every entry's beams
                        // are cleared and all entries are marked for removal, but the beam
                        // instances are not deleted here.
                        if (shouldDeleteGroup)
                        {
                            if (mainGroupSegment.HorizontalAdditionalElementType !=
                                AdditionalHorizontalElementType.AddedAsExternalElement /* IS PERFORMED ONLY INSIDE OF WF */)
                            {
                                bool refreshThisOne = false;

                                if (string.IsNullOrWhiteSpace(group.Key))
                                    refreshThisOne = true;
                                else if (group.Count() == 1)
                                    refreshThisOne = true;

                                try
                                {
                                    if (refreshThisOne)
                                        deleteThese.Add(currentSegment);
                                }
                                catch
                                {
                                }
                            }
                            else // if element is external - don't delete its beams
                            {
                                group.ForEachExt(x => x.CreatedSegment.ProfileCurve.GetAllBeams(_doc, true).ForEach(StudInfo.Remove));
                                group.ForEachExt(x => deleteThese.Add(x));
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Re-fits an existing external beam to the frame: the current layer width is applied, the
        /// beam's line is projected onto the frame plane and, when the projection succeeds, both
        /// the stored profile curve and the beam's location curve take the new line. The width is
        /// set again after the location change. Whether a join is allowed at end 0 of the beam is
        /// read and passed along with the new curve.
        /// </summary>
        private void UpdateAdditionalExternal(WallFramingManager frameManager, FamilyInstance additionalBeam,
            AdditionalElementCreateData currentSegment)
        {
            if (additionalBeam != null)
            {
                BeamCreator.SetCurentLayerWidth(additionalBeam, frameManager.Frame.GetCurrentLayerWidth());

                Line newLine = AddExternalElemetsAsHorAdditional.ProjectExternalAddinionalElementLineToFramePlane
                    (additionalBeam, _frameManager);

                if (newLine != null)
                {
                    currentSegment.CreatedSegment.ProfileCurve.SetCurve(newLine);

                    UtilsWallPlus.AssignLocationCurve(additionalBeam, newLine, additionalBeam.Symbol,
                        currentSegment.CreatedSegment.ProfileCurve.FramingBeamsMngr,
                        StructuralFramingUtils.IsJoinAllowedAtEnd(additionalBeam, 0));
                }

                BeamCreator.SetCurentLayerWidth(additionalBeam, frameManager.Frame.GetCurrentLayerWidth());
            }
        }

        /// <summary>
        /// Makes the group size match the main entry's Number, for non-blank keys only. It first
        /// renumbers NumberInGroup to 1..n in the existing order, closing gaps: numbers 2, 5, 9
        /// become 1, 2, 3. Excess entries are deleted; missing ones are created as copies of the
        /// main entry, except in AddedAsExternalElement groups, which are never grown. Returns the
        /// possibly replaced grouping, or the given one when nothing changes or an exception is
        /// caught.
        /// </summary>
        private MyGrouping<string, AdditionalElementCreateData> SyncCount
        (WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes, IGrouping<string, AdditionalElementCreateData> group,
            List<AdditionalElementCreateData> deleteThese, AdditionalElementCreateData mainGroupSegment,
            MyGrouping<string, AdditionalElementCreateData> modifiedGroup)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(group.Key) == false)
                {
                    List<AdditionalElementCreateData> sortedGroup = group.ToList();
                    // OrderBy is stable, so entries with equal numbers keep their list order when
                    // renumbered.
                    sortedGroup = sortedGroup.OrderBy(x => x.NumberInGroup).ToList();

                    for (int i = 0; i < sortedGroup.Count; i++)
                        sortedGroup[i].NumberInGroup = i + 1;

                    // Example: five entries with Number 3 leave entries 4 and 5 as excess; two
                    // entries with Number 4 add copies numbered 3 and 4.
                    int requiredGroupSize = mainGroupSegment.Number;

                    if (group.Count() > requiredGroupSize)
                    {
                        List<AdditionalElementCreateData> groupList = group.ToList();
                        // Renumbering above changed the shared entry objects, so this filter sees
                        // the new 1..n numbers.
                        List<AdditionalElementCreateData> excess =
                            groupList.FindAll(x => x.NumberInGroup > requiredGroupSize);

                        // Excess entries are only marked for list removal here, but their beams
                        // are handled at once: ordinary entries lose all beams,
                        // AddedAsExternalElement entries only lose their StudInfo records.
                        excess.ForEach(y => deleteThese.Add(y));

                        excess.ForEach(delegate (AdditionalElementCreateData x)
                        {
                            try
                            {
                                if (x.HorizontalAdditionalElementType !=
                                    AdditionalHorizontalElementType
                                        .AddedAsExternalElement /* IS PERFORMED ONLY INSIDE OF WF */)
                                    x.DeleteAllBeams(_doc);
                                else
                                    x.CreatedSegment.ProfileCurve.GetAllBeams(_doc, true).ForEach(StudInfo.Remove);
                            }
                            catch
                            {
                            }
                        });

                        groupList.RemoveAll(x => x.NumberInGroup > requiredGroupSize);

                        // The returned grouping lacks the excess, so the caller's loop does not
                        // rebuild them.
                        modifiedGroup = new MyGrouping<string, AdditionalElementCreateData>(group.Key, groupList);
                    }
                    else if (group.Count() < requiredGroupSize &&
                             mainGroupSegment.HorizontalAdditionalElementType !=
                             AdditionalHorizontalElementType
                                 .AddedAsExternalElement /* IS PERFORMED ONLY INSIDE OF WF */)
                    {
                        // Add additional additional noggings... copy of the mainGroupSegment...

                        List<AdditionalElementCreateData> newOnes = new List<AdditionalElementCreateData>();

                        AdditionalHorizontalLongNoggingsCreator longCreator = null;
                        AdditionalHorizontalShortNoggingsCreator shortCreator = null;

                        // Copies are built by the short or the long creator, chosen by the main
                        // entry's bay setting; exactly one of the two is non-null.
                        if (mainGroupSegment.NoggingSettings.Settings.IsShortBays())
                            shortCreator = new AdditionalHorizontalShortNoggingsCreator(frameManager.FrameHost,
                                frameManager, _framingUpdater);
                        else
                            longCreator = new AdditionalHorizontalLongNoggingsCreator(frameManager.Frame,
                                frameManager.FrameHost,
                                frameManager, openingBoxes);

                        for (int i = group.Count() + 1;
                            i <= requiredGroupSize;
                            i++
                        ) /* "+1" needed because the first segment is not a 'copy'. */
                        {
                            // Each copy starts from the main entry's data and gets its own
                            // NumberInGroup, from which its offsets are then computed.
                            AdditionalElementCreateData copy =
                                new AdditionalElementCreateData(mainGroupSegment);
                            copy.NumberInGroup = i;

                            AditionalElementCreator.CalculateOffsetsHorizontal(mainGroupSegment, copy);

                            longCreator?.CreateUpdate(copy, mainGroupSegment, i, frameManager);

                            shortCreator?.Create(copy, mainGroupSegment, i, frameManager);

                            newOnes.Add(copy);
                        }

                        // Originals come first, then the copies in number order, which is the
                        // order the caller's loop processes them.
                        List<AdditionalElementCreateData> completeList = group.ToList();
                        completeList.AddRange(newOnes);

                        modifiedGroup = new MyGrouping<string, AdditionalElementCreateData>(group.Key, completeList);
                    }
                }
            }
            catch
            {
            }

            return modifiedGroup;
        }

        /// <summary>
        /// Turns each entry without a group UID into a one-entry group: array count 1, position 1
        /// and a fresh GUID. Distinct GUIDs keep such entries from being grouped together under a
        /// blank key.
        /// </summary>
        private static void InitEmptyHorizontalAdditionalGroupValues(TotalFrame totalWallFrame)
        {
            // Init empty group values - build-in....
            foreach (AdditionalElementCreateData empty in totalWallFrame.AdditionalElementsManager.Horizontal.FindAll(
                x => string.IsNullOrWhiteSpace(x.GroupUid)))
            {
                empty.NoggingSettings.Settings.Array1.Number = 1;
                empty.NumberInGroup = 1;
                empty.GroupUid = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Deletes the whole group when its main entry has DeleteGroup set and reports whether it
        /// did; an empty group has no main entry and yields false. The default flag is passed, so
        /// external beam instances are kept.
        /// </summary>
        private static bool DeleteAdditionalHorizontalGroupIfDeleteNeeded(TotalFrame totalWallFrame,
            IGrouping<string, AdditionalElementCreateData> group, Document doc)
        {
            bool deleted = false;

            AdditionalElementCreateData mainGroupSegment = GetMainHorizontalGroupElement(group);

            if (mainGroupSegment != null && mainGroupSegment.DeleteGroup)
            {
                DeleteAdditionalHorizontalGroup(group, mainGroupSegment, totalWallFrame, doc);
                deleted = true;
            }

            return deleted;
        }

        /// <summary>
        /// Deletes the group with the given UID from the frame, if one is found.
        /// deleteExternalElementInstances decides whether external groups lose their beam instances
        /// or only their StudInfo records.
        /// </summary>
        public static bool DeleteAdditionalHorizontalGroup(TotalFrame totalWallFrame, string groupUid,
            Document doc, bool deleteExternalElementInstances)
        {
            bool deleted = false;

            IGrouping<string, AdditionalElementCreateData> groupToDel =
                totalWallFrame.AdditionalElementsManager.Horizontal.GroupBy(x => x.GroupUid)
                    .FirstOrDefault(x => x.Key == groupUid);

            if (groupToDel != null)
            {
                AdditionalElementCreateData mainGroupSegment = GetMainHorizontalGroupElement(groupToDel);

                if (mainGroupSegment != null)
                    DeleteAdditionalHorizontalGroup(groupToDel, mainGroupSegment, totalWallFrame, doc,
                        deleteExternalElementInstances);
            }

            return deleted;
        }

        private static void DeleteAdditionalHorizontalGroup(IGrouping<string, AdditionalElementCreateData> group,
            AdditionalElementCreateData mainGroupSegment, TotalFrame frame, Document doc,
            bool deleteExternalElementInstances = false /* Needed if instances are obsolete */)
        {
            // External groups keep their beam instances unless deletion is requested, losing only
            // their StudInfo records; all other groups have every beam deleted. In both cases each
            // entry is then removed from the frame's Horizontal list.
            if (mainGroupSegment.HorizontalAdditionalElementType.IsExternal() && !deleteExternalElementInstances)
                group.ToList().ForEach(x => x.CreatedSegment.ProfileCurve.GetAllBeams(doc, true).ForEach(StudInfo.Remove));
            else
                group.ToList().ForEach(x => x.DeleteAllBeams(doc));

            group.ToList().ForEach(x => frame.AdditionalElementsManager.Horizontal.Remove(x));
        }

        /// <summary>
        /// The main entry is the one with the smallest NumberInGroup; on a tie the first in group
        /// order wins. An empty or null group makes Min throw, which is caught, so null is
        /// returned.
        /// </summary>
        public static AdditionalElementCreateData GetMainHorizontalGroupElement(
            IGrouping<string, AdditionalElementCreateData> group)
        {
            AdditionalElementCreateData mainGroupSegment = null;

            try
            {
                int minNumber = group.Min(x => x.NumberInGroup);
                mainGroupSegment = group.FirstOrDefault(x => x.NumberInGroup == minNumber);
            }
            catch
            {
            }

            return mainGroupSegment;
        }

        /// <summary>
        /// Same rule for a single entry: finds the entries in the frame sharing hor's GroupUid and
        /// returns the lowest-numbered one. Returns hor itself when its UID is blank or no entry in
        /// the frame has that UID.
        /// </summary>
        public static AdditionalElementCreateData GetMainGroupElementAdditionHorizontal(AdditionalElementCreateData hor,
            TotalFrame frame)
        {
            if (string.IsNullOrWhiteSpace(hor.GroupUid) == false)
            {
                List<AdditionalElementCreateData> group =
                    frame.AdditionalElementsManager.Horizontal.FindAll(x => x.GroupUid == hor.GroupUid);

                if (group.Count > 0)
                {
                    int minNumber = group.Min(x => x.NumberInGroup);
                    hor = group.Find(x => x.NumberInGroup == minNumber);
                }
            }

            return hor;
        }

        #endregion
    }
}
