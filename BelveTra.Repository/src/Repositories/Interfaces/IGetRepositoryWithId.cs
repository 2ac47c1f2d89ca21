/*
 * Declares a lookup by string id that returns a Maybe; the other get interfaces build on it.
 */
#region Usings

using BelveTra.CollectionExtensions;
using BelveTra.Repository.Common;

#endregion
namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface IGetRepositoryWithId<T>
    {
        #region Methods

        Maybe<T> Get(string id);

        #endregion
    }
}
