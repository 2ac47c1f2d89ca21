/*
 * Builds a WPF pack URI to a PNG embedded in this assembly, used as the icon of a MeasureRule
 * node. The image is named after the rule's built-in Revit category or, for group rules, after its
 * group.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Providers
{
    public class MeasureRuleNodeImagePathProvider : IValueProvider<MeasureRule, string>
    {
        public string Provide(MeasureRule rule)
        {
            // Category -1 marks a rule with no built-in category, so GroupId 3 gives Group3.png.
            // Any other Category is cast to BuiltInCategory and its enum name used; a value
            // outside the enum yields its digits.
            string name = rule.Category is -1 ? $"Group{rule.GroupId}" : ((BuiltInCategory)rule.Category).ToString();

            // Point-face-based group rules all share the Group1 image, whatever their GroupId.
            if(rule.Category is -1 && rule.IsPointFaceBasedRule())
            {
                name = "Group1";
            }

            return $"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\FramingDimensioning\\UI\\Resources\\Content\\Images\\{name}.png";
        }
    }
}
