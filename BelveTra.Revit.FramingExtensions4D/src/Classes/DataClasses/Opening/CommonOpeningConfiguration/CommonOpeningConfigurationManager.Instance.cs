/*
 * Links the current frame configuration to another, common one by overwriting its opening ranges
 * and join ranges with those of the other configuration. The dialog's opening range lists are then
 * refilled through the controller. The sync methods find the linked configuration by its stored
 * name, from the cached repository before framing or from the controller's list when the
 * configuration changes. Both ignore any failure.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration {
    // Piece of CommonOpeningConfigurationManager split off (unchanged): the instance that copies the
    // ranges and refreshes the dialog's lists through the MultiConfigController. The static switch
    // and the configuration-data lookups build without it.
    public partial class CommonOpeningConfigurationManager {
        /// <summary>
        /// The configuration whose ranges are overwritten; every method reads it without a null
        /// check.
        /// </summary>
        FrameConfigurationInfo _currentFrameConfig;
        MultiConfigController _configController;

        public CommonOpeningConfigurationManager(FrameConfigurationInfo currentFrameConfig, MultiConfigController configController) {
            _currentFrameConfig = currentFrameConfig;
            SetConfigController(configController);
        }

        /// <summary>
        /// Refresh and SynchConfigOnFraminConfigurationChange use whichever controller was set
        /// last.
        /// </summary>
        public void SetConfigController(MultiConfigController configController) {
            _configController = configController;
        }

        /// <summary>
        /// The ranges are taken over before Refresh, so the refilled lists show the other
        /// configuration's ranges.
        /// </summary>
        public void SetCommonOpeningConfiguration(FrameConfigurationInfo otherConfiguration) {
            _currentFrameConfig.CommonOpeningConfiguration = new ConfigurationNameAndGuid(otherConfiguration);
            EqualizeRanges(otherConfiguration);
            Refresh();
        }

        /// <summary>
        /// Refills the list for both bearing types, bearing and then non-bearing, of the current
        /// configuration type.
        /// </summary>
        public void Refresh() {
            _configController.FillRefreshOpeningRangeConfigurations(_currentFrameConfig.DefaultCommonFramingSettings.ConfigType, BearingType.Bearing, _currentFrameConfig);
            _configController.FillRefreshOpeningRangeConfigurations(_currentFrameConfig.DefaultCommonFramingSettings.ConfigType, BearingType.NonBearing, _currentFrameConfig);
        }

        /// <summary>
        /// Only these five range lists are taken over; each is set to what ObjectCopier.CloneXML
        /// returns for the other configuration's list, and all other settings stay as they are.
        /// </summary>
        void EqualizeRanges(FrameConfigurationInfo otherConfiguration) {
            _currentFrameConfig.WindowOpeningsRanges = ObjectCopier.CloneXML(otherConfiguration.WindowOpeningsRanges);
            _currentFrameConfig.DoorOpeningsRanges = ObjectCopier.CloneXML(otherConfiguration.DoorOpeningsRanges);
            _currentFrameConfig.SystemOpeningsRanges = ObjectCopier.CloneXML(otherConfiguration.SystemOpeningsRanges);

            _currentFrameConfig.WindowWindowJoinRanges = ObjectCopier.CloneXML(otherConfiguration.WindowWindowJoinRanges);
            _currentFrameConfig.DoorWindowJoinRanges = ObjectCopier.CloneXML(otherConfiguration.DoorWindowJoinRanges);
        }

        /// <summary>
        /// Looks the link up by name in the cached repository and takes over its ranges without
        /// refreshing any lists; with no link, no match or an exception, the current ranges stay
        /// unchanged.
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

        /// <summary>
        /// Takes the first controller configuration whose name matches the link, copies its ranges
        /// and refreshes; exceptions are swallowed.
        /// </summary>
        public void SynchConfigOnFraminConfigurationChange() {
            try {
                if(_currentFrameConfig.CommonOpeningConfiguration != null) {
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
