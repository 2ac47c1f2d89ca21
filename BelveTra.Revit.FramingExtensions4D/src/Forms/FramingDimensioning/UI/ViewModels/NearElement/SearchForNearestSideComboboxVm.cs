/*
 * Combo box view model with a fixed choice of Center or Side for the nearest-element side option,
 * read from and written to the model's MeasureNearestSide field.
 */
using System.Collections.ObjectModel;

using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.CompoundStructureExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.NearElement
{
    public class SearchForNearestSideComboboxVm : ComboBoxVm<SearchForNearestSide>
    {
        private readonly NearestElementMeasurementDetails _model;

        public SearchForNearestSideComboboxVm(NearestElementMeasurementDetails model)
        {
            _model = model;
            Init();
        }

        /// <summary>
        /// The list is still built without a model, but CurrentItem has no model to read.
        /// </summary>
        public SearchForNearestSideComboboxVm()
        {
            Init();
        }

        public override SearchForNearestSide CurrentItem
        {
            get => _model.MeasureNearestSide;
            // SetProperty receives the model's field by ref, so the selection is written into the
            // model.
            set => SetProperty(ref _model.MeasureNearestSide, value);
        }

        private void Init()
        {
            // Items do not depend on the model or any rule, so the order is always Center, then
            // Side.
            AvailableItems = new ObservableCollection<Common.Model.DisplayModel<SearchForNearestSide>>()
            {
                new(
                    SearchForNearestSide.Center.ToString(),
                    Ac.Mui.Localization.GetString("globalCaptionCenter", "Center"),
                    SearchForNearestSide.Center),

                new(
                    SearchForNearestSide.Side.ToString(),
                    Ac.Mui.Localization.GetString("globalCaptionNearestSide", "Side"),
                    SearchForNearestSide.Side),
            };
        }
    }
}
