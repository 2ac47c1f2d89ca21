/*
 * Generalises the sprinkler fill with category lists set through public fields, and records the
 * space of every selected element. For each space key, categoryIdSprinkler names the elements that
 * supply system classifications. categoryId names the categories gathered. categoryIdConnected
 * names the gathered categories that must match one of those classifications to be kept. The
 * fields must be set before FillSpatialElementCategoriesList is called, since the constructor
 * leaves them null. Nothing is selected when doc is null.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Repository;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheckUtilitiesSelectionMethods
{
    public class SystemInterferenceElementFillManager : IInterferenceElementFillManager
    {
        /// <summary>
        /// Setting these to {Sprinklers}, {Sprinklers, Pipes, Pipe Accessories, Pipe Fittings} and
        /// {Pipes, Pipe Accessories, Pipe Fittings} gives the same category sets as the
        /// sprinkler-specific fill manager.
        /// </summary>
        public List<int> categoryIdSprinkler;
        public List<int> categoryId;
        public List<int> categoryIdConnected;

        public SystemInterferenceElementFillManager()
        {

        }

        /// <summary>
        /// A missing space key in spatialElementsDictionary throws out of the method. A duplicate
        /// element id is appended to selectedElements again, while its first space mapping is kept
        /// because the failing dictionary Add is swallowed.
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

            if (doc != null)
            {
                Dictionary<int, HashSet<string>> spaceToSprinklerSystemClasificationsDic = new Dictionary<int, HashSet<string>>();
                // Must run before the loop, which decides whether connected-category elements are
                // kept from this per-space classification map.
                GetSpaceSprinklerSystemClassifications(spatialCategoryElements, spatialElementsDictionary, spaceToSprinklerSystemClasificationsDic, categoryIdSprinkler);

                foreach (var item in spatialCategoryElements)
                {
                    List<Element> elementInSpace = spatialElementsDictionary[item.Key].GetAllElementsInSpatialElements(categoryId, false);

                    if (elementInSpace != null && elementInSpace.Count > 0)
                    {
                        foreach (Element elementInSpaceItem in elementInSpace)
                        {
                            try
                            {
                                bool elementShouldBeAdded = true;
                                // Elements outside categoryIdConnected are added without any
                                // classification check.
                                if (IsConnectedCategory(elementInSpaceItem))
                                { 
                                    Parameter classificationClone = ParameterUtilsAc.GetParameter(elementInSpaceItem, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
                                    if (classificationClone != null)
                                    {
                                        // No entry means no element of categoryIdSprinkler was
                                        // found in the space, so every connected-category element
                                        // there is dropped.
                                        if (spaceToSprinklerSystemClasificationsDic.ContainsKey(item.Key))
                                        {
                                            string classificationGet = classificationClone.AsString();
                                            if (string.IsNullOrEmpty(classificationGet) ||
                                                (
                                                    !string.IsNullOrEmpty(classificationGet) &&
                                                    !spaceToSprinklerSystemClasificationsDic[item.Key].Contains(classificationGet)
                                                )
                                               )
                                            {
                                                elementShouldBeAdded = false;
                                            }
                                        }
                                        else
                                        {
                                            elementShouldBeAdded = false;
                                        }
                                    }
                                    else
                                    {
                                        elementShouldBeAdded = false;
                                    }
                                }

                                if (elementShouldBeAdded)
                                {
                                    selectedElements.Add(elementInSpaceItem);
                                    elementSpaceDictionary.Add(elementInSpaceItem.Id.IntegerValue, item.Key);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan of categoryIdConnected. An element with no category, or a null list, throws
        /// inside the try and returns false. Such an element is then treated as unconnected and
        /// kept without a classification check.
        /// </summary>
        private bool IsConnectedCategory(Element elementInSpace)
        {
            try
            {
                int currentId = elementInSpace.Category.Id.IntegerValue;
                foreach (int catid in categoryIdConnected)
                {
                    if (catid == currentId)
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception) { }
            return false;
        }

        /// <summary>
        /// Creates an entry for each space that has at least one element of categoryIdSprinkler,
        /// even if its set stays empty. Only FamilyInstance elements with a non-empty
        /// classification add a value, and each value is stored once per space.
        /// </summary>
        private static void GetSpaceSprinklerSystemClassifications(
            Dictionary<int, Dictionary<int, List<Element>>> spatialCategoryElements,
            Dictionary<int, SpatialElement> spatialElementsDictionary,
            Dictionary<int, HashSet<string>> sprinklerSystemClasificationDictionary,
            List<int> categoryIdSprinkler)
        {
            foreach (var item in spatialCategoryElements)
            {
                List<Element> elementInSpace = spatialElementsDictionary[item.Key].GetAllElementsInSpatialElements(categoryIdSprinkler, false);

                if (elementInSpace != null && elementInSpace.Count > 0)
                {
                    if (!sprinklerSystemClasificationDictionary.ContainsKey(item.Key))
                    {
                        sprinklerSystemClasificationDictionary.Add(item.Key, new HashSet<string>());
                    }

                    foreach (Element sprinklerElements in elementInSpace)
                    {
                        if (sprinklerElements != null && sprinklerElements is FamilyInstance)
                        {
                            Parameter classification = ParameterUtilsAc.GetParameter(sprinklerElements, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
                            if (classification != null)
                            {
                                string classificationGet = classification.AsString();
                                if (!string.IsNullOrEmpty(classificationGet) && !sprinklerSystemClasificationDictionary[item.Key].Contains(classificationGet))
                                {
                                    sprinklerSystemClasificationDictionary[item.Key].Add(classificationGet);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
