/*
 * Turns a list of parameter descriptions into grouping key providers, each with a value formatter
 * chosen by the injected formatter provider. The method is an iterator, so the null-or-empty check
 * and the loop run only when the caller enumerates the result. A null or empty input still yields
 * one EmptyGenericKeyProvider, so callers always get at least one key.
 */
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.BimCore.Services.GroupingKeys
{
  public class GroupingKeyProvidersByParamInfoProvider<T> : IValueProvider<IEnumerable<ParamInfo>, IEnumerable<IKeyProvider<T>>> where T : IBimElement
  {
    private IValueProvider<ParamInfo, IValueProvider<object, object>> _keyValueFormatterProvider;

    public GroupingKeyProvidersByParamInfoProvider(IValueProvider<ParamInfo, IValueProvider<object, object>> keyValueFormatterProvider)
    {
      _keyValueFormatterProvider = keyValueFormatterProvider;
    }

    public IEnumerable<IKeyProvider<T>> Provide(IEnumerable<ParamInfo> parameters)
    {
      // Any() and the foreach each enumerate the input, so a deferred source is walked twice; null
      // and empty are handled the same way.
      if (parameters?.Any() == true)
      {
        foreach (ParamInfo param in parameters)
        {
          // The formatter is asked for once per parameter, so each key provider gets its own
          // formatter instance from the injected provider.
          yield return new ParamInfoKeyProvider<T>(param.NameSource, param.Guid, param.ParameterProvider)
          {
            KeyValueFormatter = _keyValueFormatterProvider.Provide(param)
          };
        }
      }
      else
      {
        yield return new EmptyGenericKeyProvider<T>();
      }
    }
  }
}
