/*
 * Sorts and numbers all parts of a frame host's parent host after framing, but only when the tool
 * setting SortNumberPartsWithFrameCommand is on; otherwise it does nothing. It returns Succeeded
 * in both cases.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    public class SingleHostPartSorter
    {
        public static Result ProcessSingleHostPartsByNumberingSetup(WallFramingManager frameManager)
        {
            if (frameManager.Frame.CommonWallFrameInfo.ToolsSettings.SortNumberPartsWithFrameCommand)
            {
                // Regenerating first means the parts query sees changes made to the document
                // before this call.
                DocumentRefreshUtils.RegenerateDocument(frameManager.FrameHost.Document);
                var partsV2 = PartUtilities.GetAllParts(frameManager.FrameHost.ParentHost).Cast<Element>().ToList();
                new PartsSorter(frameManager.FrameHost.Document).Process(partsV2);
            }

            return Result.Succeeded;
        }
    }
}
