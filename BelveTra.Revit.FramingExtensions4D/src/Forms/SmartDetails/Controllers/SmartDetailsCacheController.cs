/*
 * Builds and serves a static, in-memory cache of element types from a document and the other
 * documents returned by DocumentUtils.GetAllDocuments, for the smart-details forms. ConstructCache
 * fills every collection in one pass: structural and supported-detail family symbols, fabrication
 * hanger types, connection-category types, and a two-level family-name/type-name lookup. Public
 * getters call ConstructCacheIfEmpty first, except GetLineBasedStructuralTypesFina, so the first
 * read builds the cache from DetailSettings.doc. CheckElementInDocument resolves a saved element
 * by unique id, then by names from the cache, then through TemplateProject. AddToCache extends the
 * existing cache with a newly loaded family.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.InsertExtensions.Insertion.Fabrication;
using BelveTra.Utilities.Comparers;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    public static class SmartDetailsCacheController
    {
        /// <summary>
        /// Key under which fabrication hanger types are grouped in _nonFilteredElementsByCategory,
        /// alongside the keys taken from Category.Id.IntegerValue.
        /// </summary>
        private const int FabricationHangerCategoryId = -2008203;

        /// <summary>
        /// Family name to type name to element; the first element added for a family/type pair is
        /// kept. ConstructCacheIfEmpty and AddToCache(Family) treat an empty outer dictionary as
        /// "cache not built".
        /// </summary>
        private static Dictionary<string, Dictionary<string, Element>> _familyNameToTypeName = new Dictionary<string, Dictionary<string, Element>>();

        /// <summary>
        /// Structural framing symbols, sorted by display name; the source for
        /// _allStructuralTypesLineBased.
        /// </summary>
        private static List<ElementAndIdAndName> _nonFilteredElementsLineBased = new List<ElementAndIdAndName>();
        /// <summary>
        /// Symbols accepted by SmartDetailSupportedCategories.IsSuppordedDetail, kept sorted by
        /// display name, including after AddToCache appends to it.
        /// </summary>
        private static List<ElementAndIdAndName> _nonFilteredElementsWithInfo = new List<ElementAndIdAndName>();
        /// <summary>
        /// Supported-detail entries grouped by integer category id, plus the hanger group under
        /// FabricationHangerCategoryId.
        /// </summary>
        private static Dictionary<int, List<ElementAndIdAndName>> _nonFilteredElementsByCategory = new Dictionary<int, List<ElementAndIdAndName>>();
        /// <summary>
        /// Element types of the connection categories, concatenated document by document.
        /// </summary>
        private static List<Element> _nonFilteredConnectionElements = new List<Element>();

        /// <summary>
        /// Copy of _nonFilteredElementsLineBased, returned by GetAllStructuralTypes(true).
        /// </summary>
        private static List<ElementAndIdAndName> _allStructuralTypesLineBased = new List<ElementAndIdAndName>();
        private static List<ElementAndIdAndName> _allStructuralTypes = new List<ElementAndIdAndName>();
        private static List<ElementAndIdAndName> _pointbasedtructuralTypes = new List<ElementAndIdAndName>();
        private static List<ElementAndIdAndName> _linetbasedtructuralTypes = new List<ElementAndIdAndName>();
        /// <summary>
        /// Choices for a line-based connection: a "none" entry, the connection types and, when the
        /// setting allows, point-based types, deduplicated and sorted.
        /// </summary>
        private static List<ElementAndIdAndName> _lineBasedStructuralTypesFinal = new List<ElementAndIdAndName>();

        /// <summary>
        /// Rebuilds every collection from scratch. A null document leaves the current cache
        /// untouched.
        /// </summary>
        public static void ConstructCache(Document doc)
        {
            if (doc != null)
            {
                // Any exception stops the build and is swallowed, so the collections keep whatever
                // was filled before the failure.
                try
                {
                    // Resetting first gives fresh collections, so the Add at the hanger key cannot
                    // hit an existing key and the AddRange calls below start from empty lists.
                    ClearCache();

                    List<Document> docs = DocumentUtils.GetAllDocuments(doc);
                    List<FamilySymbol> symbols = GetSymbols(docs);

                    // Display names come from ElementInfoUtils.GetFamilyAndTypeName, and every
                    // sort in this class uses AlphanumComparatorFast on those names.
                    _nonFilteredElementsLineBased = symbols.FindAll(x => CategoryUtils.IsElementOfCategory(x, BuiltInCategory.OST_StructuralFraming))
                                                           .Select(x => new ElementAndIdAndName(x, x.Id, ElementInfoUtils.GetFamilyAndTypeName(x))).OrderBy(x => x.Name, new AlphanumComparatorFast<string>(false))
                                                           .ToList();

                    _nonFilteredElementsWithInfo = symbols.Where(x => SmartDetailSupportedCategories.IsSuppordedDetail(x))
                                                          .Select(x => new ElementAndIdAndName(x, x.Id, ElementInfoUtils.GetFamilyAndTypeName(x)))
                                                          .ToList();
                    _nonFilteredElementsWithInfo = _nonFilteredElementsWithInfo.OrderBy(x => x.Name, new AlphanumComparatorFast<string>(false))
                                                                               .ToList();

                    List<ElementType> hangers = TestFabrication.GetFabricationHangerTypes(docs);
                    // The hanger group is created before the per-category grouping, so supported
                    // symbols whose category id equals this key would be appended to it.
                    _nonFilteredElementsByCategory.Add(FabricationHangerCategoryId, new List<ElementAndIdAndName>());
                    var fabHangers = _nonFilteredElementsByCategory[FabricationHangerCategoryId];
                    foreach (ElementType item in hangers) fabHangers.Add(new ElementAndIdAndName(item, item.Id, ElementInfoUtils.GetFamilyAndTypeNameFromParameter(item)));
                    // Sorting, then DistinctByExt on the name, collapses hangers that share a
                    // name, such as one type found in both the host and a linked document, into
                    // one entry.
                    fabHangers = fabHangers.OrderBy(x => x.Name, new AlphanumComparatorFast<string>(false)).ToList();
                    fabHangers = fabHangers.DistinctByExt(x => x.Name).ToList();
                    // The dedupe produced a new list, so it must be stored back under the key; the
                    // list added above no longer holds the result.
                    _nonFilteredElementsByCategory[FabricationHangerCategoryId] = fabHangers;

                    // The group key is the category's integer id, which for built-in categories
                    // equals (int)BuiltInCategory; GetNonFilteredElementsByCategory looks groups
                    // up that way. Each group keeps the sorted order of
                    // _nonFilteredElementsWithInfo.
                    foreach (var item in _nonFilteredElementsWithInfo)
                    {
                        if (!_nonFilteredElementsByCategory.ContainsKey(item.Elem.Category.Id.IntegerValue))
                        {
                            _nonFilteredElementsByCategory.Add(item.Elem.Category.Id.IntegerValue, new List<ElementAndIdAndName>());
                        }
                        _nonFilteredElementsByCategory[item.Elem.Category.Id.IntegerValue].Add(item);
                    }

                    _nonFilteredConnectionElements = GetConnectionElements(docs);

                    _allStructuralTypesLineBased.AddRange(_nonFilteredElementsLineBased);
                    _allStructuralTypes.AddRange(_nonFilteredElementsWithInfo);
                    _pointbasedtructuralTypes.AddRange(_nonFilteredElementsWithInfo);
                    _nonFilteredConnectionElements.ForEach(x => _linetbasedtructuralTypes.Add(new ElementAndIdAndName(x, x.Id, ElementInfoUtils.GetFamilyAndTypeName(x, false))));

                    // Placeholder entry with a null element, InvalidElementId and the localized
                    // text for key "cNone". It is sorted with the rest below, so its position
                    // depends on that text.
                    _lineBasedStructuralTypesFinal = new List<ElementAndIdAndName>() { new ElementAndIdAndName(null, ElementId.InvalidElementId, Ac.Mui.Localization.GetString("cNone")) };
                    _lineBasedStructuralTypesFinal.AddRange(_linetbasedtructuralTypes);
                    if (SmartDetailsGlobalSettings.FindConnectionsAllowPointBasedStrConnections())
                    {
                        // A point-based type can also be a connection type, so the merged list is
                        // deduplicated by ElementID.
                        _lineBasedStructuralTypesFinal.AddRange(_pointbasedtructuralTypes.FindAll(x => CategoryUtils.IsElementOfCategory(x.Elem, SmartDetailsGlobalSettings.AdditionalPointBasedConnetionCategories)));
                        _lineBasedStructuralTypesFinal = _lineBasedStructuralTypesFinal.DistinctByExt(x => x.ElementID).ToList();
                    }
                    _lineBasedStructuralTypesFinal = _lineBasedStructuralTypesFinal.OrderBy(x => x.Name, new AlphanumComparatorFast<string>(false)).ToList();

                    // Family symbols are added before the MEP curve types. Because the lookup
                    // keeps the first element for a family/type pair, a symbol wins over a pipe,
                    // conduit, cable tray or duct type with the same names.
                    AddToCahcedDictionary(symbols);

                    AddToCahcedDictionary(CollectorUtils.GetElementsOfClass<PipeType>(docs));
                    AddToCahcedDictionary(CollectorUtils.GetElementsOfClass<ConduitType>(docs));
                    AddToCahcedDictionary(CollectorUtils.GetElementsOfClass<CableTrayType>(docs));
                    AddToCahcedDictionary(CollectorUtils.GetElementsOfClass<DuctType>(docs));
                }
                catch { }
            }
        }

        /// <summary>
        /// Collects element types of the connection categories from each document in turn. Sorting
        /// happens inside each document, so the combined list is ordered per document and is not
        /// sorted across documents.
        /// </summary>
        private static List<Element> GetConnectionElements(List<Document> docs)
        {
            List<Element> res = new List<Element>();


            foreach (var doc in docs)
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                res.AddRange(collector.WherePasses(new ElementMulticategoryFilter(GetConnetionCategories()))
                                      .WhereElementIsElementType()
                                      .OrderBy(x => x.Name, new AlphanumComparatorFast<string>(false))
                                      .ThenBy(x => x.Name, new AlphanumComparatorFast<string>(false)).ToList());
            }

            return res;
        }

        /// <summary>
        /// Starts from the configured connection categories and appends each entry of
        /// CategorriesTypes not already in that list. Duplicates already inside the configured list
        /// are kept.
        /// </summary>
        private static List<BuiltInCategory> GetConnetionCategories()
        {
            List<BuiltInCategory> connectionCategories = SmartDetailsGlobalSettings.GetSmartDetailsConnectionCategories();
            // AddRange works on the list returned by the settings call, in place.
            connectionCategories.AddRange(CategorriesTypes.FindAll(x => connectionCategories.All(y => y != x)));

            return connectionCategories;
        }
        /// <summary>
        /// Default connection categories, merged after the configured ones by
        /// GetConnetionCategories.
        /// </summary>
        static List<BuiltInCategory> CategorriesTypes = new List<BuiltInCategory>()
        {
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_PipeCurves,
            BuiltInCategory.OST_DuctCurves,
            BuiltInCategory.OST_CableTray,
            BuiltInCategory.OST_GenericModel,
            BuiltInCategory.OST_StructuralColumns,
            BuiltInCategory.OST_Windows,
            BuiltInCategory.OST_Conduit,
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Roofs,
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_Parts,
        };

        /// <summary>
        /// Category set is the union of the supported detail categories and the configured
        /// connection categories. It is rebuilt for each document, and the results are concatenated
        /// in the order GetAllDocuments returns them.
        /// </summary>
        private static List<FamilySymbol> GetSymbols(List<Document> docs)
        {
            List<FamilySymbol> res = new List<FamilySymbol>();
            foreach (Document doc in docs)
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                List<BuiltInCategory> categories = SmartDetailSupportedCategories.DetailCategoryToNameMap.Keys
                                                                                 .Concat(SmartDetailsGlobalSettings.GetSmartDetailsConnectionCategories())
                                                                                 .Distinct().ToList();

                res.AddRange(collector.OfClass(typeof(FamilySymbol)).WherePasses(new ElementMulticategoryFilter(categories)).Cast<FamilySymbol>().ToList());
            }
            return res;
        }

        /// <summary>
        /// Replaces each collection with a new instance rather than clearing it, so lists handed
        /// out earlier keep their old contents.
        /// </summary>
        public static void ClearCache()
        {
            _familyNameToTypeName = new Dictionary<string, Dictionary<string, Element>>();

            _nonFilteredElementsLineBased = new List<ElementAndIdAndName>();
            _nonFilteredElementsWithInfo = new List<ElementAndIdAndName>();
            _nonFilteredElementsByCategory = new Dictionary<int, List<ElementAndIdAndName>>();
            _nonFilteredConnectionElements = new List<Element>();

            _allStructuralTypesLineBased = new List<ElementAndIdAndName>();
            _allStructuralTypes = new List<ElementAndIdAndName>();
            _pointbasedtructuralTypes = new List<ElementAndIdAndName>();
            _linetbasedtructuralTypes = new List<ElementAndIdAndName>();
            _lineBasedStructuralTypesFinal = new List<ElementAndIdAndName>();
        }

        /// <summary>
        /// First entry wins at both levels. For example, if type "A" of family "F" exists in two
        /// documents, only the one from the document listed first stays reachable by name. The cast
        /// is redundant given the constraint.
        /// </summary>
        private static void AddToCahcedDictionary<T>(List<T> symbols) where T : ElementType
        {
            foreach (T fs in symbols)
            {
                ElementType et = (ElementType)fs;
                if (!_familyNameToTypeName.ContainsKey(et.FamilyName))
                {
                    _familyNameToTypeName.Add(et.FamilyName, new Dictionary<string, Element>());
                }
                if (!_familyNameToTypeName[et.FamilyName].ContainsKey(et.Name))
                {
                    _familyNameToTypeName[et.FamilyName][et.Name] = et;
                }
            }
        }

        /// <summary>
        /// The line-based branch returns the cached list itself, so changes made by a caller reach
        /// the cache. The other branch returns a copy.
        /// </summary>
        public static List<ElementAndIdAndName> GetAllStructuralTypes(bool onlyLineBased)
        {
            ConstructCacheIfEmpty();
            if (onlyLineBased) return _allStructuralTypesLineBased;
            return _allStructuralTypes.ToList();
        }

        /// <summary>
        /// Does not build the cache, so it returns an empty list until ConstructCache has run. The
        /// result is a copy.
        /// </summary>
        public static List<ElementAndIdAndName> GetLineBasedStructuralTypesFina()
        {
            return _lineBasedStructuralTypesFinal.ToList();
        }

        /// <summary>
        /// Gathers the cached entries for each requested built-in category. When
        /// onlyFromCurrentDocument is set, only entries whose element's document equals doc are
        /// kept; otherwise doc is not used.
        /// </summary>
        public static List<ElementAndIdAndName> GetNonFilteredElementsByCategory(Document doc, List<BuiltInCategory> bics, bool onlyFromCurrentDocument)
        {
            ConstructCacheIfEmpty();

            List<ElementAndIdAndName> elementsOfCategories = new List<ElementAndIdAndName>();


            foreach (BuiltInCategory item in bics)
            {
                List<ElementAndIdAndName> cachedElements = new List<ElementAndIdAndName>();
                // TryGetValue sets cachedElements to null for a category that is absent, so the null check
                // is what skips categories that were never cached.
                _nonFilteredElementsByCategory.TryGetValue((int)item, out cachedElements);
                if (cachedElements != null)
                {
                    if (onlyFromCurrentDocument)
                        elementsOfCategories.AddRange(cachedElements.Where(s => DocumentUtils.IsDocumentsEqual(s?.Elem?.Document, doc)));
                    else
                        elementsOfCategories.AddRange(cachedElements);
                }
            }

            // A single category keeps the cached order. Several categories are merged and
            // re-sorted by name, so entries from different categories interleave alphabetically.
            return bics.Count == 1 ? elementsOfCategories : elementsOfCategories.OrderBy(x => x.Name, new AlphanumComparatorFast<string>(false)).ToList();
        }

        /// <summary>
        /// The document argument is not used. The cached list itself is returned, not a copy.
        /// </summary>
        public static List<Element> GetNonFilteredConnectionElements(Document doc)
        {
            ConstructCacheIfEmpty();
            return _nonFilteredConnectionElements;
        }

        /// <summary>
        /// Returns null for an unknown family or type. The try also covers a null name, for which
        /// Dictionary.ContainsKey throws.
        /// </summary>
        private static Element GetSymbolByFamilyAndTypeName(string familyName, string typeName)
        {
            try
            {
                if (_familyNameToTypeName.ContainsKey(familyName))
                {
                    if (_familyNameToTypeName[familyName].ContainsKey(typeName))
                    {
                        return _familyNameToTypeName[familyName][typeName];
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Looks for the saved element in the static DetailSettings.doc with all categories of the
        /// selected setting. Only when that fails does it search the template project and load the
        /// family into that document.
        /// </summary>
        public static Element CheckElementInDocument(DetailSettings detailSettings)
        {
            Element res = CheckElementInDocument(DetailSettings.doc, detailSettings.FamilySymboUID, detailSettings.FamilyName, detailSettings.FamilyTypeName, detailSettings.SelectCategory.ToBuiltinCategories());

            if (res == null)
            {
                TemplateProject tbl = new TemplateProject();

                res = tbl.FindElementInTemplateDocumentAndLoadFamily(DetailSettings.doc,
                                                                              detailSettings.FamilySymboUID,
                                                                              detailSettings.FamilyName,
                                                                              detailSettings.FamilyTypeName,
                                                                              detailSettings.SelectCategory.ToBuiltinCategories());
            }

            return res;
        }

        /// <summary>
        /// Same two-step lookup as the DetailSettings overload, limited to the single category of
        /// the connection settings.
        /// </summary>
        public static Element CheckElementInDocument(VM.Rules.ConnTypeSettings connTypeSettings)
        {
            Element res = CheckElementInDocument(DetailSettings.doc, connTypeSettings.FamilySymboUID, connTypeSettings.FamilyName, connTypeSettings.FamilyTypeName, connTypeSettings.Category.OfOneExt());

            if (res == null)
            {
                TemplateProject tbl = new TemplateProject();

                res = tbl.FindElementInTemplateDocumentAndLoadFamily(DetailSettings.doc,
                                                                              connTypeSettings.FamilySymboUID,
                                                                              connTypeSettings.FamilyName,
                                                                              connTypeSettings.FamilyTypeName,
                                                                              connTypeSettings.Category.OfOneExt());
            }

            return res;
        }

        /// <summary>
        /// Tries the unique id in the document and its linked documents first. Once the id
        /// resolves, the result is decided by the name checks below, and the name lookup is never
        /// tried.
        /// </summary>
        public static Element CheckElementInDocument(Document doc, string familySymbolUID, string familyName, string typeName, IEnumerable<BuiltInCategory> validCategories)
        {
            if (doc != null)
            {
                ConstructCacheIfEmpty();
                Element elem = CollectorUtils.GetElementFromDocumentOrLinkedDocuments(doc, familySymbolUID);
                if (elem != null)
                {
                    if (elem is FamilySymbol)
                    {
                        FamilySymbol fs = elem as FamilySymbol;
                        // A symbol passes when either name matches or either saved name is empty.
                        // For example, saved "Beam"/"W10" accepts a symbol of family "Beam" with
                        // type "W12".
                        if ((fs.Family.Name == familyName || fs.Name == typeName) || familyName == "" || typeName == "")
                        {
                            return ValidateCategory(elem, validCategories);
                        }
                        return null;
                    }
                    else if (elem is FamilyInstance)
                    {
                        FamilyInstance fi = elem as FamilyInstance;
                        // An instance is accepted only when its symbol's family name matches; the
                        // type name is ignored.
                        if (fi.Symbol.Family.Name == familyName)
                        {
                            return ValidateCategory(elem, validCategories);
                        }
                        return null;
                    }
                    else if (elem is ElementType)
                    {
                        ElementType et = elem as ElementType;
                        // Any other element type is accepted only when its FamilyName matches; any
                        // other element class gives null.
                        if (et.FamilyName == familyName)
                        {
                            return ValidateCategory(elem, validCategories);
                        }
                    }
                    return null;
                }

                // The id did not resolve, so the cache is searched by family and type name.
                Element res = GetSymbolByFamilyAndTypeName(familyName, typeName);
                if (res != null)
                {
                    return ValidateCategory(res, validCategories);

                }
                // Retries with the two names swapped, which matches settings that stored them in
                // reverse order.
                res = GetSymbolByFamilyAndTypeName(typeName, familyName);
                if (res != null)
                {
                    return ValidateCategory(res, validCategories);
                }
            }
            return null;
        }

        /// <summary>
        /// A null element passes through as null. A non-null element is returned only when it
        /// belongs to one of the valid categories.
        /// </summary>
        private static Element ValidateCategory(Element element, IEnumerable<BuiltInCategory> validCategories)
        {
            if (element != null)
            {
                bool isValidElement = CategoryUtils.IsElementOfCategory(element, validCategories);
                if (!isValidElement)
                    return null;
            }

            return element;

        }

        /// <summary>
        /// Emptiness is judged by the name lookup alone, so a build that leaves it empty, for
        /// example when DetailSettings.doc is null or the build fails early, is repeated on every
        /// later call.
        /// </summary>
        private static void ConstructCacheIfEmpty()
        {
            if (_familyNameToTypeName.Keys.Count == 0)
            {
                ConstructCache(DetailSettings.doc);
            }
        }

        public static void AddToCache(Family family)
        {
            // Symbol ids are resolved in DetailSettings.doc, and ids that do not resolve to an
            // ElementType are dropped. An empty cache is built in full instead, which takes in the
            // loaded family too.
            if (family != null)
            {
                if (_familyNameToTypeName.Keys.Count == 0)
                    ConstructCache(DetailSettings.doc);
                else
                    AddToCache(family.GetFamilySymbolIds().Select(x => DetailSettings.doc.GetElement(x) as ElementType).Where(x => x != null).ToList());
            }
        }
        /// <summary>
        /// Adds new types to the name lookup first, then adds supported-detail types whose id is
        /// not among the connection elements to the sorted list and the per-category groups. The
        /// structural lists and the line-based final list stay as ConstructCache built them.
        /// </summary>
        private static void AddToCache<T>(List<T> symbols) where T : ElementType
        {
            if (symbols != null)
            {
                AddToCahcedDictionary(symbols);

                try
                {
                    List<ElementAndIdAndName> arrToAdd = new List<ElementAndIdAndName>();
                    // Only types passing IsSuppordedDetail go into the detail lists; every type in
                    // symbols has already been added to the name lookup.
                    foreach (T fs in symbols.Where(SmartDetailSupportedCategories.IsSuppordedDetail))
                    {
                        if (_nonFilteredConnectionElements.All(x => x.Id != fs.Id))
                        {
                            arrToAdd.Add(new ElementAndIdAndName(fs, fs.Id, ElementInfoUtils.GetFamilyAndTypeName(fs)));
                        }
                    }
                    if (arrToAdd.Any())
                    {
                        _nonFilteredElementsWithInfo.AddRange(arrToAdd);
                        // The combined list is re-sorted so it keeps its alphabetical order after
                        // appending.
                        _nonFilteredElementsWithInfo = _nonFilteredElementsWithInfo.OrderBy(x => x.Name, new AlphanumComparatorFast<string>(false)).ToList();
                    }

                    // New items are appended at the end of their category group without
                    // re-sorting, so a single-category query returns them after the entries that
                    // were already cached.
                    foreach (var item in arrToAdd)
                    {
                        if (!_nonFilteredElementsByCategory.ContainsKey(item.Elem.Category.Id.IntegerValue))
                        {
                            _nonFilteredElementsByCategory.Add(item.Elem.Category.Id.IntegerValue, new List<ElementAndIdAndName>());
                        }
                        _nonFilteredElementsByCategory[item.Elem.Category.Id.IntegerValue].Add(item);
                    }
                }
                catch { }
            }
        }
    }
}
