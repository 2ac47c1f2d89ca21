/*
 * Base for comparers that compare items by a derived value, computing that value and its hash code
 * once per identifier and reusing them. Subclasses supply GetId, used as the cache key, and
 * GetValue; Equals compares the cached values with object.Equals, so two null values count as
 * equal.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality
{
    public abstract class CachedByValueEqualityComparer<T, TValue> : IEqualityComparer<T>
    {
        /// <summary>
        /// Both caches live as long as the comparer, so a value read once for an id isn't read
        /// again if the item later changes.
        /// </summary>
        private readonly IDictionary<object, TValue> _cahcedValues;
        private readonly IDictionary<object, int> _cachedHashCodes;
        protected abstract TValue GetValue(T item);
        protected abstract object GetId(T item);


        public CachedByValueEqualityComparer()
        {
            _cahcedValues = new Dictionary<object, TValue>();
            _cachedHashCodes = new Dictionary<object, int>();
        }

        public bool Equals(T x, T y)
        {
            return object.Equals(GetCahcedValue(x), GetCahcedValue(y));
        }

        public int GetHashCode(T obj)
        {
            return GetCachedHashCode(obj);
        }

        private TValue GetCahcedValue(T item)
        {
            object id = GetId(item);

            if (!_cahcedValues.ContainsKey(id))
            {
                _cahcedValues.Add(id, GetValue(item));
            }
            return _cahcedValues[id];
        }

        private int GetCachedHashCode(T item)
        {
            object id = GetId(item);

            if (!_cachedHashCodes.ContainsKey(id))
            {
                TValue value = GetCahcedValue(item);
                // A null value hashes to 0, matching object.Equals treating two nulls as equal.
                _cachedHashCodes.Add(id, value != null ? value.GetHashCode() : 0);
            }
            return _cachedHashCodes[id];
        }
    }
}
