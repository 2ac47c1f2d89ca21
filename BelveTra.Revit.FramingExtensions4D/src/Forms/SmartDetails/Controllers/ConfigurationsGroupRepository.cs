/*
 * Keeps the available configuration groups in AvailableGroups.xml, inside a Configuration Groups
 * folder under the configuration path, and creates the folder when it is absent. Each instance
 * loads the file once in its constructor and then works on that in-memory list. Every Delete or
 * Save writes the whole list back. When loading yields nothing, a default set is built, sorted and
 * written at once. The derived repository reads the same file but hands out a copy headed by a
 * not-assigned entry.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using BelveTra.CollectionExtensions;
    using BelveTra.Repository.Repositories.Interfaces;
    using BelveTra.Utilities.AppDomainUtils;
    using Model;
    using Model.Configurations;

    public class ConfigurationsGroupRepositoryWithNoneAndNotAssigned: ConfigurationsGroupRepository
    {
        private ConfigurationsGroupRepositoryWithNoneAndNotAssigned()
        {
        }

        public new static ConfigurationsGroupRepositoryWithNoneAndNotAssigned GetRepository()
        {
            return new ConfigurationsGroupRepositoryWithNoneAndNotAssigned();
        }

        /// <summary>
        /// Copies the base list before inserting, so the not-assigned item sits at index 0 for
        /// callers but never enters the stored list or the file.
        /// </summary>
        public override List<ConfigurationGroupItem> Get()
        {
            var list = base.Get().ToList();
            list.Insert(0, ConfigurationGroupItem.GetNotAssignedItem());
            return list;
        }
    }

    public class ConfigurationsGroupRepository : IRepositoryWithMaybe<ConfigurationGroupItem>
    {
        private readonly string _fullPath;

        private readonly ConfigurationGroup _availabelGroups;

        /// <summary>
        /// Protected, so instances come only from GetRepository or a subclass. Each call builds a
        /// fresh instance that rereads the file, so one instance does not see groups another
        /// instance saved after it was built.
        /// </summary>
        protected ConfigurationsGroupRepository()
        {
            var groupsFolder = Path.Combine(ConfigManagerSettings.GetConfigurationPath(), "Configuration Groups");
            if (!Directory.Exists(groupsFolder))
            {
                Directory.CreateDirectory(groupsFolder);
            }

            _fullPath = Path.Combine(groupsFolder, "AvailableGroups.xml");

            // Whenever this yields null, the defaults below are seeded and saved.
            _availabelGroups = ApplicationData.DeserializeXmlFromPath(typeof(ConfigurationGroup), _fullPath, false) as ConfigurationGroup;
            if (_availabelGroups == null)
            {
                // Each default gets a fresh GUID as its Id, so seeding twice gives different Ids
                // for the same names.
                _availabelGroups = new ConfigurationGroup
                {
                    Groups = new List<ConfigurationGroupItem>
                    {
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionStructuralColumns")),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionWalls")),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionFloors")),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionRoofs")),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionStructuralFoundations")),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionStructuralFraming"))
                    }
                };

                if (SmartDetailsGlobalSettings.SmartDetailsToolType.IsMepHanges())
                {
                    _availabelGroups.Groups.AddRange(new List<ConfigurationGroupItem>
                    {
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionDucts")),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionPipes")),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionCableTrays")),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), Ac.Mui.Localization.GetString("globalCaptionConduits")),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), "Round Ducts"),
                        new ConfigurationGroupItem(Guid.NewGuid().ToString(), "Rectangular Ducts"),
                    });
                }

                // Sorting by Name happens only when seeding; groups added later by Save are
                // appended at the end.
                _availabelGroups.Groups = _availabelGroups.Groups.OrderBy(x => x.Name).ToList();
                Persit();
            }
        }

        private void Persit()
        {
            ApplicationData.SerializeXmlWithPath(_availabelGroups, _fullPath);
        }

        public static ConfigurationsGroupRepository GetRepository()
        {
            return new ConfigurationsGroupRepository();
        }

        /// <summary>
        /// Returns the stored list itself, not a copy: changes a caller makes alter this instance's
        /// state but are not written until the next Delete or Save.
        /// </summary>
        public virtual List<ConfigurationGroupItem> Get()
        {
            return _availabelGroups.Groups;
        }

        /// <summary>
        /// Lookup is by Name, not Id; the first group with that name wins.
        /// </summary>
        public Maybe<ConfigurationGroupItem> Get(string name)
        {
            var group = _availabelGroups.Groups.Find(x => x.Name == name);
            return (@group != null) ? Maybe<ConfigurationGroupItem>.Some(@group) : Maybe<ConfigurationGroupItem>.None();
        }

        public void Delete(ConfigurationGroupItem item)
        {
            if (item != null)
            {
                // Removes every group that IsEqualTo the item, duplicates included, and writes the
                // file even when nothing matched.
                _availabelGroups.Groups.RemoveAll(x => x.IsEqualTo(item));
                Persit();
            }
        }

        /// <summary>
        /// Appends without a duplicate check, which ConfigurationGroupSyncer makes before calling.
        /// The file is written even when item is null.
        /// </summary>
        public void Save(ConfigurationGroupItem item)
        {
            if (item != null)
            {
                _availabelGroups.Groups.Add(item);
            }

            Persit();
        }
    }
}
