using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    /// <summary>
    /// Keeps only the elements whose parameter has the given value, while active.
    /// </summary>
    public class FilterElementsConfig
    {
        public bool IsActive { get; set; }
        public string ParameterName { get; set; } = string.Empty;
        public string ParameterValue { get; set; } = string.Empty;

        public bool IsFilterActive()
        {
            return IsActive && !string.IsNullOrEmpty(ParameterName);
        }

        public bool PassesFilter(Element element)
        {
            Parameter parameter = element?.LookupParameter(ParameterName);
            if (parameter == null)
            {
                return false;
            }
            string value = parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString();
            return (value ?? string.Empty) == (ParameterValue ?? string.Empty);
        }
    }
}
