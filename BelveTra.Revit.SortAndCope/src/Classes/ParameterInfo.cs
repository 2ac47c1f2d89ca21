using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.SortAndCope.Classes
{
    /// <summary>
    /// A parameter of an element by name, with the value it had when it was recorded.
    /// </summary>
    public class ParameterInfo
    {
        public Element Element;
        public string ParameterName;
        public double Value;

        public ParameterInfo(Element element, string parameterName, double value)
        {
            Element = element;
            ParameterName = parameterName;
            Value = value;
        }
    }

    /// <summary>
    /// Parameters recorded before a change, so that they can be reset afterwards.
    /// </summary>
    public class ParameterInfoList
    {
        public List<ParameterInfo> Parameters = new List<ParameterInfo>();

        public void AddParameter(Element element, string parameterName, double value)
        {
            Parameters.Add(new ParameterInfo(element, parameterName, value));
        }
    }
}
