using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Data.Xml.Implemantations;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.Model
{
    /// <summary>
    /// Where configuration files are stored: the personal location or one of seven shared ones.
    /// The first switched-on location that exists is used. Stored as XML under the property names.
    /// </summary>
    public class ConfigurationPathConfig : BindableBase
    {
        private bool _personal, _shared, _shared1, _shared2, _shared3, _shared4, _shared5, _shared6;
        private string _personalPath, _sharedPath, _sharedPath1, _sharedPath2, _sharedPath3, _sharedPath4, _sharedPath5, _sharedPath6;

        public bool Personal { get => _personal; set => SetProperty(ref _personal, value); }
        public string PersonalPath { get => _personalPath; set => SetProperty(ref _personalPath, value); }
        public bool Shared { get => _shared; set => SetProperty(ref _shared, value); }
        public string SharedPath { get => _sharedPath; set => SetProperty(ref _sharedPath, value); }
        public bool Shared1 { get => _shared1; set => SetProperty(ref _shared1, value); }
        public string SharedPath1 { get => _sharedPath1; set => SetProperty(ref _sharedPath1, value); }
        public bool Shared2 { get => _shared2; set => SetProperty(ref _shared2, value); }
        public string SharedPath2 { get => _sharedPath2; set => SetProperty(ref _sharedPath2, value); }
        public bool Shared3 { get => _shared3; set => SetProperty(ref _shared3, value); }
        public string SharedPath3 { get => _sharedPath3; set => SetProperty(ref _sharedPath3, value); }
        public bool Shared4 { get => _shared4; set => SetProperty(ref _shared4, value); }
        public string SharedPath4 { get => _sharedPath4; set => SetProperty(ref _sharedPath4, value); }
        public bool Shared5 { get => _shared5; set => SetProperty(ref _shared5, value); }
        public string SharedPath5 { get => _sharedPath5; set => SetProperty(ref _sharedPath5, value); }
        public bool Shared6 { get => _shared6; set => SetProperty(ref _shared6, value); }
        public string SharedPath6 { get => _sharedPath6; set => SetProperty(ref _sharedPath6, value); }

        /// <summary>
        /// Repository of the settings file; a missing file gives the personal location, switched on.
        /// </summary>
        public static IRepository<ConfigurationPathConfig> ConstructRepository(string fileName, string personalPath)
        {
            return ConstructRepository(fileName, new PersonalPathFactory(personalPath));
        }

        public static IRepository<ConfigurationPathConfig> ConstructRepository(string fileName, IFactory<ConfigurationPathConfig> defaultSettingsFactory)
        {
            return new XmlFileRepository<ConfigurationPathConfig>(fileName, new XmlFullReader<ConfigurationPathConfig>(fileName), defaultSettingsFactory);
        }

        /// <summary>
        /// Order: personal, shared, shared 1 to 6. A location counts when it is switched on and
        /// names an existing folder or file. Null when none does.
        /// </summary>
        public string GetPath()
        {
            if (Personal && Exists(PersonalPath)) return PersonalPath;
            if (Shared && Exists(SharedPath)) return SharedPath;
            if (Shared1 && Exists(SharedPath1)) return SharedPath1;
            if (Shared2 && Exists(SharedPath2)) return SharedPath2;
            if (Shared3 && Exists(SharedPath3)) return SharedPath3;
            if (Shared4 && Exists(SharedPath4)) return SharedPath4;
            if (Shared5 && Exists(SharedPath5)) return SharedPath5;
            if (Shared6 && Exists(SharedPath6)) return SharedPath6;
            return null;
        }

        /// <summary>
        /// Makes path the personal location and the one in use (only the personal location stays on).
        /// </summary>
        public void SetPath(string path)
        {
            Shared = Shared1 = Shared2 = Shared3 = Shared4 = Shared5 = Shared6 = false;
            Personal = true;
            PersonalPath = path;
        }

        /// <summary>
        /// The folders of the locations that are switched on and named but missing are created.
        /// </summary>
        public void CreateIfNotExists()
        {
            var locations = new[] { (Personal, PersonalPath), (Shared, SharedPath), (Shared1, SharedPath1), (Shared2, SharedPath2), (Shared3, SharedPath3),
                (Shared4, SharedPath4), (Shared5, SharedPath5), (Shared6, SharedPath6) };
            foreach (var (isOn, path) in locations)
            {
                if (isOn && !string.IsNullOrWhiteSpace(path) && !Exists(path)) Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Every named location, switched on or not, in the order of GetPath.
        /// </summary>
        public List<string> GetAllNotEmptyPaths()
        {
            return new List<string> { PersonalPath, SharedPath, SharedPath1, SharedPath2, SharedPath3, SharedPath4, SharedPath5, SharedPath6 }
                .Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        }

        private static bool Exists(string path)
        {
            return Directory.Exists(path) || File.Exists(path);
        }

        private class PersonalPathFactory : IFactory<ConfigurationPathConfig>
        {
            private readonly string _personalPath;

            public PersonalPathFactory(string personalPath) => _personalPath = personalPath;

            public ConfigurationPathConfig Construct() => new ConfigurationPathConfig { Personal = true, PersonalPath = _personalPath };
        }
    }
}
