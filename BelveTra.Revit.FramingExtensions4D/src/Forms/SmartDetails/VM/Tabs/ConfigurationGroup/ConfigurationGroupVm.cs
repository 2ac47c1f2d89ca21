/*
 * Lists every configuration group stored in the repository as a checkable item and keeps the
 * edited configuration's Groups in step with the checked ones. An item starts checked when the
 * model already contains its group. The item view-models publish selection and rename events on
 * this instance's private aggregator, and the handlers rewrite Model.Groups from the checked
 * items. New and Delete change the repository first and then rebuild Items from it, so the list
 * reflects the stored groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs.ConfigurationGroup
{
    public class ConfigurationGroupVm : BindableBase
    {
        private global::BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations.ConfigurationGroup _model;
        private ObservableCollectionEx<ConfigurationGroupItemVm> _items;
        /// <summary>
        /// Each instance creates its own aggregator, so only items built by this instance reach its
        /// handlers.
        /// </summary>
        private readonly IEventAggregator _eventAggregator = new EventAggregator();
        private ICommand _newCommand;
        private ICommand _deleteCommand;
        private readonly IRepositoryWithMaybe<ConfigurationGroupItem> _availableGroupsRepository;

        public global::BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations.ConfigurationGroup Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
            }
        }

        public ObservableCollectionEx<ConfigurationGroupItemVm> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public string DisplayColumnCaption { get; set; } = Ac.Mui.Localization.GetString("globalCaptionConfigurationGroup");
        public string SelectColumnCaption { get; set; } = Ac.Mui.Localization.GetString("globalCaptionAssignConfigurationToGroup");

        public ICommand NewCommand
        {
            get
            {
                if (_newCommand == null)
                {
                    _newCommand = new RelayCommandWithRS(param => New());
                }
                return _newCommand;
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new RelayCommandWithRS(param => Delete(param));
                }
                return _deleteCommand;
            }
        }

        public ConfigurationGroupVm(global::BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations.ConfigurationGroup model, IRepositoryWithMaybe<ConfigurationGroupItem> availableGroupsRepository)
        {
            _availableGroupsRepository = availableGroupsRepository;
            _model = model;
            _items = GetAvailableConfigurationGroups(model);

            _eventAggregator.GetEvent<ConfigurationGroupItemIsSelectedChangedEvent>().Subscribe(GroupItemIsSelectedChanged);
            _eventAggregator.GetEvent<ConfigurationGroupItemNameChangedEvent>().Subscribe(GroupNameChanged);
        }

        public void New()
        {
            string modelName = "New Group";
            int i = 1;
            // Candidate names are tried until the repository has none by that name. If "New Group"
            // is taken, i becomes 2 and "New Group2" is tried next, then "New Group3".
            while (this._availableGroupsRepository.Get(modelName).Value != null)
            {
                modelName = "New Group" + ++i;
            }

            ConfigurationGroupItem item = new ConfigurationGroupItem(Guid.NewGuid().ToString(), modelName);
            _availableGroupsRepository.Save(item);
            // Items is rebuilt rather than appended to, so the new entry's checked state comes
            // from the model like all the others.
            Items = GetAvailableConfigurationGroups(_model);
        }

        private ObservableCollectionEx<ConfigurationGroupItemVm> GetAvailableConfigurationGroups(global::BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations.ConfigurationGroup model)
        {
            // Each stored group becomes a view-model that starts checked when the model contains
            // it and is wired to this aggregator.
            List<ConfigurationGroupItemVm> vmList = _availableGroupsRepository.Get()
                .Select(x => new ConfigurationGroupItemVm(x, model.ContainsGroup(x), _eventAggregator))
                .ToList();
            return new ObservableCollectionEx<ConfigurationGroupItemVm>(vmList);
        }

        public void Delete(object param)
        {
            // Deletion targets the first item highlighted in the UI (IsSelectedInUi), not the
            // checked ones, and the param argument is not read.
            var itemToDeleteVm = Items.FirstOrDefault(x => x.IsSelectedInUi);
            if (itemToDeleteVm != null)
            {
                _availableGroupsRepository.Delete(itemToDeleteVm.Item);
                this.Items = GetAvailableConfigurationGroups(_model);
            }
        }

        public void GroupItemIsSelectedChanged()
        {
            // Model.Groups is replaced with the checked items in list order, so unchecking an item
            // drops it from the model.
            _model.Groups = Items.Where(x => x.IsSelected).Select(x => x.Item).ToList();
        }

        public void GroupNameChanged()
        {
            _model.Groups = Items.Where(x => x.IsSelected).Select(x => x.Item).ToList();
            _availableGroupsRepository.Save((ConfigurationGroupItem)null);
        }
    }
}
