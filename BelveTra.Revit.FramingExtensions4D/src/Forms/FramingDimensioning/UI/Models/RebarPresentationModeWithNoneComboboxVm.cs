/*
 * Offers a combo box over three rebar presentation modes, All, FirstLast and Middle, with labels
 * looked up through Ac.Mui localization. The selection lives in the RebarCommonMeasureSettings
 * passed in: CurrentItem reads and writes its PresentationMode field, so
 * RebarCommonMeasureSettingsWrapper, which builds this view model over its own model, sees each
 * change in that model. The control's visibility is set from outside through SetVisibility.
 */
using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.Common.Model;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB.Structure;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using System.Windows;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Models
{
    public class RebarPresentationModeWithNoneComboboxVm : ComboBoxVm<RebarPresentationMode>
    {
        private readonly RebarCommonMeasureSettings _model;

        private Visibility _structuralMaterialFilterVisibility = Visibility.Visible;

        public Visibility StructuralMaterialFilterVisibility
        {
            get { return _structuralMaterialFilterVisibility; }
            private set { SetProperty(ref _structuralMaterialFilterVisibility, value); }
        }

        public RebarPresentationModeWithNoneComboboxVm(RebarCommonMeasureSettings model)
        {
            _model = model;
            Init();
        }

        /// <summary>
        /// Without a settings object CurrentItem has no model to read or write, so this constructor
        /// only suits cases where CurrentItem is never touched.
        /// </summary>
        public RebarPresentationModeWithNoneComboboxVm()
        {
            Init();
        }

        private void Init()
        {
            AvailableItems = new ObservableCollection<DisplayModel<RebarPresentationMode>>
            {
                new((RebarPresentationMode.All).ToString(), Localization.GetString("labelRebarPresentationAll", "Show All"), RebarPresentationMode.All),
                new((RebarPresentationMode.FirstLast).ToString(), Localization.GetString("labelRebarPresentationFirstLast", "Show First and Last"), RebarPresentationMode.FirstLast),
                new((RebarPresentationMode.Middle).ToString(), Localization.GetString("labelRebarPresentationMiddle", "labelRebarPresentationMiddle"), RebarPresentationMode.Middle)
            };
        }

        public override RebarPresentationMode CurrentItem
        {
            get { return _model.PresentationMode; }
            // SetProperty takes the model's field by ref, so the new mode is written straight into
            // the shared settings.
            set { SetProperty(ref _model.PresentationMode , value); }
        }

        public void SetVisibility(Visibility visibility)
        {
            StructuralMaterialFilterVisibility = visibility;
        }
    }
}
