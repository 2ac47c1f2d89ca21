/*
 * Removes external horizontal additional elements from their frames by deleting the additional
 * group each selected element belongs to and saving the frame back to its host.
 * DeleteExternalHorizontalAdditionalService runs the same removal with deleteExternal set to true,
 * while the one-argument constructor uses false. The flag is passed on to the group deletion.
 */
using Autodesk.Revit.UI;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.FrameElements;
using BelveTra.ElementUtils;
using Ac.Mui;
using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal.AddExternalAsAdditonal
{
  public class DeleteExternalHorizontalAdditionalService
  {
    private readonly UIDocument _uiDoc;

    public DeleteExternalHorizontalAdditionalService(UIDocument uiDoc)
    {
      _uiDoc = uiDoc;
    }

    public Result PromtToDelete()
    {
      return new RemoveExternalHorizontalAdditionalService(_uiDoc, true).PromptToRemove();
    }

  }

  public class RemoveExternalHorizontalAdditionalService
  {
    private readonly UIDocument _uiDoc;
    private readonly bool _deleteExternal;

    public RemoveExternalHorizontalAdditionalService(UIDocument uiDoc) : this(uiDoc, false)
    {
      
    }

    public RemoveExternalHorizontalAdditionalService(UIDocument uiDoc, bool deleteExternal)
    {
      _deleteExternal = deleteExternal;

      _uiDoc = uiDoc;
    }

    public Result PromptToRemove()
    {
      var selFilter = new ExternalAdditionalElementInFrameSelectionFilter();

      var elements = _uiDoc.GetSelectedElementsOrPrompt(selFilter,
        Localization.GetString("messageSelectExternalElement"));

      if (elements.Any())
      {
        foreach (var externalElement in elements)
        {
          // Elements whose frame or additional data cannot be found are skipped; the frame is
          // persisted once for each element removed.
          var frame = selFilter.GetFrame(externalElement);

          if (frame != null)
          {
            var data = ExternalAdditionalElementInFrameSelectionFilter.GetAdditionalExternal(frame,
              externalElement);

            if (data != null)
            {
              AdditionalHorizontalGroupUpdater.DeleteAdditionalHorizontalGroup(frame,
                data.GroupUid, _uiDoc.Document, _deleteExternal);

              frame.PersistOn(frame.CommonWallFrameInfo.GetFrameHost(_uiDoc.Document), frame.LayerInfo.MainLayer);
            }
          }
        }
      }

      // Succeeded is returned even when nothing was selected or removed.
      return Autodesk.Revit.UI.Result.Succeeded;
    }
  }
}
