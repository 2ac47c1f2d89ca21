/*
 * Returns an element's type name, either from a measured element or from a plain Element, and an
 * empty string when no type element is found. SetValue never changes anything and always reports
 * false.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
    public class TypeNameProvider : IValueAsObjectProvider<ElementWithFaceMeasure>, IValueGeterAndSetter<Element, Parameter, object>
    {
        public object Provide(ElementWithFaceMeasure item)
        {
            var type = item.Element.Instance.Document.GetElement(item.Element.Instance.GetTypeId());
            return type == null ? string.Empty : type.Name;
        }

        public object Provide(Element element)
        {
            // A null element yields an empty string, because the null-conditional leaves type
            // null.
            var type = element?.Document.GetElement(element.GetTypeId());
            return type == null ? string.Empty : type.Name;
        }

        public bool SetValue(Element item, object value)
        {
            return false;
        }

        public IValueProvider<Element, Parameter> ParameterProvider { get; set; }
    }
}
