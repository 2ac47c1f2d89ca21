using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parameters
{
    /// <summary>
    /// In-memory parameter values of the elements a framing run writes, by element id, so that a
    /// value equal to the one already written is not written again (GLOBAL_STATE.PARAMETER_PERSISTOR).
    /// </summary>
    public class ElementGroupParameterPersistor
    {
        private readonly Dictionary<ElementId, ElementsParametersMap> _maps = new Dictionary<ElementId, ElementsParametersMap>();

        public ElementsParametersMap GetParametersMap(Element element)
        {
            ElementsParametersMap map;
            return element?.Id != null && _maps.TryGetValue(element.Id, out map) ? map : null;
        }

        public void SetParameterValue(Element element, string parameterName, object value, bool parameterExistsOnElement)
        {
            if (element?.Id == null || parameterName == null) return;
            ElementsParametersMap map;
            if (!_maps.TryGetValue(element.Id, out map))
            {
                map = new ElementsParametersMap();
                _maps[element.Id] = map;
            }
            map.SetParameter(parameterName, value, parameterExistsOnElement);
        }
    }
}
