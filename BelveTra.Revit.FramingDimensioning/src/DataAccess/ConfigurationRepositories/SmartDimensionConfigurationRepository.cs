using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories
{
    /// <summary>
    /// Measure configurations of a folder, one file each; a configuration that is read gets its
    /// built-in filters migrated and its dimension, text note and tag types refreshed from the
    /// document.
    /// </summary>
    public class SmartDimensionConfigurationRepository : ConfigurationFileRepository<MeasureConfiguration>
    {
        private readonly Document _doc;

        public SmartDimensionConfigurationRepository(string path, Document doc) : base(path)
        {
            _doc = doc;
        }

        /// <summary>
        /// True when the folder holds a configuration file.
        /// </summary>
        public static bool HasConfigurations(string path)
        {
            return path != null && Directory.Exists(path) && Directory.EnumerateFiles(path, "*.xml").Any();
        }

        /// <summary>
        /// The configurations folder in the tool's application data folder, made when asked.
        /// </summary>
        public static string GetPathToFrameDimensioningNewConfigurationsMainFolder(bool createIfNotExists)
        {
            return BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFolderInApplicationDataAndToolFolder("Configurations", createIfNotExists);
        }

        /// <summary>
        /// The configurations folder of the tool (made when missing).
        /// </summary>
        public static string GetPath() => GetPathToFrameDimensioningNewConfigurationsMainFolder(true);

        public static SmartDimensionConfigurationRepository GetRepository(Document doc) => GetRepository(doc, GetPath());

        /// <summary>
        /// The repository of the folder; an empty folder is first given the default configuration.
        /// </summary>
        public static SmartDimensionConfigurationRepository GetRepository(Document doc, string path)
        {
            var repository = new SmartDimensionConfigurationRepository(path, doc);
            if (!HasConfigurations(path))
            {
                repository.Save(new DefaultMeasureConfigurationFactory().Create("Default Configuration"));
            }
            return repository;
        }

        protected override void AfterDeserialize<T0>(T0 config)
        {
            if (config is MeasureConfiguration configuration)
            {
                DimensionBuiltinFiltersMigrator.Migrate(configuration);
                if (_doc != null)
                {
                    new MeasureConfigurationRefreshDimensionTypesHelper(_doc).Refresh(configuration, _doc);
                }
            }
        }
    }
}
