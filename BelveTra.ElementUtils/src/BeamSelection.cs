using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Utilities;
using Ac.Mui;

namespace BelveTra.ElementUtils
{
  /// <summary> Helper for selecting a beam object in the Revit model </summary>
  public class BeamSelection
  {
    /// <summary> Gets or prompts to select structural framing family instance of a specified material type, that is non-empty and satisfies given boolean condition. </summary>
    /// <param name="doc"> Current Revit document. </param>
    /// <param name="promptMessage"> Message shown while prompting the the user to select a beam. </param>
    /// <param name="checkCondition"> A boolean condition, that defines the beams, that can be selected. </param>
    /// <param name="allowedCategories"> Element categories, from which user can select a beam. If none are specified, only BuiltInCategory.OST_StructuralFraming elements can be selected. If any categories are specified, only elements of those categories can be selected. </param>
    /// <param name="beamFamilyMaterialType"> Structural material type of the beam element, that can be selected. The default value is StructuralMaterialType.Wood for wood construction. Pass StructuralMaterialType.Undefined to select a beam from any category, including concrete, steel, and other construction types. </param>
    /// <returns> Returns the first beam from the selection that satisfies all conditions. If selection does not satisfy all conditions, prompts the user to select a beam element, that does. Returns null if no beam could be found in the model. </returns>
    public static Element GetOrPromptToSelectStructuralFramingBeam(Document doc, string promptMessage, System.Func<Element, bool> checkCondition, System.Collections.Generic.List<BuiltInCategory> allowedCategories = null, StructuralMaterialType beamFamilyMaterialType = StructuralMaterialType.Wood)
    {
      // A null or empty list falls back to structural framing only, so the filter below never gets
      // an empty category list that would reject every element.
      if (allowedCategories.IsNullOrEmptyIList())
      {
        allowedCategories = new System.Collections.Generic.List<BuiltInCategory>() { BuiltInCategory.OST_StructuralFraming };
      }
      // The material check applies only to family instances, and a null checkCondition is treated
      // as always satisfied by the filter.
      Autodesk.Revit.UI.Selection.ISelectionFilter filter = new BeamSelectionFilter(allowedCategories, beamFamilyMaterialType, checkCondition);
      // The element comes from the current selection when one matches the filter; only otherwise
      // is the user prompted with promptMessage.
      return SelectionUtils.GetElementFromSelectionOrPrompt(doc, filter, promptMessage, true);
    }

    /// <summary> Gets or prompts user to select structural framing family instances (beams) of a specified material type, that is non-empty volume. </summary>
    /// <param name="uIDoc"> Current Revit document. </param>
    /// <param name="promptMessage"> Message shown while prompting the the user to select beams. </param>
    /// <param name="beamFamilyMaterialType"> Structural material type of the beam element, that can be selected. The default value is StructuralMaterialType.Wood for wood construction. Pass StructuralMaterialType.Undefined to select a beam from any category, including concrete, steel, and other construction types. </param>
    /// <returns> Returns a list of beams, selected by the user. Returns empty collection if no beam could be found in the model. </returns>
    public static System.Collections.Generic.List<Element> GetOrPromptToSelectStructuralFramingBeams(Autodesk.Revit.UI.UIDocument uIDoc, string promptMessage, StructuralMaterialType beamFamilyMaterialType = StructuralMaterialType.Wood)
    {
      // Only structural framing is offered here, with no caller-supplied categories, unlike the
      // single-beam overload.
      System.Collections.Generic.List<BuiltInCategory> allowedCategories = new System.Collections.Generic.List<BuiltInCategory>() { BuiltInCategory.OST_StructuralFraming };
      // Zero-volume framing instances are rejected through VolumeUtils.IsNonZeroVolume as the
      // extra condition.
      Autodesk.Revit.UI.Selection.ISelectionFilter filter = new BeamSelectionFilter(allowedCategories, beamFamilyMaterialType, VolumeUtils.IsNonZeroVolume);
      // This takes a UIDocument rather than a Document because the multi-element selection helper
      // needs it.
      return SelectionUtils.GetSelectedElementsOrPrompt(uIDoc, filter, promptMessage);
    }

    /// <summary>
    /// Gets a selection filter that allows to select non-empty model elements of structural framing category. Can be used with uIDoc.Selection.PickElementsByRectangle or uIDoc.Selection.PickObjects.
    /// </summary>
    /// <param name="materialType"> Structural material type of the beam element, that can be selected. The default value is StructuralMaterialType.Wood for wood construction. Pass StructuralMaterialType.Undefined to select a beam from any category, including concrete, steel, and other construction types. </param>
    /// <returns>The selection filter.</returns>
    public static Autodesk.Revit.UI.Selection.ISelectionFilter NonEmptyBeamSelectionFilter(StructuralMaterialType materialType)
    {
      // A new filter is built on each call, with the same category and volume rules as
      // GetOrPromptToSelectStructuralFramingBeams.
      return new BeamSelectionFilter(new System.Collections.Generic.List<BuiltInCategory>() { BuiltInCategory.OST_StructuralFraming }, materialType, VolumeUtils.IsNonZeroVolume);
    }
  }
}
