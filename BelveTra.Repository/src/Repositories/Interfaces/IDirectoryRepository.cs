/*
 * Declares a store keyed by file name under a settable RepositoryFullPath. Save returns a string,
 * Load returns an item by name, Delete reports a bool, and GetAll lists every item.
 */
#region Usings

using System;
using System.Collections.Generic;
using BelveTra.Repository.Common;
using BelveTra.Repository.Repositories;

#endregion
namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface IDirectoryRepository<T>
    {
        #region Properties

        string RepositoryFullPath {get; set;}

        #endregion

        #region Methods
        string Save(string fileName, T item);

        T Load(string fileName);

        Boolean Delete(string fileName);

        List<T> GetAll();

        #endregion
    }
}
