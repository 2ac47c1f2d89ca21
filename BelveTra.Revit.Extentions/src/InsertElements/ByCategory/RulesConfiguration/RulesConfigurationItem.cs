using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;

namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration
{
    /// <summary>
    /// One configured rule for a family type: which rule places it, on which kind of host, and the
    /// rule parameters it runs with.
    /// </summary>
    public class RulesConfigurationItem
    {
        public ElementInserRulesType Rule;
        public HostType InsertFamilyType;
        public RuleParameterSet RuleParameters;
        public string RuleName => RuleParameters?.Name;
    }
}
