using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Xml.Serialization;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// The configuration locations of a tool, kept in PathConfiguration.xml in the folder the
    /// tool names (its application data folder when none is named). The file's root is named as
    /// the base's, which stores the same locations.
    /// </summary>
    [XmlRoot("ConfigurationPathConfig"), XmlType("SmartAssembliesConfigurationPathConfig")]
    public class ConfigurationPathConfig : BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.Model.ConfigurationPathConfig
    {
        public static string ConfigFileName = "PathConfiguration.xml";

        private string _pathsConfigLocation;

        /// <summary>
        /// Saves to the folder the settings were read from; bound to the Save button of ConfigurePaths.
        /// </summary>
        [XmlIgnore]
        public ICommand Save => new RelayCommand(o => Persist(_pathsConfigLocation));

        /// <summary>
        /// The stored settings of pathsConfigLocation. When none are stored, null unless
        /// showDialogOnNull: then the personal location appFolder, switched on, which the user
        /// confirms in ConfigurePaths unless isAllreadyConfigured.
        /// </summary>
        public static ConfigurationPathConfig GetSettings(bool showDialogOnNull, string appFolder, string pathsConfigLocation = null, bool isAllreadyConfigured = false)
        {
            string fullPath = Path.Combine(pathsConfigLocation ?? ApplicationData.GetApplicationDataAndToolFolder(), ConfigFileName);
            var settings = ApplicationData.DeserializeXmlFromPath(typeof(ConfigurationPathConfig), fullPath) as ConfigurationPathConfig;
            if (settings == null && showDialogOnNull)
            {
                settings = new ConfigurationPathConfig { Personal = true, PersonalPath = appFolder };
                settings._pathsConfigLocation = pathsConfigLocation;
                if (!isAllreadyConfigured)
                    ShowConfigurePaths(settings);
            }
            if (settings != null)
                settings._pathsConfigLocation = pathsConfigLocation;
            return settings;
        }

        // A method of its own, so that reading stored settings needs no WPF.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowConfigurePaths(ConfigurationPathConfig settings)
        {
            new ConfigurePaths("") { DataContext = settings }.ShowDialog();
        }

        /// <summary>
        /// Writes PathConfiguration.xml into pathsConfigLocation, or into the tool's application
        /// data folder when it is null.
        /// </summary>
        public void Persist(string pathsConfigLocation)
        {
            string folder = pathsConfigLocation ?? ApplicationData.GetApplicationDataAndToolFolder();
            Directory.CreateDirectory(folder);
            ApplicationData.SerializeXmlWithPath(this, Path.Combine(folder, ConfigFileName));
        }

        /// <summary>
        /// Moves the settings to the folder pathsConfigLocation: Save writes them there from now on.
        /// </summary>
        public void SetExternalConfigurationPath(string pathsConfigLocation)
        {
            _pathsConfigLocation = pathsConfigLocation;
        }

        public void SetAllPathToFalse()
        {
            Personal = Shared = Shared1 = Shared2 = Shared3 = Shared4 = Shared5 = Shared6 = false;
        }
    }
}
