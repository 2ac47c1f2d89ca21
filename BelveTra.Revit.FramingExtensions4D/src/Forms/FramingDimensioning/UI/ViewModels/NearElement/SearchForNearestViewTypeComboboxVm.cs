/*
 * Combo box view model choosing which view type to search for nearest elements in, backed by the
 * model's SearchForNearestViewType field. All three view types are always offered. Plan and
 * Elevation are captioned as horizontal and vertical elements rather than by view name.
 */
using System.Collections.ObjectModel;
using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.CompoundStructureExtensions;

using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.NearElement
{
    public class SearchForNearestViewTypeComboboxVm : ComboBoxVm<ElementViewType>
    {
        private readonly NearestElementMeasurementDetails _model;

        public SearchForNearestViewTypeComboboxVm(NearestElementMeasurementDetails model)
        {
            _model = model;
            Init();
        }

        /// <summary>
        /// Builds the same three items without a model; CurrentItem then has nothing to read.
        /// </summary>
        public SearchForNearestViewTypeComboboxVm()
        {
            Init();
        }

        public override ElementViewType CurrentItem
        {
            get => _model.SearchForNearestViewType;
            set => SetProperty(ref _model.SearchForNearestViewType, value);
        }

        private void Init()
        {
            // No filtering by rule happens here, so a stored Plan, Elevation or Section value
            // always matches an item.
            AvailableItems = new ObservableCollection<Common.Model.DisplayModel<ElementViewType>>()
            {
                new(
                    ElementViewType.Plan.ToString(),
                    Ac.Mui.Localization.GetString("labelHorizontalElements", "Horizontal Elements"),
                    ElementViewType.Plan),

                new(
                    ElementViewType.Elevation.ToString(),
                    Ac.Mui.Localization.GetString("labelVerticalElements", "Vertical Elements"),
                    ElementViewType.Elevation),

                new(
                    ElementViewType.Section.ToString(),
                    Ac.Mui.Localization.GetString("globalCaptionSection", "Section"),
                    ElementViewType.Section),
            };
        }
    }
}
