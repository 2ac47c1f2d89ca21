/*
 * Repository of the details configurations saved in the frame-details configuration folder.
 * GetRepository loads it, and when nothing is found even after a reload, it seeds the folder by
 * saving every component-library configuration through Persist and loads again. After each load,
 * the read hook pads the additional details of each configuration to six entries. The last used
 * configuration name is kept through a separate provider in the same folder.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public class FrameDetailsConfigurationRepository : GenericRepository<FrameDetailsConfiguration>, IGetRepositoryWithMaybe<string>
    {
        protected FrameDetailsConfigurationRepository() : base(true)
        {
        }

        /// <summary>
        /// The constructor is protected, so this factory is the way to get a loaded and, if needed,
        /// seeded repository.
        /// </summary>
        public static FrameDetailsConfigurationRepository GetRepository()
        {
            var repo = new FrameDetailsConfigurationRepository();
            repo.Init();
            repo.CheckIfAnyAvailable();
            return repo;
        }

        protected void CheckIfAnyAvailable()
        {
            if (!Configurations.Any())
            {
                this.ReLoad();
                if (!this.Configurations.Any())
                {
                    var repoLib = new FrameDetailsConfigurationRepositoryFromLibrary();
                    repoLib.Init();

                    foreach (var config in repoLib.Configurations)
                    {
                        // Persist writes into the same folder this repository reads from, under
                        // each configuration's own name, so the following ReLoad finds the copies.
                        config.Item.Persist("");
                    }

                    this.ReLoad();
                }
            }
        }

        protected override IEnumerable<DeserializedObjectFromFile<FrameDetailsConfiguration>> OnAllConfigurationsWasReadFromRepository(
            IEnumerable<DeserializedObjectFromFile<FrameDetailsConfiguration>> configs)
        {
            try
            {
                // Entries whose item is null are skipped; any exception is swallowed and the
                // configurations are returned as read.
                configs?.ForEachExt(x => { x.Item?.AdditionalDetails?.InitAdditionalTabs(x.Item?.DetailsOnStud); });
            }
            catch
            {
            }

            return configs;
        }

        public static FrameDetailsConfiguration GetDefaultConfigWhenEmpty()
        {
            var cfg = new FrameDetailsConfiguration();
            cfg.ConfigurationName = "Default Configuration";
            // A fixed GUID gives the fallback configuration the same identity on every call.
            cfg.GUID = "CD334AC6-6967-43B7-B28C-C316ED0851D4";
            cfg.IsPedefinedConfig = true;
            return cfg;
        }

        public override string GetPath()
        {
            return GetFrameDetailsConfigPath();
        }

        /// <summary>
        /// Returns the names of loaded configurations, skipping entries without an item, and an
        /// empty list when nothing is loaded.
        /// </summary>
        public List<string> Get()
        {
            List<string> result = new List<string>();
            if (Configurations != null)
            {
                foreach (var cfg in Configurations)
                {
                    if (cfg.Item != null)
                    {
                        result.Add(cfg.Item.ConfigurationName);
                    }
                }
            }

            return result;
        }

        public Maybe<string> Get(string id)
        {
            return null;
        }

        public static string GetLastUsedConfigurationName()
        {
            var inst = new DefaultConfigurationNameProvider(GetFrameDetailsConfigPath());
            var defaultConfig = inst.GetDefaultConfig();
            return defaultConfig.ConfigurationName;
        }

        public static void SetLastUsedConfigurationName(string configurationName)
        {
            DefaultConfigurationNameProvider inst = new DefaultConfigurationNameProvider(GetFrameDetailsConfigPath());
            inst.ConfigurationName = configurationName;
            inst.Persist();
        }

        static string GetFrameDetailsConfigPath()
        {
            return GLOBAL_PARAMETERS.GetFrameDetailsConfigPath();
        }
    }
}
