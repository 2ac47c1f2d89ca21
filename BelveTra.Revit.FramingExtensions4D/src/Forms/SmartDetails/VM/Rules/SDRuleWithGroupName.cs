namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// A rule with the name of its group and, when known, the details configuration it belongs to:
    /// the one command parameter the rule tabs get from RuleAndGroupName.
    /// </summary>
    public class SDRuleWithGroupName
    {
        public SDRule rule;

        public string Name;

        public Tabs.SmartDetailsConfiguration DetailsConfig;
    }
}
