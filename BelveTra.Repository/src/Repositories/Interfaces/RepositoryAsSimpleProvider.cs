/*
 * Holds one item in memory: Load returns the item last passed to the constructor or Save, Save
 * always reports true, and Delete reports true but keeps the item.
 */
using BelveTra.CollectionExtensions;
using System;

namespace BelveTra.Repository.Repositories.Interfaces
{
    public class RepositoryAsSimpleProvider<T> : IRepository<T>
    {
        private T _item;
        public RepositoryMode Mode { get; set; } = RepositoryMode.Full;

        public RepositoryAsSimpleProvider(T item)
        {
            _item = item;
        }

        public Boolean Save(T item)
        {
            _item = item;
            return true;
        }

        public T Load()
        {
            return _item;
        }

        public Boolean Delete()
        {
            return true;
        }
    }
}
