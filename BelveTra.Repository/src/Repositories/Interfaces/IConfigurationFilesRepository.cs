/*
 * Declares a store of configurations, each held as a DeserializedObjectFromFile<T> that pairs an
 * item with its file path. It has save, delete, rename and copy-under-a-new-name operations, a get
 * and set for the default entry, and ReLoad to refresh Configurations.
 */
#region Usings

using System.Collections.Generic;
using BelveTra.Repository.Repositories;
using BelveTra.Repository.Common;

#endregion
namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface IConfigurationFilesRepository<T>
    {
        #region Properties

        IEnumerable<DeserializedObjectFromFile<T>> Configurations { get; }

        #endregion

        #region Methods

        void Save(DeserializedObjectFromFile<T> item);

        void Delete(DeserializedObjectFromFile<T> item);

        void Rename(DeserializedObjectFromFile<T> item, string newName);

        DeserializedObjectFromFile<T> New(DeserializedObjectFromFile<T> itemFrom, string configurationName);

        DeserializedObjectFromFile<T> GetDefaultConfig();
        void SetDefaultConfig(DeserializedObjectFromFile<T> item);
        void ReLoad();

        #endregion
    }
}
