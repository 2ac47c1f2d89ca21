/*
 * Reorders IList elements in place by swapping neighbours, and yields a list back to front by
 * index. MoveUp and MoveDown find the item with IndexOf, so only its first occurrence moves, and
 * they do nothing when it already sits at that end.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.CollectionExtensions
{
	public static class IListExtensions
	{
		public static IEnumerable<T> Reverse<T>(this IList<T> sequence)
		{
			for (var i = sequence.Count - 1; i >= 0; i--)
			{
				yield return sequence[i];
			}
		}

		public static void MoveUp<T>(this IList<T> sequence, T item)
		{
			var index = sequence.IndexOf(item);
			if (index == -1)
			{
				throw new ArgumentException("item was not found in the list", "item");
			}
			if (index == 0)
			{
				return;
			}
			MoveBy(sequence, index, -1);
		}

		public static void MoveDown<T>(this IList<T> sequence, T item)
		{
			var index = sequence.IndexOf(item);
			if (index == -1)
			{
				throw new ArgumentException("item was not found in the list", "item");
			}
			if (index == (sequence.Count - 1))
			{
				return;
			}
			MoveBy(sequence, index, 1);
		}

		public static void MoveBy<T>(this IList<T> sequence, int index, int count)
		{
			// count is an offset: the element at index trades places with the one at index +
			// count, and those in between stay put.
			SwapIndexes(sequence, index, index + count);
		}

		public static void SwapIndexes<T>(this IList<T> sequence, int ind1, int ind2)
		{
			var value = sequence[ind1];
			sequence[ind1] = sequence[ind2];
			sequence[ind2] = value;
		}
	}
}
