using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers
{
    /// <summary>
    /// Exposes a MeasureRule of the configuration tree through ModelWrapper.
    /// </summary>
    public class MeasureRuleWrapper : ModelWrapper<MeasureRule>
    {
        public MeasureRuleWrapper(MeasureRule model) : base(model)
        {
        }

        /// <summary>
        /// Integer id of the built-in category the rule measures.
        /// </summary>
        public int Category
        {
            get => GetValue<int>();
            set => SetValue(value);
        }
    }
}
