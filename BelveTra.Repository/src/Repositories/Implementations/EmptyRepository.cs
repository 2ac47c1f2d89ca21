/*
 * A do-nothing repository: Save and Delete ignore their argument, Get returns a new empty list on
 * each call, and Get by id always returns None.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Repositories.Interfaces;
using System.Collections.Generic;

namespace BelveTra.Repository.Repositories.Implementations
{
    public class EmptyRepository<T> : IRepositoryWithMaybe<T>
    {
        public void Save(T item)
        {
        }

        public void Delete(T item)
        {
        }

        public List<T> Get()
        {
            return new List<T>();
        }

        public Maybe<T> Get(string id)
        {
            return Maybe<T>.None();
        }
    }
}
