/*
 * Drives the static smart-details error logger through two elements. One has only a successful
 * insertion, the other also has an instance-level error. The test then checks the log view model's
 * totals and that the logged items hold only the warning.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsSmartDetailsErrorLogTests
    {
        [Fact]
        public void TheReportCountsElementsWithAndWithoutWarningsAndListsOnlyTheWarnings()
        {
            var doc = new Document();
            var family = new Family(doc, "Stud", BuiltInCategory.OST_StructuralFraming);
            Element a = new FamilySymbol(family, "45x145"), b = new FamilySymbol(family, "45x195");
            var rule = new LineSideFaces();
            // The logger keeps its state in static members, so Init is called before anything is
            // logged.
            SmartDetailsErrorLoger.Init();
            SmartDetailsErrorLoger.InitCurrentSDCName("Studs");
            // Setting the configuration name twice still reports one name, "Studs".
            SmartDetailsErrorLoger.InitCurrentSDCName("Studs");
            SmartDetailsErrorLoger.InitCurrent(a);
            SmartDetailsErrorLoger.Log(SDReportItemType.SuccessfulyInserted, "Studs", rule);
            // Element b gets both a success and an error. It counts as the one warning, a only as
            // the one OK, for 2 rules in total.
            SmartDetailsErrorLoger.InitCurrent(b);
            SmartDetailsErrorLoger.Log(SDReportItemType.SuccessfulyInserted, "Studs", rule);
            SmartDetailsErrorLoger.Log(SDReportItemType.ErrorOnInstanceLevel, "No side face", "Studs", rule);

            var vm = new SmartDetailsErrorLogerVM();

            Assert.Equal("Studs", vm.SDCName);
            Assert.Equal(2, vm.TotalPredefinedRules);
            Assert.Equal(1, vm.WarningCount);
            Assert.Equal(1, vm.OkCount);
            var item = Assert.Single(SmartDetailsErrorLoger.LogItems);
            Assert.Equal(b.Id.IntegerValue, item.ElementIdInteger);
            Assert.Equal("Studs", item.ConfigurationName);
            // The message is built with the error text after a newline.
            Assert.EndsWith("\nNo side face", item.Message);
            // No view was given when logging, and the item reports "All".
            Assert.Equal("All", item.ViewName);
        }
    }
}
