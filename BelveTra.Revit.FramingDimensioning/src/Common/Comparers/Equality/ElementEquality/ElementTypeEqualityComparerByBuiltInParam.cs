/*
 * Compares elements by a built-in parameter read only from the element GetObjectTypeAsElement
 * returns, cached per element id; unlike ElementEqualityComparerByBuiltInParam it never reads the
 * instance's own value.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality
{
    public class ElementTypeEqualityComparerByBuiltInParam : CachedByValueEqualityComparer<Element, object>
    {
        private readonly BuiltInParameter _parameter;

        public ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter parameter)
        {
            _parameter = parameter;
        }

        protected override object GetId(Element item)
        {
            return item.Id.IntegerValue;
        }

        protected override object GetValue(Element item)
        {
            return ParameterUtilsAc.GetParameterValue(ElementInfoUtils.GetObjectTypeAsElement(item), _parameter);
        }
    }
}
