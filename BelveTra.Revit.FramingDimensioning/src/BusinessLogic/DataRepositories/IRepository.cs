/*
 * Extends a read repository of T with deleting by an untyped id and saving an item.
 */
using BelveTra.Repository.Repositories.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories
{
    public interface IRepository<T> : IGetRepositoryWithMaybe<T>
    {
        void Delete(object id);
        void Save(T item);
    }
}
