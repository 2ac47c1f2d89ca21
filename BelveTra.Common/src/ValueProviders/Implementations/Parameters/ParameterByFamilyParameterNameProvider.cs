using System.Linq;

using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters;

/// <summary>
/// <see cref="IValueProvider{T,TValue}"/> to get parameter from name
/// </summary>
public class ParameterByFamilyParameterNameProvider
    : IValueProvider<Element, Parameter>
{
    /// <summary>
    /// <see cref="Parameter"/> name
    /// </summary>
    private string _parameterName;
    /// <summary>
    /// Tells shared and non-shared parameters with the same name apart.
    /// </summary>
    private bool _isShared = false;


    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="parameterName"></param>
    public ParameterByFamilyParameterNameProvider(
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
        if (item is FamilyInstance fi
            && fi
                .Symbol
                ?.Family is Element e)
        {
            // When several parameters share the name, the first one whose shared flag matches is
            // used.
            return e
                .GetParameters(_parameterName)
                ?.FirstOrDefault(x => x.IsShared == _isShared);
        }

        return null;
    }
}
