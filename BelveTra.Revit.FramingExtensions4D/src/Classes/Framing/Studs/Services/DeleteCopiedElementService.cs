/*
 * For every host and frame resolved from the current selection that carries external additional
 * data, the copied frame elements are deleted from the document, their list is emptied, and the
 * frame is persisted. Unless short updates are enabled in the global settings, a full frame update
 * follows, and the first update that returns true ends the method with Cancelled.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services
{
   public class DeleteCopiedElementService
   {
    public static Result PromptToRestoreDeletedStuds(UIDocument uiDoc)
    {
      var allWalls = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc);
            foreach (var wallAndFrame in allWalls)
            {
               foreach (var frame in wallAndFrame.Frames)
               {
                  if (frame.ExternalAdditionalFrameElements != null)
                  {
                     FrameDeleter.Delete(frame.ExternalAdditionalFrameElements.CopiedFrameElements, uiDoc.Document);
                     // Emptied after deletion so that the persisted frame no longer lists elements
                     // that were removed from the document.
                     frame.ExternalAdditionalFrameElements.CopiedFrameElements = new();

                     frame.PersistOn(wallAndFrame.FrameHost, frame.LayerInfo.MainLayer);
                     if (!GLOBAL_SETTINGS.UseShortUpdateWerePossible)
                     {
                         var didUpdate1 = FramingUpdater.GetUpdaterForFrame(wallAndFrame.FrameHost, frame)
                                .UpdateFrame(frame, true);
                         if (didUpdate1)
                         {
                             // An early return leaves the remaining frames untouched, while frames
                             // handled before this point are already deleted and persisted.
                             return Result.Cancelled;
                         }
                     }
                     
                  }
               }

            }

            return Result.Succeeded;
    }
   }
}
