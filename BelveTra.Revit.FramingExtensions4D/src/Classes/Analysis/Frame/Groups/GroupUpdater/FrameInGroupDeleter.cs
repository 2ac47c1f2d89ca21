/*
 * Wraps an update of a framed host that sits in a framing group: BeforeUpdate ungroups that group
 * and saves its state, and AfterUpdate rebuilds the group from that state. The two calls must run
 * in that order on the same instance, because the saved GroupState is the only link between them.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater
{
    public class FrameInGroupDeleter
    {
        private Group _currentGroup;
        private GroupState _groupState;
        private readonly string _progressTitle;
        private readonly FramingHost _frameHost;

        public FrameInGroupDeleter(FramingHost frameHost, string progressTitle)
        {
            _progressTitle = progressTitle;
            _frameHost = frameHost;
        }


        /// <summary>
        /// Returns true only when the host's group is a mirrored framing group; the message is
        /// shown and nothing is ungrouped. Returns false both when the group was ungrouped and when
        /// there is no framing group.
        /// </summary>
        public bool BeforeUpdate()
        {
            var result = false;
            _currentGroup = _frameHost.ParentHost.GetGroup();
            if(_currentGroup != null)
            {
                var isFramingGroup = FrameGroupUtils.IsFramingGroup(_currentGroup);
                if(isFramingGroup)
                {
                        var finder = new UnmirroredFinder();
                    if(finder.IsFrameHostInMirroredGroup(_frameHost, _currentGroup, out var otherHost))
                    {
                        FrameGroupUtils.ShowThisGroupIsMirroredMessage();
                        result = true;
                        _currentGroup = null;
                        return result;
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
                GroupModifier modifier = new GroupModifier(_frameHost.Document, _groupState, _progressTitle);
                // No extra elements are passed, so the group is rebuilt from the saved state
                // alone.
                modifier.ReCreateGroup(new List<Element>());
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
