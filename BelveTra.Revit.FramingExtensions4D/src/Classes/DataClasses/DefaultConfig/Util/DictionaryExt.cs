/*
 * Adds a RemoveAll extension that deletes every dictionary entry whose key and value match a
 * predicate.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util
{
    public static class DictionaryExt
    {
        public static void RemoveAll<K, V>(this IDictionary<K, V> dict, Func<K, V, bool> predicate)
        {
            // ToArray copies the keys first, so removing entries inside the loop does not break
            // the enumeration.
            foreach (var key in dict.Keys.ToArray().Where(key => predicate(key, dict[key])))
                dict.Remove(key);
        }
    }
}
