namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// Node of the smart details configuration tree: one per rule group, plus the configuration
    /// group node.
    /// </summary>
    public enum SmartDetailsTreeNodeType
    {
        HorizontalLineSideRules,
        LineEndRules,
        LineHeightRules,
        LineHeightRulesCopy,
        VerticalLineSideRules,
        PointSideRules,
        PointEndRules,
        PointHeightRules,
        ConfigurationGroup,
    }
}
