using System;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.ChainedRules.Implementations
{
    /// <summary>
    /// One link of a chain of rules: items the predicate accepts get the value of this link's
    /// provider, the others are handed to the next link (default when there is none).
    /// </summary>
    public class ChainValueProvider<T, TValue> : IValueProvider<T, TValue>
    {
        public Func<T, bool> Predicate { get; set; }
        public IValueProvider<T, TValue> ValueProvider { get; set; }
        public IValueProvider<T, TValue> NextValueProvider { get; set; }

        public TValue Provide(T item)
        {
            if (Predicate(item))
                return ValueProvider.Provide(item);
            return NextValueProvider != null ? NextValueProvider.Provide(item) : default(TValue);
        }
    }
}
