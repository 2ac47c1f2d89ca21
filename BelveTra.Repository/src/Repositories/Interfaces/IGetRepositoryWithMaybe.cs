/*
 * Adds a parameterless Get that lists every item to the Maybe-returning lookup by string id.
 */
#region Usings

using System.Collections.Generic;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Common;
using BelveTra.Repository.Data.Factory;

#endregion
namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface IGetRepositoryWithMaybe<T> : IGetRepositoryWithId<T>
    {
        #region Methods
        List<T> Get();
        #endregion
    }
}
