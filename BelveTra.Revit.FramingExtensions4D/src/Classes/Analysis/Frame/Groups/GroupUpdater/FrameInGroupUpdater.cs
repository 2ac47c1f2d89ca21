/*
 * Wraps an update of a frame managed by WallFramingManager. BeforeUpdate ungroups the host's
 * framing group and saves a GroupState, and AfterUpdate rebuilds the group with the frame's
 * elements. The group is broken only when at least one of the frame's beams is a member of it.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater
{
   public class FrameInGroupUpdater
   {
      private readonly WallFramingManager _frameManager;
      private Group _currentGroup;
      private GroupState _groupState;
      private readonly string _progressTitle;

      public FrameInGroupUpdater(WallFramingManager frameManager, string progressTitle)
      {
         _progressTitle = progressTitle;
         _frameManager = frameManager;
      }


      /// <summary>
      /// Returns true only for a mirrored framing group, after showing the message; every other
      /// path returns false, whether or not the group was ungrouped.
      /// </summary>
      public bool BeforeUpdate()
      {
         var result = false;
            _currentGroup = _frameManager.FrameHost.ParentHost.GetGroup();
         if(_currentGroup != null)
         {
            var isFramingGroup = FrameGroupUtils.IsFramingGroup(_currentGroup);
            if(isFramingGroup)
            {
                    var finder = new UnmirroredFinder();
                    if(finder.IsFrameHostInMirroredGroup(_frameManager.FrameHost, _currentGroup, out var otherHost))
                    {
                        FrameGroupUtils.ShowThisGroupIsMirroredMessage();
                        result = true;
                        _currentGroup = null;
                        return result;
                    }

               // Membership is judged by the beams' GroupId; if no beam is in the group,
               // _groupState stays unset and AfterUpdate does nothing.
               var frameIsMember = _frameManager.Frame.GetAllFrameBeams(_frameManager.FrameHost.Document, true, false)
                                                      .Any(x => x.GroupId == _currentGroup.Id);
               if(!frameIsMember)
               {
                  return false;
               }

               UnGroup();
               return result;
            }

         }
         return result;
      }


      public void AfterUpdate()
      {
         if(_groupState != null)
         {
            GroupModifier modifier = new GroupModifier(_frameManager.FrameHost.Document, _groupState, _progressTitle);
            // The frame's elements are gathered at this point, after the update, so the rebuilt
            // group receives them in their current state.
            modifier.ReCreateGroup(FrameGroupUtils.GetElementsFromFrame(_frameManager.Frame, _frameManager.FrameHost.Document));
         }
      }

      private void UnGroup()
      {

         if(_currentGroup != null)
         {
            _groupState = new GroupState(_currentGroup);
            _currentGroup.UngroupMembers();
         }
      }

   }

}
