/*
 * Creates or updates the views of Revit assemblies in bulk under a modal progress window the user
 * can cancel. CreateUpdateDetailViews groups assemblies by type name and picks a main assembly for
 * each group. It then resolves that assembly's dimensioning settings and main configuration, first
 * from instance data and otherwise from a disk cache and a configuration repository, and runs a
 * multi-assembly views manager per group. A second pass applies the sheet template to each group's
 * main assembly. The repository and the disk dimension configs are each loaded once per updater
 * and shared by all groups.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using System.Collections.Generic;
using System;
using System.Linq;
using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly.SmartAssemblies;

public class DetailViewBatchUpdater
{
    private Document _doc;
    private XmlConfigurations.AssemblyViewConfigRepository _configRepository;
    private List<SmartAssembliesSettingsVM> _dimensionConfigsFromDisk;
    public DetailViewBatchUpdater(Document doc)
    {
        _doc = doc;
    }
    private XmlConfigurations.AssemblyViewConfigRepository ConfigRepository
    {
        get
        {
            if (_configRepository == null)
            {
                _configRepository = XmlConfigurations.AssemblyViewConfigRepository.GetRepository(_doc);
            }
            return _configRepository;
        }
    }

    private List<SmartAssembliesSettingsVM> DimensionConfigsFromDisk
    {
        get
        {
            if (_dimensionConfigsFromDisk == null)
            {
                // Loaded on first use and kept for the life of this updater, so every group
                // without instance settings gets the same list.
                _dimensionConfigsFromDisk = SmartAssembliesCache.GetAllDimensioningConfigsFull(_doc);
            }
            return _dimensionConfigsFromDisk;
        }
        set
        {
            _dimensionConfigsFromDisk = value;
        }
    }
    public Result CreateUpdateDetailViews(List<AssemblyInstance> selectedAssemblies
        , Transaction tr
        , bool allAssembliesInProjectIsSelected)
    {
        Result result = Result.Succeeded;
        try
        {
            Progress.Show(FramingLocalizationUtils.GetString("messageUpatingViews"), isModal: true);
            Progress.ShowCancelButton();
            List<MainAssemblyAndSecondariesWithMainConfig> assembliesWithViewConfig = new List<MainAssemblyAndSecondariesWithMainConfig>();
            if (allAssembliesInProjectIsSelected)
            {
                // With the whole project selected, each type's group is built from the given
                // instances alone.
                assembliesWithViewConfig = selectedAssemblies.GroupBy(x => x.AssemblyTypeName)
                        .Select(sameType => new MainAssemblyAndSecondariesWithMainConfig(FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews(sameType)
                            , sameType.ToList()))
                        .ToList();
            }
            else
            {
                foreach (var sameType in selectedAssemblies.GroupBy(x => x.AssemblyTypeName))
                {
                    // Otherwise each selected type is widened to what
                    // GetAllAssemblyInstancesOfSameType returns for the group's first instance, so
                    // instances outside the selection are included.
                    var assemblies = FramingAssemblyManagerUtils.GetAllAssemblyInstancesOfSameType(sameType.FirstOrDefault());
                    assembliesWithViewConfig.Add(new MainAssemblyAndSecondariesWithMainConfig(FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews(assemblies), assemblies.ToList()));
                }
            }
            // Groups without a main assembly are dropped, and each main assembly is removed from
            // its own secondary list, so it is neither counted nor handled twice.
            assembliesWithViewConfig.RemoveAll(x => x.MainAssemblie == null);
            assembliesWithViewConfig.ForEach(x => x.AllAssembliesOfMainType.RemoveAll(y => y.Id == x.MainAssemblie.Id));
            // One step is counted per main assembly plus one per secondary: groups with 3 and 1
            // secondaries give 2 + 4 = 6, and the status shows 4 of 6 and then 6 of 6, since each
            // whole group is counted before it runs.
            int totalCount = assembliesWithViewConfig.Count + assembliesWithViewConfig.Sum(x => x.AllAssembliesOfMainType.Count);
            int currentCount = 0;
            foreach (var info in assembliesWithViewConfig)
            {
                try
                {
                    currentCount += info.AllAssembliesOfMainType.Count + 1;
                    Progress.SetStatus(string.Format(FramingLocalizationUtils.GetString("messageUpdatingMultipleSectionViews"), currentCount, totalCount));
                    var instanceConfig = AssemblyInfo.GetInstanceConfiguration(info.MainAssemblie);
                    List<SmartAssembliesSettingsVM> dimConfigs;
                    DefaultWorkShopmanager mainConfig;
                    if (instanceConfig != null)
                    {
                        // Instance dimension settings take precedence over the disk cache, and the
                        // main configuration is resolved separately, so an instance config without
                        // a Configuration still supplies its dimension settings.
                        dimConfigs = instanceConfig.DimensionConfigurations;
                    }
                    else
                    {
                        dimConfigs = DimensionConfigsFromDisk;
                    }
                    if (instanceConfig != null && instanceConfig.Configuration != null)
                    {
                        mainConfig = instanceConfig.Configuration;
                    }
                    else
                    {
                        mainConfig = GetAssemblyConfigurationFromRepository(info.MainAssemblie);
                    }
                    // A group with no configuration from either source is skipped, and the empty
                    // catch below lets a failing group pass so the remaining groups continue.
                    if (mainConfig != null)
                    {
                        info.MainAssemblyConfig = mainConfig;
                        var manager = new SmartAssembliesMultiAssemblyPlusFreeDetailViewsManager(new UIDocument(info.MainAssemblie.Document)
                            , info
                            , mainConfig
                            , SmartAssembliesAssemblyManager.GenerateCreateDimensionsCallBack?.Invoke(dimConfigs, tr, info.MainAssemblie.Document));
                        manager.Update();
                    }
                    // Cancelling is checked after each group, so the group in progress finishes
                    // first; returning here still runs the finally that hides the progress window.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return Result.Cancelled;
                    }
                }
                catch { }


            }
            // The sheet template pass starts only after every group has gone through the first
            // loop, and it uses the MainAssemblyConfig stored there.
            foreach (var info in assembliesWithViewConfig)
            {
                UpdateAssembly.ApplySheetTemplate(info.MainAssemblie, CollectorUtils.GetAllAssemblyViews(info.MainAssemblie), info.MainAssemblyConfig, true, false);
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return Result.Cancelled;
                }
            }
        }
        catch
        {
        }
        finally
        {
            Progress.Hide(true);
        }
        // The result stays Succeeded unless a cancel returns early; exceptions outside a single
        // group are caught and also end in Succeeded.
        return result;
    }
    public DefaultWorkShopmanager GetAssemblyConfigurationFromRepository(AssemblyInstance assembly)
    {
        try
        {
            var assemblyInfo = AssemblyInfo.Get(assembly);
            // Null is returned when the assembly has no configuration name or any step throws, and
            // the caller then skips that group.
            if (!string.IsNullOrWhiteSpace(assemblyInfo.ConfigurationName))
            {
                return ConfigRepository.GetConfiguration(assemblyInfo.ConfigurationName);
            }
        }
        catch
        {
        }
        return null;
    }
}
