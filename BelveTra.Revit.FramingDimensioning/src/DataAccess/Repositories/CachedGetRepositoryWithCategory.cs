/*
 * Caches a category-aware repository in two independent ways. Each category list is fetched from
 * the wrapped repository on its first GetForCatagory call and reused afterwards, and the full item
 * set is loaded once on first Get(). Get(string) searches the category lists fetched so far before
 * it falls back to the full cache, so its result can depend on which categories were requested
 * earlier.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Repositories.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class CachedGetRepositoryWithCategory<T> : IGetRepositoryWithCategoryAndId<T>, IGetRepositoryWithId<T>
    {
        private IDictionary<object, T> _cachedItems;

        private readonly IGetRepositoryWithCategoryAndId<T> _repositoryToCache;
        private readonly System.Func<T, object> _idProvider;

        /// <summary>
        /// Keyed by category id and filled lazily, one entry per distinct category requested.
        /// </summary>
        private Dictionary<int, List<T>> _cachedCategoryItems = new Dictionary<int, List<T>>();

        public CachedGetRepositoryWithCategory(IGetRepositoryWithCategoryAndId<T> repositoryToCache, System.Func<T, object> idProvider)
        {
            _repositoryToCache = repositoryToCache;
            _idProvider = idProvider;
        }

        public List<T> Get() {
            return GetCachedItems().Values.ToList();
        }

        public Maybe<T> Get(string id)
        {
            // Only categories already requested are searched here; nothing is fetched.
            foreach (KeyValuePair<int, List<T>> categoryItemList in _cachedCategoryItems)
            {
                // The id function's result is cast to string, so == compares string values and the
                // first match in a list wins.
                T foundWithCategory = categoryItemList.Value.Find(x => (string)_idProvider(x) == id);
                if (foundWithCategory != null)
                    return Maybe<T>.Some(foundWithCategory);
            }

            IDictionary<object, T> cachedItems = GetCachedItems();
            return cachedItems.ContainsKey(id) ? Maybe<T>.Some(cachedItems[id]) : Maybe<T>.None();
        }

        private IDictionary<object, T> GetCachedItems() {
            if (_cachedItems == null)
            {
                CacheItems();
            }
            return _cachedItems;
        }

        private void CacheItems() {
            _cachedItems = new Dictionary<object, T>();
            foreach (T item in _repositoryToCache.Get()) {
                object id = _idProvider(item);
                // Duplicate ids keep the first item returned by the wrapped repository.
                if (!_cachedItems.ContainsKey(id))
                {
                    _cachedItems.Add(id, item);
                }
            }
        }

        public List<T> GetForCatagory(int categoryId)
        {
            if(!_cachedCategoryItems.ContainsKey(categoryId))
            {
                // Fetched once per category, and a later source change for that category is not
                // seen.
                _cachedCategoryItems.Add(categoryId, _repositoryToCache.GetForCatagory(categoryId));
            }
            return _cachedCategoryItems[categoryId];
        }
    }
}
