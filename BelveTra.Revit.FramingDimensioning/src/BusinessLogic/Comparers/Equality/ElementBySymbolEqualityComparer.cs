/*
 * Gives the cached-by-value base comparer an element's integer id as its key and the element's
 * type id, read from the ELEM_TYPE_PARAM parameter, as the value to compare, so elements of one
 * type compare equal.
 */
using BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class ElementBySymbolEqualityComparer : CachedByValueEqualityComparer<Element, int>
    {
        protected override object GetId(Element item)
        {
            return item.Id.IntegerValue;
        }

        protected override int GetValue(Element item)
        {
            return GetSymbolId(item);
        }

        public int GetSymbolId(Element element)
        {
            var parameter = element.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM);
            if (parameter != null)
            {
                return parameter.AsElementId().IntegerValue;
            }

            // Elements that lack the type parameter all share -1.
            return -1;
        }
    }
}
