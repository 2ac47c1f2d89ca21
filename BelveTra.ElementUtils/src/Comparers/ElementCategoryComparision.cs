/*
 * Matches Revit elements by category id, so elements of one category count as equal and hash
 * alike.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.ElementUtils.Comparers
{
    public class ElementCategoryComparision : IEqualityComparer<Element>
    {
        public bool Equals(Element x, Element y)
        {
            if (x != null && y != null)
            {
                // Two elements without a category match, since both sides are null.
                if (x.Category?.Id.IntegerValue == y.Category?.Id.IntegerValue)
                {
                    return true;
                }
            }
            return false;
        }
        public int GetHashCode(Element e)
        {
            // No category hashes to -1.
            return e.Category?.Id.GetHashCode() ?? -1; 
        }
    }
}
