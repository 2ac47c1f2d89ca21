/*
 * Drives a two-choice combo box that decides how shared nested elements are measured, either
 * separately or combined with the main element. The choice is not kept in the view model:
 * CurrentItem reads and writes the NestedElementsMeasurementType field of the NestedElementsConfig
 * passed in, so that config always holds the current selection. Visibility of the control is
 * changed from outside through SetVisibility, since the property setter is private.
 */
using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.Common.Model;
using System.Collections.ObjectModel;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using System.Windows;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Models
{
    public class NestedElementsFilteringComboboxVm : ComboBoxVm<NestedElementsFiltering>
    {
        private readonly NestedElementsConfig _model;

        private Visibility _nestedElementsFilteringVisibility = Visibility.Visible;

        public Visibility NestedElementsFilteringVisibility
        {
            get { return _nestedElementsFilteringVisibility; }
            private set { SetProperty(ref _nestedElementsFilteringVisibility, value); }
        }

        public NestedElementsFilteringComboboxVm(NestedElementsConfig model)
        {
            _model = model;
            Init();
        }

        /// <summary>
        /// Leaves the config unset, so reading or writing CurrentItem on an instance built this way
        /// dereferences a null model and throws.
        /// </summary>
        public NestedElementsFilteringComboboxVm()
        {
            Init();
        }

        private void Init()
        {
            AvailableItems = new ObservableCollection<DisplayModel<NestedElementsFiltering>>
            {
                new((NestedElementsFiltering.Separately).ToString(),
                    Localization.GetString("labelSharedNestedElementsAsSeparate", "As Separate Elements"), NestedElementsFiltering.Separately),
                new((NestedElementsFiltering.CombinedWithMain).ToString(),
                    Localization.GetString("labelSharedNestedElementsAsMainElement", "As Combined Element"), NestedElementsFiltering.CombinedWithMain)
            };
        }

        public override NestedElementsFiltering CurrentItem
        {
            get { return _model.NestedElementsMeasurementType; }
            // Passing the model's field by ref lets SetProperty assign straight into the config;
            // this requires the member to be a field, not a property.
            set { SetProperty(ref _model.NestedElementsMeasurementType, value); }
        }

        public void SetVisibility(Visibility visibility)
        {
            NestedElementsFilteringVisibility = visibility;
        }
    }
}
