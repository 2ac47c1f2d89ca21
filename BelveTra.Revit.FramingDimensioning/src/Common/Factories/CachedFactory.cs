/*
 * Memoizes another factory: the first Create for an id builds and stores the item, and later calls
 * with a helper of the same id return that stored item.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.Common.Factories
{
    public class CachedFactory<T, THelper> : IFactory<T, THelper>
    {
        private Dictionary<object, T> _cachedItems;
        private Func<THelper, object> _idProvider;
        private IFactory<T, THelper> _factory;

        public CachedFactory(IFactory<T, THelper> factory, Func<THelper, object> idProvider)
        {
            _factory = factory;
            _idProvider = idProvider;
            _cachedItems = new Dictionary<object, T>();
        }

        public T Create(THelper helper)
        {
            // The id must be non-null since it becomes a Dictionary key; default results are
            // cached too.
            object id = _idProvider(helper);
            T result = default(T);
            if (!_cachedItems.TryGetValue(id, out result))
            {
                result = _factory.Create(helper);
                _cachedItems.Add(id, result);
            }

            return result;
        }
    }
}
