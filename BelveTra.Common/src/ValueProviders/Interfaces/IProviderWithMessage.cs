namespace BelveTra.Common.ValueProviders.Interfaces
{
    /// <summary>
    /// Provider that shows a message to the user (e.g. a pick prompt) while providing.
    /// </summary>
    public interface IProviderWithMessage<out T> : IProvider<T>
    {
        string Message { get; set; }
    }
}
