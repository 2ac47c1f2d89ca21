/*
 * Decides what to do with a framing host before it is framed, based on the frames already stored
 * on it. When the host already holds frames for the requested layer, the user is asked whether to
 * delete and reframe, update or skip. The choice can be remembered through a ref argument, so that
 * later hosts in the same run reuse it without a dialog. Global framing resolutions take priority
 * over the dialog. The progress bar is hidden while any dialog is open and shown again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.ElementUtils;
using Brite.Controls;
using System.Windows.Forms;
using BelveTra.Common.UI;
using BelveTra.Utilities.AppDomainUtils;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Actions;

public static class FrameActionUtils
{
    /// <summary>
    /// Returns Frame when the host has no frame info. It returns ClearAndReFrame when the stored
    /// frames name another element's UniqueId, and Skip when a stored frame has lost its main
    /// layer. The remembered, resolved or chosen action applies only when a frame exists for csl.
    /// In every other case, including any exception, it returns defaultFrameAction. layerFrames is
    /// filled only when a frame is found for csl.
    /// </summary>
    public static FrameAction PreProccessFrameHost(FramingHost frameHost, CompoundStructureLayerInfo csl, out WallAndFrames? layerFrames, ref FrameAction frameActionForAllConficts,
        bool prompUser = true, FrameAction defaultFrameAction = FrameAction.Frame)
    {
        layerFrames = null;
        try
        {

            if (!frameHost.HasFrameInfo()) return FrameAction.Frame;
            var requeset = new WallAndFrames(frameHost);
            var framesInHost =frameHost.GetTotalFramesFromElement();
            requeset.Frames = framesInHost;


            if (framesInHost.Any())
            {
                // Only the first frame is checked. Its stored wall UID must equal this host's
                // UniqueId, or the whole host is cleared and reframed without asking.
                if (framesInHost[0].CommonWallFrameInfo.WallUID != frameHost.UniqueId)
                {
                  return FrameAction.ClearAndReFrame;
                }

                if (prompUser)
                {
                    // A frame without a main layer means the host's layer structure no longer
                    // matches what was framed. The user is warned and the host is skipped.
                    if (requeset.Frames.Any(x => x.LayerInfo.MainLayer == null))
                    {
                        Ac.ProgressBar.Progress.Hide(false);
                        FrameHostStructureChanged(frameHost);
                        Ac.ProgressBar.Progress.Show(false);
                        return FrameAction.Skip;
                    }

                    var layerFrame = requeset.GetLayerFrame(frameHost.Document, csl);
                       
                    if (layerFrame != null)
                    {
                        // The request is narrowed to the single frame of the requested layer
                        // before it is handed back through layerFrames.
                        requeset.Frames = new List<TotalFrame>();
                        requeset.AddFrame(layerFrame);
                        layerFrames = requeset;
                        // Any value other than PromtToSelectAction is an answer already remembered
                        // from an earlier conflict, so it is reused without prompting.
                        if (frameActionForAllConficts != FrameAction.PromtToSelectAction) return frameActionForAllConficts;
                        var isDefaulted = false;
                        var action = defaultFrameAction;
                        if (GLOBAL_SETTINGS.ResolveFramingQuestions.HasResolutions())
                        {
          
                            return GLOBAL_SETTINGS.ResolveFramingQuestions.ResolveAlreadyFramed();
                        }

                        var result = PromptToSelectAnswerFrame(frameHost, out isDefaulted);

                        // The strings match the button ids built in PromptToSelectAnswerFrame. Any
                        // other result keeps defaultFrameAction.
                        switch (result)
                        {
                            case "Skip":
                                action = FrameAction.Skip;
                                break;
                            case "Delete":
                                action = FrameAction.DeleteAndReframe;
                                break;
                            case "Update":
                                action = FrameAction.Update;
                                break;
                        }

                        // When the user ticked the option check, the ref argument is set to this
                        // action, so later calls for other hosts return it at the check above.
                        if (isDefaulted) frameActionForAllConficts = action;
                        return action;
                    }
                }
            }
            else
            {
               // A host that has frame info but no frames left has its stored entity removed, and
               // the method falls through to defaultFrameAction.
               frameHost.DeleteEntity();
            }
        }
        catch
        {
            // ignored
        }
        return defaultFrameAction;
    }


    /// <summary>
    /// Shows a warning naming the parent host's mark, id and host object type, formatted into a
    /// localized template.
    /// </summary>
    public static void FrameHostStructureChanged(FramingHost frameHost)
    {
        BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage1(
            string.Format(
                FramingLocalizationUtils.GetString("globalMessageStructureOfFrameHostChanged", ""),
                frameHost.ParentHost.GetMark(), frameHost.ParentHost.Id,
                frameHost.ParentHost.GetHostObjectType().Name), MessageBoxIcon.Warning);
    }

    /// <summary>
    /// Returns the id of the pressed button ("Delete", "Update" or "Skip"). A blank result, for
    /// example when the dialog is closed without a button, becomes "Skip". useForNextConflicts
    /// reports the state of the dialog's check box, which always starts unticked.
    /// </summary>
    public static string PromptToSelectAnswerFrame(FramingHost frameHost, out bool useForNextConflicts)
    {
        useForNextConflicts = false;
        string message = FramingLocalizationUtils.GetString("globalMessageSelectFrameHost", "") + ":\n";
        message += $"{frameHost.DirectFrameHost.GetFamilyAndTypeName()} , Id - {frameHost.DirectFrameHost.Id.IntegerValue}";
        message += "\n\nis already framed.\n\nHow do You want to proceed?\n";
        MessageBoxExInfo info = new MessageBoxExInfo();
        info.FormOwner = new RevitOwnerWindowHandler();
        info.Text = message;
        info.Title = ConfigAppDomain.GetComponentDisplayName();
        info.Icon = MessageBoxExIcons.Question;
        info.Buttons = new List <MessageBoxExButton>()
        {
        new MessageBoxExButton("Delete","_Delete and Reframe"),
        new MessageBoxExButton("Update", "_Update Frame"),
        new MessageBoxExButton("Skip", "_Skip Frame")
        };
        info.UseOptionCheck = true;
        info.OptionCheckValue = useForNextConflicts;
        info.OptionCheckText = Ac.Mui.Localization.GetString("globalCaptionUseForNextConflict");
        Ac.ProgressBar.Progress.Hide(false);
        string res = MessageBoxEx.Show(info);
        useForNextConflicts = (bool)info.OptionCheckValue;

        if (String.IsNullOrWhiteSpace(res)) res = "Skip";
        Ac.ProgressBar.Progress.Show(false);
        return res;
    }
}
