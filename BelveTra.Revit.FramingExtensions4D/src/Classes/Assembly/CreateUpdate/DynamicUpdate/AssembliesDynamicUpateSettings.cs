using System.IO;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate
{
    /// <summary>
    /// Whether smart assemblies are updated as their elements change (the main assembly and copies
    /// mode); kept in the tool's folder.
    /// </summary>
    public class AssembliesDynamicUpateSettings
    {
        public static string FileName = "AssembliesDynamicUpdateSettings.xml";

        public bool EnableDynamicUpdate { get; set; }

        public AssembliesDynamicUpateSettings()
        {
        }

        private static string GetPath() => Path.Combine(ApplicationData.GetApplicationDataAndToolFolder(), FileName);

        /// <summary>
        /// The saved settings, or new ones (dynamic update off) when none were saved.
        /// </summary>
        public static AssembliesDynamicUpateSettings Get()
        {
            try
            {
                if (File.Exists(GetPath()) && ApplicationData.DeserializeXmlFromPath(typeof(AssembliesDynamicUpateSettings), GetPath()) is AssembliesDynamicUpateSettings settings)
                {
                    return settings;
                }
            }
            catch
            {
            }
            return new AssembliesDynamicUpateSettings();
        }

        public void Pesisit()
        {
            ApplicationData.SerializeXmlWithPath(this, GetPath());
        }
    }
}
