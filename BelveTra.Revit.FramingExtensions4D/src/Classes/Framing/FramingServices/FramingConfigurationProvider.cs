/*
 * Turns the layers of a framing host into FrameLayerData entries. Each entry pairs a host layer
 * with a framing configuration and a PreFrameValidationError that says whether, or why not, the
 * layer can be framed. Preprocess picks the layers to frame and asks GetFrameLayerData for each
 * one. That method resolves the configuration from the host's Framing Configuration parameter,
 * from the layer's fixed link, or by asking the user through PromptToPick. A successful pick is
 * cached per layer type for the life of the provider, and PromptToSelect offers the same dialog on
 * demand and builds a Valid entry from the choice.
 */
using BelveTra.Common.Model;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Configuration.ConfigurationFilters;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Host;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FramingCommonQualifiction;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    public class FramingConfigurationProvider
    {
        private readonly Document _doc;
        private readonly WallPlusConfigRepository _configRepository;
        private readonly BeamTypesCahce _globalDetails;
        /// <summary>
        /// Holds the configuration chosen in the dialog for each layer type. It is filled only on a
        /// non-null pick and never cleared, so later layers of the same type reuse it without
        /// asking.
        /// </summary>
        private Dictionary<FrameLayerType, FrameConfigurationInfo> _cache = new Dictionary<FrameLayerType, FrameConfigurationInfo>();

        public FramingConfigurationProvider(Document doc, WallPlusConfigRepository configRepository,BeamTypesCahce globalDetails)
        {
            _doc = doc;
            _configRepository = configRepository;
            _globalDetails = globalDetails;
        }
        
        /// <summary>
        /// Returns one entry per layer that yields data. Layers for which GetFrameLayerData returns
        /// null are dropped; this happens when a layer is hidden by the filter, the dialog is
        /// cancelled, or there is nothing to report.
        /// </summary>
        public List<FrameLayerData> Preprocess(FramingHost frameHost,WallPlusConfigRepository configRepository, params FrameLayerType[] frameLayerTypes)
        {
            var res = new List<FrameLayerData>();

            var hostObjectType = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);
            // When no stored layer info exists for the type, a fresh
            // HostObjectAttrbutesAndLayerInfo built from the type is used, so the lookups below
            // still run.
            var hostObjectTypeInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(hostObjectType, null) ?? new HostObjectAttrbutesAndLayerInfo(hostObjectType);
            
            var layers = GetLayersToFrame(frameHost, frameLayerTypes, hostObjectTypeInfo);

            if (layers.Any())
            {
                foreach (var layerConfig in layers)
                {
                    var frameLayerData = GetFrameLayerData(layerConfig, frameHost, hostObjectType, frameLayerTypes);
                    
                    if (frameLayerData != null)
                    {
                        res.Add(frameLayerData);
                    }

                }
            }
            else
            {
                // An empty layer list still gives the caller one entry, which carries
                // NoLayerTypeInWallType and no layer or configuration.
                res.Add(new FrameLayerData(frameHost, null, null, PreFrameValidationError.NoLayerTypeInWallType, null,
                    frameLayerTypes, ""));
            }

            return res;
        }

        /// <summary>
        /// For a host-object host, collects the layer configs of every requested type except
        /// Paneling, which is never gathered here. For any other direct host, such as a part, only
        /// the part's single layer is looked up, and nothing is added when the part has no layer
        /// info.
        /// </summary>
        private List<HostObjectLayerConfigVM> GetLayersToFrame(FramingHost selectedWall, 
            FrameLayerType[] frameLayerTypes,
            HostObjectAttrbutesAndLayerInfo selectedWallConfig)
        {
            var result = new List<HostObjectLayerConfigVM>();
            if (selectedWall.DirectFrameHost is HostObject)
            {
                foreach (var frameLayerType in frameLayerTypes)
                {
                    if (frameLayerType != FrameLayerType.Paneling)
                    {
                        result.AddRange(selectedWallConfig.FindInConfig(frameLayerType));
                    }
                }
            }
            else
            {
                var layerInfo = FramingPartUtils.GetPartLayer(selectedWall);

                if (layerInfo != null)
                {
                    result.Add(selectedWallConfig.FindInConfig(_doc, layerInfo));
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves the configuration for one layer and reports the outcome. Returns null when the
        /// layer is filtered out, the dialog is cancelled, a configuration is found but the layer
        /// is missing from the type, or a sheathing or paneling layer is set to -- None --.
        /// </summary>
        public FrameLayerData GetFrameLayerData(HostObjectLayerConfigVM layerConfig, FramingHost frameHost,
            HostObjAttributes hostObjectType,FrameLayerType[] frameLayerTypes)
        {
            var notFound = false;
            var uiConfigName = layerConfig.ConfigurationName;
            // The parameter is read from the instance or its type, and its value is treated as a
            // configuration GUID.
            var configGuid = ParameterUtilsAc.GetParameterValueInstaceOrTypeAsStringNotNullable(frameHost.DirectFrameHost, "Framing Configuration");
            // Under a fixed link, the parameter counts only for Frame layers of host objects and
            // for part layers of any type. A GUID equal to the layer's UI configuration name is
            // cleared so the layer-config path below is used, and an unknown GUID sets notFound.
            if (!string.IsNullOrWhiteSpace(configGuid)
                && layerConfig.ConfigurationLinkWithLayer == FramingConfigurationLinkWithLayer.Fixed)
            {
                if(frameHost.DirectFrameHost is HostObject && layerConfig.FramingLayerType != FrameLayerType.Frame)
                {
                    configGuid = "";
                }
                else
                {
                    var framingConfig = _configRepository.GetConfiguration(configGuid);
                    if (framingConfig != null)
                    {
                        if (configGuid == uiConfigName)
                        {
                            configGuid = "";
                        }
                    }
                    else
                    {
                        notFound = true;
                    }
                }
            }

            // True for any layer that is not sheathing or paneling, and for sheathing or paneling
            // only when its configuration name is not -- None --. Because && binds tighter than
            // ||, a sheathing layer set to -- None -- gives false and produces no error entry.
            var noSheathingPanelingNone = !(layerConfig.FramingLayerType.IsSheathing()
                                         || layerConfig.FramingLayerType.IsPaneling())
                                         || (layerConfig.FramingLayerType.IsSheathing()
                                             || layerConfig.FramingLayerType.IsPaneling())
                                             && layerConfig.ConfigurationName != "-- None --";
            if (!string.IsNullOrWhiteSpace(uiConfigName) && !notFound)
            {
                // The layer counts as enabled when CreateWall is set on a host-object host, or
                // FramePart on a part host.
                if ((layerConfig.CreateWall && frameHost.DirectFrameHost is HostObject) || (layerConfig.FramePart && frameHost.DirectFrameHost is Part))
                {
                    // Layer types hidden by the configuration filter are skipped silently.
                    if (!FrameConfigurationsFilterVm.Get().Model.IsVisible(layerConfig.FramingLayerType))
                    {
                        return null;
                    }

                    var configError = PreFrameValidationError.Valid;
                    FrameConfigurationInfo fConfig;
                    // A GUID still set at this point comes from the parameter and is looked up
                    // directly. This also happens when the link is not fixed, because the clearing
                    // above runs only for fixed links.
                    if (!string.IsNullOrWhiteSpace(configGuid))
                    {
                        fConfig = _configRepository.GetConfiguration(configGuid);
                        if (fConfig == null)
                        {
                            configError = PreFrameValidationError.ConfigurationNameFromParameterIsInvalid;
                        }
                    }
                    else if (layerConfig.ConfigurationLinkWithLayer == FramingConfigurationLinkWithLayer.Fixed)
                    {
                        fConfig = _configRepository.GetConfiguration(layerConfig);
                        if (fConfig == null)
                        {
                            configError = PreFrameValidationError.LayerHasNoConfigurationAssigned;
                            // A missing configuration is reported as no longer existing when the
                            // layer still carries a GUID other than -1. A blank or -1 GUID means
                            // none was ever assigned.
                            if (!string.IsNullOrWhiteSpace(layerConfig.ConfigurationGUID) &&
                                layerConfig.ConfigurationGUID != "-1")
                            {
                                configError = PreFrameValidationError.ConfigurationNoLongerExists;
                            }
                        }
                    }
                    else
                    {
                        // Neither a parameter nor a fixed link applies, so the user chooses.
                        // Cancelling drops this layer from the results.
                        fConfig = PromptToPick(layerConfig);

                        if (fConfig == null)
                        {
                            return null;
                        }
                    }

                    var layerInfo = layerConfig.FindInType(hostObjectType);
                    if (fConfig != null)
                    {
                        if (layerInfo != null)
                        {
                            // Validates the configuration's types against the document and the
                            // caches before the entry is built. The return value is not used here.
                            fConfig.IsAllTypesValid(_doc, GLOBAL_SETTINGS.GlobalBeamsCache, _globalDetails);
                            return new FrameLayerData(frameHost, layerInfo, fConfig, configError, layerConfig, frameLayerTypes, configGuid);
                        }
                    }
                    else
                    {
                        // Even without a configuration, an error entry is returned. A missing
                        // material on the temporary layer replaces the configuration error.
                        if(noSheathingPanelingNone)
                        {
                            if (layerConfig.TmpLayerInfo?.Layer?.MaterialId == ElementId.InvalidElementId)
                            {
                                configError = PreFrameValidationError.LayerHasNoMaterialAssigned;
                            }
                            return new FrameLayerData(frameHost, layerInfo, fConfig, configError, layerConfig, frameLayerTypes, "");
                        }
                    }
                }
                else
                {
                    // Disabled layers are reported as LayerFramingIsDisabled, but only for the
                    // host kind they belong to.
                    if (!layerConfig.CreateWall && frameHost.DirectFrameHost is HostObject && noSheathingPanelingNone)
                    {
                        return new FrameLayerData(frameHost, null, null, PreFrameValidationError.LayerFramingIsDisabled, layerConfig, frameLayerTypes, "");
                    }
                    if (!layerConfig.FramePart && frameHost.DirectFrameHost is Part && noSheathingPanelingNone)
                    {
                        return new FrameLayerData(frameHost, null, null, PreFrameValidationError.LayerFramingIsDisabled, layerConfig, frameLayerTypes, "");
                    }
                }
            }
            else if (noSheathingPanelingNone)
            {
                // Reached when the UI configuration name is blank or the parameter GUID was
                // unknown. A missing material is reported first, then the invalid parameter
                // together with its GUID, then the lack of any configuration.
                if (layerConfig?.TmpLayerInfo?.Layer?.MaterialId == ElementId.InvalidElementId)
                {
                    return new FrameLayerData(frameHost, null, null, PreFrameValidationError.LayerHasNoMaterialAssigned, layerConfig, frameLayerTypes, "");
                }

                if (notFound)
                {
                    return new FrameLayerData(frameHost, null, null, PreFrameValidationError.ConfigurationNameFromParameterIsInvalid, layerConfig, frameLayerTypes, configGuid);
                }
                //If no configuration is available then we need to return a notification that no configuration is specified for the frame layer
                return new FrameLayerData(frameHost, null, null, PreFrameValidationError.LayerHasNoConfigurationAssigned, layerConfig, frameLayerTypes, "");
            }

            return null;
        }

        /// <summary>
        /// Asks the user for a configuration, or reuses the cached pick, and builds a Valid entry
        /// from it, bypassing the parameter and fixed-link checks. Returns null on cancel.
        /// </summary>
        public FrameLayerData PromptToSelect(HostObjectLayerConfigVM layerConfig, FramingHost frameHost, FrameLayerType[] frameLayerTypes)
        {
            var frameLayerConfig = PromptToPick(layerConfig);

            if (frameLayerConfig == null)
            {
                return null;
            }

            var frameLayerData = GetFrameLayerData(layerConfig, frameHost, frameLayerConfig,frameLayerTypes);

            return frameLayerData;
        }

        /// <summary>
        /// Builds a Valid entry with an empty GUID for an already chosen configuration. Returns
        /// null when the layer is not found in the parent host's type or when any step throws.
        /// </summary>
        public FrameLayerData GetFrameLayerData(HostObjectLayerConfigVM layerConfig, FramingHost frameHost,
            FrameConfigurationInfo layerFramingConfig, FrameLayerType[] frameLayerTypes)
        {
            try
            {
                var hostObjectType = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);
                var layerInfo = layerConfig.FindInType(hostObjectType);
                if (layerInfo != null)
                {
                    layerFramingConfig.IsAllTypesValid(_doc, GLOBAL_SETTINGS.GlobalBeamsCache, _globalDetails);
                    var frameLayerData = new FrameLayerData(frameHost, layerInfo, layerFramingConfig,
                        PreFrameValidationError.Valid, layerConfig, frameLayerTypes, "");

                    return frameLayerData;
                }
            }
            catch
            {
                // ignored
            }
            
            return null;
        }

        /// <summary>
        /// Shows a dialog that lists only configurations whose ConfigType maps from the layer's
        /// FramingLayerType. Returns the chosen configuration, or null on cancel or error.
        /// </summary>
        public FrameConfigurationInfo PromptToPick(HostObjectLayerConfigVM currentLayerConfig)
        {
            try
            {
                // A cached pick for this layer type is returned without showing the dialog.
                if (_cache.ContainsKey(currentLayerConfig.FramingLayerType))
                {
                    return _cache[currentLayerConfig.FramingLayerType];
                }
                var allowedFrameConfigurationType = ConfigurationTypeToFrameLayerTypeMapper.MapTo(currentLayerConfig.FramingLayerType);
                var framingConfigurationFileItemList = new SelectItemVm
                {
                    Items = _configRepository.Configurations
                                .Where(x => x.Item.DefaultCommonFramingSettings.ConfigType == allowedFrameConfigurationType)
                                .Select(x => new DisplayModel(x.Item.GUID, x.Item.ConfigurationName)).ToList(),
                };

                // Preselects the layer's current GUID only when the repository still has it, so a
                // stale GUID leaves the selection empty.
                if (_configRepository.Configurations.Any(config => config.Item.GUID == currentLayerConfig.ConfigurationGUID))
                {
                    framingConfigurationFileItemList.SelectedId = currentLayerConfig.ConfigurationGUID;
                }

                var chooseFramingConfigurationWin = new SelectValueWithCombobox()
                {
                    Title = Ac.Mui.Localization.GetString("buttonSelect"),
                    DataContext = framingConfigurationFileItemList,
                    Width = 300
                };

                var progressIsShown = false;
                // The progress window is hidden while the modal dialog is open and shown again
                // afterwards, but only if it had been visible.
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    progressIsShown = true;
                    Ac.ProgressBar.Progress.Hide(false);
                }


                var resultSelectType = chooseFramingConfigurationWin.ShowDialog();
                // ShowDialog returns a nullable bool. Only true counts as a selection; false or
                // null is treated as a cancel.
                var isSelected = resultSelectType.HasValue && resultSelectType.Value;

                if (progressIsShown)
                {
                    Ac.ProgressBar.Progress.Show(false);
                }

                if (isSelected)
                {
                    var configuration = _configRepository.Configurations
                        .FirstOrDefault(x => x.Item.GUID == framingConfigurationFileItemList.SelectedId)?.Item;
                    // Cancels and failed lookups are not cached, so the next layer of this type
                    // prompts again.
                    if (configuration != null && !_cache.ContainsKey(currentLayerConfig.FramingLayerType))
                    {
                        _cache.Add(currentLayerConfig.FramingLayerType, configuration);
                    }
                    return configuration;
                }
            }
            catch
            {
                //ignore
            }

            return null;
        }
    }
}
