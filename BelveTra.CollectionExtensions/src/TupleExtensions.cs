/*
 * Finds the element with the smallest or largest projected key and returns it paired with that
 * key, or null when the sequence is empty or its first element is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.CollectionExtensions
{
	public static class TupleExtensions
	{
		public static Tuple<T, TCompare> GetMin<T, TCompare>(this IEnumerable<T> sequence, Func<T, TCompare> comparer) where T : class where TCompare : IComparable<TCompare>
		{
			// The sequence is enumerated once for this check and again by Aggregate.
			if (sequence.FirstOrDefault() == null)
			{
				return null;
			}

			var tuples = sequence.Select(i => new { Item = i, Comparer = comparer(i) });
			// The running best is replaced only by a strictly smaller key, so ties keep the
			// earlier element; keys 2, 1, 1 give the second element.
			var res = tuples.Aggregate((i1, i2) => i2.Comparer.CompareTo(i1.Comparer) < 0 ? i2 : i1);
			return new Tuple<T, TCompare>(res.Item, res.Comparer);
		}

		public static Tuple<T, TCompare> GetMax<T, TCompare>(this IEnumerable<T> sequence, Func<T, TCompare> comparer) where T : class where TCompare : IComparable<TCompare>
		{
			if (sequence.FirstOrDefault() == null)
			{
				return null;
			}

			var tuples = sequence.Select(i => new { Item = i, Comparer = comparer(i) });
			// Likewise a later element wins only with a strictly larger key.
			var res = tuples.Aggregate((i1, i2) => i2.Comparer.CompareTo(i1.Comparer) > 0 ? i2 : i1);
			return new Tuple<T, TCompare>(res.Item, res.Comparer);
		}
	}
}
