using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheckUtilitiesSelectionMethods
{
    /// <summary>
    /// Chooses, per space and category, the elements an interference check runs on, and notes the space of each.
    /// </summary>
    public interface IInterferenceElementFillManager
    {
        void FillSpatialElementCategoriesList(
            Dictionary<int, Dictionary<int, List<Element>>> spatialCategoryElements,
            Dictionary<int, SpatialElement> spatialElementsDictionary,
            ref List<Element> selectedElements,
            ref Dictionary<int, int> elementSpaceDictionary,
            Document doc = null,
            bool searchOnlyForElementsWithSameType = false);
    }
}
