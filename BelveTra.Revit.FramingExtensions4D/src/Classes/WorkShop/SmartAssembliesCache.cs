/*
 * Supplies the list of smart-assembly dimensioning settings, cached under a per-document key or
 * under one shared key when no document is given. Each list starts from the stored repository.
 * When the repository holds no configurations, defaults are read from XML files in the component
 * library's Metric folder and persisted, or a placeholder entry is persisted if none load. With a
 * document, dimension types are filled in for that document. RefreshDimensioningConfigsCache
 * rebuilds a list and overwrites the same key that the getter reads.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Cache.GlobalCache;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Utilities.AppDomainUtils;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public static class SmartAssembliesCache
    {
        public static List<SmartAssembliesSettingsVM> GetAllDimensioningConfigsFull(Autodesk.Revit.DB.Document doc = null)
        {
            if (doc != null)
            {
                // The cached list is keyed by name and document, so each document gets its own list.
                return CacheManager.Get("SmartAssembliesDimensionConfigurations-" + doc.GetHashCode(),
                () =>
                {
                    return GetAllDimensioningConfigsFullInner(doc);
                });
            }
            else
            {
                // With no document, the list is built without InitDimensionTypes and shared by
                // every caller that omits doc, such as AssemblyViewInstanceConfigFactory.
                return CacheManager.Get("SmartAssembliesDimensionConfigurations-NoDimensionTypesFilled",
                () =>
                {
                    return GetAllDimensioningConfigsFullInner(doc);
                });
            }
        }

        /// <summary>
        /// Builds a fresh list even when one is cached. Pass the same doc, or none, that readers
        /// use, because each choice writes a separate key.
        /// </summary>
        public static void RefreshDimensioningConfigsCache(Autodesk.Revit.DB.Document doc = null)
        {
            if (doc != null)
            {
                CacheManager.Set("SmartAssembliesDimensionConfigurations-" + doc.GetHashCode(),
                GetAllDimensioningConfigsFullInner(doc));
            }
            else
            {
                CacheManager.Set("SmartAssembliesDimensionConfigurations-NoDimensionTypesFilled",
                GetAllDimensioningConfigsFullInner(doc));
            }
          
        }

        private static List<SmartAssembliesSettingsVM> GetAllDimensioningConfigsFullInner(Autodesk.Revit.DB.Document doc = null)
        {
            AssemblyWorkshopConfigRepository repo = AssemblyWorkshopConfigRepository.GetRepository();

            List<SmartAssembliesSettingsVM> configs = repo.GetConfigBaseInfo();

            // Defaults are added only when the repository has no configurations at all, and
            // CreateDefaultConfigurations also persists them.
            if (!repo.Configurations.Any())
            {
                configs.AddRange(CreateDefaultConfigurations());
            }

            if (doc != null)
            {
                ConfigManagerWorkShop.InitDimensionTypes(configs, doc);
            }

            return configs;
        }

        public static List<SmartAssembliesSettingsVM> CreateDefaultConfigurations()
        {
            var configs = GetDefaultConfigurationFromLibrary();

            if (configs.Any())
            {
                // Library configurations are persisted with an empty argument, while the
                // placeholder below gets "SelectConfiguration".
                configs.ForEachExt(c => c.Persist(""));
            }
            else
            {
                // This placeholder keeps the returned list from being empty when no library file
                // loads.
                var selectConfig = new SmartAssembliesSettingsVM { ConfigurationName = "-- Select Configuration --" };
                selectConfig.Persist("SelectConfiguration");
                configs.Add(selectConfig);
            }

            return configs;
        }

        private static List<SmartAssembliesSettingsVM> GetDefaultConfigurationFromLibrary()
        {
            string filePath = Path.Combine(Path.Combine(ConfigAppDomain.GetComponentLibaryPath(), "Metric"),
            "Example Dimensioning.xml");

            var parsedModel = ApplicationData.DeserializeXml(typeof(SmartAssembliesSettingsVM), filePath) as SmartAssembliesSettingsVM;

            string filePath2 = Path.Combine(Path.Combine(ConfigAppDomain.GetComponentLibaryPath(), "Metric"),
            "Example with Sdim.xml");

            var parsedModel2 = ApplicationData.DeserializeXml(typeof(SmartAssembliesSettingsVM), filePath2) as SmartAssembliesSettingsVM;

            List<SmartAssembliesSettingsVM> parsedModels = new List<SmartAssembliesSettingsVM>();

            // "Example with Sdim.xml" is added first, so it comes before "Example
            // Dimensioning.xml" when both load.
            if (parsedModel2 != null)
            {
                parsedModels.Add(parsedModel2);
            }

            if (parsedModel != null)
            {
                parsedModels.Add(parsedModel);
            }


            // Numbered files are tried only when neither fixed file loaded.
            if (parsedModel2 == null && parsedModel == null)
            {
                int newConfigIndexer = 1;
                // Probes 1Example Dimensioning.xml, 2Example Dimensioning.xml and so on. For
                // example, with files 1 and 2 present, index 3 is missing, defConfig stays null
                // and the loop ends with two entries. A file that exists but does not deserialize
                // to SmartAssembliesSettingsVM also stops the loop.
                while (true)
                {
                    SmartAssembliesSettingsVM defConfig = null;

                    string filePath3 = Path.Combine(Path.Combine(ConfigAppDomain.GetComponentLibaryPath(), "Metric"),
                    string.Format("{0}Example Dimensioning.xml", newConfigIndexer));

                    newConfigIndexer++;

                    if (File.Exists(filePath3))
                    {
                        defConfig = ApplicationData.DeserializeXml(typeof(SmartAssembliesSettingsVM), filePath3) as SmartAssembliesSettingsVM;

                        if (defConfig != null)
                        {
                            parsedModels.Add(defConfig);
                        }
                    }

                    if (defConfig == null)
                    {
                        break;
                    }
                }
            }
          
            return parsedModels;
        }
    }
}
