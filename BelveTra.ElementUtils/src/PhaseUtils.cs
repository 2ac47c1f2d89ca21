using Autodesk.Revit.DB;
using Ac = BelveTra.ElementUtils;
using UtilsAc = BelveTra.Utilities;
using System.Linq;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;
using System.Xml;

namespace BelveTra.ElementUtils
{
  /// <summary>
  /// Phase utilities
  /// </summary>
  public class PhaseUtils
  {
    /// <summary>
    /// Get phase of any element
    /// </summary>
    /// <param name="element">Element to get phase data from</param>
    /// <returns>Phase of an element or null</returns>
    public static Phase GetPhase( Element element)
    {
      Phase ret = null;
      try
      {
        // CreatedPhaseId is tried first; the parameter chain below runs only when it is invalid or
        // the element is null.
        if ( element != null && element.CreatedPhaseId != ElementId.InvalidElementId )
          ret = CollectorUtils.GetElement( element.Document, element.CreatedPhaseId ) as Phase;
        else
        {
          ElementId phaseId = ElementId.InvalidElementId;
          // A null element reaches this branch too; whatever the helper does with it, any
          // exception ends in the catch and null is returned.
          Parameter param = ParameterUtilsAc.GetParameter( element, BuiltInParameter.PHASE_CREATED );
          // A parameter with a storage type other than ElementId is discarded so the next fallback
          // is tried.
          if ( param != null && param.StorageType == StorageType.ElementId )
          {
            phaseId = param.AsElementId();
          }
          else
            param = null;

          // Room phase is the second source, used when created phase is absent or unset.
          if ( param == null || phaseId == ElementId.InvalidElementId )
          {
            param = ParameterUtilsAc.GetParameter( element, BuiltInParameter.ROOM_PHASE_ID );
            if ( param != null && param.StorageType == StorageType.ElementId )
            {
              phaseId = param.AsElementId();
            }
            else
              param = null;
          }
          // View phase is the third source, so this overload also serves views.
          if ( param == null || phaseId == ElementId.InvalidElementId )
          {
            param = ParameterUtilsAc.GetParameter( element, BuiltInParameter.VIEW_PHASE );
            if ( param != null && param.StorageType == StorageType.ElementId )
            {
              phaseId = param.AsElementId();
            }
            else
              param = null;
          }
          if ( param == null || phaseId == ElementId.InvalidElementId )
          {
            // The name lookup sets no phaseId, so it yields a phase only when an earlier parameter
            // already gave a valid id.
            param = ParameterUtilsAc.GetParameter( element, "Phase" );
          }
          if ( param != null && param.StorageType == StorageType.ElementId )
          {
            // A valid id is required; an id that is not a Phase gives null through the as cast.
            if ( phaseId != ElementId.InvalidElementId )
              ret = CollectorUtils.GetElement( element.Document, phaseId )as Phase;
          }
        }
      }
      catch { }

      return ret;
    }

    /// <summary>
    /// Get phase of instance
    /// </summary>
    /// <param name="familyInstance">FamilyInstance to get phase data from</param>
    /// <returns>Phase of an element or null</returns>
    public static Phase GetPhase( FamilyInstance familyInstance )
    {
      Phase ret = null;
      try
      {
        // Same lookup order as the Element overload: created phase, room phase, view phase, then
        // the name lookup.
        if ( familyInstance != null && familyInstance.CreatedPhaseId != ElementId.InvalidElementId )
          ret = CollectorUtils.GetElement( familyInstance.Document, familyInstance.CreatedPhaseId ) as Phase;
        else
        {
          ElementId phaseId = ElementId.InvalidElementId;
          Parameter param = ParameterUtilsAc.GetParameter( familyInstance, BuiltInParameter.PHASE_CREATED );
          if ( param != null && param.StorageType == StorageType.ElementId )
          {
            phaseId = param.AsElementId();
          }
          else
            param = null;

          if ( param == null || phaseId == ElementId.InvalidElementId )
          {
            param = ParameterUtilsAc.GetParameter( familyInstance, BuiltInParameter.ROOM_PHASE_ID );
            if ( param != null && param.StorageType == StorageType.ElementId )
            {
              phaseId = param.AsElementId();
            }
            else
              param = null;
          }
          if ( param == null || phaseId == ElementId.InvalidElementId )
          {
            param = ParameterUtilsAc.GetParameter( familyInstance, BuiltInParameter.VIEW_PHASE );
            if ( param != null && param.StorageType == StorageType.ElementId )
            {
              phaseId = param.AsElementId();
            }
            else
              param = null;
          }
          if ( param == null || phaseId == ElementId.InvalidElementId )
          {
            // As in the Element overload, this step alone never supplies an id.
            param = ParameterUtilsAc.GetParameter( familyInstance, "Phase" );
          }
          if ( param != null && param.StorageType == StorageType.ElementId )
          {
            if ( phaseId != ElementId.InvalidElementId )
              ret = CollectorUtils.GetElement( familyInstance.Document, phaseId ) as Phase;
          }
        }
      }
      catch { }
      return ret;
    }

    /// <summary>
    /// Search document in phases for phase with matching name
    /// </summary>
    /// <param name="phaseName">Phase name</param>
    /// <param name="doc">Document to search in</param>
    /// <returns><see cref="Phase"/> if it's found, otherwise returns null</returns>
    public static Phase GetPhaseByNameFromDoc(string phaseName, Document doc)
    {
      Phase phase = null;
      try
      {
        // An empty or null phase collection returns null without iterating.
        if ( doc.Phases != null && doc.Phases.Size > 0 )
        {
          foreach ( Phase p in doc.Phases )
          {
            // Comparison is exact and case sensitive; the first phase with a matching name wins if
            // names repeat.
            if ( p.Name == phaseName )
            {
              phase = p;
              break;
            }
          }
        }
      }
      catch { }
      return phase;
    }

    /// <summary>
    /// Search document in phases for phase with matching UniqueId
    /// </summary>
    /// <param name="phaseUId">Phase unique ID</param>
    /// <param name="doc">Document to search in</param>
    /// <returns><see cref="Phase"/> if it's found, otherwise returns null</returns>
    public static Phase GetPhaseByUIdFromDoc( string phaseUId, Document doc )
    {
      Phase phase = null;
      try
      {
        if ( doc.Phases != null && doc.Phases.Size > 0 )
        {
          foreach ( Phase p in doc.Phases )
          {
            // Unique ids are matched exactly, so at most one phase can match.
            if ( p.UniqueId == phaseUId )
            {
              phase = p;
              break;
            }
          }
        }
      }
      catch { }
      return phase;
    }

    /// <summary>
    /// Collect all project phases
    /// </summary>
    /// <param name="doc">Project document to seach in</param>
    /// <returns>Collection of project phases</returns>
    public static List<Phase> GetPhasesFromDocument( Document doc )
    {
      List<Phase> ret = new List<Phase>();
      try
      {
        // Always returns a list, empty when the document has no phases or access fails.
        if ( doc.Phases != null && doc.Phases.Size > 0 )
        {
          foreach ( Phase p in doc.Phases )
          {
            ret.Add( p );
          }
        }
      }
      catch { }
      return ret;
    }

    /// <summary>
    /// Get current phase for active view
    /// </summary>
    /// <param name="doc">Document to get active view from</param>
    /// <returns>Current phase or null</returns>
    public static Phase GetCurrentPhase( Document doc )
    {
      Phase phase = null;
      try
      {
        // Resolves through the Element overload, so the active view's VIEW_PHASE parameter decides
        // the result; a null active view gives null.
        phase = PhaseUtils.GetPhase( doc.ActiveView );
      }
      catch { }

      return phase;
    }
  }
}
