/*
 * Lets the user pick a configuration group and then see only the settings configurations that
 * belong to it. The constructor resolves the starting group in three steps: the requested group
 * name, then the group stored in the repository's default configuration info, then the Not
 * Assigned item. Every group change is written back to DefaultConfigInfo.GroupName and raises a
 * change notice for AvailableConfigurations. Re-reading that list recomputes
 * IsConfigurationsEnabled and may replace SelectedConfigurationName with a placeholder, so the
 * three properties stay in step through that getter.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.General.DragDrop;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog
{
    public class SmartDetailsFilterConfigurationsByGroupVm : SmartDetailsFilterConfigurationsByGroupVmBase
    {
        private readonly SettingsConfigurationRepository _configurationsRepository;

        private bool _isConfigurationsEnabled = false;

        /// <summary>
        /// Convenience overload that preselects the default configuration's name and passes no
        /// explicit group, so the group is resolved from activeGroupName or the defaults.
        /// </summary>
        public SmartDetailsFilterConfigurationsByGroupVm(
            SettingsConfigurationRepository configurationsRepository, 
            ConfigurationsGroupRepositoryWithNoneAndNotAssigned groupsRepository, 
            string activeGroupName) 
            : 
            this(configurationsRepository, groupsRepository, activeGroupName, 
                null, configurationsRepository.DefaultConfigInfo.ConfigurationName)
        {
        }

        /// <summary>
        /// ctor
        /// </summary>
        public SmartDetailsFilterConfigurationsByGroupVm(
            SettingsConfigurationRepository configurationsRepository,
            ConfigurationsGroupRepositoryWithNoneAndNotAssigned groupsRepository,
            string activeGroupName = null,
            ConfigurationGroupItem currentGroup = null,
            string activeConfigurationName = null)
            : base(groupsRepository, null)
        {
            SelectedConfigurationName = activeConfigurationName;
            // Must be assigned before any CurrentGroup assignment below, because the setter writes
            // into this repository's DefaultConfigInfo.
            _configurationsRepository = configurationsRepository;

            if (currentGroup == null)
            {
                var defaultIsSetUp = false;

                // If activeGroupName is, for example, "Walls" but no available group has that
                // name, defaultIsSetUp stays false and the default-config fallback below is used.
                if (!string.IsNullOrWhiteSpace(activeGroupName))
                {
                    var grp = AvailableGroups.FirstOrDefault(x => x.Name == activeGroupName);
                    if (grp != null)
                    {
                        CurrentGroup = grp;
                        defaultIsSetUp = true;
                    }
                }

                if (!defaultIsSetUp)
                {
                    var grp = AvailableGroups.FirstOrDefault(x => x.Name == configurationsRepository.DefaultConfigInfo.GroupName);
                    if (grp != null)
                    {
                        CurrentGroup = grp;
                    }
                    else
                    {
                        // Used when neither the requested group nor the default configuration's
                        // group exists among AvailableGroups.
                        CurrentGroup = ConfigurationGroupItem.GetNotAssignedItem();
                    }
                }
            }
            else
            {
                // An explicit group object is taken as is, without checking that it appears in
                // AvailableGroups.
                CurrentGroup = currentGroup;
            }
        }

        public IEnumerable<SmartDetailsConfiguration> AvailableConfigurations
        {
            get
            {
                // The Where is deferred, so the returned sequence re-runs the filter against the
                // repository each time it is enumerated; Any below enumerates it once more.
                var selectedGroupConfigs = _configurationsRepository.Configurations
                    .Select(x => x.Item)
                    .Where(x => x.ConfigurationGroup.ContainsGroup(CurrentGroup));

                // The getter has side effects: each read refreshes the enabled flag that bindings
                // use.
                IsConfigurationsEnabled = selectedGroupConfigs.Any();
                if (!IsConfigurationsEnabled)
                {
                    // An empty or null selection is left as is; only a real name is swapped for
                    // the placeholder so that it matches the single placeholder item returned.
                    if (!string.IsNullOrEmpty(SelectedConfigurationName))
                    {
                        SelectedConfigurationName = "-- No Configurations --";
                    }
                    // A one-item placeholder list is returned instead of an empty one, so the list
                    // still shows the "-- No Configurations --" text.
                    return new List<SmartDetailsConfiguration>()
                    {
                        new SmartDetailsConfiguration()
                        {
                            ConfigurationName = "-- No Configurations --"
                        }
                    };
                }

                return selectedGroupConfigs;
            }
        }

        public override ConfigurationGroupItem CurrentGroup
        {
            get => _currentGroup;
            set
            {
                SetProperty(ref _currentGroup, value);

                // Persists the chosen group as the default, so a later dialog built with the first
                // constructor starts on this group.
                _configurationsRepository.DefaultConfigInfo.GroupName = value.Name;

                SetProperty(ref _currentGroup, value);
                // Makes bindings re-read AvailableConfigurations, which in turn updates
                // IsConfigurationsEnabled for the new group.
                OnPropertyChanged(nameof(AvailableConfigurations));
            }
        }

        private string _selectedConfigurationName = "";

        public string SelectedConfigurationName
        {
            get => _selectedConfigurationName;
            set => SetProperty(ref _selectedConfigurationName, value);
        }

        public bool IsConfigurationsEnabled
        {
            get => _isConfigurationsEnabled;
            set => SetProperty(ref _isConfigurationsEnabled, value);
        }

        public SettingsConfigurationRepository ConfigurationsRepository => _configurationsRepository;
    }
}
