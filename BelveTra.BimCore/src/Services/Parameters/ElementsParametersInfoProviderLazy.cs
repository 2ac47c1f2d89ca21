/*
 * Turns BIM elements into a deferred stream of parameter infos. For each distinct element it pulls
 * Revit parameters from the injected instance, type and family providers and hands each, tagged
 * with its source, to the injected info provider; calculated and optional host infos arrive
 * ready-made. Elements and families are deduplicated by integer id within one enumeration, so a
 * family shared by many elements contributes once.
 */
using BelveTra.BimCore.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Interfaces;
namespace BelveTra.BimCore.Services.Parameters;

public class ElementsParametersInfoProviderLazy : IIBimElementsParamInfosProvider
{
    private readonly IParamInfoProvider _paramInfoProvider;
    private readonly IElementParametersProvider _instanceParametersProvider;
    private readonly IElementParametersProvider _typeParametersProvider;
    private readonly IElementParametersProvider _familyParametersProvider;
    private IPredefinedParametersProvider _hostParametersProvider;

    private readonly IValueProvider<Element, IEnumerable<ParamInfo>> _instanceCalculatedParametersProvider;

    private readonly bool _addHostParameters;

    /// <summary>
    /// Разделять ли параметры экземпляра и параметры общие
    /// </summary>
    private bool _separateSharedParametersFromInstance = false;
    private HashSet<string> _seenParametersGuids = new HashSet<string>();

    public ElementsParametersInfoProviderLazy(
        IParamInfoProvider paramInfoProvider,
        IElementParametersProvider instanceParametersProvider,
        IElementParametersProvider typeParametersProvider,
        IElementParametersProvider familyParametersProvider,
        bool addHostParameters,
        bool separateSharedParametersFromInstance = false)
    {
        _paramInfoProvider = paramInfoProvider;
        _instanceParametersProvider = instanceParametersProvider;
        _typeParametersProvider = typeParametersProvider;
        _familyParametersProvider = familyParametersProvider;
        _instanceCalculatedParametersProvider = new ElementInstanceCalculatedParametersProvider();
        _hostParametersProvider = new ElementHostPredefinedParametersProvider();
        _addHostParameters = addHostParameters;
        _separateSharedParametersFromInstance = separateSharedParametersFromInstance;
    }

    /// <summary>
    /// Assumed that elements are obtained from same document
    /// </summary>
    public IEnumerable<ParamInfo> Provide(IEnumerable<IBimElement> elements)
    {
        // Null input gives an empty sequence; as an iterator, nothing here runs until enumeration,
        // and each enumeration starts with fresh seen sets.
        if (elements != null)
        {
            var seenElements = new HashSet<Element>(new ElementEqualityComparer());
            // The element comparer fits a HashSet<Family> because IEqualityComparer is
            // contravariant, so families also match by integer id.
            var seenFamilyEls = new HashSet<Family>(new ElementEqualityComparer());

            // The host block sits before the duplicate check, so it runs for every input element,
            // repeats included.
            foreach (var element in elements)
            {
                // это блок для получения параметров хоста - в списке параметров будут выделенные параметры
                if (_addHostParameters)
                    foreach (var info in _hostParametersProvider.Provide())
                        if (info != null)
                            yield return info;

                // For elements A, B, A, the second A adds nothing.
                if (!seenElements.Contains(element.E))
                {
                    seenElements.Add(element.E);

                    // Per element the order is instance parameters, calculated infos, type
                    // parameters, then family parameters.
                    foreach (Parameter param in _instanceParametersProvider.Provide(element.E))
                        yield return _paramInfoProvider.Provide(new ParamInfoProviderArgs(param, GetParameterSourceInstance(param)));
                    
                    foreach (var param in _instanceCalculatedParametersProvider.Provide(element.E))
                        if (param != null)
                            yield return param;

                    // The type is looked up in the instance's own document; if that gives null,
                    // type parameters are skipped.
                    var typeElement = element.E.Document.GetElement(element.E.GetTypeId());
                    if (typeElement != null)
                        foreach (Parameter param in _typeParametersProvider.Provide(typeElement))
                            yield return _paramInfoProvider.Provide(new ParamInfoProviderArgs(param, GetParameterSourceType(param)));

                    // Family parameters are tagged Family whatever the shared-parameter setting.
                    if (element.F != null && !seenFamilyEls.Contains(element.F))
                    {
                        seenFamilyEls.Add(element.F);

                        foreach (var parameter in _familyParametersProvider.Provide(element.F))
                        {
                            yield return _paramInfoProvider.Provide(new ParamInfoProviderArgs(parameter, ParameterSource.Family));
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// With separation on, shared instance parameters become InstanceShared; otherwise everything
    /// here is Instance.
    /// </summary>
    private ParameterSource GetParameterSourceInstance(Parameter p)
        => _separateSharedParametersFromInstance
            ? (p.IsShared ? ParameterSource.InstanceShared : ParameterSource.Instance)
            : ParameterSource.Instance;

    /// <summary>
    /// Same rule for type parameters: TypeShared only when separation is on and the parameter is
    /// shared.
    /// </summary>
    private ParameterSource GetParameterSourceType(Parameter p)
        => _separateSharedParametersFromInstance
            ? (p.IsShared ? ParameterSource.TypeShared : ParameterSource.Type)
            : ParameterSource.Type;
}

/// <summary>
/// Pairs a Revit parameter with the source it was read from, as input to the info provider; both
/// are set only in the constructor.
/// </summary>
public class ParamInfoProviderArgs
{
    public Parameter P { get; private set; }
    public ParameterSource Source { get; private set; }

    public ParamInfoProviderArgs(Parameter p, ParameterSource source)
    {
        P = p;
        Source = source;
    }
}
