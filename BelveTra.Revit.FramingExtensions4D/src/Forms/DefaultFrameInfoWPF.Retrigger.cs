using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    // Piece of DefaultFrameInfoWPF: setting a rule parameter's value again, so that the rows that
    // depend on it (types, offsets, visibility) are set up for it once all tabs exist.
    public partial class DefaultFrameInfoWPF
    {
        private static void RetriggerRuleParameter(RuleParameterExtended ruleParameter)
        {
            if (ruleParameter != null)
            {
                ruleParameter.ValueString = ruleParameter.ValueString;
            }
        }

        /// <summary>
        /// The beam type of each wall end join tab (L, free end and V joins).
        /// </summary>
        private void ReTriggerBeamTypesEndSegment()
        {
            var joins = new List<RotatableConnectionBaseVM> { lJoinInfoOuter, lJoinInfoInternal };
            joins.AddRange(FreeJoinsManager?.ViewModels ?? new List<FJoinInfoWPF>());
            joins.AddRange(VJoinsManager?.ViewModels ?? new List<VJoinInfoWPF>());
            foreach (var join in joins.Where(x => x != null))
            {
                RetriggerRuleParameter(join.RuleParameters.FirstOrDefault(x => x.Name == join.GroupName + "ruleBeamType"));
            }
        }
    }
}
