/*
 * Compares elements by the value of a parameter looked up by name, cached per element id.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality
{
    public class ElementEqualityComparerByParameter : CachedByValueEqualityComparer<Element, object>
    {
        /// <summary>
        /// Changing this after comparisons have begun doesn't affect values already cached for an
        /// id.
        /// </summary>
        public string _parameterName;

        public ElementEqualityComparerByParameter(string parameterName)
        {
            _parameterName = parameterName;
        }

        protected override object GetId(Element item)
        {
            return item.Id.IntegerValue;
        }

        protected override object GetValue(Element element)
        {
            return ParameterUtilsAc.GetParameterValue(element, _parameterName);
        }
    }
}
