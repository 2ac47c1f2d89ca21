/*
 * Copies framing from hosts in one model group instance to the matching hosts in the other
 * instances of the same group type. It does this either for all hosts of a picked group or for a
 * single picked host. Hosts are paired by position in the lists that
 * GLOBAL_STATE.GetFrameHostFromElements returns for each instance, and each pair goes to
 * CopyFramesToSimilar.CopyToIdentical with the default copy options. A progress window is shown
 * during the work and hidden in the finally blocks, and a report of copied and skipped groups
 * follows. IsFlippedEqual is also used by GroupDeleter.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Ac.ProgressBar;
    using BelveTra.Common.UI;
    using BelveTra.ElementUtils;
    using BelveTra.Revit.Extentions.Utilities;
    using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create.Persistance;
    using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts;
    using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
    using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
    using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.DB.Structure;
    using Ac.Mui;
    using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.MessageBoxWpfTemplates;

    public class GroupCopier
    {
        /// <summary>
        /// UI document used for prompts, default copy options and the copy calls.
        /// </summary>
        private UIDocument _uiDoc;

        public GroupCopier(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        /// <summary>
        /// Returns Failed when no group is picked, when its type has a single instance, when it has
        /// no frame hosts or when nothing is copied. Otherwise it returns the result of the last
        /// CopyToIdentical call, or Cancelled as soon as a copy is cancelled.
        /// </summary>
        public Result PromptToCopyGroup(string progressCaption)
        {
            Result result = Result.Failed;

            try
            {
                Group group = HostInGroupSelector.PrompToSelectGroup(_uiDoc);
                if (group != null)
                {
                    if (group.GroupType.Groups.Size > 1)
                    {
                        // The source list fixes the order, and the i-th host of each target
                        // instance is treated as the counterpart of sourceHosts[i].
                        List<Element> sourceHosts = GLOBAL_STATE.GetFrameHostFromElements(GroupUtils.GetGroupElements(group));

                        Progress.Show(progressCaption, true);
                        Progress.ShowCancelButton();

                        if (sourceHosts.Any())
                        {
                            // copyStep numbers the target groups for the status line. For example,
                            // with four instances of the type the status runs from 1 of 3 to 3 of
                            // 3, because the selected group is excluded.
                            int copyStep = 1;
                            int groupWithFramesCount = 0;
                            int groupsWithErrorsCount = 0;
                            int totalCopiedHostsCount = 0;

                            foreach (Group targetGroup in group.GroupType.Groups)
                            {
                                if (targetGroup.Id != group.Id)
                                {
                                    List<Element> targetHosts = GLOBAL_STATE.GetFrameHostFromElements(GroupUtils.GetGroupElements(targetGroup));

                                    Progress.SetStatus(string.Format(Localization.GetString("globalMessageCopyingToGoup"), copyStep++, group.GroupType.Groups.Size - 1));

                                    int copyStepLocal = 1;

                                    bool copiedInThisGroup = false;
                                    for (int i = 0; i < sourceHosts.Count; i++)
                                    {
                                        try
                                        {
                                            Progress.SetComment(string.Format(Localization.GetString("globalMessageCopyingTo"), copyStepLocal++, sourceHosts.Count));
                                            // Any exception for a host, such as targetHosts having
                                            // fewer entries than sourceHosts, is swallowed by the
                                            // catch below, and the loop moves on to the next host.
                                            FramingHost frameHostGroup = new FramingHost(sourceHosts[i]);

                                            // Hosts with a unique frame are left out when the
                                            // default options ask for it.
                                            if (CopyFrameOptions.GetDefaultOptions(_uiDoc).DontCopyIfIsUniqueFrame && UniqueFrameFilter.IsUniqueFrame(frameHostGroup))
                                            {
                                                continue;
                                            }

                                            // For walls, a pair whose Flipped values differ is
                                            // skipped. Non-wall hosts always pass this check.
                                            if (!IsFlippedEqual(sourceHosts[i], targetHosts[i]))
                                            {
                                                continue;
                                            }

                                            // A source host without frames is skipped and does not
                                            // count as copied.
                                            WallAndFrames hostWithFrame = WallAndFrames.Get(sourceHosts[i] as HostObject);
                                            if (!hostWithFrame.Frames.Any())
                                            {
                                                continue;
                                            }

                                            // Each call copies one source host to exactly one
                                            // target host, wrapped as a ProfileComparerData.
                                            result = CopyFramesToSimilar.CopyToIdentical(_uiDoc, progressCaption, hostWithFrame, new List<ProfileComparerData>() { new ProfileComparerData(new FramingHost(targetHosts[i])) }, CopyFrameOptions.GetDefaultOptions(_uiDoc), false);

                                            if (result == Result.Cancelled)
                                            {
                                                // Returning here leaves the remaining groups
                                                // untouched and shows no report. The finally block
                                                // still hides the progress window.
                                                return result;
                                            }

                                            // This counts hosts copied, not individual frame
                                            // members.
                                            totalCopiedHostsCount++;
                                            copiedInThisGroup = true;
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    // A group counts as copied if at least one host was copied,
                                    // and as skipped if every host was skipped or threw. The two
                                    // counts therefore add up to the number of target instances.
                                    if (copiedInThisGroup)
                                    {
                                        groupWithFramesCount++;
                                    }
                                    else
                                    {
                                        groupsWithErrorsCount++;
                                    }
                                }
                            }

                            // The report is shown only when the source group had frame hosts.
                            ShowReport(group, groupWithFramesCount, groupsWithErrorsCount, totalCopiedHostsCount, progressCaption);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the numbered report fields with the type name, the number of instances, the copied
        /// groups, the skipped groups and the copied hosts. It tags the data as
        /// "FramingCopyGroupReport" and hides the progress window before the dialog opens.
        /// </summary>
        private void ShowReport(Group sourceGroup, int copiedToGroupCount, int skipedGroupCount, int totalCopiedHostsCount, string title)
        {
            SmartAssembliesMessageData messageD = new SmartAssembliesMessageData();
            messageD.Zero = sourceGroup.GroupType.Name;
            messageD.One = sourceGroup.GroupType.Groups.Size.ToString();
            messageD.Two = copiedToGroupCount.ToString();
            messageD.Three = skipedGroupCount.ToString();
            messageD.Four = totalCopiedHostsCount.ToString();
            messageD.Tag = "FramingCopyGroupReport";

            bool progressBarIsVisible = false;
            if (Progress.IsShown)
            {
                progressBarIsVisible = true;
                Progress.Hide(false);
            }

            Brite.Controls.MessageBoxExInfo messageBoxExInfo = new Brite.Controls.MessageBoxExInfo();

            messageBoxExInfo.FormOwner = new RevitOwnerWindowHandler();
            messageBoxExInfo.Text = "a";
            messageBoxExInfo.Title = title;
            messageBoxExInfo.Icon = Brite.Controls.MessageBoxExIcons.Information;
            messageBoxExInfo.Buttons = new List<Brite.Controls.MessageBoxExButton>()
            {
                new Brite.Controls.MessageBoxExButton("OK", "_" + Localization.GetString("buttonOK")),
            };

            string result = MessageBoxExWPF.Show(messageBoxExInfo, messageD);
        }


        /// <summary>
        /// Copies the framing of one picked host to its counterparts in the other instances of its
        /// group. If more than one host is picked, the selection is cleared and the user is asked
        /// once more. Any result other than exactly one host returns Failed.
        /// </summary>
        public Result PromptToCopySingleGroupItem(string progressCaption)
        {
            Result result = Result.Failed;

            try
            {
                List<HostObject> hosts = FramedHostObjectSelectionManager.PrompToSelectHostObjects(_uiDoc, new FramedHostObjectSelectionFilter(false, null, false), null);
                SelectionUtils.ClearSelection(_uiDoc);

                if (hosts.Count > 1)
                {
                    hosts = FramedHostObjectSelectionManager.PrompToSelectHostObjects(_uiDoc, new FramedHostObjectSelectionFilter(false, null, false), null);
                }

                if (hosts.Count == 1)
                {
                    // Only the main frame of the host is used. A null or frameless result returns
                    // Failed without a message.
                    var hostWithFrame = WallAndFrames.GetMainFrame(new FramingHost(hosts.First()));

                    if (hostWithFrame != null && hostWithFrame.Frames.Any())
                    {
                        // A host outside any group gets a message and the method returns Failed.
                        if (hostWithFrame.FrameHost.DirectFrameHost.GroupId != ElementId.InvalidElementId)
                        {
                            Group sourceGroup = GroupUtils.GetGroup(hostWithFrame.FrameHost.DirectFrameHost);
                            // Both UniqueFrameFilter checks must pass before copying, otherwise
                            // the method returns Failed.
                            if (UniqueFrameFilter.IsCommandAllowedToProceed(hostWithFrame) &&
                                UniqueFrameFilter.IsCommandAllowedToProceedMainSecondaryAssemblySituation(hostWithFrame))
                            {
                                result = CopyToGroupsSingleItem(sourceGroup, hostWithFrame.FrameHost.DirectFrameHost, progressCaption);
                            }
                        }
                        else
                        {

                            MessageBoxUtilities.ShowMessage1(FramingLocalizationUtils.GetString("globalMessageHosIsNotInGroup"), MessageBoxIcon.Exclamation);
                        }

                        
                    }
                }

                return result;
            }
            catch
            {
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the same per-group copy as PromptToCopyGroup, but only for the host found at index
        /// in the source group's host list. It returns Failed when the group is null or its type
        /// has a single instance.
        /// </summary>
        public Result CopyToGroupsSingleItem(Group sourceGroup, Element sourceHost, string progressCaption)
        {
            Result result = Result.Failed;
            try
            {
                if (sourceGroup != null && sourceGroup.GroupType.Groups.Size > 1)
                {
                    List<Element> sourceHosts = GLOBAL_STATE.GetFrameHostFromElements(GroupUtils.GetGroupElements(sourceGroup));

                    // If sourceHost is not in the list, index is -1 and each indexed access throws
                    // inside the per-group try, so every target group is counted as skipped.
                    int index = sourceHosts.FindIndex(x => x.Id == sourceHost.Id);

                    Progress.Show(progressCaption, true);
                    Progress.ShowCancelButton();

                    if (sourceHosts.Any())
                    {
                        int copyStep = 1;
                        int groupWithFramesCount = 0;
                        int groupsWithErrorsCount = 0;
                        int totalCopiedHostsCount = 0;

                        foreach (Group targetGroup in sourceGroup.GroupType.Groups)
                        {
                            if (targetGroup.Id != sourceGroup.Id)
                            {
                                List<Element> targetHosts = GLOBAL_STATE.GetFrameHostFromElements(GroupUtils.GetGroupElements(targetGroup));

                                Progress.SetStatus(string.Format(Localization.GetString("globalMessageCopyingToGoup"), copyStep++, sourceGroup.GroupType.Groups.Size - 1));

                                bool copiedInThisGroup = false;
                                try
                                {
                                    FramingHost frameHostGroup = new FramingHost(sourceHosts[index]);

                                    if (CopyFrameOptions.GetDefaultOptions(_uiDoc).DontCopyIfIsUniqueFrame && UniqueFrameFilter.IsUniqueFrame(frameHostGroup))
                                    {
                                        // Here continue moves straight to the next target group
                                        // and bypasses the counters below. A group skipped for a
                                        // unique frame, a flip mismatch or missing frames is
                                        // therefore counted in neither total.
                                        continue;
                                    }

                                    if (!IsFlippedEqual(sourceHosts[index], targetHosts[index]))
                                    {
                                        continue;
                                    }

                                    WallAndFrames hostWithFrame = WallAndFrames.Get(sourceHosts[index] as HostObject);
                                    if (!hostWithFrame.Frames.Any())
                                    {
                                        continue;
                                    }

                                    result = CopyFramesToSimilar.CopyToIdentical(_uiDoc, progressCaption, hostWithFrame, new List<ProfileComparerData>() { new ProfileComparerData(new FramingHost(targetHosts[index])) }, CopyFrameOptions.GetDefaultOptions(_uiDoc), false);

                                    if (result == Result.Cancelled)
                                    {
                                        // Cancelling stops before any report is shown, and the
                                        // finally block hides the progress window.
                                        return result;
                                    }

                                    totalCopiedHostsCount++;
                                    copiedInThisGroup = true;
                                }
                                catch
                                {
                                }

                                if (copiedInThisGroup)
                                {
                                    groupWithFramesCount++;
                                }
                                else
                                {
                                    groupsWithErrorsCount++;
                                }
                            }
                        }

                        ShowReport(sourceGroup, groupWithFramesCount, groupsWithErrorsCount, totalCopiedHostsCount, progressCaption);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false only when both elements are walls with different Flipped values. For any
        /// other pair, or when reading Flipped throws, it returns true so that the pair is
        /// processed.
        /// </summary>
        public static bool IsFlippedEqual(Element host1, Element host2)
        {
            try
            {
                Wall wall1 = host1 as Wall;
                Wall wall2 = host2 as Wall;

                if (wall1 != null && wall2 != null)
                {
                    return wall1.Flipped == wall2.Flipped;
                }
            }
            catch
            {
            }

            return true;
        }
    }
}
