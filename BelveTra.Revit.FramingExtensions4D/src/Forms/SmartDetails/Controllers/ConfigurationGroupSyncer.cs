/*
 * Adds to the stored list of available configuration groups each group of a configuration that the
 * store does not already hold, compared with IsEqualTo. Any exception during the sync is caught
 * and dropped, so callers never see a failure.
 */
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    using BelveTra.Repository.Repositories.Interfaces;
    using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;



    public class ConfigurationGroupSyncer
    {
        private readonly IRepositoryWithMaybe<ConfigurationGroupItem> _availableGroupsRepositor = ConfigurationsGroupRepository.GetRepository();

        public void SyncAvailableGroups(ConfigurationGroup configurationGroup)
        {
            try
            {
                if (configurationGroup?.Groups?.Any() == true)
                {
                    foreach (var group in configurationGroup.Groups)
                    {
                        // Get() is read again for every group, so a group saved earlier in this
                        // loop counts as existing for later ones.
                        if (_availableGroupsRepositor.Get().All(existing => !existing.IsEqualTo(group)))
                        {
                            _availableGroupsRepositor.Save(group);
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
