namespace BelveTra.Common.ValueProviders.Interfaces
{
    /// <summary>
    /// Provides a value without input.
    /// </summary>
    public interface IProvider<out T>
    {
        T Provide();
    }
}
