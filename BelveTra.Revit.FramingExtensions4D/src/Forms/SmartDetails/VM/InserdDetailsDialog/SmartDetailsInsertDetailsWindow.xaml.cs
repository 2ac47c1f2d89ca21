/*
 * Backs the insert-details dialog and filters configurations by configuration group. The window
 * takes its view model as DataContext and closes with a true result only when configurations are
 * enabled. FilterByConfigGroupsManager tracks the current group and publishes an event whenever it
 * changes. It also adds a group combobox to the tree configuration window, filters the
 * configuration list by the current group, and adds that group to configurations created or
 * duplicated there.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.UserControls;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs.ConfigurationGroup;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BelveTra.Revit.WPFStyles;
using Autodesk.Revit.DB;
using System.Windows.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog
{
    /// <summary>
    /// The insert details dialog: the configuration group and configuration to insert with, the
    /// selection's counts; OK needs a chosen configuration.
    /// </summary>
    public partial class SmartDetailsInsertDetailsWindow : System.Windows.Window
    {
        private readonly StartInsertingVm _vm;

        public SmartDetailsInsertDetailsWindow(StartInsertingVm vm)
        {
            _vm = vm;
            // DataContext is assigned before InitializeComponent, so the markup's bindings see the
            // view model as soon as they are created.
            DataContext = vm;
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog. While configurations are
            // not enabled, the click does nothing and the dialog stays open.
            if (_vm.GroupsAndConfigurations.IsConfigurationsEnabled)
            {
                DialogResult = true;
            }
        }
    }

    public class FilterByConfigGroupsManager : SmartDetailsFilterConfigurationsByGroupVmBase
    {
        private readonly Prism.Events.IEventAggregator _eventAggregator;

        public FilterByConfigGroupsManager(
            ConfigurationsGroupRepositoryWithNoneAndNotAssigned groupsRepository,
            Prism.Events.IEventAggregator eventAggregator, string currentGroup) 
            : base(groupsRepository, currentGroup)
        {
            _eventAggregator = eventAggregator;
            // Listens to its own change notifications, so a change named CurrentGroup raised by
            // the base class is broadcast through the event aggregator.
            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs?.PropertyName == "CurrentGroup")
            {
                _eventAggregator.GetEvent<SmartDetailsConfigurationGroupChangedEvent>().Publish();
            }
        }

        /// <summary>
        /// Adds a group combobox bound to this object into the window's grid that precedes the
        /// configurations. Any failure is swallowed, leaving the window without the combobox.
        /// </summary>
        public void InserUiControls(BelveTra.CommonControls.UI.TreeConfiguration.TreeConfigMainWindow form)
        {
            
            try
            {
                var grid = form.gridForCustomControlsBeforeConfigurations;

                var cboConfGroups = new ConfigurationGroupCombobox
                {
                    label = { Content = Localization.GetString("globalCaptionGroup") + ": " },
                    DataContext = this
                };

                grid.Children.Add(cboConfGroups);
            }
            catch
            { }
        }

        public List<SmartDetailsConfiguration> Filter(List<SmartDetailsConfiguration> configs)
        {
            // Keeps the configurations whose groups contain the current group. If none match, the
            // predefined configurations are returned instead, so a group with no members still
            // lists them.
            var filtered = configs.Where(x => x.ConfigurationGroup.ContainsGroup(CurrentGroup)).ToList();

            if (!filtered.Any())
            {
                filtered = configs.Where(x => x.IsPedefinedConfig).ToList();
            }

            return filtered.ToList();
        }

        public void OnConfigurationDuplicated(SmartDetailsConfiguration duplicatedConfig)
        {
            AddCurrentGroupToConfigGroups(duplicatedConfig);
        }
        public void OnCreateNewConfiguration(SmartDetailsConfiguration newConfig)
        {
            AddCurrentGroupToConfigGroups(newConfig);
        }

        /// <summary>
        /// Configurations created and duplicated through the window both pass here. The current
        /// group is added only when the configuration has a group list, no equal group is already
        /// present, and the group is valid, so the same group is never added twice.
        /// </summary>
        public void AddCurrentGroupToConfigGroups(SmartDetailsConfiguration duplicatedConfig)
        {
            if (duplicatedConfig?.ConfigurationGroup?.Groups != null)
            {
                if (!duplicatedConfig.ConfigurationGroup.Groups.Any(x => x.IsEqualTo(CurrentGroup)))
                {
                    if (CurrentGroup.IsValidConfigurationGroup())
                    {
                        duplicatedConfig.ConfigurationGroup.Groups.Add(CurrentGroup);
                    }
                }
            }
        }
    }
}
