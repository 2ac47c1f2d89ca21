using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Picks the parameters whose values are carried over when elements get another type: the
    /// elements' parameters that the new type has too (same name and storage type).
    /// </summary>
    public class SelectParametersAndMappingForm : Controls.SelectElementsForm
    {
        public SelectParametersAndMappingForm(List<ParameterInfo> existingParameters, List<ParameterInfo> newParameters)
            : base(Mapped(existingParameters, newParameters), null, new List<ParameterInfo>())
        {
        }

        static Dictionary<string, ParameterInfo> Mapped(List<ParameterInfo> existingParameters, List<ParameterInfo> newParameters)
        {
            var result = new Dictionary<string, ParameterInfo>();
            foreach (ParameterInfo parameter in existingParameters ?? new List<ParameterInfo>())
                if (!result.ContainsKey(parameter.Name) && (newParameters ?? new List<ParameterInfo>()).Any(p => p.Name == parameter.Name && p.StorageType == parameter.StorageType))
                    result.Add(parameter.Name, parameter);
            return result;
        }
    }
}
