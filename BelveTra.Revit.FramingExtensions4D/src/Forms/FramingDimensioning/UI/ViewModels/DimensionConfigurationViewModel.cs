using System.Collections.Generic;
using BelveTra.Common.Model;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels
{
    /// <summary>
    /// Edits the rule by which one picked element is dimensioned: its dimension type, offset and
    /// total dimensions.
    /// </summary>
    public class DimensionConfigurationViewModel : ViewModelBaseForDetails
    {
        private readonly IDimensionTypesRepository _dimensionTypesRepository;
        private ElementMeasureRule _rule;

        public DimensionConfigurationViewModel(IEventAggregator eventAggregator, IDimensionTypesRepository dimensionTypesRepository, IDimensionTypesRepository tagTypesRepository)
        {
            _dimensionTypesRepository = dimensionTypesRepository;
        }

        public List<DisplayModel> DimensionTypes { get; private set; } = new List<DisplayModel>();

        /// <summary>
        /// A stored dimension type that the document no longer has is replaced by one of the same
        /// name, else by the first type.
        /// </summary>
        public ElementMeasureRule Rule
        {
            get => _rule;
            set
            {
                _rule = value;
                DimensionTypes = _dimensionTypesRepository.Get();
                _rule.DimensionType = LoadDimensionDisplayModels(_dimensionTypesRepository, DimensionTypes, _rule.DimensionType);
                OnPropertyChanged(nameof(DimensionTypes));
                OnPropertyChanged();
            }
        }
    }
}
