using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Events;
using BelveTra.Revit.WPFStyles.Base;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels
{
    /// <summary>
    /// The common settings of the configuration selected in the tree window; edits go straight
    /// into that configuration and are saved with it.
    /// </summary>
    public class ConfigurationSettingsMainViewModel : ViewModelBaseForDetails
    {
        private MeasureConfiguration _configuration;

        public ConfigurationSettingsMainViewModel(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<MeasureConfigurationChangeEvent>().Subscribe(c => Configuration = c.Model);
            OkCommand = new RelayCommand(o => CloseView(true));
        }

        public MeasureConfiguration Configuration
        {
            get => _configuration;
            private set
            {
                _configuration = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand OkCommand { get; }
    }
}
