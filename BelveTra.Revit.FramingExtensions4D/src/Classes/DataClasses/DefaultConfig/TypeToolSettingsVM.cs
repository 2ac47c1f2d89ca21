using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// The tool-wide part of the tool settings, shown on the common settings tab of the framing
    /// window: how framing types are found (by id, loaded by name from the library, created when
    /// missing) and whether the types filter is used. These settings belong to the tool, not to a
    /// frame (ToolSettings.TypeToolSettingNames); the frame's own switches are edited by
    /// InstanceToolSettingsVM.
    /// </summary>
    public class TypeToolSettingsVM : RuleParameterProviderBase
    {
        public const string RuleFindTypesById = "ruleFindTypesById";
        public const string RuleAutomaticallyLoadTypesByNameFromLibrary = "ruleAutomaticallyLoadTypesByNameFromLibrary";
        public const string RuleAllowToCreateNewTypes = "ruleAllowToCreateNewTypes";
        public const string RuleActivateTypesFilter = "ruleActivateTypesFilter";

        private readonly Document _doc;
        private readonly Action<bool> _showHideTypesFilter;

        /// <summary>
        /// The settings edited; UpdateFromRuleParameters writes into it, the caller persists it.
        /// </summary>
        [XmlIgnore]
        public ToolSettings Base { get; }

        [XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters { get; set; } = new ObservableCollectionEx<RuleParameterExtended>();

        /// <summary>
        /// Raised with the rule parameter as sender whenever one of this tab's values changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChangedHandler;

        /// <param name="showHideTypesFilter">Called with the new value when the "activate types
        /// filter" switch changes, so the window shows or hides the types filter page.</param>
        public TypeToolSettingsVM(ToolSettings toolSettings, Document doc, Action<bool> showHideTypesFilter)
        {
            Base = toolSettings ?? ToolSettings.GetConfig();
            _doc = doc;
            _showHideTypesFilter = showHideTypesFilter;
            GroupName = "TypeToolSettings";
            TAG = "TypeToolSettings";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionTypeToolSettings", "Types");
            IsVisible = true;
        }

        /// <param name="isFrameInstance">True when the window edits one framed instance: the
        /// tool-wide switches are then shown read-only.</param>
        public void CreateRuleParameters(Document doc, StructuralMaterialType mt, bool isFrameInstance)
        {
            RuleParameters = new ObservableCollectionEx<RuleParameterExtended>();

            RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter(RuleFindTypesById,
                FramingLocalizationUtils.GetString("globalCaptionFindTypesById", "Find types by id (temporary)"),
                GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID, true, null, isFrameInstance));

            RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter(RuleAutomaticallyLoadTypesByNameFromLibrary,
                FramingLocalizationUtils.GetString("globalCaptionLoadTypesFromLibrarySearch", "Automatically load types by name from library"),
                Base.AutomaticallyLoadTypesByNameFromLibrary, true, null, isFrameInstance));

            RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter(RuleAllowToCreateNewTypes,
                FramingLocalizationUtils.GetString("globalCaptionAllowToCreateNewTypes", "Allow to create new types"),
                Base.AllowToCreateNewTypes, true, null, isFrameInstance));

            var activateTypesFilter = RuleParameterExtended.CreateBooleanParameter(RuleActivateTypesFilter,
                FramingLocalizationUtils.GetString("globalCaptionActivateTypesFilter", "Activate types filter"),
                Base.ActivateTypesFilter, true, null, isFrameInstance);
            RuleParameters.Add(activateTypesFilter);

            foreach (RuleParameterExtended rp in RuleParameters)
            {
                rp.PropertyChanged += RuleParameterChanged;
            }
        }

        private void RuleParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (sender is RuleParameterExtended rp && rp.Name == RuleActivateTypesFilter)
                {
                    _showHideTypesFilter?.Invoke(rp.GetValueBoolean());
                }
            }
            catch
            {
            }

            PropertyChangedHandler?.Invoke(sender, e);
        }

        /// <summary>
        /// Writes the values into Base; "find types by id" is a session switch and goes to
        /// GLOBAL_SETTINGS directly.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID = RuleParameters.UpdateBoolean(RuleFindTypesById, GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID);
            Base.AutomaticallyLoadTypesByNameFromLibrary = RuleParameters.UpdateBoolean(RuleAutomaticallyLoadTypesByNameFromLibrary, Base.AutomaticallyLoadTypesByNameFromLibrary);
            Base.AllowToCreateNewTypes = RuleParameters.UpdateBoolean(RuleAllowToCreateNewTypes, Base.AllowToCreateNewTypes);
            Base.ActivateTypesFilter = RuleParameters.UpdateBoolean(RuleActivateTypesFilter, Base.ActivateTypesFilter);
        }
    }
}
