/*
 * Removes framing from matching hosts across instances of a model group through a caller-supplied
 * delete callback, then reports cleared and skipped groups. The hosts of the selected group fix
 * the order, and each instance's hosts are paired with them by list position. Pairs of walls whose
 * flip state differs are skipped. When GLOBAL_SETTINGS.ModelGroupInstanceAffectFrameHostIdentity
 * is on, only the selected instance is cleared; otherwise every instance of its type is cleared,
 * the selected one included. A progress window is shown during the work and hidden in finally.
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
    using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create.Persistance;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
    using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Ac.Mui;
    using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
    using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.MessageBoxWpfTemplates;

    public class GroupDeleter
    {
        private UIDocument _uiDoc;
        /// <summary>
        /// Called once per host with that host's frames, an empty stud list and false. Its Result
        /// is passed through, and Cancelled stops all work.
        /// </summary>
        private Func<List<WallAndFrames>, List<DataClasses.StudInfo>, bool, Result> _deleteCallback;

        public GroupDeleter(UIDocument uiDoc, Func<List<WallAndFrames>, List<DataClasses.StudInfo>, bool, Result> deleteCallback)
        {
            _deleteCallback = deleteCallback;
            _uiDoc = uiDoc;
        }

        /// <summary>
        /// Returns Failed when no group is picked, when it has no frame hosts or when nothing is
        /// cleared. Otherwise it returns the result of the last callback, or Cancelled right away.
        /// </summary>
        public Result PromptToCopyGroup(string progressCaption)
        {
            Result result = Result.Failed;

            try
            {
                Group group = HostInGroupSelector.PrompToSelectGroup(_uiDoc);
                if (group != null)
                {
                    // A group's own type lists at least that group, so this test lets every picked
                    // group through, while GroupCopier requires two instances.
                    if (group.GroupType.Groups.Size >= 1)
                    {
                        List<Element> sourceHosts = GLOBAL_STATE.GetFrameHostFromElements(GroupUtils.GetGroupElements(group));

                        Progress.Show(progressCaption, true);
                        Progress.ShowCancelButton();

                        if (sourceHosts.Any())
                        {
                            int copyStep = 1;
                            int groupWithFramesCount = 0;
                            int groupsWithErrorsCount = 0;
                            int totalClearedHostsCount = 0;

                            GroupSet groupSetToIterate = group.GroupType.Groups;
                            // With the setting on, a set holding only the selected group replaces
                            // the type's instances. For example, a type with five instances is
                            // then cleared in one group instead of five.
                            if (GLOBAL_SETTINGS.ModelGroupInstanceAffectFrameHostIdentity)
                            {
                                groupSetToIterate = new GroupSet();
                                groupSetToIterate.Insert(group);
                            }

                            foreach (Group targetGroup in groupSetToIterate)
                            {
                                List<Element> deleteHosts = GLOBAL_STATE.GetFrameHostFromElements(GroupUtils.GetGroupElements(targetGroup));

                                Progress.SetStatus(string.Format(Localization.GetString("globalMessageDeletingFromGoup"), copyStep++, groupSetToIterate.Size));

                                int copyStepLocal = 1;

                                bool copiedInThisGroup = false;
                                for (int i = 0; i < sourceHosts.Count; i++)
                                {
                                    try
                                    {
                                        Progress.SetComment(string.Format(Localization.GetString("globalMessageDeletingFrames"), copyStepLocal++, sourceHosts.Count));

                                        // sourceHosts[i] only supplies the flip state to compare
                                        // against. The frames that are deleted come from
                                        // deleteHosts[i] of the instance being processed, which is
                                        // the same host when that instance is the selected group.
                                        if (!GroupCopier.IsFlippedEqual(sourceHosts[i], deleteHosts[i]))
                                        {
                                            continue;
                                        }

                                        WallAndFrames hostWithFrame = WallAndFrames.Get(deleteHosts[i] as HostObject);
                                        if (!hostWithFrame.Frames.Any())
                                        {
                                            continue;
                                        }

                                        result = _deleteCallback.Invoke(new List<WallAndFrames>() { hostWithFrame }, new List<DataClasses.StudInfo>(), false);

                                        // Returning here shows no report, and the finally block
                                        // hides the progress window.
                                        if (result == Result.Cancelled)
                                        {
                                            return result;
                                        }

                                        totalClearedHostsCount++;
                                        copiedInThisGroup = true;
                                    }
                                    catch
                                    {
                                    }
                                }

                                // A failing host, for example when deleteHosts is shorter than
                                // sourceHosts, is swallowed inside the loop. A group counts as
                                // cleared if any host was cleared, and as skipped otherwise.
                                if (copiedInThisGroup)
                                {
                                    groupWithFramesCount++;
                                }
                                else
                                {
                                    groupsWithErrorsCount++;
                                }
                            }

                            // The report is shown only when the selected group had frame hosts.
                            ShowReport(group, groupWithFramesCount, groupsWithErrorsCount, totalClearedHostsCount, progressCaption);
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
        /// Uses the same report layout as GroupCopier, tagged "FramingDeleteGroupReport", where the
        /// fourth number counts cleared hosts.
        /// </summary>
        private void ShowReport(Group sourceGroup, int copiedToGroupCount, int skipedGroupCount, int totalClearedHostsCount, string title)
        {
            SmartAssembliesMessageData messageD = new SmartAssembliesMessageData();
            messageD.Zero = sourceGroup.GroupType.Name;
            messageD.One = sourceGroup.GroupType.Groups.Size.ToString();
            messageD.Two = copiedToGroupCount.ToString();
            messageD.Three = skipedGroupCount.ToString();
            messageD.Four = totalClearedHostsCount.ToString();
            messageD.Tag = "FramingDeleteGroupReport";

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
    }
}
