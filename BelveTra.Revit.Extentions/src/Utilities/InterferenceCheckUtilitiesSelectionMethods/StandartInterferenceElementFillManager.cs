/*
 * Selects the elements for a standard check, per space and per category, and maps each chosen
 * element to its space key. If the caller supplied more than one element for a category, exactly
 * those elements are used. Otherwise every element of that category in the space is gathered. When
 * searchOnlyForElementsWithSameType is set, that gathering is limited to elements sharing the type
 * of the supplied element.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using System.Collections.Generic;
using BelveTra.Repository;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheckUtilitiesSelectionMethods
{
    public class StandartInterferenceElementFillManager : IInterferenceElementFillManager
    {
        public StandartInterferenceElementFillManager()
        {

        }

        /// <summary>
        /// As in the other fill managers, selectedElements.Add runs before the dictionary Add. An
        /// element met again under another space is therefore appended again, while its id keeps
        /// its first space. A space key missing from spatialElementsDictionary throws out of the
        /// method.
        /// </summary>
        public void FillSpatialElementCategoriesList(
            Dictionary<int, Dictionary<int, List<Element>>> spatialCategoryElements, 
            Dictionary<int, SpatialElement> spatialElementsDictionary,
            ref List<Element> selectedElements, 
            ref Dictionary<int, int> elementSpaceDictionary,
            Document doc = null,
            bool searchOnlyForElementsWithSameType = false)
        {

            if (elementSpaceDictionary == null)
            {
                elementSpaceDictionary = new Dictionary<int, int>();
            }

            foreach (var item in spatialCategoryElements)
            {
                if (item.Value != null)
                {
                    foreach (var catItem in item.Value)
                    {
                        // With exactly one supplied element, the space is searched for its
                        // category. Example: one supplied duct in a space selects every duct in
                        // that space, and with the type flag set, only ducts of the same type.
                        if (catItem.Value != null && catItem.Value.Count > 1)
                        {
                            foreach (Element catValue in catItem.Value)
                            {
                                try
                                {
                                    selectedElements.Add(catValue);
                                    elementSpaceDictionary.Add(catValue.Id.IntegerValue, item.Key);
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            List<int> selectedCategories = new List<int>() { catItem.Key };
                            List<Element> elementInSpace = spatialElementsDictionary[item.Key].GetAllElementsInSpatialElements(selectedCategories, true);

                            ElementId catTypeId = null;
                            if (searchOnlyForElementsWithSameType)
                            {
                                try
                                {
                                    // With zero supplied elements, or a null list, this throws and
                                    // is caught. catTypeId stays null, so the type filter is
                                    // skipped and the whole category is taken.
                                    catTypeId = catItem.Value[0].GetTypeId();
                                }
                                catch { }
                            }


                            if (elementInSpace != null && elementInSpace.Count > 0)
                            {
                                foreach (Element elementInSpaceItem in elementInSpace)
                                {

                                    try
                                    {
                                        // Types are compared by integer id. An element whose type
                                        // id cannot be read is skipped rather than added.
                                        if (searchOnlyForElementsWithSameType && catTypeId != null)
                                        {
                                            try
                                            {
                                                ElementId compaireCatId = elementInSpaceItem.GetTypeId();
                                                if (compaireCatId.IntegerValue != catTypeId.IntegerValue)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch
                                            {
                                                continue;
                                            }
                                        }

                                        selectedElements.Add(elementInSpaceItem);
                                        elementSpaceDictionary.Add(elementInSpaceItem.Id.IntegerValue, item.Key);
                                    }
                                    catch { }
                                }
                            }

                        }
                    }
                }
            }
        }
    }
}
