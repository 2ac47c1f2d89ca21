/*
 * Captures a Revit parameter's value when constructed, stored by its storage type, so it can later
 * be written back onto the same or a replacement element. SaveParameters builds the list from a
 * FamilyInstance, taking either every writable parameter or a named subset. The restore methods
 * find a target parameter by name, by definition or as given, then call Set with the field that
 * matches the saved storage type. Each overload filters differently, using
 * GlobalSettings.DontCopySuchParameters, read-only and has-value checks, or fixed built-in wall
 * parameters. Each restore catches every exception, so one failing parameter does not stop the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using BelveTra.ElementUtils;


namespace BelveTra.ElementExtentions {
  public class ParameterInformation {

    /// <summary>
    /// Picks which of the four value fields below holds the saved value and which Set overload
    /// restores it; with None, every restore's switch matches no case and writes nothing.
    /// </summary>
    private StorageType _storageType = StorageType.None;

    // PARAMETER VALUES BY TYPE
    private double _doubleVal = 0;
    /// <summary>
    /// ElementId is a reference type, so this stays null unless the saved parameter has ElementId
    /// storage.
    /// </summary>
    private ElementId _elementIdVal = default(ElementId);
    private int _intVal = 0;
    private string _stringVal = "";

    /// <summary>
    /// Used by the definition-based restore overloads to find the matching parameter on the target;
    /// the by-name restore uses _parameterName instead.
    /// </summary>
    public Definition definition = null;


    /// <summary>
    /// Shows is value set for parameter or not
    /// </summary>
    public bool HasValue { get; private set; } = false;


    private string _parameterName = "";


    /// <summary>
    /// Only the field matching p's storage type is read; the other three keep their defaults.
    /// Nothing here catches, so a null p or Definition makes construction throw.
    /// </summary>
    public ParameterInformation(Parameter p) {
      _storageType = p.StorageType;
      definition = p.Definition;
      _parameterName = p.Definition.Name;
      // Only RestoreParameterSplitWall reads this saved flag; the other definition-based restores
      // check the target parameter's HasValue instead.
      HasValue = p.HasValue;

      switch (p.StorageType) {
        case StorageType.Double:
          _doubleVal = p.AsDouble();
          break;
        case StorageType.ElementId:
          _elementIdVal = p.AsElementId();
          break;
        case StorageType.Integer:
          _intVal = p.AsInteger();
          break;
        case StorageType.String:
          _stringVal = p.AsString();
          break;
      }
    }



    /// <summary>
    /// Restores given parameter with the saved value
    /// </summary>
    /// <param name="fi"></param>
    public void RestoreParameter(Element fi, Parameter p) {
      try {
        // Writes to the given parameter, skipping it when null or when its integer id is in the
        // exclusion list; read-only and has-value are not checked before Set.
        if (p != null && !GlobalSettings.DontCopySuchParameters.
            Contains(p.Id.IntegerValue)) {
          switch (_storageType) {
            case StorageType.Double:
              p.Set(_doubleVal);
              break;
            case StorageType.ElementId:
              p.Set(_elementIdVal);
              break;
            case StorageType.Integer:
              p.Set(_intVal);
              break;
            case StorageType.String:
              p.Set(_stringVal);
              break;
          }
        }
      }
      catch { }
    }



    /// <summary>
    /// Restores parameter by parameter name only
    /// </summary>
    /// <param name="fi"></param>
    public void RestoreParameterByName(Element fi) {
      try {
        // Looks the target up through ParameterUtilsAc.GetParameter with the saved name rather
        // than by definition, with the same exclusion-list filter as above.
        Parameter p = ParameterUtilsAc.GetParameter(fi, _parameterName);
        if (p != null && !GlobalSettings.DontCopySuchParameters.
            Contains(p.Id.IntegerValue)) {
          switch (_storageType) {
            case StorageType.Double:
              p.Set(_doubleVal);
              break;
            case StorageType.ElementId:
              p.Set(_elementIdVal);
              break;
            case StorageType.Integer:
              p.Set(_intVal);
              break;
            case StorageType.String:
              p.Set(_stringVal);
              break;
          }
        }
      }
      catch { }
    }



    /// <summary>
    /// Restores parameter by its definition
    /// </summary>
    /// <param name="fi"></param>
    public void RestoreParameter(FamilyInstance fi) {
      try {
        Parameter p = ParameterUtilsAc.GetParameter(fi, definition);
        // Room Bounding is never restored here, even when writable. If the lookup returned null,
        // the IsReadOnly access below throws and the catch ends the call without writing.
        var def = definition as InternalDefinition;
        if (def != null) {
          if (def.BuiltInParameter ==
              BuiltInParameter.WALL_ATTR_ROOM_BOUNDING) {
            return;
          }
        }
        // The target must be writable and already hold a value, so an empty target parameter is
        // not filled from the saved value.
        if (!p.IsReadOnly && p.HasValue) {
          switch (_storageType) {
            case StorageType.Double:
              p.Set(_doubleVal);
              break;
            case StorageType.ElementId:
              p.Set(_elementIdVal);
              break;
            case StorageType.Integer:
              p.Set(_intVal);
              break;
            case StorageType.String:
              p.Set(_stringVal);
              break;
          }
        }
      }
      catch { }
    }



    /// <summary>
    /// Restores parameter by its definition
    /// </summary>
    /// <param name="fi"></param>
    public void RestoreParameter(Element fi) {
      try {
        // Same rules as the FamilyInstance overload, but the target is found through
        // Element.GetParameter with the saved definition.
        Parameter p = fi.GetParameter(definition);
        var def = definition as InternalDefinition;
        if (def != null) {
          if (def.BuiltInParameter == BuiltInParameter.WALL_ATTR_ROOM_BOUNDING) {
            return;
          }
        }
        if (!p.IsReadOnly && p.HasValue) {
          switch (_storageType) {
            case StorageType.Double:
              p.Set(_doubleVal);
              break;
            case StorageType.ElementId:
              p.Set(_elementIdVal);
              break;
            case StorageType.Integer:
              p.Set(_intVal);
              break;
            case StorageType.String:
              p.Set(_stringVal);
              break;
          }
        }
      }
      catch { }
    }



    /// <summary>
    /// Restores parameter by its definition
    /// </summary>
    /// <param name="fi"></param>
    public void RestoreParameter(Wall fi) {
      try {
        Parameter p = fi.GetParameter(definition);
        // Unlike the FamilyInstance and Element overloads, this one checks for null and does not
        // skip Room Bounding.
        if (p != null && !p.IsReadOnly && p.HasValue) {
          switch (_storageType) {
            case StorageType.Double:
              p.Set(_doubleVal);
              break;
            case StorageType.ElementId:
              p.Set(_elementIdVal);
              break;
            case StorageType.Integer:
              p.Set(_intVal);
              break;
            case StorageType.String:
              p.Set(_stringVal);
              break;
          }
        }
      }
      catch { }
    }



    /// <summary>
    /// Restores parameter for walls from Split Wall command
    /// </summary>
    /// <param name="fi"></param>
    public void RestoreParameterSplitWall(Wall fi, bool 
        isWallRectangle = false) {
      try {
        Parameter p = fi.GetParameter(definition);
        // Tests the saved HasValue rather than the target's, so a value captured from a parameter
        // that had one is written even when the new wall's parameter is empty.
        if (p != null && !p.IsReadOnly && HasValue) {

          // Example: with isWallRectangle false, a saved base offset is skipped and the split wall
          // keeps its own; with true, it is written. Room Bounding is skipped either way.
          if (DoesWallParameterMeetRequirements(p, isWallRectangle)) {
            switch (_storageType) {
              case StorageType.Double:
                p.Set(_doubleVal);
                break;
              case StorageType.ElementId:
                p.Set(_elementIdVal);
                break;
              case StorageType.Integer:
                p.Set(_intVal);
                break;
              case StorageType.String:
                p.Set(_stringVal);
                break;
            }
          }
        }
      }
      catch { }
    }



    /// <summary>
    /// Compares p's integer id with built-in parameter values; any parameter whose id is not listed
    /// passes.
    /// </summary>
    private bool DoesWallParameterMeetRequirements(Parameter p, 
          bool isWallRectangle) {
      // These parameters should be calculated automatically
      if (!isWallRectangle && (p.Id.IntegerValue == (int)BuiltInParameter.WALL_BASE_OFFSET ||
          p.Id.IntegerValue == (int)BuiltInParameter.WALL_TOP_OFFSET ||
          p.Id.IntegerValue == (int)BuiltInParameter.WALL_USER_HEIGHT_PARAM)) {
        return false;
      }

      if ( p.Id.IntegerValue == (int)BuiltInParameter.WALL_ATTR_ROOM_BOUNDING) {
       return false;
      }


      return true;
    }



    /// <summary>
    /// Restores parameter by its definition
    /// </summary>
    /// <param name="fi"></param>
    public void RestoreParameterType(WallType fi) {
      try {
        // Same checks as the Wall overload, applied to a parameter of the wall type.
        Parameter p = fi.GetParameter(definition);
        if (p != null && !p.IsReadOnly && p.HasValue) {
          switch (_storageType) {
            case StorageType.Double:
              p.Set(_doubleVal);
              break;
            case StorageType.ElementId:
              p.Set(_elementIdVal);
              break;
            case StorageType.Integer:
              p.Set(_intVal);
              break;
            case StorageType.String:
              p.Set(_stringVal);
              break;
          }
        }
      }
      catch { }
    }


    /// <summary>
    /// Saves needed parameter values to list
    /// </summary>
    /// <param name="fi"></param>
    /// <returns></returns>
    public static List<ParameterInformation> SaveParameters(
        FamilyInstance fi, List<string> neededParameters) {
      List<ParameterInformation> pList = 
          new List<ParameterInformation>();

      Parameter p = null;
      ParameterInformation pi = null;
      // Names with no parameter on fi, or only a read-only one, are left out, so the list can be
      // shorter than neededParameters; a repeated name adds a repeated entry.
      foreach (var item in neededParameters) {
        p = ParameterUtilsAc.GetParameter(fi, item);
        if (p != null && !p.IsReadOnly) {
          pi = new ParameterInformation(p);
          pList.Add(pi);
        }
      }

      return pList;
    }



    /// <summary>
    /// Saves old parameter values to list
    /// </summary>
    /// <param name="fi"></param>
    /// <returns></returns>
    public static List<ParameterInformation> SaveParameters(
        FamilyInstance fi) {
      List<ParameterInformation> pList =
          new List<ParameterInformation>();

      // Read-only parameters are skipped at save time, so the list holds only parameters a later
      // restore could write.
      foreach (Parameter pOld in fi.ParametersSet()) {
        if (!pOld.IsReadOnly) {
          ParameterInformation pInfo = new ParameterInformation(pOld);
          pList.Add(pInfo);
        }
      }

      return pList;
    }



    /// <summary>
    /// Restores full list of parameters in new element
    /// </summary>
    /// <returns></returns>
    public static void RestoreParameters(FamilyInstance fi,
        List<ParameterInformation> parameters) {
      try {
        foreach (ParameterInformation item in parameters) {
          // This resolves to the FamilyInstance overload, which matches by definition and catches
          // its own errors, so the outer try only catches failures of the loop itself, such as a
          // null list.
          item.RestoreParameter(fi);
        }
      }
      catch { }
    }



    /// <summary>
    /// Restores full list of parameters in new element
    /// </summary>
    /// <returns></returns>
    public static void RestoreParameterByName(FamilyInstance fi,
        List<ParameterInformation> parameters) {
      foreach (ParameterInformation item in parameters) {
        // The try sits inside the loop so one failing item does not stop later ones; each item
        // goes through the name-based lookup.
        try {
          item.RestoreParameterByName(fi);
        }
        catch (Exception) {
        }
      }
    }



    public static bool IsValidParameterForCopying(Parameter p) {
      try {
        // True only for a non-null, writable parameter whose integer id is not in
        // GlobalSettings.DontCopySuchParameters; any exception while checking gives false.
        if (p != null && !p.IsReadOnly &!GlobalSettings.
            DontCopySuchParameters.Contains(p.Id.IntegerValue)) {
          return true;
        }
      }
      catch { }

      return false;
    }
  }
}
