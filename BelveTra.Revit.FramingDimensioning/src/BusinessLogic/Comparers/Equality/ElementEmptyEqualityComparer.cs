/*
 * Makes every pair of elements equal and gives them one constant hash, so grouping or Distinct
 * with it collapses any set into a single group.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class ElementEmptyEqualityComparer : IEqualityComparer<Element>
    {
        public bool Equals(Element x, Element y)
        {
            return true;
        }

        public int GetHashCode(Element obj)
        {
            return -1;
        }
    }
}
