/*
 * Builds Revit element filters and narrows sets of family types. Category filters are made one per
 * category, and are either returned as a list or combined with LogicalOrFilter so that an element
 * in any listed category passes. The hosting-behaviour methods collect the element types of each
 * category, keep those that are FamilySymbol, and test each with
 * HostUtils.GetFamilyHostingBehavior. They gather the ids in a HashSet, so each type is kept only
 * once. FilterOutFamilySymbols narrows a list of symbols by structural material, then by
 * family-name prefixes and type-name prefixes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using BelveTra.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils
{
    public class ElementFilterUtils
    {
        /// <summary>
        /// Keeps every family symbol in the categories whose hosting behaviour is anything but
        /// Wall. System types that are not FamilySymbol are dropped.
        /// </summary>
        public static HashSet<ElementId> FilterOutByFamilyHostingBehaviour(HashSet<ElementId> categoryHash, Document doc)
        {
            HashSet<ElementId> elementFamilyIdsHash = new HashSet<ElementId>();
            //Для каждой категории
            foreach (ElementId categoryId in categoryHash)
            {
                // A new collector is needed for each category, because OfCategoryId narrows the
                // collector it is called on and cannot be undone.
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                // WhereElementIsElementType keeps types only, so placed instances never reach the
                // hosting test.
                IList<Element> familys = collector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
                foreach (Element elementType in familys)
                {
                    if (elementType is FamilySymbol)
                    {
                        FamilySymbol fs = (FamilySymbol)elementType;
                        if (HostUtils.GetFamilyHostingBehavior(fs) != Autodesk.Revit.DB.FamilyHostingBehavior.Wall)
                        {
                            elementFamilyIdsHash.Add(fs.Id);
                        }
                    }
                }
            }
            return elementFamilyIdsHash;
        }

        public static HashSet<ElementId> FilterOutByFamilyHostingBehaviour(HashSet<ElementId> categoryHash, Document doc
            , List<Autodesk.Revit.DB.FamilyHostingBehavior> includeHostingBehaviour)
        {
            HashSet<ElementId> elementFamilyIdsHash = new HashSet<ElementId>();
            try
            {
                //Для каждой категории
                foreach (ElementId categoryId in categoryHash)
                {
                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    IList<Element> familys = collector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
                    foreach (Element elementType in familys)
                    {
                        try
                        {
                            if (elementType is FamilySymbol)
                            {
                                FamilySymbol fs = (FamilySymbol)elementType;
                                // The list works as an allow-list: only types whose hosting
                                // behaviour is listed are kept, so an empty list yields an empty
                                // set. A null list makes Contains throw for each type; the catch
                                // below absorbs that, and the result is also empty.
                                if (includeHostingBehaviour.Contains(HostUtils.GetFamilyHostingBehavior(fs)))
                                {
                                    elementFamilyIdsHash.Add(fs.Id);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return elementFamilyIdsHash;
        }

        /// <summary>
        /// Возвращает список фильтр для фильтрации категорий
        /// </summary>
        /// <param name="categorysIdInt"></param>
        /// <returns></returns>
        public static List<ElementFilter> GetCategoryFilter(ICollection<int> categorysIdInt)
        {
            List<ElementFilter> catFilter = new List<ElementFilter>();
            foreach (int intCatId in categorysIdInt)
            {
                // Each int is cast straight to BuiltInCategory, so it must be a built-in category
                // value; other categories need the Category overload below.
                catFilter.Add(new ElementCategoryFilter((BuiltInCategory)intCatId));
            }
            return catFilter;
        }

        public static List<ElementFilter> GetCategoryFilter(ICollection<Category> categorys)
        {
            List<ElementFilter> catFilter = new List<ElementFilter>();
            foreach (Category cat in categorys)
            {
                // Null categories are skipped, so the returned list can be shorter than the input.
                if (cat != null)
                {
                    catFilter.Add(new ElementCategoryFilter(cat.Id));
                }
            }
            return catFilter;
        }

        /// <summary>
        /// Возвращает фильтр для группового отбора по категории
        /// Категория перечня BuiltInCategory
        /// </summary>
        /// <param name="categoryIds"></param>
        /// <returns></returns>
        public static List<ElementFilter> GetCategoriesFilters(BuiltInCategory[] categoryIds)
        {
            List<ElementFilter> allFilters = new List<ElementFilter>();
            foreach (BuiltInCategory idCat in categoryIds)
            {
                allFilters.Add(new ElementCategoryFilter(idCat));
            }
            return allFilters;
        }

        /// <summary>
        /// Возвращает фильтр для группового отбора по категории
        /// Категория перечня BuiltInCategory
        /// </summary>
        /// <param name="categoryIds"></param>
        /// <returns></returns>
        public static ElementFilter GetCategoriesFilter(ICollection<int> categoryIds)
        {
            List<ElementFilter> allFilters = GetCategoriesFilters(categoryIds);
            // Resolves to the ICollection<int> overload below, then ORs its per-category filters
            // into one filter.
            return new LogicalOrFilter(allFilters);
        }

        /// <summary>
        /// Возвращает фильтр для группового отбора по категории
        /// Категория перечня BuiltInCategory
        /// </summary>
        /// <param name="categoryIds"></param>
        /// <returns></returns>
        public static List<ElementFilter> GetCategoriesFilters(ICollection<int> categoryIds)
        {
            List<ElementFilter> allFilters = new List<ElementFilter>();
            foreach (int idCat in categoryIds)
            {
                allFilters.Add(new ElementCategoryFilter((BuiltInCategory)idCat));
            }
            return allFilters;
        }

        public static List<FamilySymbol> FilterOutFamilySymbols(List<FamilySymbol> familySymbols
            , List<string> familyNamePartList
            , List<string> familySymbolPartList
            , StructuralMaterialType materialType)
        {
            List<FamilySymbol> elementsWithMaterial = new List<FamilySymbol>();
            try
            {
                if (!CollectionUtils.IsNullOrEmpty(familySymbols))
                {
                    // RemoveAll changes the caller's list: symbols without a Family are removed
                    // from it permanently, before any later test reads x.Family.
                    familySymbols.RemoveAll(x => x.Family == null);
                    if (!CollectionUtils.IsNullOrEmpty(familySymbols))
                    {
                        // The first stage keeps only symbols whose family has the given structural
                        // material type.
                        elementsWithMaterial = familySymbols.FindAll(x => x.Family.StructuralMaterialType == materialType);
                        if (!CollectionUtils.IsNullOrEmpty(elementsWithMaterial) &&
                            !CollectionUtils.IsNullOrEmpty(familyNamePartList))
                        {
                            // Each prefix stage runs only when both the remaining list and its
                            // prefix list are non-empty, so a null or empty prefix list leaves the
                            // result unchanged. A symbol passes when its family name starts with
                            // any listed prefix: with ["Beam"], family "Beam-W" is kept and
                            // "SteelBeam" is dropped. StartsWith here is case-sensitive.
                            elementsWithMaterial = elementsWithMaterial.FindAll(x => familyNamePartList.Any(f => x.Family.Name.StartsWith(f)));
                        }
                        if (!CollectionUtils.IsNullOrEmpty(elementsWithMaterial) &&
                            !CollectionUtils.IsNullOrEmpty(familySymbolPartList))
                        {
                            // Applies the same prefix rule to the type name instead of the family
                            // name.
                            elementsWithMaterial = elementsWithMaterial.FindAll(x => familySymbolPartList.Any(f => x.Name.StartsWith(f)));
                        }
                    }
                }
            }
            catch
            {

            }
            // After an exception, the list from the last completed stage is returned; when
            // familySymbols is null or empty, the result is an empty list.
            return elementsWithMaterial;
        }
    }
}
