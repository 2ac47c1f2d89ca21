/*
 * Combines equality comparers so two items count as equal only when every inner comparer agrees.
 * Equals and GetHashCode both walk the list taken in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality
{
    public class AndCompositeEqualityComparer<T> : IEqualityComparer<T>
    {
        private List<IEqualityComparer<T>> _equalityComparers;

        public AndCompositeEqualityComparer(IEnumerable<IEqualityComparer<T>> equalityComparers)
        {
            // Throws when the collection is empty or its first entry is null; later entries aren't
            // checked here.
            if (equalityComparers.FirstOrDefault() == null)
            {
                throw new ArgumentNullException("Collection of comparers cannot have null values and must have at least one comparer in the collection.");
            }
            this._equalityComparers = equalityComparers.ToList();
        }

        public bool Equals(T x, T y)
        {
            bool resultIsEqual = true;
            foreach (var comparer in _equalityComparers)
            {
                // Stops at the first comparer that says not equal, so later comparers aren't
                // called.
                if (!resultIsEqual)
                {
                    break;
                }
                resultIsEqual = resultIsEqual && comparer.Equals(x, y);
            }
            return resultIsEqual;
        }

        public int GetHashCode(T obj)
        {
            // XORs the inner hash codes in turn, e.g. 5 ^ 3 = 6; starting from index 0 relies on
            // the list never being empty.
            int hashCode = _equalityComparers[0].GetHashCode(obj);
            foreach (var item in _equalityComparers.Skip(1))
            {
                hashCode ^= item.GetHashCode(obj);
            }

            return hashCode;
        }
    }
}
