using System.Collections.Generic;

namespace BelveTra.CollectionExtensions
{
	public static class ListExtensions
	{
		public static void Remove<T>(this List<T> sequence, int from, int to)
		{

		}
	}
}
