/*
 * Picks a value getter and setter for a parameter by its storage type, so callers can read and
 * write any parameter through one interface. Double, Integer and String storage map to their
 * matching providers. ElementId storage is split again by built-in parameter. A null parameter or
 * any other storage type gets EmptyValueProvider, whose Provide returns the default value and
 * whose SetValue returns true without writing anything.
 */
using BelveTra.Common.ValueProviders.Implementations.ParameterValues;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Repository.Data.Factory.Interfaces;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.ParameterValues;

using StorageType = Autodesk.Revit.DB.StorageType;

/// <summary>
/// Parameter value provider factory
/// </summary>
public class ParameterValueProviderFactory
    : IFactory<IValueGeterAndSetter<Element, Parameter, object>, Parameter>
{
    /// <inheritdoc />
    public IValueGeterAndSetter<Element, Parameter, object> Construct(
        Parameter p)
    {
        // The empty provider is the default and is kept when p is null or when its storage type
        // matches no case.
        IValueGeterAndSetter<Element, Parameter, object> parameterValueProvider =
            new EmptyValueProvider<Element, Parameter, object>();

        if (p != null)
        {
            switch (p.StorageType)
            {
                case StorageType.Double:
                    // Every provider here is built with its parameterless constructor, so the
                    // caller must assign ParameterProvider before using it.
                    parameterValueProvider = new DoubleByParamValueProvider();
                    break;

                case StorageType.Integer:
                    parameterValueProvider = new IntegerByParamValueProvider();
                    break;

                case StorageType.ElementId:

                    var bip = p.GetBuiltInParameterEnum();

                    // The category parameter yields a Category, the ID parameter yields the raw
                    // id, and any other element-id parameter yields the element it refers to.
                    if (bip == BuiltInParameter.ELEM_CATEGORY_PARAM)
                    {
                        parameterValueProvider =
                            new CategoryIdByParamValueProvider();
                    }
                    else if (bip == BuiltInParameter.ID_PARAM)
                    {
                        parameterValueProvider =
                            new ElementIdByParamValueProvider();
                    }
                    else
                    {
                        parameterValueProvider =
                            new ElementIdAsElementByParamValueProvider();
                    }

                    break;

                case StorageType.String:
                    parameterValueProvider =
                        new StringByParamValueProvider();
                    break;

                default:
                    break;
            }
        }

        return parameterValueProvider;
    }
}
