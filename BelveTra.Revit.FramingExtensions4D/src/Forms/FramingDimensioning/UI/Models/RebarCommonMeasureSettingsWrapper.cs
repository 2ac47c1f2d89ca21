/*
 * Wraps RebarCommonMeasureSettings for the dialog and hands the same settings object to a
 * presentation-mode combo box, so choices made in that combo box land in the wrapped model;
 * Visibility is a plain auto-property with no notification code of its own.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using System.Windows;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Models
{
    public class RebarCommonMeasureSettingsWrapper : ModelWrapper<RebarCommonMeasureSettings>
    {
        public Visibility Visibility { get; set; } = Visibility.Visible;

        public RebarCommonMeasureSettingsWrapper(RebarCommonMeasureSettings model) : base(model)
        {
            RebarPresentation = new RebarPresentationModeWithNoneComboboxVm(model);
        }

        public RebarPresentationModeWithNoneComboboxVm RebarPresentation { get; set; }
    }
}
