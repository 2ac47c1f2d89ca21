/*
 * Configuration manager for frame-info opening settings on MainWindow. The constructor wires the
 * base manager to a BindOpeningConfigToViewHellper, hides the config-type selector, builds the
 * repository and only then calls Initalize with it. RefreshControls switches the repository's
 * material type and reloads.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Forms;
using Autodesk.Revit.DB.Structure;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel
{
    public class FrameInfoOpeningConfigManager  : XMConfigurationManagerBaseW<FrameInfoOpeningConfig>, ITemporaryOpeningConfigOrOpeningToOpeningJoinManager
    {
        readonly FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig> _repo;
        /// <summary>
        /// The config chain uses ?., so a null config gives a null filter and a null flag, and the
        /// helper then falls back to the wood-tool check. confData itself is dereferenced without a
        /// null check and must not be null.
        /// </summary>
        public FrameInfoOpeningConfigManager(FrameConfigurationData confData, FrameConfigurationInfo config, MainWindow form, Autodesk.Revit.DB.Document doc, string activateConfiguration, StructuralMaterialType mt, BeamTypesCahce beamCache) : base(form, doc, new BindOpeningConfigToViewHellper(form, config?.DefaultWallFrame?.Filter, config?.DefaultWallFrame?.ToolsSettings?.EnableFormulasForWoodElements))
        {
            AllowRenameOfPredefinedConfigs = true;
            form.cbConfigType.Visibility = Visibility.Collapsed;
            form.labelConfigType.Visibility = Visibility.Collapsed;
            // _repo must exist before Initalize on the next line, which receives it.
            _repo = new FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig>(FrameInfoOpeningConfig.GetPath(confData,true), config?.DefaultVerticalStudsInfo?.Block, mt, beamCache, confData.OpeningType);
            Initalize(confData, activateConfiguration, _repo);
        }

        public void RefreshControls(StructuralMaterialType mt)
        {
            try
            {
                // The material is set before Reload so the reload uses it. Any failure is
                // swallowed and leaves the controls as they were.
                _repo.CurrentMaterialType = mt;
                Reload();
            }
            catch { }
        }
    }
}
