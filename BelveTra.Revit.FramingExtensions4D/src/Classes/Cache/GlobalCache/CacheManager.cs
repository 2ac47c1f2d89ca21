using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Cache.GlobalCache
{
    /// <summary>
    /// Values kept for reuse during a session, by key or (for one value of a kind) by type: the
    /// getters with a factory make and keep the value the first time it is asked for.
    /// </summary>
    public static class CacheManager
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private static string TypeKey<T>() => typeof(T).FullName;

        public static T Get<T>(string key, Func<T> factory)
        {
            if (_values.TryGetValue(key, out object value) && value is T cached)
            {
                return cached;
            }
            T created = factory();
            _values[key] = created;
            return created;
        }

        public static T Get<T>(Func<T> factory) => Get(TypeKey<T>(), factory);

        /// <summary>
        /// The kept value of the type, or null when none is kept.
        /// </summary>
        public static T Get<T>() where T : class
        {
            return _values.TryGetValue(TypeKey<T>(), out object value) ? value as T : null;
        }

        /// <summary>
        /// The kept value under the key, or the type's default (0 for numbers) when none is kept.
        /// </summary>
        public static T GetBuiltInType<T>(string key) where T : struct
        {
            return _values.TryGetValue(key, out object value) && value is T cached ? cached : default;
        }

        public static void Set<T>(string key, T value)
        {
            _values[key] = value;
        }

        public static void Remove<T>()
        {
            _values.Remove(TypeKey<T>());
        }
    }
}
