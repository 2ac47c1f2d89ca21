/*
 * Backs the configuration picker shown before assemblies are made. It lists the configuration
 * names from the repository, tracks the chosen one and lets the user edit configurations through
 * the ShowConfigs callback. After editing, the repository is read again from the document so the
 * list matches what was saved, and the selection moves to the configuration that is reported back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// View model of the dialog that picks the workshop (assembly drawing) configuration before
    /// assemblies are created or updated, the Smart Assemblies counterpart of StartInsertingVm.
    /// </summary>
    public class StartDimensioningVM : INotifyPropertyChanged
    {
        private readonly Document _doc;
        private AssemblyViewConfigRepository _repository;
        private string _selectedConfigurationName;
        private ICommand _editType;

        /// <summary>
        /// Set by the code that shows the configurations window, which gets the selected name and
        /// true; EditTypes does nothing while this is null.
        /// </summary>
        public Func<string, bool, SMResult> ShowConfigs;

        public SelectedElementsForInserting SelectedInfo { get; set; } = new SelectedElementsForInserting();

        public StartDimensioningVM(bool init, Document doc, AssemblyViewConfigRepository repository)
        {
            _doc = doc;
            _repository = repository;
            // With init, the repository's default configuration is preselected; with no repository
            // the selection stays null.
            if (init)
                _selectedConfigurationName = _repository?.DefaultConfigInfo.ConfigurationName;
        }

        /// <summary>
        /// Built anew on each read, so raising PropertyChanged for it makes a bound list show the
        /// reloaded repository. Without a repository it is an empty list.
        /// </summary>
        public List<string> ConfigurationNames =>
            _repository?.Configurations.Select(x => x.Item.ConfigurationName).ToList() ?? new List<string>();

        public string SelectedConfigurationName
        {
            get => _selectedConfigurationName;
            set
            {
                _selectedConfigurationName = value;
                OnPropertyChanged(nameof(SelectedConfigurationName));
            }
        }

        public ICommand EditType => _editType ?? (_editType = new RelayCommandWithRS(param => EditTypes(), param => true));

        /// <summary>
        /// Opens the workshop configurations for editing, then reads them again and selects the one
        /// that was current when the window closed.
        /// </summary>
        public void EditTypes()
        {
            if (ShowConfigs == null)
                return;
            SMResult result = ShowConfigs(SelectedConfigurationName, true);
            _repository = AssemblyViewConfigRepository.GetRepository(_doc);
            OnPropertyChanged(nameof(ConfigurationNames));
            // A blank Last keeps the previous selection, which may no longer be in the reloaded
            // list.
            if (!string.IsNullOrWhiteSpace(result?.Last))
                SelectedConfigurationName = result.Last;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
