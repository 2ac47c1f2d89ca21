/*
 * Selects the elements for a sprinkler-system check and records the space each one came from. Only
 * the keys of spatialCategoryElements are used; the lists of elements inside it are not read. For
 * each space key, the code first collects the non-empty system classifications of the sprinklers
 * in that space. It then gathers the sprinklers, pipes, pipe accessories and pipe fittings there.
 * Pipe-type elements are kept only when their classification matches one collected for the same
 * space. Nothing is selected when doc is null, and doc is not used otherwise.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Repository;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheckUtilitiesSelectionMethods
{
    public class SprinklerSystemInterferenceElementFillManager : IInterferenceElementFillManager
    {
        public SprinklerSystemInterferenceElementFillManager()
        {

        }

        /// <summary>
        /// A space key missing from spatialElementsDictionary throws out of this method, because
        /// the lookup sits outside the per-element try. Within one element, selectedElements.Add
        /// runs before the dictionary Add. So an element found in a second space is appended again,
        /// while the duplicate key throws, is swallowed, and the id stays mapped to the first
        /// space.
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
                // Maps each space key to the classification strings of its sprinklers. It must be
                // filled before the loop below, which reads it.
                Dictionary<int, HashSet<string>> spaceToSprinklerSystemClasificationsDic = new Dictionary<int, HashSet<string>>();

                List<int> categoryIdSprinkler = new List<int>();
                categoryIdSprinkler.Add((int)BuiltInCategory.OST_Sprinklers);
                GetSpaceSprinklerSystemClassifications(spatialCategoryElements, spatialElementsDictionary, spaceToSprinklerSystemClasificationsDic, categoryIdSprinkler);

                List<int> systemCategoryId = new List<int>();
                systemCategoryId.Add((int)BuiltInCategory.OST_Sprinklers);
                systemCategoryId.Add((int)BuiltInCategory.OST_PipeCurves);
                systemCategoryId.Add((int)BuiltInCategory.OST_PipeAccessory);
                systemCategoryId.Add((int)BuiltInCategory.OST_PipeFitting);

                foreach (var item in spatialCategoryElements)
                {
                    List<Element> elementInSpace = spatialElementsDictionary[item.Key].GetAllElementsInSpatialElements(systemCategoryId, false);

                    if (elementInSpace != null && elementInSpace.Count > 0)
                    {
                        // Each element is wrapped in its own try, so an element without a
                        // category, or a failed Add, skips only that element.
                        foreach (Element elementInSpaceItem in elementInSpace)
                        {
                            try
                            {
                                bool elementShouldBeAdded = true;

                                // Sprinklers are never filtered here; only pipes, fittings and
                                // accessories must match. Example: if a space's sprinklers carry
                                // "Fire Protection Wet", a pipe with that value is kept. A pipe
                                // with another value, an empty value or no parameter is dropped.
                                if(elementInSpaceItem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves ||
                                   elementInSpaceItem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting || 
                                   elementInSpaceItem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory)
                                {
                                    Parameter classificationClone = ParameterUtilsAc.GetParameter(elementInSpaceItem, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
                                    if (classificationClone != null)
                                    {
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
                                            // The space has no entry only when no sprinklers were
                                            // found in it, so every pipe-type element there is
                                            // dropped.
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
        /// Creates an entry for each space that has at least one sprinkler, even when none of them
        /// has a classification. The set is then empty, and the fill step drops every pipe-type
        /// element in that space. Only FamilyInstance elements contribute values, and each value is
        /// stored once per space.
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
