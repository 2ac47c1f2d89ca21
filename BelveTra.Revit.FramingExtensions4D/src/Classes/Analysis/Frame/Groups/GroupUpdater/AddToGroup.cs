/*
 * Adds framing content to an existing model group: the user picks the group, the code collects
 * frame elements, hosts and openings, and the group is rebuilt around them. Both public entry
 * points end in AddsToGroup. Prompt gathers content for hosts that are already members, and
 * PromptToAddFramingHostsToGroup brings in new hosts that are in no group. AddsToGroup saves a
 * GroupState, ungroups, and passes the state plus the collected elements to
 * GroupModifier.ReCreateGroup. Every call uses the UIDocument and progress title fixed at
 * construction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater
{
   public class AddToGroup
   {

      private readonly UIDocument _uiDoc;
      private readonly string _progressTitle;

      public AddToGroup(UIDocument uiDoc, string progressTitle)
      {

         _progressTitle = progressTitle;
         _uiDoc = uiDoc;
      }

      public Result Prompt( )
      {

         // A null group means the pick produced nothing; no work is done, but Succeeded is still
         // returned, as on every path.
         Group group = FrameGroupUtils.PromtToSelctGroup(_uiDoc);
         if(group != null)
         {
            var hostFilter = new FramedHostObejctSelectionFilter(false);
            List<HostObject> hosts = group.GetAllGroupElements().Where(x => hostFilter.AllowElement(x)).Cast<HostObject>().ToList();

            List<WallAndFrames> wallsWithFrames = hosts.Select(x => WallAndFrames.Get(x)).ToList();
            if(wallsWithFrames.Any())
            {
               // includeHost stays false because these hosts are already group members; only their
               // frame elements and openings are gathered.
               AddsToGroup(group, wallsWithFrames);
            }
         }
         return Result.Succeeded;
      }

      public Result PromptToAddFramingHostsToGroup( )
      {
         Group group = FrameGroupUtils.PromtToSelctGroup(_uiDoc);
         if(group != null)
         {

            // The current selection is used, or a multi-select prompt restricted by
            // HostObjectNotInGroup.
            var selectedHosts = FramedHostObjectSelectionManager.GetSelectedOrPromtWithMultiSelect(_uiDoc, FramingLocalizationUtils.GetString("globalMessageMultiSelectElementsForGroup", ""), new HostObjectNotInGroup());
            var wallsWithFrames = selectedHosts.Select(x => WallAndFrames.Get(x)).ToList();


            if(wallsWithFrames.Any())
            {
               // Passing true also adds each host's ParentHost, since these hosts are not yet
               // members.
               AddsToGroup(group, wallsWithFrames, true);
            }
         }
         return Result.Succeeded;
      }

      private void AddsToGroup(Group group, List<WallAndFrames> selected, bool includeHost = false)
      {
         try
         {
            // Any exception before the group is ungrouped ends the operation silently and leaves
            // the group as it was at that point.
            var elements = selected.SelectMany(x => FrameGroupUtils.GetElementsFromFrame(x, _uiDoc.Document)).Cast<Element>().ToList();

            if(includeHost)
            {
               elements.AddRange(selected.Select(x => x.FrameHost.ParentHost));
            }


            try
            {
               // A failure while looking up openings is swallowed, so the frame elements and hosts
               // gathered above are still added.
               elements.AddRange(selected.SelectMany(x => x.FrameHost.GetFrameHostOpenings(true)));
            }
            catch
            {
            }


            var existingMembers = group.GetMemberIds();
            // All returns true for an empty list, so a selection that yields no elements also ends
            // with the nothing-new message.
            var allEelemnetsAlreadyAdded = elements.All(el => existingMembers.Contains(el.Id));

            if(allEelemnetsAlreadyAdded)
            {
               MessageBoxUtilities.ShowMessage1($"There is nothing new to add", MessageBoxIcon.Information, true, false);
               return;
            }

            // GroupState reads members, type and location from the live group, so it has to be
            // built before UngroupMembers breaks the group apart.
            GroupState state = new GroupState(group);
            group.UngroupMembers();

            try
            {
               var modifier = new GroupModifier(_uiDoc.Document, state, _progressTitle);

               modifier.ReCreateGroup(elements);
            }
            catch(System.Exception ex)
            {
               MessageBoxUtilities.ShowMessage1($"The group could not be recreated: {ex.Message}", MessageBoxIcon.Error, true, false);
            }
         }
         catch
         {

         }
      }



   }

}
