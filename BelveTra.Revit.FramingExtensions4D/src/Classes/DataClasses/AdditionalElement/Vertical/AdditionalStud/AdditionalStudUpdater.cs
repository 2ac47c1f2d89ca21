/*
 * Drives the update of all additional vertical groups of a frame. Elements with a blank group id
 * first get a fresh id, with Number and NumberInGroup set to 1. Each group's main segment is the
 * member with the lowest NumberInGroup. When that segment is flagged DeleteGroup, all members'
 * beams and data are removed. Otherwise SyncCount renumbers the members and trims or extends the
 * group to the main segment's Number. Each member is then rebuilt by a new
 * AdditionalStudBlockUpdater, and members whose update fails are removed from the manager after
 * the loop. Errors are swallowed throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.AdditionalStud
{
    public class AdditionalStudUpdater
    {
        readonly Document _doc;

        public AdditionalStudUpdater(Document doc)
        {
            _doc = doc;
        }

        public void UpdateVerticalAdditionalElements(
            FramingUpdater updater,
            TotalFrame frame,
            WallFramingManager frameManager,
            List<OrientedXYZBox> openingBoxes,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            try
            {
                if (frame.AdditionalElementsManager.Vertical != null)
                {
                    // Runs before grouping so that elements without an id each become their own
                    // group instead of all falling into one blank-key group.
                    InitEmptyVerticalAdditionalGroupValues(frame);
                    
                    // GroupBy builds its groups when enumeration starts, so removals from Vertical
                    // inside this loop do not alter the groups being walked.
                    foreach (var group in frame.AdditionalElementsManager.Vertical.GroupBy(x => x.GroupUid))
                    {
                        DeleteAdditionalVerticalGroupIfDeleteNeeded(frame, group);
                    }

                    // Removal is deferred because the list is still being grouped. The second
                    // GroupBy is fresh, so groups deleted above are no longer seen.
                    var deleteThese = new List<AdditionalVerticalCreateData>();
                    foreach (var group in frame.AdditionalElementsManager.Vertical.GroupBy(x => x.GroupUid))
                    {
                        // A true result means the user cancelled the progress bar. It returns at
                        // once, and segments already queued in deleteThese stay in the manager.
                        if (UpdateAdditionalVerticalGroup(updater, frame, frameManager, openingBoxes, group, deleteThese, openingBoxesFromElements)) return;
                    }

                    deleteThese.ForEach(x => frame.AdditionalElementsManager.Vertical.Remove(x));
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs the same steps for the one group containing the given element. Only this path also
        /// calls the short mark and formula refresh afterwards.
        /// </summary>
        public void UpdateSingleAdditionalVerticalAdditionalElement(
            FramingUpdater updater, 
            AdditionalVerticalCreateData single,
            TotalFrame frame,
            WallFramingManager frameManager,
            List<OrientedXYZBox> openingBoxes,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            try
            {
                InitEmptyVerticalAdditionalGroupValues(frame);

                // The group is rebuilt by hand from the shared list, because the delete and update
                // helpers take an IGrouping.
                var group = frame.AdditionalElementsManager.Vertical.FindAll(x => x.GroupUid == single.GroupUid);
                var myGroup = new MyGrouping<string, AdditionalVerticalCreateData>(
                    single.GroupUid,
                    group);

                if (DeleteAdditionalVerticalGroupIfDeleteNeeded(frame, myGroup) == false)
                {
                    var deleteThese = new List<AdditionalVerticalCreateData>();
                    if (UpdateAdditionalVerticalGroup(updater, frame, frameManager, openingBoxes, myGroup, deleteThese, openingBoxesFromElements)) return;

                    deleteThese.ForEach(x => frame.AdditionalElementsManager.Vertical.Remove(x));
                    AdditionalStudBlockUpdater.ShortUpdate(frameManager, single.GroupUid);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Instance form that supplies the stored document to the static version.
        /// </summary>
        public bool DeleteAdditionalVerticalGroupIfDeleteNeeded(TotalFrame frame, IGrouping<string, AdditionalVerticalCreateData> group)
        {
            return DeleteAdditionalVerticalGroupIfDeleteNeeded(frame, group, _doc);
        }

        /// <summary>
        /// Returns true only on user cancellation; every other outcome, including errors, returns
        /// false.
        /// </summary>
        public bool UpdateAdditionalVerticalGroup(
            FramingUpdater updater,
            TotalFrame frame,
            WallFramingManager frameManager,
            List<OrientedXYZBox> openingBoxes, 
            IGrouping<string, AdditionalVerticalCreateData> group, 
            List<AdditionalVerticalCreateData> deleteThese,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            try
            {
                AdditionalVerticalCreateData mainGroupSegment = null;
                //Find the main segment
                try
                {
                    // Min throws on an empty group; the catch then leaves the main segment null.
                    var minNumber = group.Min(x => x.NumberInGroup);
                    mainGroupSegment = group.FirstOrDefault(x => x.NumberInGroup == minNumber);
                }
                catch
                {
                }

                var newGroup = SyncCount(frameManager, openingBoxes, group, deleteThese, openingBoxesFromElements, mainGroupSegment);

                foreach (var currentSegment in newGroup)
                {
                    // With a blank key each segment acts as its own main segment, so no offsets
                    // are copied.
                    if (string.IsNullOrWhiteSpace(group.Key))
                    {
                        mainGroupSegment = currentSegment;
                    }
                    else
                    {
                        // Offsets of each member are recalculated from the main segment before it
                        // is rebuilt.
                        AditionalElementCreator.CalculateOffsetsVertical(mainGroupSegment, currentSegment);
                    }

                    var needDelete = false;

                    // Checked before each member, so members already rebuilt keep their changes
                    // when the user cancels.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                        return true;

                    var updtr = new AdditionalStudBlockUpdater(
                        frameManager,
                        updater.GetFramePolygon(),
                        openingBoxes,
                        openingBoxesFromElements);

                    // A failed update means no beam could be placed, so the member is queued for
                    // removal.
                    needDelete = !updtr.Update(currentSegment, mainGroupSegment);
                    if (needDelete)
                    {
                        deleteThese.Add(currentSegment);
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        private MyGrouping<string, AdditionalVerticalCreateData> SyncCount(
            WallFramingManager frameManager,
            List<OrientedXYZBox> openingBoxes, 
            IGrouping<string, AdditionalVerticalCreateData> group, 
            List<AdditionalVerticalCreateData> deleteThese,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements,
            AdditionalVerticalCreateData mainGroupSegment)
        {
            // The unchanged group is returned when the key is blank or when any step throws, for
            // example when the main segment is null.
            var toRet = new MyGrouping<string, AdditionalVerticalCreateData>(group.Key, group);
            try
            {
                if (string.IsNullOrWhiteSpace(group.Key) == false)
                {
                    var lst = group.ToList();
                    lst = lst
                        .OrderBy(x => x.NumberInGroup)
                        .ToList();

                    // Renumbers the same objects the group holds, so numbers 2, 5, 9 become 1, 2,
                    // 3 with no gaps before the size check.
                    for(var i = 0; i < lst.Count; i++)
                        lst[i].NumberInGroup = i + 1;

                    // The main segment's Number is the group size the user asked for.
                    var requiredGroupSize = mainGroupSegment.Number;
                    if (group.Count() > requiredGroupSize)
                    {
                        var newLst = group.ToList();
                        // With five members and Number 3, members 4 and 5 have their beams
                        // deleted, are queued for removal from the manager, and are dropped from
                        // the returned group.
                        var removeThese = newLst.FindAll(x => x.NumberInGroup > requiredGroupSize);
                        removeThese.ForEach(y => deleteThese.Add(y));
                        removeThese.ForEach(x =>
                        {
                            try
                            {
                                x.CreatedSegment.GetAllBeams(_doc).DeleteElements(_doc);
                            }
                            catch
                            {
                            }
                        });
                        newLst.RemoveAll(x => x.NumberInGroup > requiredGroupSize);

                        toRet = new MyGrouping<string, AdditionalVerticalCreateData>(group.Key, newLst);
                    }
                    else if (group.Count() < requiredGroupSize)
                    {
                        var toAdd = new List<AdditionalVerticalCreateData>();
                        // With two members and Number 4, members 3 and 4 are created from the main
                        // segment. They are added both to the manager and to the returned group.
                        for (var i = group.Count() + 1; i <= requiredGroupSize; i++)
                        {
                            var newItem = CreateAdditionalVertical(frameManager, mainGroupSegment, i);

                            frameManager.Frame.AdditionalElementsManager.Vertical.Add(newItem);
                            toAdd.Add(newItem);
                        }

                        var newLst = group.ToList();
                        newLst.AddRange(toAdd);
                        toRet = new MyGrouping<string, AdditionalVerticalCreateData>(group.Key, newLst);
                    }
                }
            }
            catch
            {
            }

            return toRet;
        }

        private AdditionalVerticalCreateData CreateAdditionalVertical(
            WallFramingManager frameManager, 
            AdditionalVerticalCreateData mainGroupSegment, 
            int i)
        {
            // A new member copies the main segment's fields and then gets its own position and
            // offsets.
            var newItem = new AdditionalVerticalCreateData(mainGroupSegment);

            newItem.CopyFieldsFrom(mainGroupSegment);
            newItem.NumberInGroup = i;

            AditionalElementCreator.CalculateOffsetsVertical(mainGroupSegment, newItem);

            if (newItem.StartSegment == null)
                newItem.StartSegment = new LineBeamAndSegmentUID();

            var line = newItem.StartSegment.SegmentLine;
            // Without a stored start line, the main segment's start beam is looked up by id and
            // its location line is copied. When that beam is not found, the line stays null.
            if (line == null)
            {
                if (CollectorUtils.GetElement(
                    frameManager.FrameHost.Document, 
                    mainGroupSegment.StartSegment.SegmentBeamUID) is FamilyInstance beam)
                {
                    line = beam.GetLocationCurveLineAsCopy();

                    newItem.StartSegment.SegmentLine = line;
                    newItem.StartSegment.SegmentBeam = beam;
                    newItem.StartSegment.SegmentBeamUID = beam.UniqueId;
                }
            }

            return newItem;
        }

        /// <summary>
        /// Only the main segment's DeleteGroup flag decides; the result tells callers to skip
        /// updating the group.
        /// </summary>
        public static bool DeleteAdditionalVerticalGroupIfDeleteNeeded(TotalFrame frame, IGrouping<string, AdditionalVerticalCreateData> group, Document doc)
        {
            var toRet = false;
            AdditionalVerticalCreateData mainGroupSegment = null;
            try
            {
                var minNumber = group.Min(x => x.NumberInGroup);
                mainGroupSegment = group.FirstOrDefault(x => x.NumberInGroup == minNumber);
            }
            catch
            {
            }

            if (mainGroupSegment != null && mainGroupSegment.DeleteGroup)
            {
                // Beams are removed from the document before the data entries are removed from the
                // manager.
                group.ToList().ForEach(x => x.CreatedSegment.ProfileCurve.RemoveAllBeams(doc));
                group.ToList().ForEach(x => frame.AdditionalElementsManager.Vertical.Remove(x));

                toRet = true;
            }

            return toRet;
        }

        /// <summary>
        /// Each element without a group id gets its own new id and becomes the sole first member of
        /// that group.
        /// </summary>
        private static void InitEmptyVerticalAdditionalGroupValues(TotalFrame frame)
        {
            foreach (var x in frame
                    .AdditionalElementsManager.Vertical
                    .FindAll(x => string.IsNullOrWhiteSpace(x.GroupUid)))
            {
                x.Number = 1;
                x.NumberInGroup = 1;
                x.GroupUid = Guid.NewGuid().ToString();
            }
        }
    }
}
