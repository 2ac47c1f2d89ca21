/*
 * Adds LINQ-style helpers for running an action per element, building hash sets, deduplicating by
 * key, filtering nulls, counting and testing membership. ToHashSetExt builds on ForEachExt, and
 * its one-argument overload supplies DefaultEqualityComparer, so set membership follows
 * object.Equals. DistinctByExt and FindAllExt are iterators, so their bodies run only when the
 * result is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.CollectionExtensions
{
	public static class EnumerableExtensions
	{
		public static void ForEachExt<T>(this IEnumerable<T> enumeration, Action<T> action)
		{
			foreach (var item in enumeration)
			{
				action(item);
			}
		}

		public static void ForEachExt<T>(this IEnumerable<T> sequence, Action<T, int> action)
		{
			var index = 0;
			foreach (var item in sequence)
			{
				// The index is zero-based and post-incremented, so the first item receives 0.
				action(item, index++);
			}
		}

		public static HashSet<T> ToHashSetExt<T>(this IEnumerable<T> sequence)
		{
			return ToHashSetExt(sequence, new DefaultEqualityComparer.DefaultEqualityComparer<T>());
		}

		public static HashSet<T> ToHashSetExt<T>(this IEnumerable<T> sequence, IEqualityComparer<T> equalityComparer)
		{
			var result = new HashSet<T>(equalityComparer);
			// HashSet.Add ignores a value equal to one already stored, so the first occurrence is
			// the one kept.
			sequence.ForEachExt(i => result.Add(i));
			return result;
		}

		public static IEnumerable<T> OfOneExt<T>(this T item)
		{
			return new List<T> { item };
		}

		/// <summary>
		/// Keeps the first element for each key, in source order, comparing keys with TKey's
		/// default comparer; with keys 1, 2, 1 only the first two elements are yielded.
		/// </summary>
		public static IEnumerable<TSource> DistinctByExt<TSource, TKey> (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) {
		 var seenKeys = new HashSet<TKey>();
		    foreach (TSource element in source) {
		        if (seenKeys.Add(keySelector(element))) {
		            yield return element;
		        }
		    }
		}
	   
	 public static IEnumerable<TSource> DistinctByExt<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
	 {
	    // Because the method is an iterator, these argument checks run only when enumeration
	    // starts, not at the call.
	    if (source == null)
	    {
	      throw new ArgumentNullException("source");
	    }
	    if (keySelector == null)
	    {
	      throw new ArgumentNullException("keySelector");
	    }
	    HashSet<TKey> knownKeys = new HashSet<TKey>(comparer);
	    foreach (TSource element in source)
	    {
	      if (knownKeys.Add(keySelector(element)))
	      {
	        yield return element;
	      }
	    }
	 }

		public static IEnumerable<T> WhereNotNullExt<T> (this IEnumerable<T> sequence) {
			return sequence.Where(i => i != null);
		}

		public static IEnumerable<TCast> WhereNotNullCastExt<TCast> (this IEnumerable<object> sequence) where TCast : class {
			// Elements that are not TCast become null under the as cast and are dropped along with
			// the real nulls.
			return sequence.Select(i => i as TCast).WhereNotNullExt();
		}

		public static IEnumerable<T> FindAllExt<T> (this IEnumerable<T> source, Predicate<T> predicate) {
            foreach (T item in source) {
                if (predicate(item)) {
                    yield return item;
                }
            }
        }

		/// <summary>
		/// Walks the non-generic enumerator: a null source gives 0, and any exception during
		/// enumeration is swallowed, returning the count reached so far.
		/// </summary>
		public static int CountItemsExt (this IEnumerable source) {
			var i = 0;
			try {
				if (source != null) {
					var n = source.GetEnumerator();
					while (n.MoveNext()) {
						i++;
					}
				}
			}
			catch {
			}
			return i;
		}

	 /// <summary>
	 /// Uses Enumerable.Contains with the default comparer, so 3.In(1, 3) is true and 4.In(1, 3) is
	 /// false.
	 /// </summary>
	 public static bool In<T>(this T item, params T[] items)
	 {
		 return items.Contains(item);
	 }

	}
}
