/*
 * View model for a dialog that starts inserting details. It holds the Revit document and builds a
 * grouped list of configurations from a settings repository when it is constructed. The EditType
 * command runs EditTypes, which calls the host-supplied ShowConfigs delegate and then rebuilds
 * GroupsAndConfigurations from the configuration path, keeping the current group and the selected
 * configuration. ValidCount, ShowWarnings and GroupsAndConfigurations raise PropertyChanged so
 * that bound views refresh. ShowConfigs must be assigned before the edit command has any effect.
 */
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.WPFStyles.Base;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog
{
    public class StartInsertingVm : INotifyPropertyChanged
    {
        private readonly Autodesk.Revit.DB.Document _doc;
        /// <summary>
        /// Set by the host. EditTypes passes it the selected configuration name and true. While it
        /// is null, editing does nothing.
        /// </summary>
        public Func<string, bool, SMResult> ShowConfigs;

        public DefaultConfigurationNameProvider DefaultConfigInfo { get; set; }

        private ICommand _editType;
        private SmartDetailsFilterConfigurationsByGroupVm _groupsAndConfigurations;

        public ICommand EditType
        {
            get
            {
                // Created lazily on the first get. The parameter is ignored and the command can
                // always execute.
                if (_editType == null)
                {
                    _editType = new RelayCommandWithRS((param) => EditTypes(),
                                                (param) => true);
                }
                return _editType;
            }
            set
            {
                _editType = value;
            }
        }

        private int _validCount;

        public int ValidCount
        {
            get
            {
                return _validCount;
            }
            set
            {
                _validCount = value;
                OnPropertyChanged("ValidCount");
            }
        }

        public string PluralElementValidCount
        {
            get
            {
                // Only exactly 1 gets the singular caption. For example, 0 or 2 both return the
                // "elements" caption or its localized form.
                if (ValidCount == 1)
                {
                    return Ac.Mui.Localization.GetString("globalCaptionElement", "element");
                }
                else
                {
                    return Ac.Mui.Localization.GetString("globalCaptionElements", "elements");
                }
            }
        }
        public void EditTypes()
        {
            if (ShowConfigs != null)
            {
                SMResult result = ShowConfigs(GroupsAndConfigurations.SelectedConfigurationName, true);
                // Rebuilt after ShowConfigs returns so that configurations edited in that dialog
                // are read again. The path comes from ConfigManagerSettings, not from the
                // constructor's path. CurrentGroup and SelectedConfigurationName are read from the
                // old instance before the replacement is assigned, so the user's group and
                // selection carry over. Assigning through the property raises PropertyChanged.
                GroupsAndConfigurations = new SmartDetailsFilterConfigurationsByGroupVm(new SettingsConfigurationRepository(Controllers.ConfigManagerSettings.GetConfigurationPath(), _doc),
                                                                                        ConfigurationsGroupRepositoryWithNoneAndNotAssigned.GetRepository(),
                                                                                        currentGroup: GroupsAndConfigurations.CurrentGroup,
                                                                                        activeConfigurationName: GroupsAndConfigurations.SelectedConfigurationName);
            }
        }
        public SelectedElementsForInserting SelectedInfo { get; set; } = new SelectedElementsForInserting();

        public string InfoLabel { get; set; } = "";
        private bool _showWarnings;

        public bool ShowWarnings
        {
            get
            {
                return _showWarnings;
            }
            set
            {
                _showWarnings = value;
                OnPropertyChanged("ShowWarnings");
            }
        }

        private DimensioningConfigItem _dimesnioningConfig = new DimensioningConfigItem();

        public StartInsertingVm(bool init, Autodesk.Revit.DB.Document doc, string path, string defaultFilePath = "", ConfigurationGroupItem currentGroup = null, string activeGroupName = null)
        {
            _doc = doc;
            // Without a group, the active group is chosen by activeGroupName, which may be null.
            // With a group, the selected configuration starts at the repository's default
            // configuration name.
            if (currentGroup == null)
            {
                // Assigned to the field directly, so no change notification fires during
                // construction.
                _groupsAndConfigurations = new SmartDetailsFilterConfigurationsByGroupVm(new SettingsConfigurationRepository(path, doc),
                                                                                        ConfigurationsGroupRepositoryWithNoneAndNotAssigned.GetRepository(),
                                                                                        activeGroupName: activeGroupName);
            }
            else
            {
                // Kept in a local so that its DefaultConfigInfo can supply the active
                // configuration name for the same repository instance.
                var settingsConfigurationRepository = new SettingsConfigurationRepository(path, doc);
                _groupsAndConfigurations = new SmartDetailsFilterConfigurationsByGroupVm(settingsConfigurationRepository,
                                                                            ConfigurationsGroupRepositoryWithNoneAndNotAssigned.GetRepository(),
                                                                            currentGroup: currentGroup,
                                                                            activeConfigurationName: settingsConfigurationRepository.DefaultConfigInfo.ConfigurationName);
            }
        }

        public DimensioningConfigItem DimesnioningConfig { get => _dimesnioningConfig; set => _dimesnioningConfig = value; }

        /// <summary>
        /// The setter notifies bindings, so views switch to the new instance that EditTypes
        /// creates.
        /// </summary>
        public SmartDetailsFilterConfigurationsByGroupVm GroupsAndConfigurations { get => _groupsAndConfigurations; set { _groupsAndConfigurations = value; OnPropertyChanged("GroupsAndConfigurations"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
