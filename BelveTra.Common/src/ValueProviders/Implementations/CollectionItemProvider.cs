using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.ValueProviders.Implementations
{
    /// <summary>
    /// Picks the first item whose value (e.g. its name or id) equals the given one; null when none does.
    /// </summary>
    public class CollectionItemProvider<T> : ICollectionItemProvider<T>
    {
        private readonly IValueProvider<T, object> _valueProvider;
        private readonly object _comparerTo;

        public CollectionItemProvider(IValueProvider<T, object> valueProvider, object comparerTo)
        {
            _valueProvider = valueProvider;
            _comparerTo = comparerTo;
        }

        public T Provide(IEnumerable<T> items) => items.FirstOrDefault(x => Equals(_valueProvider.Provide(x), _comparerTo));
    }
}
