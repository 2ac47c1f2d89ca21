using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.Repository.Common;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;

namespace BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations
{
    /// <summary>
    /// The Smart Assemblies dimensioning configurations: one Xml file each in the dimensioning
    /// configurations folder, where SmartAssembliesSettingsVM.Persist writes them.
    /// </summary>
    public class AssemblyWorkshopConfigRepository
    {
        public IEnumerable<DeserializedObjectFromFile<SmartAssembliesSettingsVM>> Configurations { get; private set; }

        /// <summary>
        /// The configurations as they are on disk now; files of other types are skipped.
        /// </summary>
        public static AssemblyWorkshopConfigRepository GetRepository()
        {
            string path = GLOBAL_PARAMETERS.GetDimensioningConfigPath();
            Directory.CreateDirectory(path);
            return new AssemblyWorkshopConfigRepository
            {
                Configurations = new SerializedTypeProvider(path).GetObjectsAndFileInfoFromPath<SmartAssembliesSettingsVM>(true)
            };
        }

        public List<SmartAssembliesSettingsVM> GetConfigBaseInfo()
        {
            return Configurations.Where(c => c != null && c.Item != null).Select(c => c.Item).ToList();
        }
    }
}
