/*
 * Supplies the parameter values to write for a roof: the host element's Mark, aimed at the shared
 * parameter "FM HostMemberSortMark". Provide returns a list with at most that one entry. The list
 * is empty when the analyzer is null, the Mark is blank, or reading it throws.
 */
using System.Collections.Generic;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Analyzers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class HipValleyParamsProvider : 
        IValueProvider<RoofAnalyzer, List<ValueAndParamInfo>>
    {
        public List<ValueAndParamInfo> Provide(RoofAnalyzer roofAnalyzer)
        {
            var result = new List<ValueAndParamInfo>();
            
            try
            {
                if (roofAnalyzer != null)
                {
                    var roofMarkVp = GetRoofMark(roofAnalyzer);
                    if(roofMarkVp != null)
                        result.Add(roofMarkVp);
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Returns null instead of throwing. An exception, including a failed cast of HostElement
        /// to a Revit Element, is caught here.
        /// </summary>
        private ValueAndParamInfo GetRoofMark(RoofAnalyzer roofAnalyzer)
        {
            try
            {
                var param = new ParamInfo
                {
                    ParameterProvider = 
                        new StringByParamValueProvider(
                            new ParameterByParameterNameProviderAndSharedOrNot("FM HostMemberSortMark", true)),
                };

                var uh = (Autodesk.Revit.DB.Element)roofAnalyzer?.HostModel?.HostElement;
                var m = ParameterUtilsAc.GetParameterValueString(uh, Autodesk.Revit.DB.BuiltInParameter.ALL_MODEL_MARK);

                // Example: a host Mark of "R1" gives one entry with Value "R1". An empty or
                // whitespace Mark gives null, so nothing is written.
                if (!string.IsNullOrWhiteSpace(m))
                {
                    return new ValueAndParamInfo
                    {
                        P = param,
                        Value = m
                    };

                }
            }
            catch { }
            return null;
        }
    }
}
