/*
 * Identity value provider: Provide returns its input unchanged.
 */
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.Common.Converters
{
    public class EmptyConverter<T> : IValueProvider<T, T>
    {
        public T Provide(T item)
        {
            return item;
        }
    }
}
