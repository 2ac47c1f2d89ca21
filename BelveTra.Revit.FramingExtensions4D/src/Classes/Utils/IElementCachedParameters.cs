using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Cache of element parameter values that FramingParameterUtils reads and writes through.
    /// </summary>
    public interface IElementCachedParameters
    {
        object GetCachedParameterValue(Element element, string parameterName, Func<object> factory,
            out bool parameterExists);

        void SetCachedParameterValue(Element element, string parameterName, object value,
            bool parameterExistsOnElement);
    }
}
