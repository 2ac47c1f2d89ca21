/*
 * Lists joined-opening configurations in the framing window for the material type and beam cache
 * it is given. It hides the config-type controls and allows predefined configurations to be
 * renamed. After each read from the directory, the configuration being edited is put at the head
 * of the list unless the list already contains it. RefreshControls switches the repository's
 * material type and reloads.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.JoinedOpenings.Modify
{
    using System.Collections.Generic;
    using System.Windows;
    using Autodesk.Revit.DB.Structure;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
    using BelveTra.Revit.FramingExtensions4D.Forms;

    /// <summary>
    /// The joined-opening configurations of the framing window while one joined opening's own
    /// configuration is edited: that configuration is listed first, beside the stored ones of
    /// its join type that it may be switched to.
    /// </summary>
    public class JoinedOpeningConfigManagerModifyJoinedOpening : XMConfigurationManagerBaseW<JoinedOpeningConfig>, ITemporaryOpeningConfigOrOpeningToOpeningJoinManager
    {
        /// <summary>
        /// May be null, and then only the stored configurations are listed.
        /// </summary>
        private readonly JoinedOpeningConfig _configToModify;
        private readonly JoinedOpeningConfigRepository<JoinedOpeningConfig> _repo;

        public JoinedOpeningConfigManagerModifyJoinedOpening(JoinedOpeningConfig configToModify, FrameConfigurationData confData, MainWindow form,
            Autodesk.Revit.DB.Document doc, string activateConfiguration, StructuralMaterialType mt, BeamTypesCahce beamCache,
            IBindCondigurationToFramingWindow bindConfigImplementation) : base(form, doc, bindConfigImplementation)
        {
            _configToModify = configToModify;
            AllowRenameOfPredefinedConfigs = true;
            form.cbConfigType.Visibility = Visibility.Collapsed;
            form.labelConfigType.Visibility = Visibility.Collapsed;
            // The repository is created before Initalize, which receives it and keeps using it
            // through later reloads.
            _repo = JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetRepository(confData, mt, beamCache);
            Initalize(confData, activateConfiguration, _repo);
        }

        public override void AfterReadFromDirectory(List<JoinedOpeningConfig> configs)
        {
            // The check stops the edited configuration from being listed twice. Insert at 0 makes
            // it the first entry.
            if (_configToModify != null && !configs.Contains(_configToModify))
            {
                configs.Insert(0, _configToModify);
            }
        }

        public void RefreshControls(StructuralMaterialType mt)
        {
            // If Reload throws, the repository keeps the new material type but the list is not
            // reloaded, and the failure is not reported.
            try
            {
                _repo.CurrentMaterialType = mt;
                Reload();
            }
            catch { }
        }
    }
}
