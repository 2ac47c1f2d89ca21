/*
 * Lists the names of the by-category insertion rule parameters. Each name is its member's text, so
 * renaming a member changes the parameter name it stands for.
 */
namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration
{
    /// <summary>The names of the rule parameters, read with ToString().</summary>
    public enum RuleParameterName
    {
        FamilyName,
        Elevation,
        Offset,
        SEExtension,
        DistributionBy,
        DistributionOn,
        LayoutDirection,
        LayoutRule,
        LayoutRuleValue,
        Justification,
        Group,
        LintelTypeName,
        FixTopHostElevation,
        SEExtensionOption,
    }
}
