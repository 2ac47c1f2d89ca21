/*
 * Base view model that exposes the group list from the repository and the currently chosen group.
 * The current group starts as the Not Assigned item. It changes only when the constructor finds a
 * matching name or when a caller sets CurrentGroup, which raises change notification.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.WPFStyles.Base;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog
{
    public class SmartDetailsFilterConfigurationsByGroupVmBase : BindableBase
    {
        protected readonly ConfigurationsGroupRepositoryWithNoneAndNotAssigned GroupsRepository;

        /// <summary>
        /// Default value used when no group name is given or the name is not found.
        /// </summary>
        protected ConfigurationGroupItem _currentGroup = ConfigurationGroupItem.GetNotAssignedItem();

        /// <summary>
        /// ctor
        /// </summary>
        public SmartDetailsFilterConfigurationsByGroupVmBase(
            ConfigurationsGroupRepositoryWithNoneAndNotAssigned groupsRepository, string currentGroup)
        {
            GroupsRepository = groupsRepository;

            // A name that matches no available group leaves the Not Assigned default in place.
            if (currentGroup != null && 
                AvailableGroups.Any(x => x.Name == currentGroup))
            {
                CurrentGroup = AvailableGroups.First(x => x.Name == currentGroup);
            }
        }
        /// <summary>
        /// Calls the repository on every read, so each access reflects the repository's current
        /// contents.
        /// </summary>
        public IEnumerable<ConfigurationGroupItem> AvailableGroups => GroupsRepository.Get();

        public virtual ConfigurationGroupItem CurrentGroup
        {
            get => _currentGroup;
            set => SetProperty(ref _currentGroup, value);
        }
    }
}
