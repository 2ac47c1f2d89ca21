/*
 * Hands equality and hashing to EqualityComparer<T>.Default as an instance comparer.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.InsertExtensions.Common.EqualityComparers
{
    /// <summary>
    /// The type's own equality.
    /// </summary>
    public class DefaultEqualityComparer<T> : IEqualityComparer<T>
    {
        public bool Equals(T x, T y) => EqualityComparer<T>.Default.Equals(x, y);

        /// <summary>
        /// Null hashes to 0, consistent with two nulls being equal.
        /// </summary>
        public int GetHashCode(T obj) => obj == null ? 0 : EqualityComparer<T>.Default.GetHashCode(obj);
    }
}
