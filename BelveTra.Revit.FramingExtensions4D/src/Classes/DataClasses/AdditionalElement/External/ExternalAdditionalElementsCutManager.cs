/*
 * Cuts the beams of each external horizontal additional element in a frame against the beams
 * around them, one beam at a time, through MultiHostCutBeamsService. Failures for a single element
 * and for the whole pass are caught and ignored, and Cut returns true in every case.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.External
{
  public class ExternalAdditionalElementsCutManager
  {
    private readonly Document _doc;
    private readonly TotalFrame _frame;

    public ExternalAdditionalElementsCutManager(TotalFrame frame, Document doc)
    {
      _frame = frame;
      _doc = doc;
    }

    public bool Cut()
    {
      try
      {
        foreach (var external in _frame?.AdditionalElementsManager?.Horizontal?.Where(x =>
                   x != null && x.HorizontalAdditionalElementType.IsExternal()))
        {
          try
          {
            external?.CreatedSegment?.GetAllBeams(_doc)
              .ForEach(MultiHostCutBeamsService.CutBeamWithAroundBeams);
          }
          catch (Exception e)
          {
          }
        }
      }
      catch (Exception e)
      {
      }

      return true;
    }
  }
}
