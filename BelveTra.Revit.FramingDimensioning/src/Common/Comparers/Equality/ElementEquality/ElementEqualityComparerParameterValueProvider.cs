/*
 * Compares elements by the value an injected IValueGeterAndSetter provides for each, cached per
 * element id.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality
{
    public class ElementEqualityComparerParameterValueProvider : CachedByValueEqualityComparer<Element, Object>
    {
        private readonly IValueGeterAndSetter<Element, Parameter, object> _valueProvider;

        public ElementEqualityComparerParameterValueProvider(IValueGeterAndSetter<Element, Parameter, object> valueProvider)
        {
            _valueProvider = valueProvider;
        }

        protected override object GetId(Element item)
        {
            return item.Id.IntegerValue;
        }

        protected override object GetValue(Element element)
        {
            // With no provider every value is null, so all elements compare equal and hash to 0.
            return _valueProvider?.Provide(element);
        }
    }
}
