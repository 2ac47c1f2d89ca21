/*
 * Lists every Revit StructuralMaterialType as an integer choice, plus a leading None entry, for
 * filtering elements by structural material. The chosen integer is stored in the
 * FilterByStructuralMaterialType field of the FilterElementsConfig passed in, with -1 standing for
 * None, so the config always holds the current filter. Visibility is set from outside through
 * SetVisibility.
 */
using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.Common.Model;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB.Structure;
using System;
using System.Linq;
using System.Windows;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Models
{
    public class RevitStructuralMaterialWithNoneComboboxVm : ComboBoxVm<int>
    {
        private readonly FilterElementsConfig _model;

        private Visibility _structuralMaterialFilterVisibility = Visibility.Visible;

        public Visibility StructuralMaterialFilterVisibility
        {
            get { return _structuralMaterialFilterVisibility; }
            private set { SetProperty(ref _structuralMaterialFilterVisibility, value); }
        }

        public RevitStructuralMaterialWithNoneComboboxVm(FilterElementsConfig model)
        {
            _model = model;
            Init();
        }

        public RevitStructuralMaterialWithNoneComboboxVm()
        {
            Init();
        }

        private void Init()
        {
            AvailableItems = new ObservableCollection<DisplayModel<int>>();
            foreach (StructuralMaterialType em in Enum.GetValues(typeof(StructuralMaterialType)))
            {
                // Values are stored as their int casts so that -1 can share the list with real
                // enum members.
                var item = new DisplayModel<int>(em.ToString(), em.ToString(), (int)em);
                AvailableItems.Add(item);
            }

            // Both name strings are the enum's ToString text, so this re-sorts alphabetically by
            // member name rather than by numeric value.
            AvailableItems = new ObservableCollection<DisplayModel<int>>(AvailableItems.OrderBy(x => x.Name));
            // Inserting after the sort keeps None at index 0; inserting before would let OrderBy
            // move it among the materials.
            AvailableItems.Insert(0, new DisplayModel<int>("None", "None", -1));
        }

        public override int CurrentItem
        {
            get { return _model.FilterByStructuralMaterialType; }
            set { SetProperty(ref _model.FilterByStructuralMaterialType, value); }
        }

        public void SetVisibility(Visibility visibility)
        {
            StructuralMaterialFilterVisibility = visibility;
        }
    }
}
