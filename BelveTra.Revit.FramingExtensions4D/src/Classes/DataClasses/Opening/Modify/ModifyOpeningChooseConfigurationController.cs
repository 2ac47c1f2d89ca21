/*
 * Edits one framed opening's settings in the framing window, reusing the frame's defaults, filter
 * and configuration type to set the window up. The opening's settings object changes only in the
 * OK branch: the edited values are copied onto it, and then it is applied to the opening through
 * the frame.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.ReflectionUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Modify
{
    /// <summary>
    /// Runs the framing window as the editor of one opening's own settings, like
    /// ModifyJoinedOpeningChooseConfigurationController does for a joined opening.
    /// </summary>
    public class ModifyOpeningChooseConfigurationController
    {
        private readonly FrameOpening _fOpening;
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        private readonly BeamTypesCahce _beamCache;

        public ModifyOpeningChooseConfigurationController(FrameOpening fOpening, TotalFrame frame, Document doc, BeamTypesCahce beamCache)
        {
            _fOpening = fOpening;
            _frame = frame;
            _doc = doc;
            _beamCache = beamCache;
        }

        /// <summary>
        /// Shows a copy of the opening's settings. On OK the edited values become the opening's
        /// settings and are applied to its managers. Returns the closed window, whose
        /// DialogResult tells whether anything changed.
        /// </summary>
        public MainWindow ShowModifyOpeningForm()
        {
            var form = new MainWindow(GLOBAL_STATE.FRAME_HOST_TYPE);
            form.HideTreeView();
            form.HideMaterialClass();
            form.HideConfigurationButtons();
            form.InitDocumentAndBeams(_doc, _beamCache);

            // The window works on this new object, not on the opening's settings, so cancelling
            // leaves the opening unchanged. Its opening type follows the opening's IsDoor flag.
            var edited = new FrameInfoOpeningConfig
            {
                ConfigurationName = "Instance",
                OpeningType = _fOpening.OpeningInfo.IsDoor ? WallOpeningType.Door : WallOpeningType.Window,
                IsValid = true
            };
            ReflectionUtils.CopyBaseClassValuesToDerivedClass<DefaultOpeningFrameInfoBase, FrameInfoOpeningConfig>(_fOpening.OpeningSettings, edited);

            var mt = GLOBAL_STATE.GetCurrentStructuralMaterialType();
            // The window is given the edited copy and the frame's defaults, as well as the
            // document, beam cache and host type it already received from InitDocumentAndBeams.
            form.WPF = new DefaultFrameInfoWPF(edited.OpeningType, _frame.CommonWallFrameInfo.Filter,
                _frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements, _frame.GetDefaultFrameInfo(), edited, _doc,
                _beamCache, form, GLOBAL_STATE.FRAME_HOST_TYPE, _frame.GetConfigurationType(), mt);
            form.ShowDialog();

            // DialogResult is a nullable bool, so a window closed without a result (null) is
            // treated the same as cancel.
            if (form.DialogResult == true)
            {
                form.WPF.PersistDefaultSettingsOpening(_doc, true);
                // This copy must come before ApplyDefault, which reads _fOpening.OpeningSettings
                // and would otherwise apply the old values.
                ReflectionUtils.CopyBaseClassValuesToDerivedClass<DefaultOpeningFrameInfoBase, DefaultOpeningFrameInfoBase>(edited, _fOpening.OpeningSettings);
                FrameOpeningSettingsApplier.ApplyDefault(_fOpening, _fOpening.OpeningSettings, _doc, _frame);
            }
            // The window is returned even after cancel, so callers must check its DialogResult
            // before assuming the opening changed.
            return form;
        }
    }
}
