/*
 * Combo box view model offering only the view types (Plan, Elevation, Section) for which the
 * MeasureRule has measure details, labelled by TreeViewTabProviderFactory.GetName. The selection
 * is kept in the model's MeasureElementViewType field via SetProperty. If that stored value is not
 * among the offered items, Init moves it to the first one.
 */
using System.Linq;

using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.CompoundStructureExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Factories.TreeViewFactories;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.NearElement
{
    public class MeasureNearestViewTypeComboboxVm : ComboBoxVm<ElementViewType>
    {
        private readonly NearestElementMeasurementDetails _model;
        private readonly MeasureRule _rule;

        public MeasureNearestViewTypeComboboxVm(NearestElementMeasurementDetails model, MeasureRule rule)
        {
            _rule = rule;
            _model = model;
            // Init must run after _rule and _model are set, since it reads both.
            Init();   
        }

        /// <summary>
        /// Leaves the rule and model unset, so Init returns an empty list without touching
        /// CurrentItem.
        /// </summary>
        public MeasureNearestViewTypeComboboxVm()
        {
            Init();
        }

        public override ElementViewType CurrentItem
        {
            get => _model.MeasureElementViewType;
            // Passing the model's own field by ref lets SetProperty assign it directly, so the
            // choice lives in the model.
            set => SetProperty(ref _model.MeasureElementViewType, value);
        }

        private void Init()
        {
            AvailableItems = new System.Collections.ObjectModel.ObservableCollection<Common.Model.DisplayModel<ElementViewType>>();

            if (_rule is not null)
            {
                // The order of these checks fixes the list order as Plan, Elevation, Section,
                // whatever the MeasureDetails order. Each type is added at most once.
                if (_rule.MeasureDetails.Any(x => x.ViewType == ElementViewType.Plan))
                {
                    AvailableItems.Add(new Common.Model.DisplayModel<ElementViewType>(ElementViewType.Plan.ToString(), TreeViewTabProviderFactory.GetName(_rule, ElementViewType.Plan), ElementViewType.Plan));
                }

                if (_rule.MeasureDetails.Any(x => x.ViewType == ElementViewType.Elevation))
                {
                    AvailableItems.Add(new Common.Model.DisplayModel<ElementViewType>(ElementViewType.Elevation.ToString(), TreeViewTabProviderFactory.GetName(_rule, ElementViewType.Elevation), ElementViewType.Elevation));
                }

                if (_rule.MeasureDetails.Any(x => x.ViewType == ElementViewType.Section))
                {
                    AvailableItems.Add(new Common.Model.DisplayModel<ElementViewType>(ElementViewType.Section.ToString(), TreeViewTabProviderFactory.GetName(_rule, ElementViewType.Section), ElementViewType.Section));
                }

                // If details exist only for Elevation and Section and the stored value is Plan,
                // Plan is not offered and the selection moves to Elevation. An empty list leaves
                // the stored value alone.
                if (AvailableItems.Any() && AvailableItems.All(x => x.Value != CurrentItem))
                {
                    CurrentItem = AvailableItems.FirstOrDefault().Value;
                }
            }
        }
    }
}
