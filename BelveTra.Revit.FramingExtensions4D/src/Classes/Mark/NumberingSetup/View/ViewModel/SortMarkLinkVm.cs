/*
 * Chooses where sort mark configurations are read from: a location type plus a user path held in
 * the model's first item. Changing either publishes SortMarkConfigurationsPathChangedEvent.
 * NumberingSetupConfigurationVm handles that event by rebuilding its lists and answers with a
 * some-found or none-found event. This class listens for those events and shows its not-found
 * notice only after a none-found event. The auto-detect command writes a detected path into the
 * first item and so triggers the same refresh.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using Prism.Events;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View.ViewModel
{
    public class SortMarkLinkVm : BindableBase
    {
        private SortMarkLink _model;
        private readonly Document _doc;
        private readonly IEventAggregator _eventAggregator;
        private RelayCommand _tryToAutoDetectSortMarkCommand;

        public SortMarkLink Model
        {
            get => _model;
            set => _model = value;
        }

        public SortMarkConfigurationsLocation ConfigurationLocationType
        {
            get => _model.ConfigurationLocationType;
            set
            {
                _model.ConfigurationLocationType = value;

                // Publishing here makes subscribers rebuild their configuration lists for the
                // newly chosen location.
                _eventAggregator.GetEvent<SortMarkConfigurationsPathChangedEvent>().Publish();

                OnPropertyChanged(nameof(ConfigurationLocationType));
            }
        }

        /// <summary>
        /// Computed by the model on each read; no change notification is raised for it.
        /// </summary>
        public string UserSortMarkConfigurationPath => _model.GetUserSortMarkPath();

        public RelayCommand TryToAutoDetectSortMarkCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_tryToAutoDetectSortMarkCommand == null)
                {
                    _tryToAutoDetectSortMarkCommand = new RelayCommand(x =>
                    {
                        if (NumberingSetupConfiguration.AutoDetectSortMarkPath(out string path))
                        {
                            // The detected path replaces the value of the model's first item.
                            _model.Items.FirstOrDefault().Item = path;

                            // Raising Item explicitly reaches LinkToSortMarkChanged, which
                            // publishes the path-changed event so the lists are rebuilt from the
                            // detected path.
                            _model.Items.FirstOrDefault().OnPropertyChanged(nameof(MultiSelectItemWithBrowseCommandModel.Item));
                        }
                        else
                        {
                            MessageBoxUtilities.ShowMessage1("Sort Mark tool not found.", System.Windows.Forms.MessageBoxIcon.Exclamation, true, false);
                        }
                    });
                }

                return _tryToAutoDetectSortMarkCommand;
            }
        }

        /// <summary>
        /// Starts hidden until a none-found event arrives.
        /// </summary>
        private Visibility _sortMarkConfigsNotFoundVisibility = Visibility.Collapsed;
        public SortMarkLinkVm(SortMarkLink model, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _model = model;

            // Only the first item is watched. A model with no items makes this line throw, so at
            // least one item is required.
            _model.Items.FirstOrDefault().PropertyChanged += LinkToSortMarkChanged;

            // Subscribing in the constructor puts these handlers in place before
            // NumberingSetupConfigurationVm publishes its first found or none-found event.
            _eventAggregator.GetEvent<SortMarkConfigurationsSomeConfigurationsFoundEvent>().Unsubscribe(SortMarkConfigurationsSomeConfigurationsFound);
            _eventAggregator.GetEvent<SortMarkConfigurationsSomeConfigurationsFoundEvent>().Subscribe(SortMarkConfigurationsSomeConfigurationsFound);

            _eventAggregator.GetEvent<SortMarkConfigurationsNoneConfigurationsFoundEvent>().Unsubscribe(SortMarkConfigurationsNoneConfigurationsFound);
            _eventAggregator.GetEvent<SortMarkConfigurationsNoneConfigurationsFoundEvent>().Subscribe(SortMarkConfigurationsNoneConfigurationsFound);
        }

        private void LinkToSortMarkChanged(object o, PropertyChangedEventArgs e)
        {
            // Only a change of the path value triggers a refresh; other property changes of the
            // item are ignored.
            if (e.PropertyName == nameof(MultiSelectItemWithBrowseCommandModel.Item))
            {
                _eventAggregator.GetEvent<SortMarkConfigurationsPathChangedEvent>().Publish();
            }
        }

        public void SortMarkConfigurationsSomeConfigurationsFound()
        {
            SortMarkConfigsNotFoundVisibility = Visibility.Collapsed;
        }

        public void SortMarkConfigurationsNoneConfigurationsFound()
        {
            SortMarkConfigsNotFoundVisibility = Visibility.Visible;
        }

        public Visibility SortMarkConfigsNotFoundVisibility
        {
            get => _sortMarkConfigsNotFoundVisibility;
            set => SetProperty(ref _sortMarkConfigsNotFoundVisibility, value);
        }
    }
}
