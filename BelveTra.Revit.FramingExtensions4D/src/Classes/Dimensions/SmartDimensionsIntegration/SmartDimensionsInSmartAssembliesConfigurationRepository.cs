/*
 * Locates and seeds the folder of smart dimension configurations used in assemblies. GetRepository
 * opens the repository at GetPath, and when that folder holds no XML file it writes a point-based
 * default configuration. It then copies in every configuration from the component library folder
 * for the current unit type. LoadAvailableConfigurations turns the repository contents into
 * name-sorted display entries for selection, with a none entry placed first.
 */
using Autodesk.Revit.DB;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Common.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.SmartDimensionsIntegration
{
    public class SmartDimensionsInSmartAssembliesConfigurationRepository : SmartDimensionConfigurationRepository
    {
        public SmartDimensionsInSmartAssembliesConfigurationRepository(string path, Document doc) : base(path, doc)
        {
        }

        public static SmartDimensionConfigurationRepository GetRepository(Document doc)
        {
            var repo = GetPath();
            var repository = SmartDimensionConfigurationRepository.GetRepository(doc, repo);

            // Seeding runs only when no *.xml file exists at the path, so once any configuration
            // is saved the library is not copied again.
            if (Directory.GetFiles(repo, "*.xml").Any() == false)
            {
                var config = new OnlyPointBasedRulesMeasureConfigurationFactory().Create("Default Configuration");
                repository.Save(config);

                var componentLibraryPath = ConfigAppDomain.GetComponentLibaryPath();
                var componentLibraryUnitType = ConfigAppDomain.GetComponentLibraryUnitType();
                var libraryRepository = new SmartDimensionConfigurationRepository(Path.Combine(componentLibraryPath, componentLibraryUnitType, GLOBAL_PARAMETERS.SDIM_CONFS_FOLDER_NAME), doc);
                // A failure while reading or copying library configurations is ignored, leaving
                // the default configuration and any copied before the error.
                try
                {
                    foreach (var libraryConfig in libraryRepository.Get())
                    {
                        repository.Save(libraryConfig);
                    }
                }
                catch
                {

                }
            }
            return repository;
        }

        public static string GetPath()
        {
            var path = GLOBAL_PARAMETERS.GetRootFolderOfWorkshopAndDimensioning();
            // CONF_PREFIX is appended as an extra path level; GetPathWithoutMetricImperialPrefix
            // returns the same path without it.
            return Path.Combine(path, GLOBAL_PARAMETERS.SDIM_CONFS_FOLDER_NAME, GLOBAL_PARAMETERS.CONF_PREFIX);
        }

        public static string GetPathWithoutMetricImperialPrefix()
        {
            var path = GLOBAL_PARAMETERS.GetRootFolderOfWorkshopAndDimensioning();
            return Path.Combine(path, GLOBAL_PARAMETERS.SDIM_CONFS_FOLDER_NAME);
        }

        public static string GetSmartDimnsionsInSmartAssembliesAppSettingsPath()
        {
            var path = GLOBAL_PARAMETERS.GetRootFolderOfWorkshopAndDimensioning();
            return Path.Combine(path, GLOBAL_PARAMETERS.SDIM_CONFS_FOLDER_NAME, "Settings");
        }

        public static List<DisplayModel<ConfigurationNameAndGuid>> LoadAvailableConfigurations()
        {
            // Each entry uses the configuration ID string as its key and the name for display, and
            // carries both in a ConfigurationNameAndGuid for later lookup by GUID or by name.
            var r = GetRepository(GLOBAL_SETTINGS.DocumentStatic).Get().Select(x => new DisplayModel<ConfigurationNameAndGuid>(x.ID.ToString(), x.Name, new ConfigurationNameAndGuid()
            {
                ConfigurationName = x.Name,
                GUID = x.ID.ToString()
            })).OrderBy(x=>x.Name).ToList();
            // Inserted after sorting so the localized none entry, keyed "-1", stays first
            // regardless of configuration names.
            r.Insert(0, new DisplayModel<ConfigurationNameAndGuid>("-1", Ac.Mui.Localization.GetString("cNone"), ConfigurationNameAndGuid.GetNone(Ac.Mui.Localization.GetString("cNone"))));
            return r;
        }
    }
}
