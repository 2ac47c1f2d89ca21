/*
 * Rebuilds a Revit group after its framing has changed and carries the result to every group of
 * the same type. ReCreateGroup makes a new group from the new element ids plus the ids recorded in
 * the GroupState. It stores frame group info on the new group, switches each same-type group to
 * the new type, deletes the old type once it is unused, restores the type name and then fixes the
 * framing in each switched group. RemoveFromGroup first trims the recorded ids and then calls
 * ReCreateGroup, so both paths share one rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater
{
    public class GroupModifier
    {
        /// <summary>
        /// Snapshot of the group taken before it was ungrouped; RemoveFromGroup edits its
        /// OriginalElementsInGroup list in place, so those changes reach ReCreateGroup.
        /// </summary>
        private readonly GroupState _groupState;
        private readonly Document _doc;
        private readonly string _progressTitle;

        public GroupModifier(Document doc, GroupState groupState, string progressTitle)
        {
            _doc = doc;
            _groupState = groupState;
            _progressTitle = progressTitle;
        }

        /// <summary>
        /// The progress window and the disabled FrameCopyTriggerUpdater are restored in finally, so
        /// they come back even if a step throws; with a null _groupState only the window is shown
        /// and hidden.
        /// </summary>
        public void ReCreateGroup<T>(IEnumerable<T> newElements) where T : Element
        {
            try
            {
                ProgressUtilities.Show(_progressTitle);

                FrameCopyTriggerUpdater.AllowExecution = false;

                if (_groupState != null)
                {
                    ProgressUtilities.SetStatus("Updating Group");
                    GlobalTransaction.CommitTransactionWallPlus();

                    // Creates the new group

                    var newElementsInGroup = newElements.Select(x => x.Id)
                        .Concat(_groupState.OriginalElementsInGroup).Distinct().ToList();
                    // The id list joins new and original ids without duplicates, e.g. new {5,6}
                    // and original {6,7} give {5,6,7}.
                    var newGroup = GroupUtils.NewGroup(_doc, newElementsInGroup);
                    GlobalTransaction.CommitTransactionWallPlus();
                    
                    // Must follow NewGroup, since the delta is recalculated from the created
                    // group; the GroupChangeTypeOriginSynch built below gets the same GroupState.
                    _groupState.Location.RecalculateDelta(newGroup);
                    
                    FrameGroupInfo fagi = null;
                    
                    // A former main group gets fresh frame group info, also kept in fagi and later
                    // written onto each retyped group; otherwise the old info is copied to the new
                    // group and fagi stays null, so the second loop leaves the other groups' info
                    // alone.
                    if (_groupState.WasOriginalMainGroup)
                    {
                        fagi = new FrameGroupInfo(newGroup);
                        var fagip = new FrameGroupInfoProvider();
                        fagip.SetValue(newGroup, fagi);
                    }
                    else
                    {
                        var fagip = new FrameGroupInfoProvider();
                        fagip.SetValue(newGroup, _groupState.GroupInfo);
                    }
                    
                    // ReTypes other groups
                    var currentGroupId = 0;
                    
                    ProgressUtilities.SetStatus("Fixing Groups");
                    
                    var changeTypeSynch = new GroupChangeTypeOriginSynch(_groupState);
                    
                    foreach (var oldGroupInList in _groupState.SameGroupTypeGroups)
                    {
                        ProgressUtilities.SetComment(
                            string.Format(FramingLocalizationUtils.GetString("globalCaptionOneOfElements"),
                                ++currentGroupId, _groupState.SameGroupTypeGroups.Count)
                        );

                        // Foreach iteration variables cannot be passed by ref, so ChangeTypeId
                        // gets a local copy while ApplyDelta still receives the loop variable.
                        var oldGroupInListA = oldGroupInList;
                        
                        ElementInfoUtils.ChangeTypeId(ref oldGroupInListA, newGroup.GroupType.Id);
                        changeTypeSynch.ApplyDelta(oldGroupInList);
                    }

                    // Deletes the old group type if no groups attached
                    if (_groupState.OriginalGroupType.Groups.Size == 0)
                    {
                        // Reached only when no instance of the original type remains after the
                        // retyping loop.
                        DocumentUtils.DeleteElement(_groupState.OriginalGroupType);
                    }
                    
                    // Sets the name
                    newGroup.GroupType.Name = _groupState.OriginalGroupTypeName;
                    GlobalTransaction.CommitTransactionWallPlus();

                    ProgressUtilities.SetStatus("Fixing Frames in Groups");
                    
                    // Fixes frames in groups
                    currentGroupId = 0;

                    // Second pass over the same groups, now of the new type: each one's frames are
                    // fixed against its own members.
                    foreach (var oldGroupInList in _groupState.SameGroupTypeGroups)
                    {
                        ProgressUtilities.SetComment(
                            string.Format(FramingLocalizationUtils.GetString("globalCaptionOneOfElements"),
                                ++currentGroupId, _groupState.SameGroupTypeGroups.Count)
                        );

                        FixFramesInGroup(oldGroupInList);
                        
                        // Updates Frame Group Id

                        if (fagi != null)
                        {
                            var fagip = new FrameGroupInfoProvider();
                            fagip.SetValue(oldGroupInList, fagi);
                        }
                    }
                }
            }
            finally
            {
                ProgressUtilities.Hide();

                FrameCopyTriggerUpdater.AllowExecution = true;
            }
        }

        /// <summary>
        /// Gathers everything tied to the selected hosts: their frame elements, the parent hosts
        /// with their dependant elements, and the frame host openings, deduplicated by id.
        /// </summary>
        public void RemoveFromGroup(Group group, IEnumerable<WallAndFrames> selected)
        {
            var elementsToRemove = selected.SelectMany(x => FrameGroupUtils.GetElementsFromFrame(x, group.Document)).Cast<Element>().ToList();
            elementsToRemove.AddRange(selected.Select(x => x.FrameHost.ParentHost));
            elementsToRemove.AddRange(selected.Select(x => x.FrameHost.ParentHost)
                .SelectMany(h => h.GetAllDependantElements()));
            
            elementsToRemove.AddRange(selected.Select(x => x.FrameHost).SelectMany(h => h
                .GetFrameHostOpenings(true)));
            
            elementsToRemove = elementsToRemove.DistinctByExt(x => x.Id).ToList();
            
            var groupElementIds = group.GetMemberIds();
            
            // True if all group members are to be removed
            var shouldRemoveGroup = groupElementIds.All(x => elementsToRemove.Any(remove => remove.Id == x));
            
            // If the removal set covers every member id, nothing is changed. Otherwise the group
            // is ungrouped, the removed ids are dropped from the snapshot and the group is rebuilt
            // with no new elements, e.g. members {1,2,3} minus {2} rebuild from {1,3}.
            if (!shouldRemoveGroup)
            {
                group.UngroupMembers();
                _groupState.OriginalElementsInGroup.RemoveAll(existing => elementsToRemove.Any(toDelete => toDelete.Id == existing));
                
                RemoveAnalyticalModelSticks(elementsToRemove);
                
                ReCreateGroup(new List<FamilyInstance>());
            }
        }

        /// <summary>
        /// Drops recorded ids of analytical model sticks whose physical element, found through
        /// GetElementId, is being removed, so no such stick is regrouped; all other ids are kept.
        /// </summary>
        private void RemoveAnalyticalModelSticks(List<Element> elementsToRemove)
        {
            _groupState.OriginalElementsInGroup.RemoveAll(id =>
            {
                var element = _doc.GetElement(id);
                if (element is AnalyticalModelStick stick)
                {
                    var stickFramingElementId = stick.GetElementId();
                    return elementsToRemove.Any(x => x.Id == stickFramingElementId);
                }
                return false;
            });
        }

        // Fixes framing in the group
        private void FixFramesInGroup(Group group)
        {
            // A null group is ignored; each frame host among the members is fixed with the full
            // member list and committed on its own.
            if (group != null)
            {
                var groupMembers = group.GetAllGroupElements();
                
                var frameHosts = groupMembers.GetFrameHostFromElements();

                foreach (HostObject frameHost in frameHosts)
                {
                    var updatedFrameDetails =
                        FrameCopyMapper.FixFramesInSelectedFrameHost(new BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FramingHost(frameHost), groupMembers);
                    
                    GlobalTransaction.CommitTransactionWallPlus();
                }
            }
        }
    }
}
