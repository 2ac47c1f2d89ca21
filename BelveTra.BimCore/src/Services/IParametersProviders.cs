using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.BimCore.Services.Parameters;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services;

/// <summary>
/// The parameters of an element that are offered (instance, type or family ones).
/// </summary>
public interface IElementParametersProvider : IValueProvider<Element, IEnumerable<Parameter>>
{
}

/// <summary>
/// Builds the ParamInfo of one parameter taken from the given source.
/// </summary>
public interface IParamInfoProvider : IValueProvider<ParamInfoProviderArgs, ParamInfo>
{
}

/// <summary>
/// The distinct parameters of the elements of the given categories.
/// </summary>
public interface IParamInfosByCategoriesProvider : IValueProvider<List<BuiltInCategory>, IEnumerable<ParamInfo>>
{
}

/// <summary>
/// The parameters of the given elements.
/// </summary>
public interface IIBimElementsParamInfosProvider : IValueProvider<IEnumerable<IBimElement>, IEnumerable<ParamInfo>>
{
}

/// <summary>
/// Parameters offered whatever the elements are.
/// </summary>
public interface IPredefinedParametersProvider : IProvider<IEnumerable<ParamInfo>>
{
}
