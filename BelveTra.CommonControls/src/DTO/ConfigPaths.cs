/*
 * Keeps a list of configuration paths and connects it to XML file storage. ConstructRepository
 * builds a repository that reads the whole file through an XmlFullReader. It also hands the
 * repository DefaultDockSettingsFactory, whose Construct builds a default entity with one Personal
 * and one Company entry, neither selected and each with a fresh Guid.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Data.Xml.Implemantations;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Repository.Repositories.Interfaces;

namespace BelveTra.CommonControls.DTO
{
    public class ConfigPaths
    {
        public static IRepository<ConfigPaths> ConstructRepository(string path)
        {
            var reader = new XmlFullReader<ConfigPaths>(path);
            var factory = new DefaultDockSettingsFactory();
            return new XmlFileRepository<ConfigPaths>(path, reader, factory);
        }
        public ConfigPath GetSelected()
        {
            // Returns the first entry flagged as selected, or null when none is, which is the case
            // for the factory's defaults.
            return Configs.FirstOrDefault(x => x.IsSelected == true);
        }

        public List<ConfigPath> Configs { get; set; } = new List<ConfigPath>();
    }

    public class DefaultDockSettingsFactory : IFactory<ConfigPaths>
    {
        public ConfigPaths Construct()
        {
            var entityToCreate = new ConfigPaths();
            entityToCreate.Configs.Add(new ConfigPath()
            {
                Type = PathType.Personal,
                IsSelected = false,
                Uid = System.Guid.NewGuid()
            });

            entityToCreate.Configs.Add(new ConfigPath()
            {
                Type = PathType.Company,
                IsSelected = false,
                Uid = System.Guid.NewGuid()
            });

            return entityToCreate;
        }
    }
}
