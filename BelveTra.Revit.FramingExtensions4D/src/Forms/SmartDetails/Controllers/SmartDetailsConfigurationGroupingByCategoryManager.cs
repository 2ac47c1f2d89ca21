/*
 * Prepares the configuration grouping view. Init picks the category to show, binds a new
 * ConfigurationsGroupingByCategory to the container as its DataContext, and selects a
 * configuration in the combo box. The constructor subscribes to the current-category-changed event
 * from the given aggregator. isUpdate decides whether a configuration read from an element
 * replaces the combo box list or only overrides the category.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    using System.Windows.Controls;
    using Ac.Mui;

    using BelveTra.Repository.Common;
    using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
    using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
    using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;

    using global::Prism.Events;

    public class SmartDetailsConfigurationGroupingByCategoryManager
    {
        private readonly ComboBox _cbConfigs;
        private readonly bool _isUpdate;

        private readonly IEventAggregator _eventAggregator;

        private readonly System.Windows.FrameworkElement _uiContainer;

        public SmartDetailsConfigurationGroupingByCategoryManager(System.Windows.FrameworkElement uiContainer, ComboBox cbConfigs, bool isUpdate, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _uiContainer = uiContainer;
            _cbConfigs = cbConfigs;
            _isUpdate = isUpdate;

            // Unsubscribing first keeps this handler from being registered twice on the event.
            _eventAggregator.GetEvent<SmartDetailsConfgurationViewCurrentCategoryChangedEvent>().Unsubscribe(CurrentCategoryChanged);
            _eventAggregator.GetEvent<SmartDetailsConfgurationViewCurrentCategoryChangedEvent>().Subscribe(CurrentCategoryChanged);
        }

        private void CurrentCategoryChanged()
        {
            if (_isUpdate)
            {
            }
        }

        public void Init(DeserializedObjectFromFile<SmartDetailsConfiguration> defaultCurrent, SmartDetailsConfiguration externalConfigFromElement = null)
        {
            var categoryToModify = this.GetCategoryToModify(defaultCurrent, externalConfigFromElement);

            _uiContainer.DataContext = new ConfigurationsGroupingByCategory(categoryToModify);
            _cbConfigs.SelectedItem = defaultCurrent?.Item;
            // The cases are checked in order. A single-item list is always selected at index 0.
            // Otherwise, outside update mode, an element's configuration replaces the whole item
            // source and is selected. Otherwise the default item is selected again.
            if (this._cbConfigs.Items.Count == 1)
            {
                this._cbConfigs.SelectedIndex = 0;
            }
            else if (externalConfigFromElement != null && !_isUpdate)
            {
                this._cbConfigs.ItemsSource = new System.Collections.Generic.List<SmartDetailsConfiguration> { externalConfigFromElement };
                this._cbConfigs.SelectedIndex = 0;
            }
            else
            {
                this._cbConfigs.SelectedItem = defaultCurrent?.Item;
            }
        }

        private string GetCategoryToModify(DeserializedObjectFromFile<SmartDetailsConfiguration> defaultCurrent, SmartDetailsConfiguration externalConfigFromElement)
        {
            // Starts from the localized Walls caption when there is no default configuration.
            string categoryToModify = Localization.GetString("globalCaptionWalls");
            if (defaultCurrent != null)
            {
                categoryToModify = defaultCurrent.Item.ElementCategory;
            }

            // Only the default path goes through the folder-to-display-name conversion; the
            // element's category set below is returned unchanged.
            categoryToModify = SmartDetailsGlobalSettings.ConvertFromRepositoryFolderNameToCategoryDisplayName(categoryToModify);

            // In update mode, with an element configuration and a non-empty default category, the
            // element's category wins over the default.
            if (defaultCurrent != null && defaultCurrent.Item != null && defaultCurrent.Item.ElementCategory != string.Empty && this._isUpdate && externalConfigFromElement != null)
            {
                categoryToModify = externalConfigFromElement.ElementCategory;
            }

            return categoryToModify;
        }
    }
}
