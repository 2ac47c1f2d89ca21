using System.IO;
using System.Windows.Input;
using System.Xml.Serialization;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// The Revit template project that smart assemblies take their sheets, views and standards
    /// from, kept in RevitTemplateFilesConfig.xml in the tool's application data folder.
    /// </summary>
    public class ConfigureRevitTemplateFilesConfig
    {
        public static string ConfigFileName = "RevitTemplateFilesConfig.xml";

        private static ConfigureRevitTemplateFilesConfig _settings;

        /// <summary>Full path of the template project (.rvt).</summary>
        public string TemplateFilePath { get; set; } = string.Empty;

        /// <summary>Run by the Import button of the ConfigureFilePaths dialog.</summary>
        [XmlIgnore]
        public ICommand Import { get; set; }

        private static string FullPath => Path.Combine(ApplicationData.GetApplicationDataAndToolFolder(), ConfigFileName);

        /// <summary>
        /// The stored settings, read once and again when reload; new empty settings when none are stored.
        /// </summary>
        public static ConfigureRevitTemplateFilesConfig GetSettings(bool reload)
        {
            if (_settings == null || reload)
            {
                _settings = ApplicationData.DeserializeXmlFromPath(typeof(ConfigureRevitTemplateFilesConfig), FullPath) as ConfigureRevitTemplateFilesConfig
                    ?? new ConfigureRevitTemplateFilesConfig();
            }
            return _settings;
        }

        public void Persist()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
            ApplicationData.SerializeXmlWithPath(this, FullPath);
            _settings = this;
        }

        /// <summary>The configured template project when that file exists; empty otherwise.</summary>
        public static string GetTemplateFileIfExists()
        {
            string path = GetSettings(false).TemplateFilePath;
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : string.Empty;
        }
    }
}
