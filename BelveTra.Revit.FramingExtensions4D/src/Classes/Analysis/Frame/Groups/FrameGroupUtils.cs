/*
 * Helpers for framing groups, which are model groups for which FrameGroupInfoProvider returns
 * info. They collect the family instances of frames, let the user pick a framing group, and
 * resolve a group's original group and host objects. They also keep frames whose beams sit in
 * groups out of a copy selection. The static AddDetails flag is shared state read by both
 * GetElementsFromFrame overloads, so setting it changes every later call.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Ac.Mui;
    using BelveTra.ElementUtils;
    using BelveTra.ElementUtils.SelectionFilter;
    using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create.Persistance;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
    using BelveTra.Revit.Extentions.Utilities;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    
    public static class FrameGroupUtils
    {
        /// <summary>
        /// Flattens the elements of every frame on the host through the TotalFrame overload, so
        /// AddDetails applies to each of them.
        /// </summary>
        public static List<FamilyInstance> GetElementsFromFrame(WallAndFrames hostAndFrames, Document doc)
        {
            return hostAndFrames.Frames.SelectMany(x => GetElementsFromFrame(x, doc)).ToList();
        }

        public static List<FamilyInstance> GetElementsFromFrame(TotalFrame frame, Document doc)
        {
            // AddDetails is passed to GetAllFrameBeams and also decides whether the details on the
            // vertical face are appended after the beams.
            List<FamilyInstance> result = frame.GetAllFrameBeams(doc, AddDetails);

            if (AddDetails)
            {
                result.AddRange(frame.AdditionalElementsManager.GetAllDetailsOnVerticalFace(doc));
            }

            return result;
        }

        public static Group PromtToSelctGroup(this UIDocument uiDoc)
        {
            // Only groups that carry framing group info can be picked, so ordinary model groups
            // are rejected during the prompt.
            PredicateSelectionFilter selectionFilter = new PredicateSelectionFilter((e) => e is Group && new FrameGroupInfoProvider().Provide(e) != null);
            return SelectionUtils.PromptUserToSelectInModel(uiDoc, Autodesk.Revit.UI.Selection.ObjectType.Element, selectionFilter, "Select Group") as Group;
        }

        public static Group GetOriginalGroup(this Group currentGroup)
        {
            // Any exception while reading the info or resolving the original group is swallowed
            // and returns null, the same as a group without info.
            try
            {
                FrameGroupInfo info = new FrameGroupInfoProvider().Provide(currentGroup);

                if (info != null)
                {
                    return info.GetOriginalGroup(currentGroup.Document);
                }
            }
            catch
            {
            }

            return null;
        }

        public static List<Element> GetHostObjectsInGroup(Group group)
        {
            var hostFilter = FramedHostObjectSelectionManager.GetHostObjectSelectionFilter(false);
            return GroupUtils.GetAllGroupElements(group).Where(x => hostFilter.AllowElement(x)).ToList();
        }

        /// <summary>
        /// Process-wide switch, off by default, read by GetElementsFromFrame.
        /// </summary>
        public static bool AddDetails = false;

        public static void ShowThisGroupIsMirroredMessage()
        {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageFramingGroupIsMirrored"), MessageBoxIcon.Exclamation);
        }

        //It is implement in a simple way: it prevents from copying frames that are in groups.
        public static List<WallAndFrames> FilterOutFramesInFramingGroup(List<WallAndFrames> selectedFrames)
        {
            // A frame is held back only when its parent host is in a framing group and at least
            // one of its beams is itself a group member. The input list is changed in place and
            // also returned.
            var framesInFramingGroup = selectedFrames.FindAll(x => FrameGroupUtils.IsFramingGroup(GroupUtils.GetGroup(x.FrameHost.ParentHost)));
            var inFramingGroupWithBeam = framesInFramingGroup.FindAll(x => x.GetAllFrameBeams(x.FrameHost.Document).Any(y => y.GroupId != ElementId.InvalidElementId));
            if (inFramingGroupWithBeam.Any())
            {
                MessageBoxUtilities.ShowMessage1("Some fames are in Groups. They will be skiped. Use 'Remove Framings from Group' command first.", MessageBoxIcon.Exclamation);
                // Removal is by parent host id, so every entry that shares that host is dropped.
                selectedFrames.RemoveAll(x => inFramingGroupWithBeam.Any(y => y.FrameHost.ParentHost.Id == x.FrameHost.ParentHost.Id));
            }

            return selectedFrames;
        }

        public static bool IsFramingGroup(Group group)
        {
            if (group == null)
            {
                return false;
            }

            FrameGroupInfo info = new FrameGroupInfoProvider().Provide(group);
            return info != null;
        }
    }
}
