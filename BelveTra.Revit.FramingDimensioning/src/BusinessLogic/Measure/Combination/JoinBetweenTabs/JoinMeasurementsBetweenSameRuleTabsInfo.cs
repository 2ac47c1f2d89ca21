/*
 * Holds a rule identifier and its priority, both as strings, in public writable fields.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination.JoinBetweenTabs
{
    public class JoinMeasurementsBetweenSameRuleTabsInfo
    {
        public string RuleUid;

        public string Priority;

        public JoinMeasurementsBetweenSameRuleTabsInfo(string ruleUid, string priority)
        {
            RuleUid = ruleUid;
            Priority = priority;
        }
    }
}
