/*
 * Compares Tuple pairs item by item, each item with the comparer given for its type in the
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.InsertExtensions.Common.EqualityComparers
{
    /// <summary>
    /// Pairs are equal when both items are equal by their own comparers.
    /// </summary>
    public class TupleEqualityComparer<T1, T2> : IEqualityComparer<Tuple<T1, T2>>
    {
        private readonly IEqualityComparer<T1> _firstComparer;
        private readonly IEqualityComparer<T2> _secondComparer;

        public TupleEqualityComparer(IEqualityComparer<T1> firstComparer, IEqualityComparer<T2> secondComparer)
        {
            _firstComparer = firstComparer;
            _secondComparer = secondComparer;
        }

        public bool Equals(Tuple<T1, T2> x, Tuple<T1, T2> y)
        {
            // The same reference, two nulls included, is equal; a single null is not.
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            return _firstComparer.Equals(x.Item1, y.Item1) && _secondComparer.Equals(x.Item2, y.Item2);
        }

        public int GetHashCode(Tuple<T1, T2> obj)
        {
            // Multiplying the first hash by 397 makes swapped items, such as (a, b) and (b, a),
            // usually hash differently; a null obj throws.
            return (_firstComparer.GetHashCode(obj.Item1) * 397) ^ _secondComparer.GetHashCode(obj.Item2);
        }
    }
}
