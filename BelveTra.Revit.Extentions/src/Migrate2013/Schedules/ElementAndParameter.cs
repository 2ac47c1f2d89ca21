using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Migrate2013.Schedules
{
    /// <summary>
    /// A sample element and one of its parameters: a schedule field of that parameter is
    /// filtered by the element's value of it.
    /// </summary>
    public class ElementAndParameter
    {
        public Element Element { get; set; }
        public ElementId ParameterId { get; set; }
        public bool IsTypeParameter { get; set; }

        public ElementAndParameter(Element element, ElementId parameterId, bool isTypeParameter)
        {
            Element = element;
            ParameterId = parameterId;
            IsTypeParameter = isTypeParameter;
        }
    }
}
