/*
 * Finds family instances, or other elements, that lie in given rooms or spaces. Each method gets a
 * collector for one spatial element from FilteredElementCollectorUtils and narrows it to non-type
 * elements, usually also to a class and to a category filter from ElementFilterUtils. It then
 * confirms each hit by looking up that element's own spatial element through ElementInfoCS and
 * comparing its UniqueId with the searched space. Each call builds its own new result list, and
 * nothing is shared between calls. The methods differ in where spaces and categories come from and
 * in how failures surface: skipped spaces, swallowed per-element exceptions, or a null result.
 */
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.ElementExtentions
{
    public static class SpatialElementExt
    {


        /// <summary>
        /// Collects instances whose own space is one of the given spaces. The category filter is
        /// built once and reused for every space. A space whose collector comes back null is
        /// skipped instead of failing the call, and an empty space list gives an empty list.
        /// </summary>
        public static List<FamilyInstance> GetAllFamilyInstancesInSpatialElements(List<SpatialElement> foundSpatialElements, ICollection<int> categoryIds)
        {
            ElementFilter filter = ElementFilterUtils.GetCategoriesFilter(categoryIds);


            List<FamilyInstance> fInList = new List<FamilyInstance>();
            foreach (SpatialElement space in foundSpatialElements)
            {
                string spaceUniqueId = space.UniqueId;
                FilteredElementCollector collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(space, false);
                if (collector == null)
                    continue;

                collector.OfClass(typeof(FamilyInstance))
                    .WhereElementIsNotElementType()
                    .WherePasses(filter);

                foreach (Element e in collector)
                {
                    if (e is FamilyInstance fIn)
                    {
                        // The collector only yields candidates. An instance is kept only when the
                        // space looked up for it has the same UniqueId as the searched space, so
                        // one whose lookup names another space, or none, is dropped even though
                        // the collector returned it.
                        SpatialElement spaceFounded = ElementInfoCS.GetSpatialElement(fIn, false);
                        if (spaceFounded != null)
                        {
                            if (spaceFounded.UniqueId == spaceUniqueId)
                            {
                                fInList.Add(fIn);
                            }
                        }
                    }
                }

            }
            return fInList;
        }



        /// <summary>
        /// For each item, searches the item's RelatedElement space for instances of the same
        /// category as its InsertedElement. With both flags false, every located instance of that
        /// category is kept. familyFilter keeps instances sharing the inserted instance's family,
        /// and typeFilter keeps those sharing its symbol. An item adds nothing when its
        /// RelatedElement is not a SpatialElement or its collector is null.
        /// </summary>
        public static List<FamilyInstance> GetAllFamilyInstancesInSpatialElements(
            InsertedElementData elementData,
            bool familyFilter,
            bool typeFilter
            )
        {
            List<FamilyInstance> resultElements = new List<FamilyInstance>();


            foreach (var itemData in elementData.Items)
            {
                // The filter is rebuilt for each item from a single category. If one item inserts
                // a door and another a window, the first space is searched only for doors and the
                // second only for windows.
                List<int> categoryIds = new List<int>();
                categoryIds.Add(itemData.InsertedElement.Category.Id.IntegerValue);

                ElementFilter filter = ElementFilterUtils.GetCategoriesFilter(categoryIds);

                SpatialElement spatialElement = itemData.RelatedElement as SpatialElement;
                FamilyInstance initialFamInstance = itemData.InsertedElement as FamilyInstance;

                if (spatialElement == null)
                    continue;

                string spaceUniqueId = spatialElement.UniqueId;
                FilteredElementCollector collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(spatialElement, false);
                if (collector == null)
                    continue;

                collector.OfClass(typeof(FamilyInstance))
                    .WhereElementIsNotElementType()
                    .WherePasses(filter);

                foreach (Element e in collector)
                {
                    if (e is FamilyInstance fIn)
                    {
                        SpatialElement spaceFounded = ElementInfoCS.GetSpatialElement(fIn, false);
                        if (spaceFounded != null)
                        {
                            if (spaceFounded.UniqueId == spaceUniqueId)
                            {
                                if (!familyFilter && !typeFilter)
                                {
                                    resultElements.Add(fIn);
                                }
                                if (familyFilter)
                                {
                                    // Family and symbol are compared by UniqueId. A different type
                                    // of the same family therefore passes familyFilter but not
                                    // typeFilter.
                                    if (fIn.Symbol.Family.UniqueId == initialFamInstance.Symbol.Family.UniqueId)
                                    {
                                        resultElements.Add(fIn);
                                    }
                                }

                                if (typeFilter)
                                {
                                    if (fIn.Symbol.UniqueId == initialFamInstance.Symbol.UniqueId)
                                    {
                                        resultElements.Add(fIn);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return resultElements;
        }






        /// <summary>
        /// Extension form that searches a single space. With searchOnlyForInstance true, only
        /// family instances are collected, and each must pass the same UniqueId location check as
        /// the other methods. With it false, every non-type element that passes the category filter
        /// and has a category is returned, with no location check. An exception while checking one
        /// element is swallowed, so only that element is left out.
        /// </summary>
        public static List<Element> GetAllElementsInSpatialElements(this SpatialElement spatialElement, ICollection<int> categoryIds, bool searchOnlyForInstance = false)
        {
            ElementFilter filter = ElementFilterUtils.GetCategoriesFilter(categoryIds);


            List<Element> resultList = new List<Element>();
            string spaceUniqueId = spatialElement.UniqueId;
            FilteredElementCollector collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(spatialElement, false);
            if (searchOnlyForInstance)
            {
                collector.OfClass(typeof(FamilyInstance))
                    .WhereElementIsNotElementType()
                    .WherePasses(filter);
            }
            else
            {
                collector.WhereElementIsNotElementType()
                    .WherePasses(filter);
            }

            foreach (Element e in collector)
            {
                if (e is null)
                    continue;
                if (searchOnlyForInstance)
                {
                    if (!(e is FamilyInstance))
                        continue;
                }
                if (searchOnlyForInstance)
                {
                    try
                    {
                        SpatialElement spaceFounded = ElementInfoCS.GetSpatialElement(e, false);
                        // A lookup that yields no space, or a space without id or UniqueId, is
                        // skipped before the UniqueId comparison.
                        if (spaceFounded is null ||
                            spaceFounded.Id == null ||
                            string.IsNullOrEmpty(spaceFounded.UniqueId))
                            continue;
                        if (spaceFounded.UniqueId.Equals(spaceUniqueId))
                        {
                            resultList.Add(e);
                        }
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        if (e is null ||
                            e.Category is null ||
                            e.Category.Id == null)
                            continue;
                        resultList.Add(e);
                    }
                    catch { }
                }

            }
            return resultList;
        }

        /// <summary>
        /// Searches one space for family instances of any category, because no category filter is
        /// applied. The result is null when the collector holds no family instance at all, since
        /// the list is created only on the first one. It is an empty list when instances exist but
        /// none is located here. An exception in the loop is swallowed, and the list built so far,
        /// or null, is returned.
        /// </summary>
        public static List<FamilyInstance> GetAllFamilyInstanceElementsInSpatialElement(SpatialElement spatialElement)
        {
            List<FamilyInstance> resultList = null;
            try
            {
                string spaceUniqueId = spatialElement.UniqueId;
                FilteredElementCollector collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(spatialElement, false);

                collector.OfClass(typeof(FamilyInstance))
                    .WhereElementIsNotElementType();


                foreach (Element e in collector)
                {
                    if (e is null)
                        continue;
                    if (e is FamilyInstance)
                    {
                        if (resultList is null)
                        {
                            resultList = new List<FamilyInstance>();
                        }
                        SpatialElement spaceFounded = ElementInfoCS.GetSpatialElement(e, false);
                        if (spaceFounded is null ||
                            spaceFounded.Id == null ||
                            string.IsNullOrEmpty(spaceFounded.UniqueId))
                            continue;
                        if (spaceFounded.UniqueId.Equals(spaceUniqueId))
                        {
                            resultList.Add(e as FamilyInstance);
                        }
                    }
                }
            }
            catch
            { }
            return resultList;
        }


    }
}
