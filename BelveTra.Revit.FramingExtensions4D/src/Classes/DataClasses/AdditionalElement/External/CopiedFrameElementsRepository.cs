/*
 * Keeps lists of framing beams taken into a frame from outside, each tagged with the stud type it
 * counts as. Add and Remove match entries by Revit UniqueId. The query methods expand each stored
 * beam into the beam plus its split pieces, read from a document. SetFramingMark hands each entry
 * to a FrameMarker through a small adapter, and FrameDataExtension holds two such repositories and
 * concatenates their beams.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.External
{
  public class CopiedFrameElementsRepository : IBeamProvider<FamilyInstance>
  {
    public List<CopiedFramingBeam> CopiedFrameElements { get; set; } = new List<CopiedFramingBeam>();

    public CopiedFrameElementsRepository()
    {
    }

    internal void Add(Autodesk.Revit.DB.Element copiedFrameElement, StudType studType)
    {
      // An element is skipped if its UniqueId equals a stored beam or any piece split from one, so
      // re-adding a split piece does not create a second entry.
      var exist = CopiedFrameElements.Any(x => x.FrameElement.GetFramingBeamAndSplittedFramingBeams().Any(y => y.UID == copiedFrameElement.UniqueId));

      if (!exist)
      {
        CopiedFrameElements.Add(new CopiedFramingBeam()
        { FrameElement = new FramingBeam(copiedFrameElement, ""), StudsType = studType });
      }
    }

    public List<FamilyInstance> GetAllBeams(Document doc)
    {
      return CopiedFrameElements.SelectMany(x => x.FrameElement.GetBeamAndSplittedBeams(doc)).ToList();
    }

    public List<FamilyInstance> GetAllBeams(Document doc, List<StudType> studTypes)
    {
      // Results are concatenated per stud type in list order, so a stud type listed twice returns
      // its beams twice.
      return studTypes.SelectMany(st => GetAllBeams(doc, st)).ToList();
    }

    public List<FamilyInstance> GetAllBeams(Document doc, StudType studType)
    {
      return CopiedFrameElements.Where(x => x.StudsType == studType).SelectMany(x => x.FrameElement.GetBeamAndSplittedBeams(doc)).ToList();
    }

    public void SetFramingMark(FrameMarker frameMarker)
    {
      // Each copied element is marked with its beam and the pieces split from it.
      CopiedFrameElements.ForEach(x => frameMarker.SetFramingMark(new FramingBeamBeams(x.FrameElement), x.StudsType));
    }

    /// <summary>
    /// Wraps one FramingBeam as a beam provider so the marker sees only that entry's beams with
    /// that entry's stud type; a null beam yields an empty list.
    /// </summary>
    private sealed class FramingBeamBeams : IBeamProvider<FamilyInstance>
    {
      private readonly FramingBeam _framingBeam;
      public FramingBeamBeams(FramingBeam framingBeam) { _framingBeam = framingBeam; }
      public List<FamilyInstance> GetAllBeams(Document doc) => _framingBeam?.GetBeamAndSplittedBeams(doc) ?? new List<FamilyInstance>();
    }

    public void Remove(Autodesk.Revit.DB.Element singleSelected)
    {
      // Entries are removed when the element is the beam or one of its split pieces;
      // StudInfo.Remove is then called for the element whether or not an entry matched.
      CopiedFrameElements.RemoveAll(x => x.FrameElement.IsBeamPresent(singleSelected.UniqueId));

      StudInfo.Remove(singleSelected);
    }

    public bool ContainsElement(Autodesk.Revit.DB.Element element)
    {
      try
      {
        return CopiedFrameElements.Any(x => x.FrameElement?.UID == element?.UniqueId);
      }
      catch
      {

      }

      return false;
    }
  }

  public class CopiedFramingBeam
  {
    public StudType StudsType { get; set; } = StudType.INVALID;

    public CopiedFramingBeam()
    {

    }

    public FramingBeam FrameElement { get; set; }
  }

  public class FrameDataExtension
  {
    public CopiedFrameElementsRepository CopiedFrameElements { get; set; } = new CopiedFrameElementsRepository();
    public CopiedFrameElementsRepository AddedExternalFrameElements { get; set; } = new CopiedFrameElementsRepository();

    public FrameDataExtension()
    {

    }

    public List<FamilyInstance> GetAllBeams(Document doc)
    {
      // Copied beams come first, then added external ones; a repository set to null is skipped
      // instead of failing.
      var result = new List<FamilyInstance>();

      if (CopiedFrameElements != null)
      {
        result.AddRange(CopiedFrameElements.GetAllBeams(doc));
      }

      if (AddedExternalFrameElements != null)
      {
        result.AddRange(AddedExternalFrameElements.GetAllBeams(doc));
      }

      return result;
    }
  }
}
