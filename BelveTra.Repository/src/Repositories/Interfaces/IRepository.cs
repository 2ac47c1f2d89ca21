/*
 * Declares a store for one item with argument-free Save, Load and Delete, so each implementation's
 * location comes from construction, as with XmlRepositoryFullReaderFactory's filePath. Mode holds
 * a RepositoryMode.
 */
#region Usings

using System;
using BelveTra.Repository.Repositories;
using BelveTra.Repository.Common;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Repository.Data.Xml.Interfaces;

#endregion
namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface IRepository<T>
    {
        #region Properties

        RepositoryMode Mode { get; set; }
        #endregion

        #region Methods
        
        Boolean Save(T item);

        T Load();

        Boolean Delete();

        #endregion
    }
}
