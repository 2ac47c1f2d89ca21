using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration {
    /// <summary>
    /// Lets a framing setup take its opening and join ranges from another setup by name, and keeps
    /// them in step.
    /// </summary>
    public class CommonOpeningConfigurationManager {
        /// <summary>
        /// While this is false, both lookups below use the setup's own GUID and name, even when a
        /// common configuration is set.
        /// </summary>
        public static bool EnableCommonOpeningConfigurations=false;

        FrameConfigurationInfo _currentFrameConfig;
        MultiConfigController _configController;

        public CommonOpeningConfigurationManager(FrameConfigurationInfo currentFrameConfig, MultiConfigController configController) {
            _currentFrameConfig = currentFrameConfig;
            SetConfigController(configController);
        }

        public void SetConfigController(MultiConfigController configController) {
            _configController = configController;
        }

        /// <summary>
        /// The order matters: store the reference, copy the ranges, then refresh so the opening
        /// lists are rebuilt from the copied ranges.
        /// </summary>
        public void SetCommonOpeningConfiguration(FrameConfigurationInfo otherConfiguration) {
            _currentFrameConfig.CommonOpeningConfiguration = new ConfigurationNameAndGuid(otherConfiguration);
            EqualizeRanges(otherConfiguration);
            Refresh();
        }

        public void Refresh() {
            // Both the bearing and non-bearing lists depend on the ranges, so both are refilled.
            _configController.FillRefreshOpeningRangeConfigurations(_currentFrameConfig.DefaultCommonFramingSettings.ConfigType, BearingType.Bearing, _currentFrameConfig);
            _configController.FillRefreshOpeningRangeConfigurations(_currentFrameConfig.DefaultCommonFramingSettings.ConfigType, BearingType.NonBearing, _currentFrameConfig);
        }

        /// <summary>
        /// Only these five range sets are taken over. All other settings of the current setup are
        /// left as they are.
        /// </summary>
        void EqualizeRanges(FrameConfigurationInfo otherConfiguration) {
            _currentFrameConfig.WindowOpeningsRanges = ObjectCopier.CloneXML(otherConfiguration.WindowOpeningsRanges);
            _currentFrameConfig.DoorOpeningsRanges = ObjectCopier.CloneXML(otherConfiguration.DoorOpeningsRanges);
            _currentFrameConfig.SystemOpeningsRanges = ObjectCopier.CloneXML(otherConfiguration.SystemOpeningsRanges);

            _currentFrameConfig.WindowWindowJoinRanges = ObjectCopier.CloneXML(otherConfiguration.WindowWindowJoinRanges);
            _currentFrameConfig.DoorWindowJoinRanges = ObjectCopier.CloneXML(otherConfiguration.DoorWindowJoinRanges);
        }

        /// <summary>
        /// The opening type is always Window here. Only the configuration identity and join type
        /// vary.
        /// </summary>
        public static FrameConfigurationData GetFrameConfigurationDataForOpeningRanges(FrameConfigurationInfo framingConfig, ConfigurationType ct, BearingType bearingType, OpeningOpeningJoinType openingToOpeningJoinType) {
            if(EnableCommonOpeningConfigurations && framingConfig.CommonOpeningConfiguration!=null) return new FrameConfigurationData(framingConfig.CommonOpeningConfiguration.GUID, framingConfig.CommonOpeningConfiguration.ConfigurationName, ct, bearingType, WallOpeningType.Window, openingToOpeningJoinType);
            return new FrameConfigurationData(framingConfig.GUID, framingConfig.ConfigurationName, ct, bearingType, WallOpeningType.Window, openingToOpeningJoinType);
        }

        /// <summary>
        /// framingConfig may be null here, and then the given GUID and name are used.
        /// </summary>
        public static FrameConfigurationData GetFrameConfigurationData(FrameConfigurationInfo framingConfig,string configurationGUID, string confName, ConfigurationType ct, BearingType bearingType, WallOpeningType openingsType=WallOpeningType.Window, OpeningOpeningJoinType openingToOpeningJoinType = OpeningOpeningJoinType.Invalid) {
            if(EnableCommonOpeningConfigurations && framingConfig?.CommonOpeningConfiguration != null) return new FrameConfigurationData(framingConfig.CommonOpeningConfiguration.GUID, framingConfig.CommonOpeningConfiguration.ConfigurationName, ct, bearingType, openingsType, OpeningOpeningJoinType.Invalid);

            FrameConfigurationData rv = new FrameConfigurationData(configurationGUID, confName, ct, bearingType, openingsType, OpeningOpeningJoinType.Invalid);

            return rv;
        }

        /// <summary>
        /// Looks up the other setup by name in the cached repository. It copies ranges without
        /// refreshing the lists.
        /// </summary>
        public void SynchOpeningConfigsBeforeFraming() {
            try {
                if(_currentFrameConfig.CommonOpeningConfiguration != null) {
                    FrameConfigurationInfo framingConfig = WallPlusConfigRepository.GetCachedConfigurationsRepository(true).GetConfiguration(_currentFrameConfig.CommonOpeningConfiguration.ConfigurationName);
                    if(framingConfig != null) {
                        EqualizeRanges(framingConfig);
                    }
                }
            } catch {
            }
        }

        public void SynchConfigOnFraminConfigurationChange() {
            try {
                if(_currentFrameConfig.CommonOpeningConfiguration != null) {
                    // If no setup has the referenced name, the ranges stay unchanged.
                    FrameConfigurationInfo otherConfiguration = _configController.GetConfigs().FirstOrDefault(x => x.ConfigurationName == _currentFrameConfig.CommonOpeningConfiguration.ConfigurationName);
                    if(otherConfiguration != null) {
                        EqualizeRanges(otherConfiguration);
                        Refresh();
                    }
                }
            } catch {
            }
        }
    }
}
