using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Structure;
using System;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.ElementUtils
{
  /// <summary> Structural framing based selection filter that allows to filter the elements exported from the user's selection. </summary>
  public class BeamSelectionFilter: ISelectionFilter
  {
    /// <summary> Predefined categories, which the selection is allowed form. </summary>
    private System.Collections.Generic.List<BuiltInCategory> _predefinedCategories = null;
    /// <summary> Material type of the scructural family symbol, that should be selected. Pass StructuralMaterialType.Undefined if any beam is allowed to be selected. </summary>
    private StructuralMaterialType _materialType = StructuralMaterialType.Undefined;
    /// <summary> A boolean condition, which should be satisfied for allowed components. </summary>
    private Func<Element, bool> CheckCondition = null;

    /// <summary> Constructor. </summary>
    /// <param name="prededinedCategories"> Element categories, from which user can select a beam. Elements of categories that are not in the collection will not be allowed. </param>
    ///<param name="materialType"> Structural material type of the beam element, that can be selected. Pass StructuralMaterialType.Undefined to select a beam from any category, including concrete, steel, and other construction types. </param>
    /// <param name="checkCondition"> A boolean condition, which should be satisfied for allowed components. </param>
    public BeamSelectionFilter(System.Collections.Generic.List<BuiltInCategory> prededinedCategories, StructuralMaterialType materialType, Func<Element, bool> checkCondition)
    {
      // The list is stored by reference, so later changes by the caller affect this filter; a null
      // list makes AllowElement always return false because its exception is swallowed.
      _predefinedCategories = prededinedCategories;
      _materialType = materialType;
      CheckCondition = checkCondition;
    }

    /// <summary> Checks the conditions for selection filter and returns, if user is allowed to select the element. </summary>
    /// <param name="element"> The element to be considered for selection selected by user when selection filter is used. </param>
    /// <returns> Returns true if user is allowed to select the element. </returns>
    public bool AllowElement(Element element)
    {
      if (element != null)
      {
        try
        {
          bool isConditionSatisfied = true;
          // A null condition counts as satisfied, so only category and material decide.
          if (CheckCondition != null)
          {
            isConditionSatisfied = CheckCondition(element);
          }
          // Elements with no category compare against -1 and are rejected, unless -1 is itself
          // listed.
          bool isCategorySatisfied = _predefinedCategories.Any(x => (int)x == (element.Category?.Id.IntegerValue ?? -1));
          bool isStructuralMaterialTypeSatisfied = true;
          // Undefined disables the material check, and non-family-instance elements skip it.
          if (_materialType != StructuralMaterialType.Undefined && element is FamilyInstance)
          {
            // Any exception here, for example a missing symbol or family, is caught below and the
            // element is rejected.
            isStructuralMaterialTypeSatisfied = ((FamilyInstance)element).Symbol.Family.StructuralMaterialType == _materialType;
          }
          return isConditionSatisfied && isCategorySatisfied && isStructuralMaterialTypeSatisfied;
        }
        catch
        {
        }
      }
      // Null elements, and elements whose checks threw, are not selectable.
      return false;
    }

    /// <summary> Answer whether or not the specified reference can be selected by user with current selection filter. </summary>
    /// <param name="r"> Selected reference. </param>
    /// <param name="point"> Picked point. </param>
    public bool AllowReference(Reference r, XYZ point)
    {
      // Every reference is accepted; filtering is done only per element in AllowElement.
      return true;
    }
  }
}
