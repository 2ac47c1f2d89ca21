/*
 * Lets the user attach model elements, either line-based beams that pass the non-frame beam filter
 * or structural or architectural columns, to one wall frame as external free elements, and detach
 * them again. Adding uses the current selection when it yields matching elements, and otherwise
 * prompts repeatedly to build a list of distinct picks. It then resolves a single frame, registers
 * each element in that frame's added-elements repository, tags the element with the host's unique
 * id, and persists the frame once. Removing works pick by pick, and each removal is persisted as
 * soon as it is made.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.External;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Services;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services
{
   public class AddFreeExternalFrameElementService
   {
      #region Fields

      /// <summary>
      /// UI document used for every selection, prompt and frame lookup this service performs.
      /// </summary>
      private readonly UIDocument _uiDoc;
    
      #endregion

      #region Constructors

      public AddFreeExternalFrameElementService(UIDocument uiDoc)
      {     
           _uiDoc = uiDoc;
      
      }

      #endregion

      #region Public Methods 

        public Result PromtToAddExternalFreeFrameElement()
        {
           var hostFilter = new NonFrameLineBasedBeamSelectionFilter();
           // Accepts structural and architectural columns; it is OR-combined with the beam filter
           // below, so an element passing either filter can be picked.
           var hostDetailFilter = new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(
              new[] { BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_Columns }, false, null);
           ISelectionFilter selectFilter = new LogicalOrSelectionFilter(hostFilter, hostDetailFilter);


           List<Element> to = new();

           // A non-empty filtered preselection replaces prompting entirely; the prompt loop runs
           // only when nothing already selected passes the filter.
           var selectedElInit = SelectionUtils.GetElementsFromSelection(_uiDoc, selectFilter);

            if (!selectedElInit.Any() )
            {
            // The loop ends only when the prompt returns null, for example when the user cancels.
            // Re-picking an element is ignored by the id check, so picking A, B, A yields [A, B].
            while (true)
               {
                  var res = SelectionUtils.PromptUserToSelectInModel(_uiDoc, ObjectType.Element,
                     selectFilter, Ac.Mui.Localization.GetString("globalMessageSelectExternalSplitingElements"));
                  if (res == null)
                     break;

               if (to.All(x => x.Id != res.Id))
                  {
                     to.Add(res);
                  }
               }
            }
            else
            {
               to = selectedElInit;
            }


            if (to.Any())
            {
                // The frame is resolved only after the elements are chosen; if none is found, the
                // method returns Cancelled and the chosen elements are left unregistered.
                var wallAndFrame = WallStudSelectionManager.GetSingleFrameFromStud(_uiDoc);
                if (wallAndFrame != null )
                {
                    // Only the first frame of the resolved host receives the elements.
                    var frame = wallAndFrame.Frames[0];
                    foreach (var copiedFrameElement in to)
                    {
                        AddExternalFreeElement(frame, wallAndFrame.FrameHost, copiedFrameElement);
                    }

                    // A single persist after the loop stores all additions at once; without it,
                    // the repository changes stay in memory only.
                    frame.PersistOn(wallAndFrame.FrameHost, frame.LayerInfo.MainLayer);

                    return Result.Succeeded;
                }
            }

            return Result.Cancelled;
        }

      public Result PromtToRemoveExternalFreeFrameElement()
      {
         // This filter instance also maps a picked element back to its frame, so the same object
         // must serve both the prompt and the GetFrame lookup.
         var selectionFilter = new AddedExternalFreeFrameelementSelectionFilter();

         var succedded = false;
         // Each pass removes one element and persists it right away. A cancel, a missing frame or
         // host, or any exception ends the loop, and earlier removals stay stored and still count
         // as success.
         while (true)
         {
            try
            {
               var addedElementToRemove = SelectionUtils.PromptUserToSelectInModel(_uiDoc, ObjectType.Element,
                   selectionFilter, Ac.Mui.Localization.GetString("globalMessageSelectExternalElement"));
               if (addedElementToRemove == null)
                  break;

               var frame = selectionFilter.GetFrame(addedElementToRemove);
               if (frame == null)
                  break;
               var frameHost = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(addedElementToRemove);
               if (frameHost == null)
                  break;

               frame?.ExternalAdditionalFrameElements
                  .AddedExternalFrameElements.Remove(addedElementToRemove);


               frame?.PersistOn(frameHost, frame.LayerInfo.MainLayer);

               succedded = true;
            }
            catch
            {
               break;
            }
         }

         if (succedded)
         {
            return Result.Succeeded;
         }

         return Result.Cancelled;
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Does nothing when the frame or its external data is null, yet the caller still persists
      /// and reports success. Otherwise it lazily creates the repository, registers the element as
      /// a vertical additional support stud, and writes stud info linking the element to the host's
      /// UniqueId. The caller must persist the frame afterwards.
      /// </summary>
      private static void AddExternalFreeElement(TotalFrame frame, FramingHost frameHost, Element copiedFrameElement)
      {
         if (frame?.ExternalAdditionalFrameElements != null)
         {
            if (frame.ExternalAdditionalFrameElements.AddedExternalFrameElements == null)
               frame.ExternalAdditionalFrameElements.AddedExternalFrameElements =
                  new CopiedFrameElementsRepository();
            frame.ExternalAdditionalFrameElements.AddedExternalFrameElements
               ?.Add(copiedFrameElement, StudType.VerAdditionalElementSupportStud);

            StudInfo.PersistOn(copiedFrameElement, frameHost.UniqueId, string.Empty);
         }
      }
      #endregion
   }
}
