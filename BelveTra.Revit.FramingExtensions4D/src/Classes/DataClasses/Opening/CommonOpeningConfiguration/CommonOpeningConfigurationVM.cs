/*
 * Builds a single choice parameter that picks which framing configuration supplies opening
 * configurations for the current one, and sends the pick to the manager. Create fills the choices
 * from the controller's configurations and preselects the current link. A value change on that
 * parameter either clears the link or looks up the picked configuration by name.
 * Create(controller) only runs when the view model was constructed without a controller.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration {
    public class CommonOpeningConfigurationVM : RuleParameterProviderBase {
        MultiConfigController _configController;
        CommonOpeningConfigurationManager _manager;
        FrameConfigurationInfo _configuration;


        /// <summary>
        /// Excluded from XML serialization; its contents are produced by Create.
        /// </summary>
        [XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters {
            get { return _ruleParameters; }
            set { _ruleParameters = value; }
        }
        protected ObservableCollectionEx<RuleParameterExtended> _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();

        public CommonOpeningConfigurationVM(MultiConfigController configController, FrameConfigurationInfo configuration) : base() {
            _configuration = configuration;
            _configController = configController;
            _manager = new CommonOpeningConfigurationManager(configuration, configController);
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionCommon", "");
            TAG = "CustomDisplayName";
        }

        /// <summary>
        /// Does nothing once a controller is set, so repeated calls, or calls on an instance built
        /// with a controller, are ignored. The controller is stored and given to the manager before
        /// Create, because Create reads it.
        /// </summary>
        public void Create(MultiConfigController configController) {
            if (_configController == null) {
                _configController = configController;
                _manager.SetConfigController(_configController);
                Create();
            }
        }

        public void Create() {
            // Each call replaces the collection and subscribes the handler to the new one.
            RuleParameters = new ObservableCollectionEx<RuleParameterExtended>();
            RuleParameters.PropertyChanged += PropertyChangedEventHandler;

            try {
                
                var frConfigs = _configController.GetConfigs();
                RuleParameterExtended commInfo = new RuleParameterExtended { Name = "CommonOpeningConfiguration", Caption = "Use Opening Configurations from Framing Configuration:" };
                // The current configuration is always the first choice; the loop skips its name so
                // it is not listed twice, but other configurations sharing a name are each added.
                commInfo.AddKeyValue(_configuration.ConfigurationName, _configuration.ConfigurationName, "");
                foreach (FrameConfigurationInfo conf in frConfigs) {
                    if (conf.ConfigurationName != _configuration.ConfigurationName) {
                        commInfo.AddKeyValue(conf.ConfigurationName, conf.ConfigurationName, "");
                    }
                }

                commInfo.SetDataType(typeof(string));
                // With no link, the current configuration's own name is selected, which the
                // handler treats as "no common configuration".
                if (_configuration.CommonOpeningConfiguration != null) {
                    commInfo.ValueString = _configuration.CommonOpeningConfiguration.ConfigurationName;
                } else {
                      commInfo.ValueString = _configuration.ConfigurationName;
                }
                _ruleParameters.Add(commInfo);
            } catch {
                return;
               
            }

           
        }

        private void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e) {
            try {
                
                // A sender of another type gives null here; the resulting exception is swallowed
                // by the catch below.
                var theSender = sender as RuleParameterExtended;
                if (theSender.Name == "CommonOpeningConfiguration") {
                    string pickedFramingConfiguration = theSender.ValueString;
                    // Picking the configuration itself clears the link before refreshing, so the
                    // manager sees the cleared state.
                    if (pickedFramingConfiguration == _configuration.ConfigurationName) {
                        _configuration.CommonOpeningConfiguration = null;
                        _manager.Refresh();
                    } else {
                        // A name with no matching configuration passes null to the manager.
                        _manager.SetCommonOpeningConfiguration(_configController.GetConfigs().FirstOrDefault(x => x.ConfigurationName == pickedFramingConfiguration));

                    }
                }
            } catch {
                return;

            }
        }
    }
}
