/*
 * Caches the element types of one Revit document for the smart details forms: family symbols of
 * the supported detail categories, structural framing symbols, element types of a fixed category
 * list, and pipe, conduit, cable tray and duct types. ConstructCache collects them into sorted
 * lists, ElementAndIdAndName wrappers and a lookup from family name to type name. Every public
 * getter first calls ConstructCacheIfEmpty, which builds the cache only while the lookup holds no
 * families, so callers need no separate build call. ClearCache drops everything, and the next
 * getter rebuilds. AddToCache extends only the lookup, with the types of a family loaded later.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Utilities.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    public class SmartDetailsCacheControllerInstance
    {
        /// <summary>
        /// Set once by the constructor, and every collector in ConstructCache reads this document,
        /// whatever document the public methods are given.
        /// </summary>
        private Document _doc = null;
        /// <summary>
        /// Maps family name to type name to element type, and when two types share both names the
        /// first one added stays. Its being empty is the only test used to decide that the cache
        /// must be built.
        /// </summary>
        private Dictionary<string, Dictionary<string, Element>> _familyNameToTypeName =
            new Dictionary<string, Dictionary<string, Element>>();

        private List<FamilySymbol> _nonFilteredElementsLineBased = new List<FamilySymbol>();
        private List<FamilySymbol> _nonFilteredElements = new List<FamilySymbol>();

        private List<Element> _nonFilteredConnectionElements = new List<Element>();

        private List<ElementAndIdAndName> _allStructuralTypesLineBased = new List<ElementAndIdAndName>();
        private List<ElementAndIdAndName> _pointbasedtructuralTypesLineBased = new List<ElementAndIdAndName>();
        private List<ElementAndIdAndName> _allStructuralTypes = new List<ElementAndIdAndName>();
        private List<ElementAndIdAndName> _pointbasedtructuralTypes = new List<ElementAndIdAndName>();
        private List<ElementAndIdAndName> _linetbasedtructuralTypes = new List<ElementAndIdAndName>();

        /// <summary>
        /// Categories whose element types fill the connection list. GetConnectionElements reads it
        /// when the cache is built, so a change made later shows only after ClearCache and a
        /// rebuild.
        /// </summary>
        public List<BuiltInCategory> CategorriesTypes = new List<BuiltInCategory>
        {
            BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_DuctCurves, 
            BuiltInCategory.OST_CableTray, BuiltInCategory.OST_GenericModel, BuiltInCategory.OST_StructuralColumns, 
            BuiltInCategory.OST_Windows, BuiltInCategory.OST_Conduit, BuiltInCategory.OST_Floors, 
            BuiltInCategory.OST_Roofs, BuiltInCategory.OST_Walls, BuiltInCategory.OST_Parts
        };

        public SmartDetailsCacheControllerInstance(Document doc)
        {
            _doc = doc;
        }

        public void ConstructCache()
        {
            // Any exception is swallowed, leaving whatever was filled so far. If the lookup is
            // still empty, the next getter call tries again, and a document with none of these
            // types also leaves it empty, so every getter call rebuilds.
            try
            {
                _familyNameToTypeName =
                    new Dictionary<string, Dictionary<string, Element>>();
                var docs = new List<Document>() { _doc };
                var detailsSymbols = GetSymbols(docs);
                // Structural framing symbols only, ordered by family name and then by type name.
                _nonFilteredElementsLineBased =
                    detailsSymbols.FindAll(x=>x.IsElementOfCategory(BuiltInCategory.OST_StructuralFraming))
                        .OrderBy(x => x.Family.Name, new AlphanumComparatorFast<string>())
                        .ThenBy(x => x.Name, new AlphanumComparatorFast<string>()).ToList();
                // Symbols accepted by SmartDetailSupportedCategories.IsSuppordedDetail, in the
                // same family-then-type order.
                _nonFilteredElements =
                    detailsSymbols.FindAll(SmartDetailSupportedCategories.IsSuppordedDetail)
                        .OrderBy(x => x.Family.Name, new AlphanumComparatorFast<string>())
                        .ThenBy(x => x.Name, new AlphanumComparatorFast<string>()).ToList();
                _nonFilteredConnectionElements = GetConnectionElements(docs);
                // The wrapper lists are appended to here rather than replaced, and only ClearCache
                // gives them fresh instances. Each pair built from the same source list holds the
                // same entries.
                _nonFilteredElementsLineBased.ForEach(x => _allStructuralTypesLineBased.Add(new ElementAndIdAndName(x, x.Id, x.GetFamilyAndTypeName())));
                _nonFilteredElementsLineBased.ForEach(x => _pointbasedtructuralTypesLineBased.Add(new ElementAndIdAndName(x, x.Id, x.GetFamilyAndTypeName())));
                _nonFilteredElements.ForEach(x => _allStructuralTypes.Add(new ElementAndIdAndName(x, x.Id, x.GetFamilyAndTypeName())));
                _nonFilteredElements.ForEach(x => _pointbasedtructuralTypes.Add(new ElementAndIdAndName(x, x.Id, x.GetFamilyAndTypeName())));
                _nonFilteredConnectionElements.ForEach(x => _linetbasedtructuralTypes.Add(new ElementAndIdAndName(x, x.Id, x.GetFamilyAndTypeName(false))));
                // The lookup receives the detail symbols first and then the pipe, conduit, cable
                // tray and duct types. Because the first entry for a family and type name wins,
                // this order decides which element a shared name resolves to.
                AddToCahcedDictionary(detailsSymbols);
                AddToCahcedDictionary(CollectorUtils.GetElementsOfClass<PipeType>(docs));
                AddToCahcedDictionary(CollectorUtils.GetElementsOfClass<ConduitType>(docs));
                AddToCahcedDictionary(CollectorUtils.GetElementsOfClass<CableTrayType>(docs));
                AddToCahcedDictionary(CollectorUtils.GetElementsOfClass<DuctType>(docs));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gathers element types, not instances, whose category is in CategorriesTypes. They are
        /// sorted by name within each document and joined in document order.
        /// </summary>
        private List<Element> GetConnectionElements(List<Document> docs)
        {
            var conduits = new List<Element>();
            foreach (var doc in docs)
            {
                var collector = new FilteredElementCollector(doc);
                conduits.AddRange(collector.WherePasses(new ElementMulticategoryFilter(CategorriesTypes)).WhereElementIsElementType()
                    .OrderBy(x => x.Name, new AlphanumComparatorFast<string>()).ThenBy(x => x.Name, new AlphanumComparatorFast<string>()).ToList());
            }
            return conduits;
        }

        /// <summary>
        /// Family symbols in the categories keyed in
        /// SmartDetailSupportedCategories.DetailCategoryToNameMap, left unsorted because
        /// ConstructCache sorts its filtered copies.
        /// </summary>
        private List<FamilySymbol> GetSymbols(List<Document> docs)
        {
            var familySymbols = new List<FamilySymbol>();
            foreach (var doc in docs)
            {
                var collector = new FilteredElementCollector(doc);
                familySymbols.AddRange(collector
                    .OfClass(typeof(FamilySymbol))
                    .WherePasses(new ElementMulticategoryFilter(SmartDetailSupportedCategories.DetailCategoryToNameMap.Keys.ToList())).Cast<FamilySymbol>().ToList());
            }

            return familySymbols;
        }

        /// <summary>
        /// Replaces every field with an empty instance, so the next getter rebuilds from the
        /// document. Lists already handed to callers keep their old contents.
        /// </summary>
        public void ClearCache()
        {
            _familyNameToTypeName =
                new Dictionary<string, Dictionary<string, Element>>();
            _nonFilteredElementsLineBased = new List<FamilySymbol>();
            _nonFilteredElements = new List<FamilySymbol>();

            _nonFilteredConnectionElements = new List<Element>();

            _allStructuralTypesLineBased = new List<ElementAndIdAndName>();
            _pointbasedtructuralTypesLineBased = new List<ElementAndIdAndName>();
            _allStructuralTypes = new List<ElementAndIdAndName>();
            _pointbasedtructuralTypes = new List<ElementAndIdAndName>();
            _linetbasedtructuralTypes = new List<ElementAndIdAndName>();
        }

        /// <summary>
        /// Example: a second type "Type 1" of family "Family A" is skipped, while "Type 1" under
        /// "Family B" gets its own entry, because type names are keyed per family.
        /// </summary>
        private void AddToCahcedDictionary<T>(List<T> symbols) where T : ElementType
        {
            foreach (var symbol in symbols)
            {
                var s = (ElementType)symbol;
                if (!_familyNameToTypeName.ContainsKey(s.FamilyName))
                {
                    _familyNameToTypeName.Add(s.FamilyName,
                        new Dictionary<string, Element>());
                }

                if (!_familyNameToTypeName[s.FamilyName].ContainsKey(s.Name))
                {
                    _familyNameToTypeName[s.FamilyName][s.Name] = s;
                }
            }
        }

        /// <summary>
        /// With onlyLineBased, the cached list itself is returned, so a caller's changes alter the
        /// cache. Otherwise a copy is returned.
        /// </summary>
        public List<ElementAndIdAndName> GetAllStructuralTypes(bool onlyLineBased)
        {
            ConstructCacheIfEmpty();
            if (onlyLineBased)
            {
                return _allStructuralTypesLineBased;
            }

            return _allStructuralTypes.ToList();
        }

        /// <summary>
        /// Built from the same symbols as GetAllStructuralTypes, so it returns the same entries
        /// under the same rule of list versus copy.
        /// </summary>
        public List<ElementAndIdAndName> GetPointBasedStructuralTypes(bool onlyLineBased)
        {
            ConstructCacheIfEmpty();
            if (onlyLineBased)
            {
                return _pointbasedtructuralTypesLineBased;
            }

            return _pointbasedtructuralTypes.ToList();
        }

        /// <summary>
        /// Returns a copy of the wrappers for the element types of CategorriesTypes.
        /// </summary>
        public List<ElementAndIdAndName> GetLineBasedStructuralTypes()
        {
            ConstructCacheIfEmpty();
            return _linetbasedtructuralTypes.ToList();
        }

        /// <summary>
        /// Returns a copy in both cases, ordered by family name and then by type name.
        /// </summary>
        public List<FamilySymbol> GetNonFilteredElements(bool onlyLineBased, Document doc)
        {
            ConstructCacheIfEmpty();
            if (onlyLineBased)
            {
                return _nonFilteredElementsLineBased.ToList();
            }

            return _nonFilteredElements.ToList();
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so a caller's changes persist in the cache.
        /// </summary>
        public List<Element> GetNonFilteredConnectionElements(Document doc)
        {
            ConstructCacheIfEmpty();
            return _nonFilteredConnectionElements;
        }

        /// <summary>
        /// Returns null when either name is missing. A null name makes Dictionary.ContainsKey
        /// throw, and the catch turns that into null as well.
        /// </summary>
        private Element GetSymbolByFamilyAndTypeName(string familyName, string typeName)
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
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// The lookup runs against the cache built from the constructor's document, and doc only
        /// has to be non-null. For family "A" and type "B", it checks family "A" with type "B",
        /// then family "B" with type "A", and returns null if both miss.
        /// </summary>
        public Element CheckElementInDocument(Document doc, string familySymbolUID, string familyName, string typeName)
        {
            if (doc != null)
            {
                ConstructCacheIfEmpty();
                var symbol = GetSymbolByFamilyAndTypeName(familyName, typeName);
                if (symbol != null)
                {
                    return symbol;
                }
                symbol = GetSymbolByFamilyAndTypeName( typeName, familyName);
                if (symbol != null)
                {
                    return symbol;
                }
            }
            return null;
        }

        /// <summary>
        /// A cache whose lists are filled but whose lookup is empty still counts as empty and is
        /// rebuilt.
        /// </summary>
        private void ConstructCacheIfEmpty()
        {
            if (_familyNameToTypeName.Keys.Count == 0)
            {
                ConstructCache();
            }
        }


        /// <summary>
        /// Builds the cache first if it is empty, then adds the family's types to the lookup only;
        /// the sorted lists are not changed, and ids that do not resolve to an ElementType are skipped.
        /// </summary>
        public void AddToCache(Family family)
        {
            if (family != null)
            {
                ConstructCacheIfEmpty();
                // The symbol ids are resolved in the family's own document.
                AddToCache(
                    family.GetFamilySymbolIds().Select(x => CollectorUtils.GetElement(family.Document, x) as ElementType).Where(x => x != null).ToList());
            }
        }

        /// <summary>
        /// A null list is ignored, and family and type names already present keep their existing
        /// element.
        /// </summary>
        private void AddToCache<T>(List<T> symbols) where T : ElementType
        {
            if (symbols != null)
            {
                AddToCahcedDictionary(symbols);
            }
        }
    }
}
