using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers
{
    /// <summary>
    /// Exposes a MeasureRule of the configuration tree through ModelWrapper.
    /// </summary>
    public class MeasureRuleWrapper : ModelWrapper<MeasureRule>
    {
        private readonly List<MeasureRule> _rules;

        public MeasureRuleWrapper(MeasureRule model) : base(model)
        {
            _rules = new List<MeasureRule> { model };
        }

        /// <summary>
        /// A tree node's group of rules; the first one is the wrapped model.
        /// </summary>
        public MeasureRuleWrapper(List<MeasureRule> rules) : base(rules.First())
        {
            _rules = rules;
        }

        public List<MeasureRule> GetRules() => _rules;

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
