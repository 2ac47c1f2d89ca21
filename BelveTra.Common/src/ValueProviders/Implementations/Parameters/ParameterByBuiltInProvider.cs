using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters;

/// <summary>
/// <see cref="IValueProvider{T,TValue}"/> to get from <see cref="BuiltInParameter"/>
/// </summary>
public class ParameterByBuiltInProvider
    : IValueProvider<Element, Parameter>
{
    /// <summary>
    /// <see cref="Element"/>'s <see cref="BuiltInParameter"/>
    /// </summary>
    private BuiltInParameter _parameter;



    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="parameter"><see cref="BuiltInParameter"/></param>
    public ParameterByBuiltInProvider(
        BuiltInParameter parameter)
    {
        _parameter = parameter;
    }



    /// <summary>
    /// Method to provide value
    /// </summary>
    /// <param name="item">Source value</param>
    /// <returns>Providen value</returns>
    public Parameter Provide(
        Element item)
    {
        // The parameter is looked up on the element itself, not on its type or family.
        return item.GetParameter(_parameter);
    }
}
