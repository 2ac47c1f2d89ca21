using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// The tool settings kept on one framed instance (CommonFrameInfo.ToolsSettings): on the common
    /// settings tab every switch of the settings but the tool-wide ones (ToolSettings.TypeToolSettingNames)
    /// is a row named after its property ("enableTopSlopedOffset" for EnableTopSlopedOffset), and a
    /// changed row is written to the settings at once.
    /// </summary>
    public class InstanceToolSettingsVM : RuleParameterProviderBase
    {
        /// <summary>
        /// The settings edited.
        /// </summary>
        [XmlIgnore]
        public ToolSettings Base { get; }

        [XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters { get; set; } = new ObservableCollectionEx<RuleParameterExtended>();

        /// <summary>
        /// Raised with the rule parameter as sender whenever one of this tab's values changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChangedHandler;

        /// <param name="ct">The configuration type of the window; every type shows the same switches.</param>
        public InstanceToolSettingsVM(ToolSettings toolSettings, ConfigurationType ct)
        {
            Base = toolSettings ?? ToolSettings.GetConfig();
            GroupName = "InstanceToolSettings";
            TAG = "InstanceToolSettings";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionInstanceToolSettings", "Tool settings");
            IsVisible = true;
        }

        /// <param name="isReadOnly">True shows the rows read-only.</param>
        public void CreateRuleParameters(Document doc, StructuralMaterialType mt, bool isReadOnly)
        {
            RuleParameters = new ObservableCollectionEx<RuleParameterExtended>();
            foreach (var property in GetSwitches())
            {
                var rp = RuleParameterExtended.CreateBooleanParameter(GetRuleName(property),
                    FramingLocalizationUtils.GetString("globalCaption" + property.Name, property.Name),
                    (property.GetValue(Base) as bool?) == true, true, null, isReadOnly);
                rp.PropertyChanged += RuleParameterChanged;
                RuleParameters.Add(rp);
            }
        }

        private void RuleParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateFromRuleParameters();
            PropertyChangedHandler?.Invoke(sender, e);
        }

        /// <summary>
        /// Writes the rows into Base.
        /// </summary>
        public void UpdateFromRuleParameters()
        {
            foreach (var property in GetSwitches())
            {
                var current = (property.GetValue(Base) as bool?) == true;
                property.SetValue(Base, RuleParameters.UpdateBoolean(GetRuleName(property), current));
            }
        }

        private static string GetRuleName(PropertyInfo property) => char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1);

        private static PropertyInfo[] GetSwitches() =>
            typeof(ToolSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && (p.PropertyType == typeof(bool) || p.PropertyType == typeof(bool?))
                            && Array.IndexOf(ToolSettings.TypeToolSettingNames, p.Name) < 0)
                .ToArray();

        /// <summary>
        /// Frame data read from an older file may lack the instance tool settings; it then takes
        /// the tool-wide ones. Either way the missing switches get their defaults.
        /// </summary>
        public static void CheckAndFixToolSettingsCompatability(CommonFrameInfo commonFrameInfo)
        {
            if (commonFrameInfo == null)
            {
                return;
            }

            commonFrameInfo.ToolsSettings ??= ToolSettings.GetConfig();
            commonFrameInfo.ToolsSettings.CheckAndFixToolSettingsCompatability();
        }
    }
}
