/*
 * Walks every frame host in the document, framed or not, and has a new SheathingManager set part
 * mark parameters and recalculate dimensions for each one while a cancellable progress window
 * shows the count. The user's cancel is checked after the hosts are collected and before each
 * host.
 */
using System.Collections.Generic;
using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Update;

public static class PartsMarkParameterUpdater
{
    /// <summary>
    /// Returns Cancelled if the user cancels and Failed if an error ends the loop; the hosts
    /// after the failing one are not updated.
    /// </summary>
    public static Result Update(Document doc, string title)
    {
        try
        {
            Progress.Show(title, false);
            Progress.ShowCancelButton();        
            Progress.SetStatus(FramingLocalizationUtils.GetString("globalCaptionCollectingFrameHosts", ""));
            List<FramingHost> allFrameHosts = AllProjectFrames.GetAllFrameHostsInProjectEvenNotFramed(doc); 
            if (Progress.IsShown && Progress.WasTerminatedByUser) return Result.Cancelled;  

            Progress.ProgressInit(allFrameHosts.Count);
            // Passed as the first format argument, so the first host is numbered 1 in the status
            // text.
            int cnt = 1;
            foreach (FramingHost frameHost in allFrameHosts)
            {
                // Hosts processed before a cancel keep their updated values, since nothing is
                // rolled back here.
                if (Progress.IsShown && Progress.WasTerminatedByUser) return Result.Cancelled;
                Progress.SetStatus(string.Format(FramingLocalizationUtils.GetString("globalCaptionUpdatingPartParameterToFrameHostsOneOf", ""),
                    cnt++, allFrameHosts.Count));
                Progress.ProgressNext();
                SheathingManager manager = new(doc);
                manager.SetPartMarkParametersAndRecalculateDimensions(frameHost);
            }
        }
        catch
        {
            // Any exception, including one from the progress window calls, ends with Failed.
            return Result.Failed;
        }

        return Result.Succeeded;            
    }
}
