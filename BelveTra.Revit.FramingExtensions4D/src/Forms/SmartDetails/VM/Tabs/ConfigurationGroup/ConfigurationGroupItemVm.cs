/*
 * Wraps a ConfigurationGroupItem as a selectable list entry and turns its property changes into
 * Prism events on an aggregator shared with the owning list view-model. A Name change publishes
 * one parameterless event and an IsSelected change publishes another, so the list can rebuild its
 * model's groups. The file also defines the tab for this page, which sets its tag, image and
 * localized caption.
 */
using System.ComponentModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs.ConfigurationGroup
{
    public class ConfigurationGroupItemVm : SelectItemModel<ConfigurationGroupItem>
    {
        private readonly IEventAggregator _eventAggregator;

        public bool IsSelectedInUi { get; set; }
        public bool AllowToEditItem { get; set; } = true;

        public ConfigurationGroupItemVm(ConfigurationGroupItem item, bool isSelected
            , IEventAggregator eventAggregator) : base(item, isSelected)
        {
            _eventAggregator = eventAggregator;
            item.PropertyChanged += ItemOnPropertyChanged;
            // Both the item and this wrapper feed the same handler, so a Name or IsSelected change
            // from either one is published.
            PropertyChanged += ItemOnPropertyChanged;
        }

        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                _eventAggregator.GetEvent<ConfigurationGroupItemNameChangedEvent>().Publish();
            }
            else if (e.PropertyName == nameof(IsSelected))
            {
                _eventAggregator.GetEvent<ConfigurationGroupItemIsSelectedChangedEvent>().Publish();
            }
        }
    }

    public class ConfigurationGroupTab : MouseMoveChangeImageTabBase
    {
        public ConfigurationGroupTab()
        {
            TAG = "ConfigurationGroupTab";
            TabInnerImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\SmartDetails\\Resources\\Images\\ConfigurationGroup.png";
            DisplayName = Ac.Mui.Localization.GetString("globalCaptionConfigurationGroup");
        }
    }
}
