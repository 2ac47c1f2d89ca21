/*
 * Treats Revit elements as equal when their UniqueId strings match, and hashes that same string.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.ElementUtils.Comparers
{
    public class ElementEqualityComparerByUniqueId : IEqualityComparer<Element>
    {
        public bool Equals(Element x, Element y)
        {
            return x.UniqueId == y.UniqueId;
        }
        public int GetHashCode(Element obj)
        {
            return obj.UniqueId.GetHashCode();
        }
    }
}
