using Autodesk.Revit.Attributes;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Commands
{
    /// <summary>
    /// The sprinkler clash check: its rule grid, with Run starting the check of the picked
    /// sprinklers. The wall joins and sort mark configurations open from the Modify elements hub's
    /// context menu.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cInterferenceCheck : StartCommand
    {
        public cInterferenceCheck() : base(a => { new InterferenceCheckRulesForm(a, ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial()).ShowDialog(); }) { }
    }
}
