/*
 * Reattaches deserialized custom connections to their saved configurations. Four public entry
 * points, one per deserialized frame or configuration kind, all forward to one private routine,
 * which returns at once when the global link setting is off. That routine collects connections by
 * reflection and keeps those flagged LinkWithConfiguration. It groups them by the configuration
 * folder derived from each connection's identity. For each connection whose named configuration
 * exists in that folder's cached repository, it initializes the configuration and converts the
 * connection with it.
 */
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers
{
    using BelveTra.ElementUtils.ReflectionUtils;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
    using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
    using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides methods to load and bind configurations based on <see cref="CustomConnectionBaseBase.LinkWithConfiguration"/>
    /// </summary>
    public static class CustomConnectionLinkToConfiguration
    {
        /// <summary>
        /// Method should be invoked after <paramref name="frame"/> was deserialized
        /// </summary>
        /// <param name="frame"></param>
        public static void OnFrameDeserialized(TotalFrame frame)
        {
            OnFrameOrFrameConfigurationDeserialized(frame);
        }

        /// <summary>
        /// Method should be invoked after <paramref name="frameConfig"/> was deserialized
        /// </summary>
        /// <param name="frameConfig"></param>
        public static void OnFrameConfigurationDeserialized(FrameConfigurationInfo frameConfig)
        {
            OnFrameOrFrameConfigurationDeserialized(frameConfig);
        }

        /// <summary>
        /// Method should be invoked after <paramref name="openingConfig"/> was deserialized
        /// </summary>
        /// <param name="openingConfig"></param>
        public static void OnOpeningConfigurationDeserialized(FrameInfoOpeningConfig openingConfig)
        {
            OnFrameOrFrameConfigurationDeserialized(openingConfig);
        }

        /// <summary>
        /// Method should be invoked after <paramref name="openingConfig"/> was deserialized
        /// </summary>
        /// <param name="openingConfig"></param>
        public static void OnJoinedOpeningConfigurationDeserialized(JoinedOpeningConfig openingConfig)
        {
            OnFrameOrFrameConfigurationDeserialized(openingConfig);
        }

        /// <summary>
        /// Accepts object so that frames and every configuration kind can pass through the same
        /// path; connections are found by reflection instead of through a known property.
        /// </summary>
        private static void OnFrameOrFrameConfigurationDeserialized(object frameOrFrameConfig)
        {
            if (!GLOBAL_SETTINGS.EnableLinkToConfiguration)
                return;

            // Any exception ends the pass without being reported, so connections after the failing
            // one keep their deserialized state.
            try
            {
                var customConnections = GetLinkedCustomConnections(frameOrFrameConfig);
                if (customConnections.Any())
                {
                    // Grouping by folder name means each cached repository is looked up once per
                    // folder rather than once per connection.
                    foreach (var groupItem in customConnections.GroupBy(x => CustomJoinVmRepository.GetConfigurationFolderName(x?.Identity)))
                    {
                        var cachedRepository = CachedCustomJoinVmRepository.GetCachedRepository(groupItem.Key);

                        foreach (var connection in groupItem)
                        {
                            // Connections whose configuration name is not found in the folder's
                            // repository are skipped and keep their deserialized values.
                            var configuration = cachedRepository.GetConfiguration(connection.ConfigurationName);
                            if (configuration != null)
                            {
                                // Initialization with the connection's identity runs before
                                // conversion, so the converter receives a configuration already
                                // set up for that identity.
                                CustomJoinVmRepository.InitAfterDeserialize(configuration, connection.Identity);

                                // The same connection is passed as both the second and the third
                                // argument, and any value the call returns is not kept.
                                CustomConnectionToConnectionWithTypesConverter.ConvertToWithTypes(configuration, connection, connection);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets all custom connections from <paramref name="frameOrFrameConfig"/>
        /// </summary>
        /// <param name="frameOrFrameConfig"></param>
        /// <returns></returns>
        public static List<CustomConnectionBaseBase> GetLinkedCustomConnections(object frameOrFrameConfig)
        {
            var list = new List<CustomConnectionBaseBase>();

            var connections = GetCustomConnectionsFromObject(frameOrFrameConfig);
            foreach (var item in connections)
            {
                // Only flagged connections are returned; for example, three found connections with
                // one flagged give a one-item list, and no connections found give an empty list.
                if (item.LinkWithConfiguration)
                {
                    list.Add(item);
                }
            }

            return list;
        }
        /// <summary>
        /// Gets all custom connections from <paramref name="frameOrFrameConfig"/>
        /// </summary>
        /// <param name="frameOrFrameConfig"></param>
        /// <returns></returns>
        public static List<CustomConnectionBaseBase> GetCustomConnectionsFromObject(object frameOrFrameConfig)
        {
            // Delegates to ReflectionUtils.FindPropertiesOfType with no LinkWithConfiguration
            // filter, unlike GetLinkedCustomConnections, so the opening stud helper receives every
            // connection.
            List<CustomConnectionBaseBase> list =
                ReflectionUtils.FindPropertiesOfType<CustomConnectionBaseBase>(frameOrFrameConfig);

            return list;
        }
    }
}
