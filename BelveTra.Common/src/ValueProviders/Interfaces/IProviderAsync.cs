using System.Threading.Tasks;

namespace BelveTra.Common.ValueProviders.Interfaces
{
    /// <summary>
    /// Provides a value without input, asynchronously.
    /// </summary>
    public interface IProviderAsync<T>
    {
        Task<T> Provide();
    }
}
