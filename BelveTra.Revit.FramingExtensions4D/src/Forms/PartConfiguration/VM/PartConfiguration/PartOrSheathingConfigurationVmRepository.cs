/*
 * Repository shared by the part and the sheathing configuration view models, built on
 * GenericRepository. GetPath picks the storage location from T. GetRepository creates the
 * repository, persists and reloads a predefined default when nothing was read, and fills
 * runtime-only data into the loaded items: the division profile types of the current document, the
 * stored horizontal and vertical profiles matched against them, and visibility flags. The same
 * fill also runs from OnAllConfigurationsWasReadFromRepository, and failures during it are caught
 * and ignored. GetConfiguration turns a layer config's stored GUID into a name and looks the
 * configuration up by that name.
 */
using System.Collections.Generic;
using Ac.Mui;
using Autodesk.Revit.DB;
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Repository.Repositories.Implementations;



using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using Castle.Core.Internal;
using BelveTra.CollectionExtensions;
using System.Linq;
using BelveTra.Revit.WPFStyles.Forms.CommonControls.View;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;



namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.PartConfiguration
{
    /// <summary>
    /// The new() constraint is required by GetDefaultConfigThenEmpty, which creates T with a
    /// parameterless constructor.
    /// </summary>
    public class PartOrSheathingConfigurationVmRepository<T> : GenericRepository<T>
        where T : class, IXmlConfiguration, IXmlConfigurationWithPersistance<T>, new()
    {
        public PartOrSheathingConfigurationVmRepository() : base(true)
        {
        }

        /// <summary>
        /// PartConfigurationVM maps to the split parts path and SheathingConfigurationVM to the
        /// split sheathing parts path; any other T gets null.
        /// </summary>
        public override string GetPath()
        {
            if (typeof(T) == typeof(PartConfigurationVM))
            {
                return GLOBAL_PARAMETERS.GetSplitPartsConfigPath();
            }
            else if (typeof(T) == typeof(SheathingConfigurationVM))
            {
                return GLOBAL_PARAMETERS.GetSplitSheathingPartsConfigPath();
            }
            else return null;
        }

        /// <summary>
        /// If the base loaded no configurations, one default is written with an empty Persist
        /// argument and the repository reloads so that it can read that default back.
        /// </summary>
        private void CheckIfAnyAvailable()
        {
            if (!Configurations.Any())
            {
               var config =  GetDefaultConfigThenEmpty();
               config.Persist("");
               ReLoad();
            }
        }

        /// <summary>
        /// Each call returns a new T with the same fixed name and GUID, flagged as predefined.
        /// Every other member keeps T's default value.
        /// </summary>
        public static T GetDefaultConfigThenEmpty()
        {
            var item = new T()
            {
                ConfigurationName = "Default Configuration",
                GUID = "6EA1B26B-37FE-482B-B1E6-39F32D67C063",
                IsPedefinedConfig = true
            };
            return item;
        }

        /// <summary>
        /// Order matters: construct, make sure a default exists, then fill runtime data. The
        /// explicit fill here runs only when T is PartConfigurationVM.
        /// </summary>
        public static PartOrSheathingConfigurationVmRepository<T> GetRepository()
        {
            var repo = new PartOrSheathingConfigurationVmRepository<T>();
            repo.CheckIfAnyAvailable();

            if (typeof(T) == typeof(PartConfigurationVM))
                FilllConfigurationsDataAfterReadFromDisk(repo.Configurations);

            return repo;
        }

        /// <summary>
        /// Reads division profile family symbols from the current document once per call and wraps
        /// them as SerializedType. The resulting list instance is then shared by every
        /// configuration that gets filled. An exception anywhere here, for example while reading
        /// the document, ends the whole fill with no error.
        /// </summary>
        public static void FilllConfigurationsDataAfterReadFromDisk(IEnumerable<BelveTra.Repository.Common.DeserializedObjectFromFile<T>> configurations)
        {
            try
            {
                var divisionProfileTypes = PartSplitCalculationUtils.GetAvailableDivisionProfiles(GLOBAL_SETTINGS.DocumentStatic);
                var availableDivisionProfiles = divisionProfileTypes.Select(x => new SerializedType(x)).ToList();
                // The None entry, with TypeUID "-1", is appended after the document types, so it
                // is always the last item in the list.
                availableDivisionProfiles.Add(new SerializedType() { TypeName = Localization.GetString("globalListItemNone", "-- None --"), TypeUID = "-1" });

                // Each item is tried as both view model types in turn, and a successful cast calls
                // the matching overload. An item of neither type is left unchanged.
                configurations.ForEachExt(x =>
                {
                    {
                        var config = x.Item as PartConfigurationVM;
                        if (config != null)
                        {
                            FillNeededData(availableDivisionProfiles, divisionProfileTypes, config);
                        }
                    }

                    {
                        var config = x.Item as SheathingConfigurationVM;
                        if (config != null)
                        {
                            FillNeededData(availableDivisionProfiles, divisionProfileTypes, config);
                        }
                    }
                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Part layout has a single settings object. CompleateFirstSheetVisible follows
        /// OPEN_ALL_TREE, while VerticalSplitOptionsVisible is always true. FindAndSetType matches
        /// each stored profile against the document types before UpdateTypeInfo runs. An exception
        /// skips all remaining steps for this configuration.
        /// </summary>
        private static void FillNeededData(List<SerializedType> availableDivisionProfiles, List<FamilySymbol> divisionProfileTypes, PartConfigurationVM config)
        {
            try
            {
                config.SheatingLayoutSettings.CompleateFirstSheetVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;
                config.SheatingLayoutSettings.VerticalSplitOptionsVisible = true;

                config.SheatingLayoutSettings.AvailableDivisionProfiles = availableDivisionProfiles;

                config.SheatingLayoutSettings.HorizontalDivisionProfile.FindAndSetType(divisionProfileTypes);
                config.SheatingLayoutSettings.VerticalDivisionProfile.FindAndSetType(divisionProfileTypes);

                config.SheatingLayoutSettings.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs the same steps over four layers: inner and outer, each with a first and second
        /// layer. Here both visibility flags follow OPEN_ALL_TREE. The steps go in groups across
        /// all layers, so a throw in one group leaves every later group unset for every layer. For
        /// example, if the inner second layer's vertical profile throws, the outer layers keep
        /// their previous profile types and none of the four runs UpdateTypeInfo.
        /// </summary>
        public static void FillNeededData(List<SerializedType> availableDivisionProfiles, List<FamilySymbol> divisionProfileTypes, SheathingConfigurationVM config)
        {
            try
            {
                // inner
                config.SheatingLayoutSettings.InnerSheathing.FirstLayer.CompleateFirstSheetVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;
                config.SheatingLayoutSettings.InnerSheathing.FirstLayer.VerticalSplitOptionsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;

                config.SheatingLayoutSettings.InnerSheathing.SecondLayer.CompleateFirstSheetVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;
                config.SheatingLayoutSettings.InnerSheathing.SecondLayer.VerticalSplitOptionsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;

                // outer
                config.SheatingLayoutSettings.OuterSheathing.FirstLayer.CompleateFirstSheetVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;
                config.SheatingLayoutSettings.OuterSheathing.FirstLayer.VerticalSplitOptionsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;

                config.SheatingLayoutSettings.OuterSheathing.SecondLayer.CompleateFirstSheetVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;
                config.SheatingLayoutSettings.OuterSheathing.SecondLayer.VerticalSplitOptionsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;

                config.SheatingLayoutSettings.InnerSheathing.FirstLayer.AvailableDivisionProfiles = availableDivisionProfiles;
                config.SheatingLayoutSettings.InnerSheathing.SecondLayer.AvailableDivisionProfiles = availableDivisionProfiles;
                config.SheatingLayoutSettings.OuterSheathing.FirstLayer.AvailableDivisionProfiles = availableDivisionProfiles;
                config.SheatingLayoutSettings.OuterSheathing.SecondLayer.AvailableDivisionProfiles = availableDivisionProfiles;

                config.SheatingLayoutSettings.InnerSheathing.FirstLayer.HorizontalDivisionProfile.FindAndSetType(divisionProfileTypes);
                config.SheatingLayoutSettings.InnerSheathing.FirstLayer.VerticalDivisionProfile.FindAndSetType(divisionProfileTypes);

                config.SheatingLayoutSettings.InnerSheathing.SecondLayer.HorizontalDivisionProfile.FindAndSetType(divisionProfileTypes);
                config.SheatingLayoutSettings.InnerSheathing.SecondLayer.VerticalDivisionProfile.FindAndSetType(divisionProfileTypes);

                config.SheatingLayoutSettings.OuterSheathing.FirstLayer.HorizontalDivisionProfile.FindAndSetType(divisionProfileTypes);
                config.SheatingLayoutSettings.OuterSheathing.FirstLayer.VerticalDivisionProfile.FindAndSetType(divisionProfileTypes);

                config.SheatingLayoutSettings.OuterSheathing.SecondLayer.HorizontalDivisionProfile.FindAndSetType(divisionProfileTypes);
                config.SheatingLayoutSettings.OuterSheathing.SecondLayer.VerticalDivisionProfile.FindAndSetType(divisionProfileTypes);

                config.SheatingLayoutSettings.InnerSheathing.FirstLayer.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
                config.SheatingLayoutSettings.InnerSheathing.SecondLayer.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
                config.SheatingLayoutSettings.OuterSheathing.FirstLayer.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
                config.SheatingLayoutSettings.OuterSheathing.SecondLayer.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Hook the base calls with the configurations it has read. It fills them and returns the
        /// same sequence unchanged.
        /// </summary>
        protected override IEnumerable<DeserializedObjectFromFile<T>> OnAllConfigurationsWasReadFromRepository(IEnumerable<DeserializedObjectFromFile<T>> configs)
        {
            FilllConfigurationsDataAfterReadFromDisk(configs);
            return configs;
        }

        /// <summary>
        /// First turns a non-blank GUID into a configuration name. If no configuration has that
        /// GUID, First throws, the inner catch swallows it, and the stored name is kept. Example: a
        /// GUID with no match and a stored name "A" still looks up "A". A null layerConfigVm, or a
        /// failure in the name lookup, returns default(T), which is null for this class-constrained
        /// T.
        /// </summary>
        public T GetConfiguration(HostObjectLayerConfigVM layerConfigVm)
        {
            try
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(layerConfigVm.SheathingConfigurationGUID))
                        layerConfigVm.SheathingConfigurationName = Configurations.First(x => x.Item.GUID == layerConfigVm.SheathingConfigurationGUID)?.Item.ConfigurationName;
                }
                catch{}

                // Only null or empty returns null here. A name made only of whitespace is still
                // passed to the name lookup.
                if (string.IsNullOrEmpty(layerConfigVm.SheathingConfigurationName))
                    return default(T);
                else
                    return GetConfiguration(layerConfigVm.SheathingConfigurationName);
            }
            catch
            {
                return default(T);
            }
        }
    }
}
