/*
 * Declares a store for one value: Get yields a Maybe, and Save takes a value.
 */
#region Usings

using BelveTra.CollectionExtensions;

#endregion
namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface ISingularRepositoryWithMaybe<T>
    {
        #region Methods

        Maybe<T> Get();

        void Save(T item);

        #endregion

    }
}
