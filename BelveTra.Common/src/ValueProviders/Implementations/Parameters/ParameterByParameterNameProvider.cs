using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters;

/// <summary>
/// <see cref="IValueProvider{T,TValue}"/> to get parameter from name
/// </summary>
public class ParameterByParameterNameProvider
    : IValueProvider<Element, Parameter>
{
    /// <summary>
    /// <see cref="Parameter"/> name
    /// </summary>
    private string _parameterName;


    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="parameterName"></param>
    public ParameterByParameterNameProvider(
        string parameterName)
    {
        _parameterName = parameterName;
    }


    /// <summary>
    /// Method to provide value
    /// </summary>
    /// <param name="item">Source value</param>
    /// <returns>Providen value</returns>
    public Parameter Provide(
        Element item)
    {
        // Looks up the name on the instance only; the result may be null when no parameter
        // matches.
        return item.GetParameter(_parameterName);
    }
}
