/*
 * Treats two elements as equal when their categories have the same integer id, and hashes by that
 * id, so grouping with it gives one group per category.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class ElementByCategoryEqualityComparer : IEqualityComparer<Element>
    {
        public bool Equals(Element x, Element y)
        {
            return x.Category.Id.IntegerValue == y.Category.Id.IntegerValue;
        }

        public int GetHashCode(Element obj)
        {
            return obj.Category.Id.IntegerValue;
        }
    }
}
