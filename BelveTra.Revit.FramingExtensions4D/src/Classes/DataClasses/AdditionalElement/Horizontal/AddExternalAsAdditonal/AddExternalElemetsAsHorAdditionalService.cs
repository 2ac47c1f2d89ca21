/*
 * Collects the user's choices for adding line-based elements as external horizontal additional
 * elements and hands them to AddExternalElemetsAsHorAdditional. One path takes the current
 * selection or repeated picks, plus a stud that identifies the frame. The other picks a single
 * brace in a frame, strips its bracing data from that frame and converts it the same way without
 * vertical splitting.
 */
using Ac.Mui;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal.AddExternalAsAdditonal
{
  public class AddExternalElemetsAsHorAdditionalService
  {
    private readonly UIDocument _uiDoc;

    public AddExternalElemetsAsHorAdditionalService(UIDocument uiDoc)
    {
      _uiDoc = uiDoc;
    }

    public Result PromtToAddExternalAsAdditional(bool vertically)
    {
      var selectedElems = new List<Autodesk.Revit.DB.Element>();
      var selFilter = new NonFrameLineBasedBeamSelectionFilter();

      // A non-empty pre-selection is used as is; otherwise the user picks one element at a time
      // until the prompt returns null, and repeated picks of the same element are kept once.
      var alreadyElems = _uiDoc.GetElementsFromSelection(selFilter);

      if (!alreadyElems.Any())
      {
        while (true)
        {
          var singleSelected = _uiDoc.PromptUserToSelectInModel(ObjectType.Element, selFilter,
            Localization.GetString("globalMessageSelectExternalSplitingElements"), true);

          if (singleSelected == null)
          {
            break;
          }

          if (selectedElems.All(x => x.Id != singleSelected.Id))
          {
            selectedElems.Add(singleSelected);
          }
        }
      }
      else
      {
        selectedElems = alreadyElems;
      }

      if (selectedElems.Any())
      {
        // The target frame comes from a stud the user selects; without one the command returns
        // Cancelled and nothing is added.
        var frameAndPos = WallStudSelectionManager.GetSingleFrameFromStud(_uiDoc, false);
        if (frameAndPos != null)
        {
          return new AddExternalElemetsAsHorAdditional(frameAndPos, vertically).Add(selectedElems);
        }
      }

      return Autodesk.Revit.UI.Result.Cancelled;
    }
  }

  public class FrameAndSelectedElements
  {
    public WallAndFrames? HostAndFrames { get; set; }
    public List<Autodesk.Revit.DB.Element> SelectedElements { get; set; }

    public FrameAndSelectedElements(WallAndFrames? hostAndFrames, List<Autodesk.Revit.DB.Element> selectedElements)
    {
      HostAndFrames = hostAndFrames;
      SelectedElements = selectedElements;
    }
  }

  public class ConvertBraceToExternalHorAdditionalService
  {
    private readonly UIDocument _uiDoc;
    private readonly IProvider<FrameAndSelectedElements> _braceProvider;
    private Action<FrameAndSelectedElements> _removeBracesFromFrame;

    public ConvertBraceToExternalHorAdditionalService(UIDocument uiDoc)
    {
      _uiDoc = uiDoc;
      _braceProvider = new SelectedBracesInFrameProvider(uiDoc);

      // Removes each selected brace's entry from the first frame's bracing data; it dereferences
      // HostAndFrames directly, so callers check the frame first.
      _removeBracesFromFrame = (frameAndBraces) =>
      {
        if (frameAndBraces != null)
        {
          var remover = new BraceDataFromFrameRemover(frameAndBraces.HostAndFrames.Frames.FirstOrDefault());

          foreach (var brace in frameAndBraces.SelectedElements)
          {
            remover.RemoveBraceData(brace);
          }
        }
      };
    }

    public Result PromtToConvertBraceToExternalAdditional()
    {
      var vertial = false;
      var braceAndFrame = _braceProvider.Provide();
      if (braceAndFrame != null)
      {
        var frame = braceAndFrame.HostAndFrames?.Frames.FirstOrDefault();
        var selectedElems = braceAndFrame.SelectedElements;

        // The frame check also protects the remover, and brace data is removed before the add so
        // the element is no longer held as a brace when it becomes a horizontal additional
        // element.
        if (frame != null && selectedElems.Any())
        {
          _removeBracesFromFrame(braceAndFrame);

          return new AddExternalElemetsAsHorAdditional(braceAndFrame.HostAndFrames, vertial).Add(selectedElems);
        }
      }

      return Autodesk.Revit.UI.Result.Cancelled;
    }
  }

  public class SelectedBracesInFrameProvider : IProvider<FrameAndSelectedElements>
  {
    private readonly UIDocument _uiDoc;

    public SelectedBracesInFrameProvider(UIDocument uiDoc)
    {
      _uiDoc = uiDoc;
    }

    public FrameAndSelectedElements? Provide()
    {
      // The user picks a brace, and the stud-selection helper returns the frame that holds it;
      // without a brace the provider returns null.
      var frameAndBrace = WallStudSelectionManager.GetSingleFrameFromStud
          (_uiDoc, out Autodesk.Revit.DB.FamilyInstance brace, FramingLocalizationUtils.GetString("messageSelectBrace"),
            new BraceSelectionFilter())
        ;
      if (brace != null)
      {
        return new FrameAndSelectedElements(frameAndBrace,
          new List<Autodesk.Revit.DB.Element>() { brace });
      }

      return null;
    }
  }

  public class BraceDataFromFrameRemover
  {
    private readonly TotalFrame _frame;

    public BraceDataFromFrameRemover(TotalFrame frame)
    {
      _frame = frame;
    }

    public bool RemoveBraceData(Autodesk.Revit.DB.Element brace)
    {
      try
      {
        if (brace != null)
        {
          // A brace entry is dropped when the element is among its profile curve's beams; a null
          // anywhere along the chain leaves the list untouched, exceptions are ignored, and the
          // method returns false on every path.
          _frame?.BracingManager?.Braces?.RemoveAll(x => x.ProfileCurve?.FramingBeamsMngr?.IsBeamPresent(brace.UniqueId) == true);
        }
      }
      catch
      {

      }

      return false;
    }
  }
}
