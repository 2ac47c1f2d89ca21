using System.IO;
using System.Windows;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Common.UI
{
    /// <summary>
    /// Place, size and expanded state of a window, kept as XML in the "Tool Settings" folder of
    /// the application data.
    /// </summary>
    public class ConfigurableWindowSettings
    {
        public Point WindowLocation { get; set; }
        public Size WindowSize { get; set; }
        public bool IsExpanded { get; set; }

        /// <summary>
        /// The saved settings, or null when there are none or they cannot be read.
        /// </summary>
        public static ConfigurableWindowSettings Get(string fileName)
        {
            try
            {
                return ApplicationData.DeserializeXmlFromPath(typeof(ConfigurableWindowSettings), GetPath(fileName)) as ConfigurableWindowSettings;
            }
            catch
            {
                return null;
            }
        }

        public void Pesisit(string fileName)
        {
            Serializer.SerializeXml(this, GetPath(fileName));
        }

        private static string GetPath(string fileName) =>
            Path.Combine(ApplicationData.GetFolderInApplicationDataAndToolFolder("Tool Settings"), fileName);
    }
}
