/*
 * Static helpers that resolve, list, classify and name Revit categories across a document and the
 * documents DocumentUtils.GetAllDocuments returns for it. The ChooseCategory overloads and
 * GetGroupedAvailableCategories first gather candidate categories from every document's settings.
 * They then keep only categories that have at least one real element, scanning each document with
 * a FilteredElementCollector and stopping at the first qualifying element. Model-category
 * membership comes from GetModelCategories, whose result is cached in a static field on first use
 * and shared by every later call. Most lookups swallow exceptions and fall back to null, an empty
 * collection or the sentinel (BuiltInCategory)(-1).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using System.ComponentModel;
using BelveTra.ElementUtils.ExtensionMethods;

namespace BelveTra.ElementUtils
{
    public static class CategoryUtils
    {
        /// <summary>
        /// Lazily built cache of model category id to name, shared process-wide; see
        /// GetModelCategories.
        /// </summary>
        private static Dictionary<int, string> _modelCategoryIds = null;
        /// <summary>
        /// Extra category ids that GetModelCategories treats as model categories even when they
        /// fail its bound-parameter and subcategory test.
        /// </summary>
        public static readonly int[] additionalCategoryIds = { -2003200, -2005301, -2000340, -2001370, -2000051, -2000560, -2000160, -2003600, -2005204, -2005210, -2005200, -2003100, -2000267, -2008043, -2000220 };
        /// <summary>
        /// Category ids that GetGroupedAvailableCategories files under analytical rather than model
        /// or annotation.
        /// </summary>
        public static readonly int[] analyticalCategoryIds = { -2009630, -2009632, -2009644, -2009631, -2009633, -2009635, -2009634, -2009636, -2009637, -2009635, -2009639, -2009643, -2009641, -2009642, -2009640, -2005301, -2005204, -2005207, -2005206, -2005205, -2005210, -2005216, -2005211, -2005212, -2005215, -2005218, -2005214, -2005217, -2005213, -2005200, -2005203, -2005202, -2005201, -2009645, -2009648 };
        /// <summary>
        /// Maps category id to category; null entries and invalid ids are skipped, and on a
        /// repeated id the first entry wins, so a null or empty list yields an empty dictionary.
        /// </summary>
        public static Dictionary<int, Category> FormCategoryDic(List<Category> categories)
        {
            Dictionary<int, Category> dic = new Dictionary<int, Category>();
            if (categories != null && categories.Count > 0)
            {
                foreach (Category cat in categories)
                {
                    if (cat != null && cat.Id != ElementId.InvalidElementId && !dic.ContainsKey(cat.Id.IntegerValue))
                    { dic.Add(cat.Id.IntegerValue, cat); }
                }
            }
            return dic;
        }

        public static BuiltInCategory GetBuiltInCategory(this Category category)
        {
            // Sentinel returned when the id cannot be read, for example when category is null and
            // the property access throws.
            BuiltInCategory biCategory = (BuiltInCategory)(-1);
            try
            {
                // Casting an integer to the enum does not check that the value is defined, so any
                // id, including a user-defined category's, comes back as-is.
                biCategory = (BuiltInCategory)category.Id.IntegerValue;
            }
            catch { }
            return biCategory;
        }

        /// <summary>
        /// Returns the (BuiltInCategory)(-1) sentinel for a null id; otherwise the integer value
        /// cast without a defined-value check.
        /// </summary>
        public static BuiltInCategory GetBuiltInCategory(this ElementId categoryId)
        {
            BuiltInCategory biCategory = (BuiltInCategory)(-1);
            try
            {
                if (categoryId != null)
                {
                    biCategory = (BuiltInCategory)categoryId.IntegerValue;
                }
            }
            catch { }
            return biCategory;
        }

        /// <summary>
        /// Distinct categories of the elements in first-seen order, deduplicated by integer id; if
        /// elements is null or anything throws, the categories gathered so far are returned.
        /// </summary>
        public static List<Category> ExtractAvailableCategoriesFromElements(List<Element> elements)
        {
            var result = new List<Category>();
            try
            {
                var cache = new HashSet<int>();
                foreach (Element el in elements)
                {
                    if (el != null && el.Category != null && el.Category.Id != ElementId.InvalidElementId &&
                        !cache.Contains(el.Category.Id.IntegerValue))
                    {
                        result.Add(el.Category);
                        cache.Add(el.Category.Id.IntegerValue);
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Resolves a built-in category through the document's category settings; a null document
        /// or settings gives null, and any exception from the lookup is swallowed and also yields
        /// null.
        /// </summary>
        public static Category GetCategory(this Document document, BuiltInCategory category)
        {
            try
            {
                return document?.Settings?.Categories?[category];
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>Name of the category in the document; null when it cannot be resolved.</summary>
        public static string GetLabelFor(this Document document, BuiltInCategory category) => GetCategoryName(document, category, null);

        /// <summary>
        /// Categories that GetCategory cannot resolve are skipped, so the set may hold fewer
        /// entries than requested, or none.
        /// </summary>
        public static CategorySet CombineCategorySet(Document doc, params BuiltInCategory[] biCategories)
        {
            CategorySet outCatSet = doc.Application.Create.NewCategorySet();
            foreach (BuiltInCategory bic in biCategories)
            {
                Category c = GetCategory(doc, bic);
                if (c != null)
                {
                    outCatSet.Insert(c);
                }
            }
            return outCatSet;
        }

        /// <summary>
        /// Joins category names in filter order with ", " and no trailing separator, e.g. two ids
        /// yield "NameA, NameB"; each id is looked up as a built-in category in the active
        /// document.
        /// </summary>
        public static string GetStringCategories(UIApplication uiApp, List<int> categoryIdFilter)
        {
            string cats = string.Empty;
            Categories cs = uiApp.ActiveUIDocument.Document.Settings.Categories;
            Category c = null;
            bool first = true;
            foreach(int i in categoryIdFilter)
            {
                c = cs[(BuiltInCategory)i];
                if (first)
                {
                    cats += c.Name;
                    first = false;
                }
                else
                {
                    cats += ", " + c.Name;
                }
            }
            return cats;
        }

        /// <summary>
        /// Passes predefinedCategoriesIds as the categoryIds filter, with no exclusions and no
        /// element callbacks.
        /// </summary>
        public static Dictionary<string, Category> ChooseCategory(UIApplication uiApp, HashSet<int> predefinedCategoriesIds = null)
        {
            return ChooseCategory(uiApp.ActiveUIDocument.Document, null, null, predefinedCategoriesIds);
        }

        /// <summary>
        /// Runs an unfiltered ChooseCategory and returns the integer ids of the categories it
        /// found; entries whose id cannot be read are skipped.
        /// </summary>
        public static HashSet<int> ChooseCategoryIds(UIApplication uiApp)
        {
            var dic = ChooseCategory(uiApp.ActiveUIDocument.Document);
            var categories = new HashSet<int>();
            foreach( var entry in dic)
            {
                try
                {
                    categories.Add(entry.Value.Id.IntegerValue);
                }
                catch { }
            }
            return categories;
        }

        /// <summary>
        /// Fills three name-keyed dictionaries (model, annotation, analytical) with categories from
        /// the document and its related documents. The ref arguments are always replaced with new
        /// dictionaries. When DoNotCheckForElementsInModel is false, a category is kept only if
        /// some document holds a non-type element of it. Classification order: listed in
        /// analyticalCategoryIds, then AllowsBoundParameters true gives model, otherwise
        /// annotation.
        /// </summary>
        public static void GetGroupedAvailableCategories(Document document, List<int> excludedCategoryIds, ref Dictionary<string, Category> modelCategories,
            ref Dictionary<string, Category> annotationCategories,
            ref Dictionary<string, Category> analyticalCategories,
            bool retrieveCategoriesWichOnlyAllowParameterBinding, bool DoNotCheckForElementsInModel)
        {
            modelCategories = new Dictionary<string, Category>();
            annotationCategories = new Dictionary<string, Category>();
            analyticalCategories = new Dictionary<string, Category>();

            List<Document> allDocs = DocumentUtils.GetAllDocuments(document);

            // Candidates already omit excludedCategoryIds and, when the flag is set, categories
            // that disallow bound parameters; subcategories are included.
            Dictionary<int, Category> idsDic = GetCategoriesFromDocuments(allDocs, retrieveCategoriesWichOnlyAllowParameterBinding, excludedCategoryIds);
            if (idsDic != null && idsDic.Count > 0)
            {
                foreach (Category c in idsDic.Values)
                {
                    if (!DoNotCheckForElementsInModel)
                    {
                        foreach (Document doc in allDocs)
                        {
                            if (doc == null)
                                continue;
                            var fc = new FilteredElementCollector(doc);
                            // The collector is disposed only after ToList has materialised the
                            // elements, so the list stays usable.
                            var allModelElements = fc.WherePasses(new ElementCategoryFilter(c.Id)).ToList();

                            if (allModelElements == null) continue;
                            fc.Dispose();

                            bool anyFound = false;
                            foreach (Element e in allModelElements)
                            {
                                if (e is null || e is ElementType) continue;

                                // The element's own category id must be a defined BuiltInCategory,
                                // so elements of user-defined categories never qualify.
                                if (e.Category is not null && 
                                    Enum.IsDefined(typeof(BuiltInCategory), e.Category.Id.IntegerValue))
                                {
                                    // Dictionaries are keyed by name, so only the first category
                                    // with a given name is filed; a later same-named one takes the
                                    // else branch and just ends the scan.
                                    if (!modelCategories.ContainsKey(c.Name) &&
                                        !annotationCategories.ContainsKey(c.Name) &&
                                        !analyticalCategories.ContainsKey(c.Name))
                                    {
                                        if (analyticalCategoryIds.Contains(c.Id.IntegerValue))
                                        {
                                            analyticalCategories.Add(c.Name, c);
                                            anyFound = true;
                                        }
                                        else if (c.AllowsBoundParameters)
                                        {
                                            modelCategories.Add(c.Name, c);
                                            anyFound = true;
                                        }
                                        else if (!c.AllowsBoundParameters)
                                        {
                                            annotationCategories.Add(c.Name, c);
                                            anyFound = true;
                                        }
                                    }
                                    else
                                    {
                                        anyFound = true;
                                        break;
                                    }
                                }
                            }                            
                            // One document holding the category is enough; the remaining documents
                            // are not scanned for it.
                            if (anyFound)
                                break;
                        }

                    }
                    else
                    {
                        try
                        {
                            // Without the element scan, only the category's own id is tested for
                            // being a defined BuiltInCategory, and exclusions are checked again.
                            if (Enum.IsDefined(typeof(BuiltInCategory), c.Id.IntegerValue))
                            {
                                if (!modelCategories.ContainsKey(c.Name) &&
                                    !annotationCategories.ContainsKey(c.Name) &&
                                    !analyticalCategories.ContainsKey(c.Name) &&
                                    (excludedCategoryIds == null || excludedCategoryIds != null && !excludedCategoryIds.Contains(c.Id.IntegerValue)))
                                {
                                    if (analyticalCategoryIds.Contains(c.Id.IntegerValue))
                                    {
                                        analyticalCategories.Add(c.Name, c);
                                    }
                                    else if (c.AllowsBoundParameters)
                                    {
                                        modelCategories.Add(c.Name, c);
                                    }
                                    else if (!c.AllowsBoundParameters)
                                    {
                                        annotationCategories.Add(c.Name, c);
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Compares integer ids directly, so subcategories do not match their parent; invalid or
        /// uncategorised elements, and null, return false.
        /// </summary>
        public static bool IsElementOfCategory(this Element element, BuiltInCategory bic)
        {
            if (element?.IsValidObject == true && element?.Category != null)
            {
                return element.Category.Id.IntegerValue == (int)bic;
            }
            return false;
        }

        /// <summary>
        /// True as soon as any listed category matches; an empty sequence returns false.
        /// </summary>
        public static bool IsElementOfCategory(this Element element, IEnumerable<BuiltInCategory> bics)
        {
            foreach(BuiltInCategory bic in bics)
            {
                if (IsElementOfCategory(element, bic))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsElementOfCategory(this Element element, params BuiltInCategory[] bics)
        {
            foreach(BuiltInCategory bic in bics)
            {
                if (IsElementOfCategory(element, bic))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Enum.TryParse accepts any numeric string, so any categorised valid element gets its id
        /// cast to the enum; (BuiltInCategory)(-1) is returned only for null, invalid or
        /// uncategorised elements.
        /// </summary>
        public static BuiltInCategory GetBuiltinCategoryOfElement(Element element)
        {
            if (element?.IsValidObject == true && element.Category != null)
            {
                if (Enum.TryParse(element.Category.Id.IntegerValue.ToString(), out BuiltInCategory cat))
                    return cat;
            }
            return (BuiltInCategory)(-1);
        }

        /// <summary>
        /// Because a numeric string always parses, this amounts to checking whether the integer
        /// equals one of the given categories, e.g. (int)BuiltInCategory.OST_Walls against
        /// OST_Walls gives true.
        /// </summary>
        public static bool IsCategoryOneOf(this int categoryId, params BuiltInCategory[] categories)
        {
            try
            {
                if (Enum.TryParse(categoryId.ToString(), out BuiltInCategory cat))
                    return categories.Contains(cat);
            }
            catch { }
            return false;
        }

        public static bool IsCategoryOneOf(this int categoryId, IEnumerable<BuiltInCategory> categories)
        {
            try
            {
                if (Enum.TryParse(categoryId.ToString(), out BuiltInCategory cat))
                    return categories.Contains(cat);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns string.Empty for a null document, but null when the document has no such
        /// category.
        /// </summary>
        public static string GetLabelForBuiltinCategory(Document doc, BuiltInCategory bic)
        {
            return doc == null ? string.Empty : Category.GetCategory(doc, bic)?.Name;
        }
        /// <summary>
        /// Collects categories from all documents into an id-keyed dictionary in which the first
        /// document to supply an id wins. Excluded ids are skipped together with their
        /// subcategories; subcategories of kept parents are added but not tested against
        /// excludedCategoryIds. The binding flag applies to both levels, and an exception on one
        /// category only drops that category.
        /// </summary>
        private static Dictionary<int, Category> GetCategoriesFromDocuments(
            List<Document> docs, 
            bool retrieveCategoriesWichOnlyAllowParameterBinding, 
            List<int> excludedCategoryIds = null)
        {
            Dictionary<int, Category> idsDic = new Dictionary<int, Category>();
            if (docs != null && docs.Count > 0)
            {
                foreach (Document doc in docs)
                {
                    if (doc == null) continue;
                    Categories cats = doc.Settings.Categories;
                    foreach (Category c in cats)
                    {
                        try
                        {
                            if (c != null && c.Id != ElementId.InvalidElementId && !idsDic.ContainsKey(c.Id.IntegerValue))
                            {
                                if (excludedCategoryIds != null && excludedCategoryIds.Count >0 && excludedCategoryIds.Contains(c.Id.IntegerValue))
                                {
                                    continue;
                                }
                                if (retrieveCategoriesWichOnlyAllowParameterBinding && !c.AllowsBoundParameters)
                                {
                                    continue;
                                }
                                idsDic.Add(c.Id.IntegerValue, c);

                                if (c.SubCategories != null && c.SubCategories.Size > 0)
                                {
                                    try
                                    {
                                        foreach (Category sc in c.SubCategories)
                                        {
                                            if (sc != null && sc.Id != ElementId.InvalidElementId && !idsDic.ContainsKey(sc.Id.IntegerValue))
                                            {
                                                if (retrieveCategoriesWichOnlyAllowParameterBinding && !sc.AllowsBoundParameters)
                                                {
                                                    continue;
                                                }
                                                idsDic.Add(sc.Id.IntegerValue, sc);
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            return idsDic;
        }

        /// <summary>
        /// Returns name-keyed categories that have at least one element in a model category across
        /// the document and its related documents. Candidates come from categoryIds when any
        /// resolve, otherwise from every category of every document minus excludedCategoryIds. The
        /// first element of a model category then decides: the cancel handler can drop the category
        /// for that document, and the validity predicate can skip an element so the next one is
        /// tried.
        /// </summary>
        public static Dictionary<string, Category> ChooseCategory(Document document, List<int> excludedCategoryIds = null, 
            CancelEventHandler CheckElementCategory = null, 
            HashSet<int> categoryIds = null, 
            Func<Element, bool> CheckIfElementIsValidForCategory = null)
        {
            List<Document> allDocs = DocumentUtils.GetAllDocuments(document);
            Dictionary<string, Category> categories = new Dictionary<string, Category>();
            Dictionary<int, object> checks = new Dictionary<int, object>();

            Dictionary<string, Category> allCategories = new Dictionary<string, Category>();

            List<int> idsList;

            Category cat;
            if (categoryIds != null && categoryIds.Count >0 )
            {
                try
                {
                    idsList = categoryIds.ToList();
                    // Ids of -1 are removed so that the early-exit count below compares only real
                    // ids.
                    idsList.RemoveAll(x => x == -1);
                    if (idsList != null && idsList.Count > 0)
                    {
                        foreach (Document doc in allDocs)
                        {
                            if (doc == null)
                                continue;

                            foreach(int id in categoryIds)
                            {
                                if (id == (int)BuiltInCategory.INVALID)
                                    continue;

                                // Each id is resolved in each document in turn; once as many
                                // categories are found as there are real ids, the remaining
                                // documents are skipped.
                                cat = CollectorUtils.GetCategory(doc, id);
                                if (cat != null)
                                    allCategories.Add(cat.Name, cat);
                            }
                            if (allCategories.Count == idsList.Count)
                                break;
                        }
                    }
                }
                catch { }
            }
            // Falls back to every category of every document when no filter was given or none of
            // its ids resolved.
            if (allCategories == null || (allCategories != null && allCategories.Count == 0))
            {
                if (allCategories is null)
                    allCategories = new Dictionary<string, Category>();
                foreach (Document doc in allDocs)
                {
                    if (doc == null)
                        continue;

                    var cats = doc.Settings.Categories;
                    foreach (Category c in cats)
                    {
                        try
                        {
                            if (c != null && c.Id != ElementId.InvalidElementId)
                            {
                                if (excludedCategoryIds != null && excludedCategoryIds.Contains(c.Id.IntegerValue))
                                {
                                    continue;
                                }


                                // Keyed by name, so the first document's category wins when names
                                // repeat.
                                if (!allCategories.ContainsKey(c.Name))
                                    allCategories.Add(c.Name, c);
                            }
                        }
                        catch { }
                    }
                }
            }
            if (allCategories != null && allCategories.Count > 0)
            {
                foreach (Document doc in allDocs)
                {
                    if (doc == null)
                        continue;

                    foreach (Category c in allCategories.Values)
                    {
                        if (c == null)
                            continue;

                        // A category already accepted from an earlier document is not scanned
                        // again.
                        if (categories.ContainsKey(c.Name))
                            continue;


                        var fc = new FilteredElementCollector(doc);
                        var allModelElements = fc.WherePasses(new ElementCategoryFilter(c.Id)).ToList();

                        if (allModelElements == null) continue;

                        foreach (Element e in allModelElements)
                        {
                            if (e == null)
                                continue;

                            bool force = false;

                            // Only the first element that belongs to a model category is
                            // considered; whether it is accepted, excluded or already present, the
                            // scan of this category stops.
                            if (e.Category != null && e is not null && IsElementOfModelCategory(e, e.Document.Settings.Categories))
                            {
                                
                                if (!categories.ContainsKey(e.Category.Name))
                                {
                                    if (excludedCategoryIds == null || !excludedCategoryIds.Contains(e.Category.Id.IntegerValue))
                                    {
                                        if (CheckElementCategory != null)
                                        {
                                            CancelEventArgs ev = new CancelEventArgs(false);
                                            CheckElementCategory(e, ev);
                                            if (ev.Cancel)
                                            {
                                                // A cancel ends the scan of this category in this
                                                // document without adding it; another document may
                                                // still add it.
                                                break;
                                            }
                                        }
                                        if (CheckIfElementIsValidForCategory != null)
                                        {
                                            if (!CheckIfElementIsValidForCategory(e))
                                            {
                                                // Rejected elements do not stop the scan, so a later
                                                // element of the same category can still qualify it.
                                                continue;
                                            }
                                        }

                                        categories.Add(e.Category.Name, e.Category);
                                        checks.Add(e.Category.Id.IntegerValue, e);
                                    }
                                }
                                force = true;
                            }

                            if (force)
                                break;
                        }
                    }
                }

            }
            return categories;
        }

        public static Dictionary<string, Category> ChooseCategory(UIApplication uiApp, ref List<Element> allElements)
        {
            return ChooseCategory(uiApp.ActiveUIDocument.Document, ref allElements);
        }

        /// <summary>
        /// Like the filtered overload but over every category, and it also appends to allElements
        /// the first model-category element found for each newly added category; allElements must
        /// already be a list, since it is only added to.
        /// </summary>
        public static Dictionary<string, Category> ChooseCategory(Document document, ref List<Element> allElements)
        {
            List<Document> allDocs = DocumentUtils.GetAllDocuments(document);
            Dictionary<string, Category> categories = new Dictionary<string, Category>();
            Dictionary<int, object> checks = new Dictionary<int, object>();
            foreach (Document doc in allDocs)
            {
                if (doc == null)
                    continue;
                Categories cats = doc.Settings.Categories;
                if (cats == null)
                    continue;
                foreach (Category c in cats)
                {
                    if (c == null)
                        continue;
                    var fc = new FilteredElementCollector(doc);
                    var allModelElements = fc.WherePasses(new ElementCategoryFilter(c.Id)).ToList();

                    if (allModelElements == null) continue;

                    foreach (Element e in allModelElements)
                    {
                        bool force = false;
                        if (e == null)
                            continue;
                        if (e.Category != null && e is not null && IsElementOfModelCategory(e, e.Document.Settings.Categories))
                        {
                            
                            if (!categories.ContainsKey(e.Category.Name))
                            {
                                categories.Add(e.Category.Name, e.Category);
                                checks.Add(e.Category.Id.IntegerValue, e);
                                // Only one representative element per category is appended,
                                // matching the break below.
                                allElements.Add(e);
                            }
                            force = true;
                        }
                        if (force)
                            break;
                    }
                }
            }
            return categories;
        }

        /// <summary>
        /// Element types are never treated as model elements; the category must appear in the
        /// cached map from GetModelCategories.
        /// </summary>
        public static bool IsElementOfModelCategory(Element element, Categories categories)
        {
            if (element.Category != null)
            {
                if (element is ElementType)
                {
                    return false;
                }
                return GetModelCategories(categories).Keys.Contains(element.Category.Id.IntegerValue);
            }
            return false;
        }
        /// <summary>
        /// The map is built on the first call from the categories passed then; later calls return
        /// that same dictionary whatever categories they receive. A category qualifies when it
        /// allows bound parameters and can take subcategories, or when its id is in
        /// additionalCategoryIds.
        /// </summary>
        public static Dictionary<int, string> GetModelCategories(Categories cats)
        {
            if (_modelCategoryIds == null)
            {
                _modelCategoryIds = new Dictionary<int, string>();

                foreach (Category c in cats)
                {
                    if ((c.AllowsBoundParameters && c.CanAddSubcategory) || additionalCategoryIds.Contains(c.Id.IntegerValue))
                    {
                        _modelCategoryIds.Add(c.Id.IntegerValue, c.Name);
                    }
                }
            }
            return _modelCategoryIds;
        }
        /// <summary>
        /// Keeps categories that allow bound parameters, removing repeats with Category's default
        /// equality; a null or empty list, or any exception, gives an empty list.
        /// </summary>
        public static List<Category> FilterOutCategoriesWHichDoNotAllowBounding(List<Category> categoriesList)
        {
            var result = new List<Category>();
            try
            {
                if (categoriesList != null && categoriesList.Count > 0)
                {
                    result = categoriesList.Where(c => c.AllowsBoundParameters).Distinct().ToList();
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Falls back to defaultValue when the document is null, the category cannot be resolved or
        /// its name is null or whitespace.
        /// </summary>
        public static string GetCategoryName(Document doc, BuiltInCategory builtInCategory, string defaultValue)
        {
            try
            {
                var cat = GetCategory(doc, builtInCategory);
                if (!string.IsNullOrWhiteSpace(cat?.Name))
                    return cat.Name;
            }
            catch
            { }
            return defaultValue;
        }

        /// <summary>
        /// If the document is null or enumeration throws, the annotation categories gathered so far
        /// are returned.
        /// </summary>
        public static List<Category> GetAnnotationCategories(Document doc)
        {
            var result = new List<Category>();
            try
            {
                foreach (Category cat in doc.Settings.Categories)
                {
                    if (cat.CategoryType == CategoryType.Annotation)
                    {
                        result.Add(cat);
                    }
                }
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Reads Category and CreatedPhaseId only to provoke an exception; if either throws, or the
        /// element is null, false is returned.
        /// </summary>
        public static bool IsValidElement(this Element element)
        {
            try
            {
                if (element is not null)
                {
                    var c = element.Category;
                    var cp = element.CreatedPhaseId;
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Lazily evaluated iterator, so nothing, including a null document, is touched until the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<BuiltInCategory> GetAllModelCategories(Document doc)
        {
            foreach (Category c in doc.Settings.Categories)
            {
                if (c is null) continue;

                if (c.IsModelElementCategory())
                    yield return GetBuiltInCategory(c);
            }
        }

        /// <summary>
        /// Keeps visible, non-tag model categories that allow bound parameters; non-built-in ids
        /// come back cast through GetBuiltInCategory unchanged.
        /// </summary>
        public static IEnumerable<BuiltInCategory> GetAllModelCategoriesApi(this Document doc)
        {
            foreach (Category c in doc.Settings.Categories)
            {
                if (c is null) continue;

                if (c.CategoryType == CategoryType.Model &&
                    c.AllowsBoundParameters &&
                    !c.IsTagCategory &&
                    c.IsVisibleInUI
                    )
                    yield return GetBuiltInCategory(c);
            }
        }
    }
}
