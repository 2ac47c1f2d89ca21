/*
 * Presents parameter filters from AvailableParameterFiltersRepository as DisplayModel items for
 * text notes, and evaluates a filter's value on an element. On first use, Init copies the full
 * list, the per-category lists and the built-in filters into local caches. The list methods and
 * the lookup by id then read those caches. GetForCatagory adds uncached categories as they are
 * requested, while EvaluateParameter goes straight to the source repository.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Common.Model;
using BelveTra.Repository.Repositories.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class TextNoteParameterRepository : IGetRepositoryWithCategory<DisplayModel>
    {
        

        AvailableParameterFiltersRepository _availableParameterFiltersRepository;
        /// <summary>
        /// Null means Init has not run yet, so this field also serves as the guard flag.
        /// </summary>
        private List<DisplayModel> _cached = null;
        Dictionary<int, List<DisplayModel>> _cachedParametersByCategory = new Dictionary<int, List<DisplayModel>>();
        List<DisplayModel> _builtInParameters = new List<DisplayModel>();

        public TextNoteParameterRepository(AvailableParameterFiltersRepository availableParameterFiltersRepository)
        {
            _availableParameterFiltersRepository = availableParameterFiltersRepository;


        }

        private void Init()
        {
            if (_cached == null)
            {
                _cached = _availableParameterFiltersRepository.Get().Select(x => new DisplayModel(x.Guid, x.Name)).ToList();

                // Filters with the same id are reduced to one, so the full list has unique ids.
                _cached = _cached.DistinctByExt(x => x.Id).ToList();

                foreach (var d in _availableParameterFiltersRepository.GetCachedParametersByCategory())
                {
                    _cachedParametersByCategory.Add(d.Key, d.Value.Select(x => new DisplayModel(x.Guid, x.Name)).ToList());
                }

                _builtInParameters.AddRange(_availableParameterFiltersRepository.BuiltInFilters.Select(f => new DisplayModel(f.Guid, f.Name)));
            }
        }

        public List<DisplayModel> Get()
        {
            this.Init();
            // The cached list itself is returned, so changes a caller makes to it affect later
            // calls.
            return _cached;
        }

        public Maybe<DisplayModel> Get(string id)
        {
            Init();
            // Searches the per-category lists and then the built-ins, not the full list returned
            // by Get; the first match wins.
            foreach (var d in _cachedParametersByCategory)
            {
                var toReturn = d.Value.Find(x => x.Id == id);
                if (toReturn != null)
                {
                    return Maybe<DisplayModel>.Some(toReturn);
                }
            }

            foreach (var d in _builtInParameters)
            {
                if (d.Id == id)
                {
                    return Maybe<DisplayModel>.Some(d);
                }
            }

            return Maybe<DisplayModel>.None();
        }

        public object EvaluateParameter(string id, Element element)
        {
            var filter = _availableParameterFiltersRepository.Get(id);
            if (filter.HasValue)
            {
                // The filter's own value provider computes the value; an unknown id gives null.
                return filter.Value.ValueProvider.Provide(element);
            }

            return null;
        }

        public static TextNoteParameterRepository GetRepository(Document doc, ISmartDimensionsAvailableParameterFilters documentParameterProvider)
        {
            var filtersRepo = documentParameterProvider;
            var availableParameters = new AvailableParameterFiltersRepository(filtersRepo, doc);
            return new TextNoteParameterRepository(availableParameters);
        }

        public List<DisplayModel> GetForCatagory(int categoryId)
        {
            this.Init();
            if (!_cachedParametersByCategory.ContainsKey(categoryId))
            {
                //get parameters related to categories
                var result = _availableParameterFiltersRepository.GetForCatagory(categoryId);

                // Only non-empty results are cached, so a category with no parameters is queried
                // again on every call.
                if (result.Any())
                {
                    _cachedParametersByCategory.Add(categoryId,
                        result.Select(x => new DisplayModel(x.Guid, x.Name)).ToList()
                        );
                }
            }

            if (!_cachedParametersByCategory.ContainsKey(categoryId))
            {
                return _builtInParameters.ToList();
            }
            else
            {
                // Built-ins come first: a category with two parameters plus three built-ins yields
                // five items, with the built-ins at positions 0 to 2. A new list is returned each
                // time, so callers cannot change the cache through it.
                return _builtInParameters.Concat(_cachedParametersByCategory[categoryId]).ToList();
            }
        }
    }
}
