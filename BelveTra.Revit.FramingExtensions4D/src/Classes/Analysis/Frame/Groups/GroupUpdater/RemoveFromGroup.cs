/*
 * Lets the user pick framed hosts that sit in frame groups and takes them out of their groups. The
 * picks are grouped by the parent host's group id, so each group is handled once. Mirrored groups
 * are reported and skipped; the rest go through GroupModifier.RemoveFromGroup inside a per-group
 * error handler.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows.Forms;
using Document = Autodesk.Revit.DB.Document;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater
{
    public class RemoveFromGroup
    {
        private readonly UIDocument _uiDoc;
        private readonly string _progressTitle;
        
        public RemoveFromGroup(UIDocument uiDoc, string progressTitle)
        {
            _progressTitle = progressTitle;
            _uiDoc = uiDoc;
        }
        
        public Result Prompt()
        {
            var selected = FramedHostObjectSelectionManager.PrompToSelectHostObjects(_uiDoc,
                new FramedHostObjectInFrameGroupFilter());

            var wallAndFrames = selected.Select(x => WallAndFrames.Get(x)).ToList();

            if (wallAndFrames.Any())
            {
                foreach (var groupedByGroupFramingHost in wallAndFrames.GroupBy(x => x.FrameHost.ParentHost.GroupId))
                {
                    // GroupBy never yields an empty group, so the first item always exists, and
                    // every item shares its group id and so its group.
                    var frameHost =groupedByGroupFramingHost.FirstOrDefault().FrameHost;
                
                    var group = frameHost.ParentHost.GetGroup();
                
                    var mirrored = new UnmirroredFinder().IsFrameHostInMirroredGroup(frameHost, group, out var notUsed);

                    if (mirrored)
                    {
                        FrameGroupUtils.ShowThisGroupIsMirroredMessage();
                    }
                    else
                    {
                        RemovesFromGroup(group, groupedByGroupFramingHost);    
                    }
                }
            }

            // Succeeded is returned even when groups were skipped or an error was reported.
            return Result.Succeeded;
        }

        /// <summary>
        /// The GroupState is taken before GroupModifier ungroups the members; an exception is
        /// caught here and shown as an error, so Prompt moves on to the next group.
        /// </summary>
        private void RemovesFromGroup(Group group, IEnumerable<WallAndFrames> selected)
        {
            try
            {
                var gs = new GroupState(group);

                new GroupModifier(group.Document, gs, _progressTitle).RemoveFromGroup(group, selected);
            }
            catch (System.Exception ex)
            {
                MessageBoxUtilities.ShowMessage1($"The group could not be recreated: {ex.Message}", MessageBoxIcon.Error, true, false);
            }
        }
    }
}
