/*
 * Turns parameter infos paired with sort orders into sorting key providers, one per pair. Each
 * provider reads the parameter's value provider and uses a formatter chosen for that parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;

namespace BelveTra.BimCore.Services.SortingByGrouping;

public class SortingKeysProviderByParamInfos
{
    private IValueProvider<ParamInfo, IValueProvider<object, object>> _keyValueFormatterProvider;

    public SortingKeysProviderByParamInfos(IValueProvider<ParamInfo, IValueProvider<object, object>> keyValueFormatterProvider)
    {
        _keyValueFormatterProvider = keyValueFormatterProvider;
    }
    public IEnumerable<ISortingKeyProvider<IBimElement>> Provide(IEnumerable<Tuple<ParamInfo, System.Data.SqlClient.SortOrder>> parameters)
    {
        // Null or empty input yields one empty key provider instead of none, so a SorterByGrouping
        // built from the result gets at least one provider and its constructor does not fail on an
        // empty list.
        if (parameters?.Any() == true)
        {
            // The input is enumerated twice, once by Any and once here.
            foreach (var paramInfo in parameters)
            {
                yield return new ParamInfoSortingKeyProvider(
                    paramInfo.Item1.NameSource,
                    paramInfo.Item1.Guid, 
                    paramInfo.Item1.ParameterProvider,
                    paramInfo.Item2)
                {
                    KeyValueFormatter = _keyValueFormatterProvider.Provide(paramInfo.Item1)
                };
            }
        }
        else
        {
            yield return new EmptyGenericSortingKeyProvider<IBimElement>();
        }
    }
}
