using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Utilities
{
    /// <summary>
    /// Null and emptiness checks on collections, and the items common to several lists.
    /// </summary>
    public static class CollectionUtils
    {
        public static bool IsNullOrEmptyIList<T>(this IEnumerable<T> list) => list == null || IsEmptyIList(list);

        public static bool IsNullOrEmptyList<T>(this IEnumerable<T> list) => IsNullOrEmptyIList(list);

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection) => IsNullOrEmptyIList(collection);

        /// <summary>
        /// Null counts as empty too.
        /// </summary>
        public static bool IsEmptyIList<T>(this IEnumerable<T> list)
            => list == null || (list is ICollection<T> c ? c.Count == 0 : !list.Any());

        public static bool IsEmpty<T>(this IEnumerable<T> collection) => IsEmptyIList(collection);

        /// <summary>
        /// Items present in every list, in the order of the first list; empty when there are no lists.
        /// </summary>
        public static List<T> GetCommonList<T>(List<List<T>> lists)
        {
            if (IsNullOrEmptyIList(lists)) return new List<T>();
            return lists.Skip(1).Aggregate((IEnumerable<T>)lists[0], (common, l) => common.Intersect(l)).ToList();
        }
    }
}
