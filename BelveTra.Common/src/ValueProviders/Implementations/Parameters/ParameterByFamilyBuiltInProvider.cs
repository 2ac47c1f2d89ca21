using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters;

/// <summary>
/// <see cref="IValueProvider{T,TValue}"/> to get from <see cref="BuiltInParameter"/>
/// </summary>
public class ParameterByFamilyBuiltInProvider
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
    public ParameterByFamilyBuiltInProvider(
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
        // Only family instances whose symbol has a family qualify; all other elements give null.
        if (item is FamilyInstance fi
            && fi
                .Symbol
                ?.Family is Element e)
        {
            // Reads from the family element, so the value is shared by every instance of that
            // family.
            return e.GetParameter(_parameter);
        }

        return null;
    }
}
