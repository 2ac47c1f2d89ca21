using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.SmartTags.TreeView
{
    /// <summary>
    /// The icon of a rule's tree node: the image named after its category, or "Group&lt;id&gt;" for a
    /// group rule, among the rule images of the smart dimensions.
    /// </summary>
    public class TaggingRuleNodeImagePathProvider : IValueProvider<IRuleTaggingMeasure, string>
    {
        public string Provide(IRuleTaggingMeasure rule)
        {
            string name = rule.Category == -1 ? $"Group{rule.GroupId}" : ((BuiltInCategory)rule.Category).ToString();
            return $"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\FramingDimensioning\\UI\\Resources\\Content\\Images\\{name}.png";
        }
    }
}
