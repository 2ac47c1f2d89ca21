/*
 * An equality comparer for Revit elements keyed by UniqueId, for hash sets, dictionaries and LINQ
 * Distinct; Instance supplies one shared comparer per element type.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// less memory usage, optimization
    /// </summary>
    public class ElementComparer<elementType> : IEqualityComparer<elementType> where elementType : Element
    {
        private static ElementComparer<elementType> _instance;
        public static ElementComparer<elementType> Instance
        {
            get
            {
                // Created lazily on first access; each closed generic type, such as
                // ElementComparer<Wall>, keeps its own instance.
                if (_instance == null)
                    _instance = new ElementComparer<elementType>();
                return _instance;
            }
        }

        public bool Equals(elementType x, elementType y)
        {
            if (x != null && y != null)
            {
                return x.UniqueId.Equals(y.UniqueId);
            }
            // Two nulls count as equal; one null and one element do not.
            return x == null && y == null;
        }

        public int GetHashCode(elementType obj)
        {
            if (obj != null)
                return obj.UniqueId.GetHashCode();
            // A null argument throws instead of being hashed, so a null key cannot be added to a
            // set that uses this comparer.
            throw new Exception("GetHashCode obj is Null!");
        }
    }
}
