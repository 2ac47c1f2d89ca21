/*
 * Runs the modify dialog for one JoinedOpeningConfig. ShowModifyOpeningForm builds a MainWindow
 * with the tree view, material class and configuration buttons hidden. It temporarily renames the
 * config and suffixes its GUID, wires a JoinedOpeningConfigManagerModifyJoinedOpening controller
 * through InitFrom, and shows the window. On accept, AcceptChanges persists the window's settings
 * and may swap the ref argument for the config now chosen. The original name and GUID are then
 * written back. BindCurrentConfig rebuilds the window's DefaultFrameInfoWPF for a given config.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.JoinedOpenings.Modify
{
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Validation;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
    using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
    using BelveTra.Revit.FramingExtensions4D.Forms;
    using BelveTra.Common.UI;
    using Autodesk.Revit.DB;

    using Autodesk.Revit.DB.Structure;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;

    using BelveTra.ElementExtentions;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
    using Document = Autodesk.Revit.DB.Document;
    using Wall = Autodesk.Revit.DB.Wall;

    public class ModifyJoinedOpeningChooseConfigurationController : IBindCondigurationToFramingWindow
    {
        private readonly TotalFrame _frame;
        private readonly BeamTypesCahce _beamTypesCahce;
        private MainWindow _form;
        private readonly Document _doc;
        private FramingHost _host;
        
        /// <summary>
        /// Set to the passed config at the start of each ShowModifyOpeningForm call; the dialog
        /// controller edits this object.
        /// </summary>
        private JoinedOpeningConfig _joinedOpeningConfigToModify;
        private string _originalConfigurationName;
        private string _originalConfigurationGuid;
        public ModifyJoinedOpeningChooseConfigurationController(TotalFrame frame, FramingHost host, Document doc, BeamTypesCahce beamCache)
        {
            
            _host = host;
            _beamTypesCahce = beamCache;
            _doc = doc;
            _frame = frame;
        }
        /// <summary>
        /// joinedOpeningConfig must be non-null. Returns true only when the dialog's DialogResult
        /// is true.
        /// </summary>
        public bool ShowModifyOpeningForm(ref JoinedOpeningConfig joinedOpeningConfig)
        {
            _joinedOpeningConfigToModify = joinedOpeningConfig;
            _form = new MainWindow(GLOBAL_STATE.FRAME_HOST_TYPE);

            FrameCongihurationMissingTypesValidator frameCongihurationMissingTypesValidator = new FrameCongihurationMissingTypesValidator(_form, _doc, null);

            _form.HideTreeView();
            _form.HideMaterialClass();
            _form.HideConfigurationButtons();

            var titleConfig = "";
             
            _form.Width = 810;
            _form.Height = 750;

            // The original name and GUID are saved so they can be restored on the passed object
            // when the dialog closes, whether it is accepted or not.
            _originalConfigurationName = _joinedOpeningConfigToModify.ConfigurationName;
            _originalConfigurationGuid = _joinedOpeningConfigToModify.GUID;

            // For example, a config named Standard with GUID abc is shown as Instance of -
            // "Standard" with GUID abcInstance, and is marked valid.
            _joinedOpeningConfigToModify.ConfigurationName = string.Format("Instance of - \"{0}\"", _joinedOpeningConfigToModify.ConfigurationName);
            _joinedOpeningConfigToModify.IsValid = true;
            _joinedOpeningConfigToModify.GUID = _joinedOpeningConfigToModify.GUID + "Instance";
            // InitFrom runs after the rename, so the dialog controller receives the instance name
            // and suffixed GUID.
            InitFrom(_doc,_beamTypesCahce, joinedOpeningConfig.JoinType);
            _form.SetTitle(titleConfig, _doc, _frame);

            // The window settings are bound after the fixed 810 by 750 size is set and before the
            // window is shown.
            ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(_form, "OpeningWindowSettings.xml");
            _form.ShowDialog();
            bool accepted = _form.DialogResult.HasValue && _form.DialogResult.Value;
            if (accepted)
            {
                AcceptChanges(ref joinedOpeningConfig);
            }
            // Restored only after AcceptChanges, which compares against the suffixed GUID.
            _joinedOpeningConfigToModify.ConfigurationName = _originalConfigurationName;
            _joinedOpeningConfigToModify.GUID = _originalConfigurationGuid;
            return accepted;
            
        }

        private void AcceptChanges(ref JoinedOpeningConfig joinedOpeningConfig)
        {
            // Persisting first makes the controller's current config reflect the form's edits
            // before it is read.
            _form.WPF.PersistDefaultSettingsOpening(_doc,true);

            // InitFrom always assigns a JoinedOpeningConfigManagerModifyJoinedOpening, so this
            // cast is non-null unless the controller is replaced in the meantime.
            var currentConfigEdited = (_form.OpeningConfigOrJoinedOpeningConfigController as JoinedOpeningConfigManagerModifyJoinedOpening).GetCurentConfig();

            // A matching GUID means the passed config itself was edited and is returned. Otherwise
            // the dialog switched configs, and the chosen one is returned through the ref.
            if(currentConfigEdited.GUID != _joinedOpeningConfigToModify.GUID)
            {
                joinedOpeningConfig = currentConfigEdited;
            }
            
          
            
        }
        public void InitFrom(Document doc, BeamTypesCahce beamCache, OpeningOpeningJoinType joinType)
        {
            // The configuration data is fetched as a Window opening, then its opening-to-opening
            // join type is overwritten with the config's own join type.
            FrameConfigurationData fConfigurationData = _frame.GetFrameConfigurationData(_host, WallOpeningType.Window);
            fConfigurationData.OpeningToOpeningJoinType = joinType;

            _form.InitDocumentAndBeams(doc, beamCache);
               
        
            _form.OpeningConfigOrJoinedOpeningConfigController = new JoinedOpeningConfigManagerModifyJoinedOpening(_joinedOpeningConfigToModify, fConfigurationData, _form, doc,
                    _joinedOpeningConfigToModify.ConfigurationName, GLOBAL_STATE.GetCurrentStructuralMaterialType(),beamCache, _form);

            // The WPF part and the form share one controller instance.
            _form.WPF.CC = _form.OpeningConfigOrJoinedOpeningConfigController;
            
        }

        public void BindCurrentConfig(IXmlConfigurationBase configBase, StructuralMaterialType mt, ConfigurationType ct)
        {
            // configBase must be a JoinedOpeningConfig; otherwise openingConfig is null and
            // reading JoinType throws.
            var openingConfig = configBase as JoinedOpeningConfig;


            // This replaces the form's WPF content. The formula setting and the filter come from
            // the frame's CommonWallFrameInfo, and the new content carries both of the form's
            // controllers.
            _form.WPF = new DefaultFrameInfoWPF(openingConfig.JoinType, new DefaultFrameInfo(),
                _frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements,
                openingConfig, _doc, GLOBAL_SETTINGS.GlobalBeamsCache, _form, GLOBAL_STATE.FRAME_HOST_TYPE,

                ConfigurationType.Wood, GLOBAL_STATE.GetCurrentStructuralMaterialType(),
                _frame.CommonWallFrameInfo.Filter)
            {
                FormMultiConfigController = _form._ConfigController,
                CC = _form.OpeningConfigOrJoinedOpeningConfigController
            };
        
        }
    }
}
