using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater
{
    // Processes group frame updates
    public class GroupFramer
    {
        private readonly WallFramingManager _frameManager;

        // Currently updating group
        private Group _currentGroup;

        // State of the currently being updated group
        private GroupState _groupState;

        // Title for progress bar
        private readonly string _progressTitle;

        public GroupFramer(WallFramingManager frameManager, string progressTitle)
        {
            _progressTitle = progressTitle;
            _frameManager = frameManager;
        }

        // Method called before the frame update.
        public bool BeforeFrame()
        {
            // Returns true only when the host sits in a mirrored framing group; every other path
            // returns false so framing goes ahead.
            var wasCancelled = false;

            // Get a group that host is in
            _currentGroup = _frameManager.FrameHost.ParentHost.GetGroup();

            // If element is in a group
            if (_currentGroup != null)
            {
                // Check if it is a frame group
                var isFrameGroup = FrameGroupUtils.IsFramingGroup(_currentGroup);

                if (isFrameGroup)
                {
                    // The unmirrored host found by this check is not used here; only the mirrored
                    // flag decides.
                    var unmirroredFrame = new UnmirroredFinder();

                    // Check if it is in a mirrored group
                    var isMirroedGroup = unmirroredFrame.IsFrameHostInMirroredGroup(_frameManager.FrameHost, _currentGroup,
                        out var unmirroredFrameHost);

                    // A mirrored frame group cannot be updated.
                    if (isMirroedGroup)
                    {
                        // Cancels the operation
                        FrameGroupUtils.ShowThisGroupIsMirroredMessage();
                        // Clearing the group and skipping the state keeps AfterFrame from
                        // rebuilding a group whose update was refused.
                        wasCancelled = true;
                        _currentGroup = null;
                        return wasCancelled;
                    }

                    // The state is captured before framing changes the group, so the rebuild can
                    // restore its members, type name and sibling instances.
                    _groupState = new GroupState(_currentGroup);
                }
            }

            return wasCancelled;
        }

        // Method called after frame execution
        public void AfterFrame()
        {
            // If it is in a frame group
            if (_groupState != null)
            {
                // Failures while ungrouping are swallowed so the group is still rebuilt from the
                // new frame elements.
                try
                {
                    // Make sure that a group is valid, ungroup.
                    if (!_groupState.Group.IsValidElement())
                    {
                        // Framing can invalidate the captured group; the host's current group is
                        // looked up again and its state recaptured.
                        var group = _frameManager.FrameHost.ParentHost.GetGroup();

                        if (group != null)
                        {
                            _groupState = new GroupState(group);
                        }
                    }

                    _groupState.Group.UngroupMembers();
                }
                catch
                {
                    // ignored
                }

                // Runs only when BeforeFrame captured a state, meaning the host was in a
                // non-mirrored framing group.
                var frame = _frameManager.Frame;
                
                var newGroup = FrameGroupUtils.GetElementsFromFrame(frame, _frameManager.FrameHost.Document);
                    
                // Re-create the group on new frame elements
                new GroupModifier(_frameManager.FrameHost.Document, _groupState, _progressTitle).ReCreateGroup(newGroup);
            }
        }
    }
}
