/*
 * Keeps one part or sheathing configuration, taken from a PartOrSheathingConfiguration, in a
 * repository that starts with just that entry. The constructor chooses the configuration and its
 * config folder path from T. It then records the configuration's name as the default, seeds the
 * list with it and fills its derived data. Saving uses an "Instance" suffix on the GUID: the first
 * save marks the item, and a later save of the marked item copies it back over the entry holding
 * the original GUID and persists it.
 */
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.PartConfiguration
{
    public class ModifySingePartOrSheathingConfigurationVmRepository<T> : GenericRepository<T>
        where T : class, IXmlConfiguration, IXmlConfigurationWithPersistance<T>, new()
    {
        /// <summary>
        /// Folder path chosen in the constructor from T. GetPath returns it unchanged.
        /// </summary>
        private readonly string _pathToConfigs;

        public ModifySingePartOrSheathingConfigurationVmRepository(PartOrSheathingConfiguration psc)
            : base(false)
        {
            T item = default(T);

            // The assignments go through dynamic so the conversion to T happens at run time,
            // because T cannot take a concrete view-model type at compile time.
            if (typeof(T) == typeof(SheathingConfigurationVM))
            {
                item = (dynamic)psc.SheathingConfiguration;
                _pathToConfigs = GLOBAL_PARAMETERS.GetSplitSheathingPartsConfigPath();
            }

            if (typeof(T) == typeof(PartConfigurationVM))
            {
                item = (dynamic)psc.PanelingConfiguration;
                _pathToConfigs = GLOBAL_PARAMETERS.GetSplitPartsConfigPath();
            }

            DefaultConfigInfo = new DefaultConfigurationNameProvider(_pathToConfigs) { ConfigurationName = item.ConfigurationName };

            // The repository begins with exactly this one entry, stored with an empty path string.
            _configurations = new List<DeserializedObjectFromFile<T>>() { new DeserializedObjectFromFile<T>(item, string.Empty) };
            OnDeserializedFillNeededData(item);
        }

        public override bool InsertToConfigurationsPartOrSheathing(T newConfig)
        {
            // Builds a new list and swaps it in, so a caller still holding the previous list keeps
            // seeing the old contents. Always returns true.
            var config = new List<DeserializedObjectFromFile<T>>(_configurations);
            config.Add(new DeserializedObjectFromFile<T>(newConfig, string.Empty));
            _configurations = config;
            return true;
        }

        public override bool SaveConfigurationWithInstanceLogic(T config, bool plsOnlyInstances = false)
        {
            bool saved = false;

            // Example: the GUID "A1Instance" gives "A1". Replace removes every occurrence of
            // "Instance", not only the suffix.
            if (config.GUID.EndsWith("Instance"))
            {
                var guidOriginal = config.GUID.Replace("Instance", "");

                var configorigin = Configurations.FirstOrDefault(x => x.Item.GUID == guidOriginal);

                if (configorigin != null)
                {
                    // Replaces the stored entry with a clone that keeps the original's name and
                    // GUID, then persists it. If no entry has the stripped GUID, the method falls
                    // through and returns false.
                    var copy = config.CloneXML();
                    copy.ConfigurationName = configorigin.Item.ConfigurationName;
                    copy.GUID = configorigin.Item.GUID;
                    configorigin.Item = copy;
                    configorigin.Item.Persist();
                    return true;
                }
            }
            else if (!plsOnlyInstances)
            {
                // The first save of an unmarked item only appends the suffix and records its name
                // as the default. Nothing is persisted here.
                config.GUID += "Instance";
                DefaultConfigInfo.ConfigurationName = config.ConfigurationName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Part configurations go through the shared read-from-disk fill as a one-item list, and
        /// sheathing configurations get division-profile options. Any exception is discarded, so
        /// the caller is not told of a failure.
        /// </summary>
        public static void OnDeserializedFillNeededData(T item)
        {
            try
            {
                var pc = item as PartConfigurationVM;

                if (pc != null)
                {
                    var items = new List<DeserializedObjectFromFile<T>>();
                    items.Add(new DeserializedObjectFromFile<T>((dynamic)pc, string.Empty));
                    PartOrSheathingConfigurationVmRepository<T>.FilllConfigurationsDataAfterReadFromDisk(items);
                }

                var vm = item as SheathingConfigurationVM;

                if (vm != null)
                {
                    var availableDivisionProfiles = PartSplitCalculationUtils.GetAvailableDivisionProfiles(GLOBAL_SETTINGS.DocumentStatic);
                    var options = availableDivisionProfiles.Select(x => new SerializedType(x)).ToList();
                    // The "-- None --" option with UID "-1" is added after the profiles, so it is
                    // always the last option.
                    options.Add(new SerializedType()
                    {
                        TypeName = "-- None --",
                        TypeUID = "-1"
                    });

                    PartOrSheathingConfigurationVmRepository<T>.FillNeededData(options, availableDivisionProfiles, vm);
                }
            }
            catch { }
        }

        public override string GetPath()
        {
            return _pathToConfigs;
        }
    }
}
