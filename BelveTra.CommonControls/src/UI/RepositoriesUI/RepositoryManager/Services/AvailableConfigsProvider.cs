using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Utilities;
using FileUtils = BelveTra.Utilities.FileUtils;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryManager.Services
{
    /// <summary>
    /// Get available configs (equipment etc) that will be shown in UI.
    /// </summary>
    public class AvailableConfigsProvider<T> : IProviderAsync<List<DeserializedObjectFromFile<T>>> where T : IConfiguration
    {
        #region Private fields
        /// <summary>
        /// Folder is read on every Provide call; nothing checks it in the constructor, so a missing
        /// folder only yields an empty list.
        /// </summary>
        private string _repositoryFolder;
        private IFactory<IRepository<T>, string> _fileRepFactory;
        /// <summary>
        /// Only top-level files matching this pattern are considered; subfolders are never
        /// searched.
        /// </summary>
        private string _fileFilter = "*.xml";
        private bool _useCanDeserializeToCheck = true;
        private Action<string> _loadLibraryConfigsCallBack;
        #endregion

        #region Constructors
        /// <summary>
        /// Create instance of AvailableConfigsProvider class.
        /// </summary>
        /// <param name="repositoryFolder">The folder where configurations are stored.</param>
        /// <param name="fileRepFactory">The factory for generation of config repository from file name.</param>
        /// <param name="useCanDeserializeToCheck">The flag set wether "can deserialize to" check should be done.</param>
        public AvailableConfigsProvider(string repositoryFolder, IFactory<IRepository<T>, string> fileRepFactory,
            bool useCanDeserializeToCheck = true)
        {
            _repositoryFolder = repositoryFolder;
            _fileRepFactory = fileRepFactory;
            _useCanDeserializeToCheck = useCanDeserializeToCheck;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// List of names of configurations that should not be shown in the UI.
        /// Only file names should be included (without directory).
        /// </summary>
        public List<string> ExcludeNames { get; set; } = new List<string>();

        /// <summary>
        /// Callback with library folder (of a definition library).
        /// Callback is called when configurations aren't found and are expected in the library folder.
        /// </summary>
        public Action<string> LoadLibraryConfigsCallBack
        {
            get { return _loadLibraryConfigsCallBack; }
            set { _loadLibraryConfigsCallBack = value; }
        }
        #endregion

        /// <summary>
        /// Get list of deserialized configurations of type T.
        /// </summary>
        public async Task<List<DeserializedObjectFromFile<T>>> Provide()
        {
            List<DeserializedObjectFromFile<T>> result = new List<DeserializedObjectFromFile<T>>();
            try
            {
                if (Directory.Exists(_repositoryFolder))
                {
                    string[] files = FileUtils.FileListProvider.GetFilesFiltered(_repositoryFolder, _fileFilter,
                        SearchOption.TopDirectoryOnly);

                    if (files != null)
                    {
                        result.AddRange(DeserializeFiles(files));
                        // The library callback runs only when the folder exists, the file listing
                        // is not null and nothing deserialized, so excluded or unreadable files
                        // count as "nothing found" and also trigger it.
                        if (CollectionUtils.IsNullOrEmptyIList(result) && (_loadLibraryConfigsCallBack != null))
                        {
                            // The callback is expected to put library configs into this same
                            // folder; the folder is listed again afterwards so copied files are
                            // picked up in the same call.
                            _loadLibraryConfigsCallBack.Invoke(_repositoryFolder);
                            files = FileUtils.FileListProvider.GetFilesFiltered(_repositoryFolder, _fileFilter,
                                SearchOption.TopDirectoryOnly);
                            result.AddRange(DeserializeFiles(files));
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        #region Private methods
        /// <summary>
        /// Deserialise all given files.
        /// </summary>
        /// <param name="files">Files to deserialize.</param>
        private List<DeserializedObjectFromFile<T>> DeserializeFiles(string[] files)
        {
            List<DeserializedObjectFromFile<T>> result = new List<DeserializedObjectFromFile<T>>();
            try
            {
                foreach (var fileName in files)
                {
                    try
                    {
                        // Comparison is exact and case-sensitive on the file name only, so
                        // "Pump.xml" does not exclude "pump.xml". A null ExcludeNames list
                        // excludes nothing.
                        if (ExcludeNames?.Any(x => Path.GetFileName(fileName) == x) == true)
                            continue;

                        // A file that fails to deserialize throws into the per-file catch and is
                        // skipped, so one bad file does not stop the rest.
                        var config = (T)AppDomainUtils.ApplicationData
                            .DeserializeXmlFromPath(typeof(T), fileName, _useCanDeserializeToCheck);

                        if (config != null)
                        {
                            var configFromFile = new DeserializedObjectFromFile<T>(config, fileName);
                            // With no factory the entry is still added, with a null FileRep.
                            configFromFile.FileRep = _fileRepFactory?.Construct(fileName);
                            result.Add(configFromFile);
                        }
                    }
                    catch { }
                }
            }
            catch { }

            return result;
        }
        #endregion
    }
}
