/*
 * Backs the window that edits one element dimension rule, which lives on the wrapped
 * DimensionConfigurationViewModel; the commands close the view with true after a save or with
 * false on cancel.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.WPFStyles.Base;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels
{
    /// <summary>
    /// The window of the element dimension rule: Load reads the stored rule, Save stores it under
    /// the given name and closes the window.
    /// </summary>
    public class DimensionConfigurationMainViewModel : ViewModelBaseForDetails
    {
        private readonly IRepository<ElementMeasureRule> _repository;
        private readonly IProvider<ElementMeasureRule> _ruleProvider;
        /// <summary>
        /// Fixed at construction, it always replaces the rule's own name on save.
        /// </summary>
        private readonly string _name;

        public DimensionConfigurationMainViewModel(DimensionConfigurationViewModel dimensionConfigurationViewModel,
            IRepository<ElementMeasureRule> repository, IProvider<ElementMeasureRule> ruleProvider, IEventAggregator eventAggregator, string name)
        {
            DimensionConfigurationViewModel = dimensionConfigurationViewModel;
            _repository = repository;
            _ruleProvider = ruleProvider;
            _name = name;
            SaveCommand = new RelayCommand(ExecuteSaveCommand);
            CancelCommand = new RelayCommand(o => CloseView(false));
        }

        public DimensionConfigurationViewModel DimensionConfigurationViewModel { get; }

        public DocumentContainer DocHolder { get; set; }

        public RelayCommand SaveCommand { get; }
        public RelayCommand CancelCommand { get; }

        /// <summary>
        /// Load must run before SaveCommand, since the save reads and renames the rule that Load
        /// placed on DimensionConfigurationViewModel.
        /// </summary>
        public void Load()
        {
            DimensionConfigurationViewModel.Rule = _ruleProvider.Provide();
        }

        private void ExecuteSaveCommand(object obj)
        {
            ElementMeasureRule rule = DimensionConfigurationViewModel.Rule;
            rule.Name = _name;
            _repository.Save(rule);
            // The view closes only after the repository save returns, so a throwing save leaves
            // the window open.
            CloseView(true);
        }
    }
}
