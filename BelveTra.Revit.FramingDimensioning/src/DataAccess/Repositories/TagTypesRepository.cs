/*
 * Supplies rebar tag types as display models for a choice list. The first access collects the
 * element types in the rebar tag category, wraps each one as a DisplayModel keyed by UniqueId,
 * adds the none entry, and caches the dictionary for the repository's lifetime. Get returns them
 * sorted by name with none first. GetTagType resolves an id back to an ElementType and falls back
 * to the first entry of Get.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Common.Model;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class TagTypesRepository : IDimensionTypesRepository
    {
        private readonly IProvider<Document> _documentProvider;
        /// <summary>
        /// Null until GetTagTypes first runs, after which it is never refreshed, so tag types added
        /// to the document later are not listed.
        /// </summary>
        private IDictionary<string, DisplayModel> _tagTypeModels;
        public TagTypesRepository(IProvider<Document> documentProvider)
        {
            _documentProvider = documentProvider;
        }

        public List<DisplayModel> Get()
        {
            // Sorting places none among the names; it is removed and reinserted at index 0 so it
            // always heads the list.
            var r =  GetTagTypes().Values.OrderBy(x => x.Name).ToList();
            var none = DisplayModel.GetNone();
            r.RemoveAll(x => x.Id == none.Id);
            r.Insert(0, none);
            return r;
        }

        public Maybe<DisplayModel> Get(string id)
        {
            string key = id.ToString();
            if (GetTagTypes().ContainsKey(key))
            {
                return Maybe<DisplayModel>.Some(GetTagTypes()[key]);
            }
            return Maybe<DisplayModel>.None();
        }

        private IDictionary<string, DisplayModel> GetTagTypes()
        {
            if (_tagTypeModels == null)
            {
                // Keyed by UniqueId, which is also the string passed to Document.GetElement in
                // GetTagType.
                _tagTypeModels = GetRebarTagTypes(_documentProvider.Provide())
                    .Select(d => new DisplayModel(d.UniqueId, d.Name))
                    .ToDictionary(d => d.Id, d => d);

                var noneDM = DisplayModel.GetNone();
                _tagTypeModels.Add(noneDM.Id, noneDM);
            }
            return _tagTypeModels;
        }

        public ElementType GetTagType(string id)
        {
            Maybe<DisplayModel> m = Get(id);
            ElementType ss = null;
            // Do runs only when the id was found; the as cast leaves ss null if the element is not
            // an ElementType.
            m.Do(d => ss = _documentProvider.Provide().GetElement(d.Id) as ElementType);
            // Get().First() is always the none entry, so any unresolved id falls back to what
            // GetElement returns for the none entry's Id.
            return ss ?? (ElementType)_documentProvider.Provide().GetElement(Get().First().Id);
        }

        public static IEnumerable<Element> GetRebarTagTypes(Document doc)
        {
            var categories = new List<BuiltInCategory>() { BuiltInCategory.OST_RebarTags };
            var filter = new ElementMulticategoryFilter(categories);
            var collector = new FilteredElementCollector(doc);

            // WhereElementIsElementType keeps the tag types and leaves out placed tag instances;
            // the collector runs lazily when enumerated.
            return collector.WherePasses(filter).WhereElementIsElementType();
        }
    }
}
