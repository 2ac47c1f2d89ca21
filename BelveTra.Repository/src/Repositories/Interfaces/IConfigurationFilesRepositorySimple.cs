/*
 * Declares a read-only subset with the same Configurations and GetDefaultConfig signatures as
 * IConfigurationFilesRepository, without inheriting from it.
 */
#region Usings

using System.Collections.Generic;
using BelveTra.Repository.Repositories;
using BelveTra.Repository.Common;

#endregion
namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface IConfigurationFilesRepositorySimple<T>
    {
        #region Properties

        IEnumerable<DeserializedObjectFromFile<T>> Configurations { get; }

        #endregion

        #region Methods

        DeserializedObjectFromFile<T> GetDefaultConfig();

        #endregion
    }
}
