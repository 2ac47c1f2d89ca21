/*
 * Wraps another repository and loads all of its items once, on first use, into a dictionary keyed
 * by the result of the supplied id function. Later calls read only that snapshot, so Get() returns
 * the cached values and Get(string) is a key lookup.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Repositories.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class CachedGetRepository<T> : IGetRepositoryWithMaybe<T>, IGetRepositoryWithId<T>
    {
        /// <summary>
        /// Stays null until the first read; after that it is never rebuilt.
        /// </summary>
        private IDictionary<object, T> _cachedItems;

        private readonly IGetRepositoryWithMaybe<T> _repositoryToCache;
        private readonly System.Func<T, object> _idProvider;

        public CachedGetRepository(IGetRepositoryWithMaybe<T> repositoryToCache, System.Func<T, object> idProvider)
        {
            _repositoryToCache = repositoryToCache;
            _idProvider = idProvider;
        }

        public List<T> Get() {
            return GetCachedItems().Values.ToList();
        }

        public Maybe<T> Get(string id) {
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
                // When two items map to the same id, the first one is kept and later ones are
                // skipped.
                if (!_cachedItems.ContainsKey(id))
                {
                    _cachedItems.Add(id, item);
                }
            }
        }
    }
}
