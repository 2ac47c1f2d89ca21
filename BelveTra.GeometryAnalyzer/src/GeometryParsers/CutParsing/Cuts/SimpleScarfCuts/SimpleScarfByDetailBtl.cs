/*
 * Reads a simple scarf or brace shoulder detail, placed as a family instance, into a SimpleScarf
 * cut for a beam. Calculate recognises the detail by its command name and passes it to
 * CreateProfileContourByDetail, choosing orientation from the cut position. That method offsets
 * the connector location along the detail normal by the tf2 parameter and takes the beam position
 * from the length direction. It reads length, depths and drilling diameters from parameters and
 * rejects zero sizes. A static helper collects such details from an element list, keeping one per
 * location.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;
using System.Collections.Generic;
using System.Linq;
using static BelveTra.GeometryAnalyzer.GeometryParsers.Cuts.CutsByDetailsHelperUtils;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SimpleScarfCuts
{
  public class SimpleScarfByDetailBtl : ICutParser
  {
    /// <summary>
    /// A null cut throws on the first property access and ends in the empty list. Orientation is
    /// Left only for a Left position; every other position gives Right.
    /// </summary>
    public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
    {
      try
      {
        List<ICut> cuts = new List<ICut>();
        if (cut.CuttingElement != null &&
            IsSimpleScarfByDetail(cut.CuttingElement as FamilyInstance))
        {
          SimpleScarf simpleScarfProfileContour = CreateProfileContourByDetail(
            beam,
            cut.CuttingElement as FamilyInstance,
            cut.Position == CutPosition.Left ? VectorDirection.Left : VectorDirection.Right);
          if (simpleScarfProfileContour != null)
            cuts.Add(simpleScarfProfileContour);
        }
        return cuts;
      }
      catch { return new List<ICut>(); }
    }

    /// <summary>
    /// Returns null for null inputs, a missing location, no beam face along the length direction,
    /// an undefined position, a zero length or depth, or any exception.
    /// </summary>
    public SimpleScarf CreateProfileContourByDetail(
      IParsedElement beamM,
      FamilyInstance simpleScarfElement,
      VectorDirection orientation)
    {
      try
      {
        if (beamM != null && simpleScarfElement != null)
        {
          XYZ point = GetLocationPointByConnector(simpleScarfElement);
          if (point != null)
          {
            XYZ detailNormal = GetDetailNormal(simpleScarfElement);
            XYZ lenghtDir = GetDetailLenghtDirection(simpleScarfElement);
            XYZ widthDir = GetDetailWidthDirection(simpleScarfElement);
            // A beam face whose normal matches the length direction must exist, otherwise no scarf
            // is built.
            Plane plane = beamM.BP.FindPlaneByNormal(lenghtDir, false);
            if (plane != null)
            {
              CutPosition cutpos = beamM.BP.FindPositionByNormal(lenghtDir);
              if (cutpos != CutPosition.Undefined)
              {
                double tf2 = simpleScarfElement.GetParameter_InstanceOrType("tf2").GetParameterValueAsDoubleNotNullable();

                // The reference point moves tf2 along the detail normal. With normal (0,0,1) and
                // tf2 0.05, the point rises by 0.05 before the distance from start is measured.
                point += detailNormal * tf2;
                SimpleScarf simpleScarf = new SimpleScarf()
                {
                  Orientation = orientation
                };
                simpleScarf.Point = point;
                simpleScarf.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(point, beamM.BP.StartPlaneForDistance);
                simpleScarf.Position = cutpos;
                simpleScarf.Length = simpleScarfElement.GetParameter_InstanceOrType("Split Connection Length").GetParameterValueAsDoubleNotNullable();
                simpleScarf.DepthAtReferenceEdge = simpleScarfElement.GetParameter_InstanceOrType("Depth").GetParameterValueAsDoubleNotNullable();
                // Both depths read the same "Depth" parameter, so they are always equal here.
                simpleScarf.DepthAtOpositeReferenceSide = simpleScarfElement.GetParameter_InstanceOrType("Depth").GetParameterValueAsDoubleNotNullable();
                simpleScarf.DrillingDiameter1 = simpleScarfElement.GetParameter_InstanceOrType("Drilling 1").GetParameterValueAsDoubleNotNullable();
                simpleScarf.DrillingDiameter2 = simpleScarfElement.GetParameter_InstanceOrType("Drilling 2").GetParameterValueAsDoubleNotNullable();

                // Drilling diameters may be zero; only length and depth decide whether a scarf is
                // returned.
                if (!simpleScarf.Length.IsDoubleEqual(0) && !simpleScarf.DepthAtReferenceEdge.IsDoubleEqual(0) && !simpleScarf.DepthAtOpositeReferenceSide.IsDoubleEqual(0))
                  return simpleScarf;
              }
            }
          }
        }
      }
      catch { }
      return null;
    }

    /// <summary>
    /// A null or empty list gives an empty result. Of several details whose locations match within
    /// 0.0001, only the first is kept. Elements that are not family instances fail the type check
    /// before any location is read.
    /// </summary>
    public static List<FamilyInstance> FindSimpleScarfByDetails(List<Element> elements)
    {
      List<FamilyInstance> result = new List<FamilyInstance>();
      if (!elements.IsNullOrEmptyIList())
        foreach (var item in elements)
          if (IsSimpleScarfByDetail(item as FamilyInstance) && !result.Any(c => c.GetLocationPointPoint().IsTwoPointsEqualByDoubleComparison(item.GetLocationPointPoint(), 0.0001)))
            result.Add(item as FamilyInstance);
      return result;
    }

    /// <summary>
    /// A null instance, including an element that is not a FamilyInstance cast with as, returns
    /// false.
    /// </summary>
    public static bool IsSimpleScarfByDetail(FamilyInstance e)
    {
      bool result = false;
      try
      {
        if (e!=null)
        {
          // Compared by exact equality, so the lowercased command name must match one entry in
          // full.
          List<string> detailList = new List<string>() { "simplescarf", "braceshoulder" };
          // Matching uses the detail's command name from the "bririnex" source, lowercased; any
          // exception reading it counts as no match.
          result = detailList.Any(c => c == GetDetailCommandName(e, false, "bririnex").ToLower());
        }
      }
      catch { }
      return result;
    }
  }
}
