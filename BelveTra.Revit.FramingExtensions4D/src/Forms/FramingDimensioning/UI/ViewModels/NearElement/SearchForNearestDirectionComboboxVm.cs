/*
 * Combo box view model for the search direction of nearest-element measuring, stored in the
 * model's SearchForForNearestSide field. Nearest and OnBothSides are always offered. ExterLine
 * adds OnLeft and OnRight captioned left and right. HeightLine adds the same two values captioned
 * bottom and top. Any other measurement type gets just the first two. A stored value missing from
 * the list is left as it is.
 */
using System.Collections.ObjectModel;

using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.CompoundStructureExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.NearElement
{
    public class SearchForNearestDirectionComboboxVm : ComboBoxVm<SearchForNearestDirection>
    {
        private readonly NearestElementMeasurementDetails _model;

        public SearchForNearestDirectionComboboxVm(NearestElementMeasurementDetails model, MeasurementType measurementType)
        {
            _model = model;
            Init(measurementType);
        }

        /// <summary>
        /// Builds the four-item ExterLine list without a model.
        /// </summary>
        public SearchForNearestDirectionComboboxVm()
        {
            Init(MeasurementType.ExterLine);
        }

        public override SearchForNearestDirection CurrentItem
        {
            get => _model.SearchForForNearestSide;
            set => SetProperty(ref _model.SearchForForNearestSide, value);
        }

        private void Init(MeasurementType measurementType)
        {
            // Each item pairs the enum name, a localized caption (GetString takes a resource key
            // and English text) and the enum value.
            AvailableItems = new ObservableCollection<Common.Model.DisplayModel<SearchForNearestDirection>>()
            {
                new(
                    SearchForNearestDirection.Nearest.ToString(),
                    Ac.Mui.Localization.GetString("globalCaptionNearest", "Nearest"),
                    SearchForNearestDirection.Nearest),

                new(
                    SearchForNearestDirection.OnBothSides.ToString(),
                    Ac.Mui.Localization.GetString("globalCaptionOnBothSides", "On Both Sides"),
                    SearchForNearestDirection.OnBothSides),
            };

            // Only one of these two branches can run, since a single value is compared against two
            // constants.
            if (measurementType == MeasurementType.ExterLine)
            {
                AvailableItems.Add(new Common.Model.DisplayModel<SearchForNearestDirection>(
                    SearchForNearestDirection.OnLeft.ToString(),
                    Ac.Mui.Localization.GetString("globalCaptionOnLeft", "On Left"),
                    SearchForNearestDirection.OnLeft));

                AvailableItems.Add(new Common.Model.DisplayModel<SearchForNearestDirection>(
                    SearchForNearestDirection.OnRight.ToString(),
                    Ac.Mui.Localization.GetString("globalCaptionOnRight", "On Right"),
                    SearchForNearestDirection.OnRight));
            }

            // HeightLine reuses OnLeft for bottom and OnRight for top. So the same stored value
            // shows a different caption by measurement type: OnRight reads On Top here and On
            // Right for ExterLine.
            if (measurementType == MeasurementType.HeightLine)
            {
                AvailableItems.Add(new Common.Model.DisplayModel<SearchForNearestDirection>(
                    SearchForNearestDirection.OnLeft.ToString(),
                    Ac.Mui.Localization.GetString("globalCaptionOnBottom", "On Bottom"),
                    SearchForNearestDirection.OnLeft));

                AvailableItems.Add(new Common.Model.DisplayModel<SearchForNearestDirection>(
                    SearchForNearestDirection.OnRight.ToString(),
                    Ac.Mui.Localization.GetString("globalCaptionOnTop", "On Top"),
                    SearchForNearestDirection.OnRight));
            }
        }
    }
}
