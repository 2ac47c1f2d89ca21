/*
 * Compares Revit elements by the value of one built-in parameter, caching per element id through
 * the base class.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality
{

    public class ElementEqualityComparerByBuiltInParam : CachedByValueEqualityComparer<Element, object>
    {
        private readonly BuiltInParameter _parameter;

        public ElementEqualityComparerByBuiltInParam(BuiltInParameter parameter)
        {
            _parameter = parameter;
        }

        protected override object GetId(Element item)
        {
            return item.Id.IntegerValue;
        }

        protected override object GetValue(Element item)
        {
            object param = ParameterUtilsAc.GetParameterValue(item, _parameter);

            // When the element itself yields null, the same parameter is read from the element
            // that ElementInfoUtils.GetObjectTypeAsElement returns for it.
            if (param != null )
            {
                return param;
            }

            return ParameterUtilsAc.GetParameterValue(ElementInfoUtils.GetObjectTypeAsElement(item), _parameter);

        }
    }
}
