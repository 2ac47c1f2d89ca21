/*
 * Reports the family name of an element's type, from the element behind a face measure or from a
 * bare element; a type that is not a family symbol gives an empty string, and writing is refused.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
    public class FamilyNameProvider :
        IValueAsObjectProvider<ElementWithFaceMeasure>,
        IValueGeterAndSetter<Element, Parameter, object>
    {
        public IValueProvider<Element, Parameter> ParameterProvider { get; set; }

        public object Provide(ElementWithFaceMeasure item)
        {
            var elemType = item.Element.Instance.Document.GetElement(item.Element.Instance.GetTypeId()) as FamilySymbol;
            return elemType == null ? string.Empty : elemType.FamilyName;
        }

        public object Provide(Element element)
        {
            // A null element short-circuits the whole chain to null, so it also yields an empty
            // string.
            var elemType = element?.Document.GetElement(element.GetTypeId()) as FamilySymbol;
            return elemType == null ? string.Empty : elemType.FamilyName;
        }

        public bool SetValue(Element item, object value)
        {
            return false;
        }
    }
}
