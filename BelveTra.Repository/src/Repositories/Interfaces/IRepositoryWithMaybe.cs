/*
 * Extends the list and id lookups with Save and Delete, which take whole items.
 */
using BelveTra.CollectionExtensions;

namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface IRepositoryWithMaybe<T> :  IGetRepositoryWithMaybe<T>, IGetRepositoryWithId<T>
    {
        void Delete(T item);
        void Save(T item);
    }
}
