using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.CriteriaComparers
{
    /// <summary>
    /// Met when the element id held by the parameter equals the criteria (an id or its number).
    /// </summary>
    public class IsEqualByElementIdByParamValueProvider : ICriteriaComparer<Element, Parameter, object>
    {
        public string Name { get; set; } = "=";
        public string Guid { get; set; } = "E4A19C07-5D3B-4F86-A2E0-9B7C16D84F2A";

        public bool MeetsCriteria(Element item, IValueGeterAndSetter<Element, Parameter, object> valueProvider, object criteria)
        {
            var id = valueProvider?.ParameterProvider?.Provide(item)?.AsElementId();
            return id != null && criteria != null && id.IntegerValue.ToString() == criteria.ToString();
        }
    }
}
