using System.Collections.Generic;

namespace BelveTra.CollectionExtensions
{
	public static class ListExtensions
	{
		/// <summary>
		/// Removes the items from index from to index to, both included.
		/// </summary>
		public static void Remove<T>(this List<T> sequence, int from, int to)
		{
			sequence.RemoveRange(from, to - from + 1);
		}
	}
}
