/*
 * Builds combo box view models whose choices are every value of an enum, each shown by its
 * ToString text; the structural material variant uses that list over Revit's
 * StructuralMaterialType and preselects Steel.
 */
using System;
using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.Common.Model;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Models
{
    public class EnumComboboxVm<TEnum> : ComboBoxVm<TEnum>
        where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        public EnumComboboxVm()
        {
            AvailableItems = new ObservableCollection<DisplayModel<TEnum>>();
            // Enum.GetValues returns values ordered by their underlying number, so the list
            // follows that order, not alphabetical order.
            foreach (TEnum em in Enum.GetValues(typeof(TEnum)))
            {
                var item = new DisplayModel<TEnum>(em.ToString(), em.ToString(), em);
                AvailableItems.Add(item);
            }
        }
    }

    public class RevitStructuralMaterialComboboxVm : EnumComboboxVm<StructuralMaterialType>
    {
        public RevitStructuralMaterialComboboxVm()
        {
            CurrentItem = StructuralMaterialType.Steel;
        }
    }
}
