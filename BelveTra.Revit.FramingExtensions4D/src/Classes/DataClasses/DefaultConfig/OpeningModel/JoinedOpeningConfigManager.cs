/*
 * Configuration manager for opening-to-opening join configurations on MainWindow. Unlike the
 * frame-info manager, it takes the binding implementation from the caller. It gets its repository
 * from JoinedOpeningConfigRepository.GetRepository, which already sets the material, beam cache
 * and join type and reloads, before passing the repository to Initalize.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Forms;
using Autodesk.Revit.DB.Structure;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel
{
    public class JoinedOpeningConfigManager  : XMConfigurationManagerBaseW<JoinedOpeningConfig>, ITemporaryOpeningConfigOrOpeningToOpeningJoinManager
    {
        readonly JoinedOpeningConfigRepository<JoinedOpeningConfig> _repo;
        public JoinedOpeningConfigManager(FrameConfigurationData confData, MainWindow form, Autodesk.Revit.DB.Document doc, string activateConfiguration, StructuralMaterialType mt, BeamTypesCahce beamCache, IBindCondigurationToFramingWindow bindConfigImplementation) : base(form, doc, bindConfigImplementation)
        {
            AllowRenameOfPredefinedConfigs = true;
            form.cbConfigType.Visibility = Visibility.Collapsed;
            form.labelConfigType.Visibility = Visibility.Collapsed;
            // GetRepository reads confData.OpeningToOpeningJoinType, so only configurations of
            // that join type are listed.
            _repo = JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetRepository(confData, mt, beamCache);
            Initalize(confData, activateConfiguration, _repo);
        }
        public void RefreshControls(StructuralMaterialType mt)
        {
            try
            {
                // Only the material changes here. The join type fixed when the repository was
                // built stays the same.
                _repo.CurrentMaterialType = mt;
                Reload();
            }
            catch { }
        }
    }
}
