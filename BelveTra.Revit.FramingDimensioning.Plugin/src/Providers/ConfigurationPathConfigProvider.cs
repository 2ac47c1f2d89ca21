/*
 * Supplies a ConfigurationPathConfig on every Provide call by passing the stored initial path and
 * paths-config location to ConfigurationPathConfig.GetSettings, with the two flags fixed at true
 * and false.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Utilities.AppDomainUtils;
using S = BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers {
    public class ConfigurationPathConfigProvider : IProvider<S.ConfigurationPathConfig> {
        private string _initialPath;
        private string _pathsConfigLocation;

        public ConfigurationPathConfigProvider(string initialPath, string pathsConfigLocation) {
            _initialPath = initialPath;
            _pathsConfigLocation = pathsConfigLocation;
        }

        public S.ConfigurationPathConfig Provide() {
            return S.ConfigurationPathConfig.GetSettings( true, _initialPath, _pathsConfigLocation, false);
        }
    }
}
