using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Utilities;

namespace BelveTra.ElementUtils
{
  /// <summary> Utility for parsing and simplified calculation of roof beam systems. </summary>
  public class BeamSystemUtils
  {
    /// <summary> Returns a list of beam family instances from the given beam system, or null if the beam system is empty. </summary>
    /// <param name="beamSystem"> The beam system to parse. </param>
    /// <returns> Returns a list of beam family instances from the given beam system, or null if the beam system is empty. </returns>
    public static System.Collections.Generic.List<FamilyInstance> GetAllBeams(BeamSystem beamSystem)
    {
      ElementSet elementSet = GetAllBeamsAsElementSet(beamSystem);
      // An empty set is turned into null, so callers have a single "no beams" value to check.
      if (elementSet != null && elementSet.Size > 0)
      {
        // The cast assumes every beam system member is a FamilyInstance; anything else throws
        // InvalidCastException.
        return GeneralUtils.ConvertToList(elementSet).Cast<FamilyInstance>().ToList();
      }
      return null;
    }

    /// <summary> Returns a set of beam elements from the given beam system, or null if the beam system is empty. </summary>
    /// <param name="beamSystem"> The beam system to parse. </param>
    /// <returns> Returns a set of beam elements from the given beam system, or null if the beam system is empty. </returns>
    public static ElementSet GetAllBeamsAsElementSet(BeamSystem beamSystem)
    {
      // The set stays null until the first resolvable element, so an empty or unreadable system
      // returns null rather than an empty set.
      ElementSet beams = null;
      try
      {
        System.Collections.Generic.ICollection<ElementId> ids = beamSystem.GetBeamIds();
        if (ids != null && ids.Count > 0)
        {
          foreach (ElementId id in ids)
          {
            if (id != null)
            {
              // Ids that no longer resolve to an element are skipped silently.
              Element element = CollectorUtils.GetElement(beamSystem.Document, id);
              if (element != null)
              {
                if (beams == null)
                {
                  beams = new ElementSet();
                }
                beams.Insert(element);
              }
            }
          }
        }
      }
      catch
      { }
      return beams;
    }

    /// <summary> Filters the beam systems from list, leaving only those of the family type, which family name starts with the string provided. </summary>
    /// <param name="beamSystems"> The list of beams, in which filtering should be performed. </param>
    /// <param name="desiredBeamsFamilyNameStart"> The starting string of the roof beam family type name, by which to filter the results. </param>
    /// <returns> An empty collection if any argument is invalid; otherwise, returns filtered collection of elements. </returns>
    public static System.Collections.Generic.List<Element> FilterBeamSystemsList(List<Element> beamSystems, string desiredBeamsFamilyNameStart)
    {
      try
      {
        // Null or empty input, or a blank name prefix, gives an empty list rather than null.
        if ((!beamSystems.IsNullOrEmpty()) && (!string.IsNullOrWhiteSpace(desiredBeamsFamilyNameStart)))
        {
          // Non-beam-system elements, and beam systems with no type or family, are dropped; the
          // match is on the start of the family name via StringUtils.CompareByLeft.
          return beamSystems.FindAll(delegate (Element x) { return x != null && x is BeamSystem && ((BeamSystem)x).BeamType != null && ((BeamSystem)x).BeamType.Family != null && StringUtils.CompareByLeft(((BeamSystem)x).BeamType.Family.Name, desiredBeamsFamilyNameStart); });
        }
      }
      catch
      { }
      return new List<Element>();
    }

    /// <summary> Gets the normal direction and the origin point of the slope plane for the given <see cref="BeamSystem"/>. </summary>
    public static void GetPlaneInfo(BeamSystem objBeamSystem, ref XYZ normal, ref XYZ origin)
    {
      CurveArray profile = objBeamSystem.Profile;
      //Line 0
      XYZ vector1 = BelveTra.Geometry.CurveUtils.GetEndPoint(profile[0], 1) - BelveTra.Geometry.CurveUtils.GetEndPoint(profile[0], 0);
      vector1 = vector1.Normalize();
      XYZ vector2 = new XYZ();

      // This looks for the first edge not parallel to edge 0, in the same direction, so the cross
      // product is non-zero. If every edge matches, vector2 keeps the last edge's value and the
      // normal may be zero.
      foreach (Curve curve in profile)
      {
        vector2 = BelveTra.Geometry.VectorUtils.GetVectorOfCurve(curve);
        if (!vector1.IsAlmostEqualTo(vector2))
        {
          break;
        }
      }

      XYZ norm = vector1.CrossProduct(vector2);
      // The normal is flipped to point upward, so the slope angle does not depend on the profile's
      // winding direction.
      if (norm.Z < 0)
      { norm = norm * -1; }
      norm = norm.Normalize();
      // The origin is the start point of the first profile edge.
      XYZ origine = BelveTra.Geometry.CurveUtils.GetEndPoint(profile[0], 0);
      normal = norm;
      origin = origine;
    }

    /// <summary> Gets the slope angle (in radians) of the given <see cref="BeamSystem"/>. Result is returned starting from 0 (horizontal rafters). </summary>
    public static double SlopeAngle(BeamSystem oBeamSystem)
    {
      XYZ normal = null;
      XYZ origin = null;
      GetPlaneInfo(oBeamSystem, ref normal, ref origin);
      return SlopeAngle(normal);
    }

    /// <summary> Converts the normal of the rafter plane to the slope angle (in radians). Result is returned starting from 0 (horizontal rafters). </summary>
    public static double SlopeAngle(XYZ normal)
    {
      double slopeAngle = BelveTra.Geometry.AngleUtils.SlopeAngle(normal);
      // This converts to the angle from horizontal: for example, an AngleUtils value of π/2 gives
      // 0 (flat) and π/3 gives π/6.
      return Math.PI / 2 - slopeAngle;
    }

    /// <summary> Gets the selected rafter <see cref="BeamSystem"/> elements or prompts user to select one. </summary>
    /// <param name="uiApp"> Revit UI application. </param>
    /// <param name="beamsMaterialType"> Structural material type of the beams in the beam system. </param>
    /// <returns> Returned the selected <see cref="BeamSystem"/> list. </returns>
    public static List<Element> GetOrPromptToSelectRafterSystem(Autodesk.Revit.UI.UIApplication uiApp, StructuralMaterialType beamsMaterialType)
    {
      // The selection is limited to the built-in category id -2001327.
      List<Element> elements = SelectionUtils.GetElementsFromSelection(uiApp.ActiveUIDocument, new List<int>() { -2001327 });
      if (!elements.IsNullOrEmptyIList())
      {
        // The cast assumes that category yields only BeamSystem elements. Systems are kept only
        // with a beam type of the requested material that have a "Rafter_CONFIG" parameter.
        elements.RemoveAll(delegate (Element x) { return ((BeamSystem)x).BeamType == null || ((BeamSystem)x).BeamType.Family.StructuralMaterialType != beamsMaterialType || ParameterUtilsAc.GetParameter(x, "Rafter_CONFIG") == null; });
      }
      // This assumes GetElementsFromSelection never returns null, because Count is read directly.
      if (elements.Count == 0)
      {
        Autodesk.Revit.UI.Selection.ISelectionFilter selFilter = new BeamSystemSelectionFilter(beamsMaterialType);
        // A single beam system is prompted for when nothing in the current selection qualifies.
        Element element = SelectionUtils.PromptUserToSelectInModel(uiApp.ActiveUIDocument, Autodesk.Revit.UI.Selection.ObjectType.Element, selFilter, Ac.Mui.Localization.GetString("messagePleaseSelectRafterSystem"), true);
        if (element != null)
        {
          elements.Add(element);
        }
      }
      return elements;
    }

    /// <summary> Unpins the beams of the given beam system, disallows their joins and pins them again. </summary>
    /// <param name="beamSystem"> The beam system, which members should not be joined. </param>
    public static void DissalowJoinForBeamSystemMembers(BeamSystem beamSystem)
    {
      try
      {
        // GetAllBeams returns null for an empty system; the resulting NullReferenceException is
        // swallowed by the catch below.
        System.Collections.Generic.List<FamilyInstance> beams = BelveTra.ElementUtils.BeamSystemUtils.GetAllBeams(beamSystem);
        // Beams are unpinned first, before the joins are changed.
        beams.ForEach(x => x.Pinned = false);
        beams.ForEach(x => BeamUtils.DisallowJoins(x));
        
        // Afterwards every beam is left pinned, whatever its earlier pin state; if an exception
        // occurs midway, some beams may stay unpinned.
        beams.ForEach(x => x.Pinned = true);
      }
      catch
      { }
    }
  }
}
