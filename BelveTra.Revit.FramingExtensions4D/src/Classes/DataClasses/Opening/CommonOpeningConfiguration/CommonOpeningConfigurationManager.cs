/*
 * Decides whose GUID and name a new FrameConfigurationData carries. When the static switch is on
 * and the given configuration links to a common opening configuration, the linked configuration's
 * GUID and name are used instead of its own. Otherwise the method uses the configuration's own
 * identity or the caller's values. The switch is shared static state, so changing it affects every
 * later call from any caller.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration {
    public partial class CommonOpeningConfigurationManager {
        /// <summary>
        /// Starts false, so no linked configuration is substituted until something sets it.
        /// </summary>
        public static bool EnableCommonOpeningConfigurations=false;

        public static FrameConfigurationData GetFrameConfigurationDataForOpeningRanges(FrameConfigurationInfo framingConfig, ConfigurationType ct, BearingType bearingType, OpeningOpeningJoinType openingToOpeningJoinType) {
            // Without the override, the configuration's own GUID and name are used; the opening
            // type for ranges is always Window.
            if(EnableCommonOpeningConfigurations && framingConfig.CommonOpeningConfiguration!=null) return new FrameConfigurationData(framingConfig.CommonOpeningConfiguration.GUID, framingConfig.CommonOpeningConfiguration.ConfigurationName, ct, bearingType, WallOpeningType.Window, openingToOpeningJoinType);
            return new FrameConfigurationData(framingConfig.GUID, framingConfig.ConfigurationName, ct, bearingType, WallOpeningType.Window, openingToOpeningJoinType);
        }

        public static FrameConfigurationData GetFrameConfigurationData(FrameConfigurationInfo framingConfig,string configurationGUID, string confName, ConfigurationType ct, BearingType bearingType, WallOpeningType openingsType=WallOpeningType.Window, OpeningOpeningJoinType openingToOpeningJoinType = OpeningOpeningJoinType.Invalid) {
            // The null-conditional lets a null framingConfig fall through to the caller-supplied
            // GUID and name instead of throwing.
            if(EnableCommonOpeningConfigurations && framingConfig?.CommonOpeningConfiguration != null) return new FrameConfigurationData(framingConfig.CommonOpeningConfiguration.GUID, framingConfig.CommonOpeningConfiguration.ConfigurationName, ct, bearingType, openingsType, OpeningOpeningJoinType.Invalid);

            return new FrameConfigurationData(configurationGUID, confName, ct, bearingType, openingsType, OpeningOpeningJoinType.Invalid);
        }

    }
}
