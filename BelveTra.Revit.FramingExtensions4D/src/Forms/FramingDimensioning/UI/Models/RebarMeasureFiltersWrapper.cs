/*
 * Keeps the standard and stirrup/tie style flags of RebarMeasureFilters mutually exclusive:
 * turning one on turns the other off, while turning one off leaves the other as it is, so both may
 * be off.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Models
{
    public class RebarMeasureFiltersWrapper : ModelWrapper<RebarMeasureFilters>
    {
        public RebarMeasureFiltersWrapper(RebarMeasureFilters model) : base(model)
        {
        }

        public bool StyleStandard
        {
            get => GetValue<bool>();

            set
            {
                SetValue(value);
                // Example: StyleStirrupTie is true and StyleStandard is set true; this clears
                // StyleStirrupTie, whose setter sees false and so does not recurse back.
                if (value && StyleStirrupTie)
                    StyleStirrupTie = false;
            }
        }

        public bool StyleStirrupTie
        {
            get => GetValue<bool>();

            set
            {
                SetValue(value);
                if (value && StyleStandard)
                    StyleStandard = false;
            }
        }
    }
}
