/*
 * Compares values through object.Equals, which handles null arguments and otherwise uses the
 * instance's Equals override.
 */
using System.Collections.Generic;

namespace BelveTra.CollectionExtensions.DefaultEqualityComparer
{
  public class DefaultEqualityComparer<T> : IEqualityComparer<T>
	{
		public bool Equals(T x, T y)
		{
			return object.Equals(x, y);
		}

		public int GetHashCode(T obj)
		{
			return obj.GetHashCode();
		}
	}
}
