using System.Linq;

using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters;

/// <summary>
/// <see cref="IValueProvider{TSource,TTarget}"/> to get parameter from name
/// </summary>
public class ParameterByParameterNameProviderAndSharedOrNot
    : IValueProvider<Element, Parameter>
{
    /// <summary>
    /// <see cref="Parameter"/> name
    /// </summary>
    private string _parameterName;
    private bool _isShared = false;


    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="parameterName"></param>
    public ParameterByParameterNameProviderAndSharedOrNot(
        string parameterName,
        bool isShared)
    {
        _parameterName = parameterName;
        _isShared = isShared;
    }


    /// <summary>
    /// Method to provide value
    /// </summary>
    /// <param name="item">Source value</param>
    /// <returns>Providen value</returns>
    public Parameter Provide(
        Element item)
    {
        // Any exception during lookup is swallowed and gives null, as does a null item.
        try
        {
            // The first parameter with the name and a matching shared flag is returned.
            return item
                ?.GetParameters(_parameterName)
                ?.FirstOrDefault(x => x.IsShared == _isShared);
        }
        catch
        {

        }

        return null;
    }
}
