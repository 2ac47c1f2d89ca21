/*
 * Two tests. The first saves a smart-details configuration as XML into a temporary folder and
 * loads it through the settings repository for a document. A rule's family symbol id is
 * re-resolved from its UniqueId when that type exists in the document, and is kept as saved when
 * it does not. The second walks every category group that the configuration grouping offers and
 * checks each one lists at least one category.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsSmartDetailsConfigurationTests
    {
        [Fact]
        public void ASavedRuleIsReadBackWithItsDetailTypeFoundInTheDocumentByUniqueId()
        {
            // A fresh folder per run, so the repository sees only the file written here. It is
            // removed in the finally block, whether or not the test fails.
            var dir = Path.Combine(Path.GetTempPath(), "f4d-smartdetails-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var doc = new Document();
                // The detail type is created in the document, so its UniqueId can be found there
                // when the configuration is loaded.
                var detail = new FamilySymbol(new Family(doc, "Anchor", BuiltInCategory.OST_DetailComponents), "M12");
                var configuration = new SmartDetailsConfiguration { ConfigurationName = "Studs" };
                var rule = configuration.LineSideFaces2.DetailSettings;
                rule.FamilyName = "Anchor"; rule.FamilyTypeName = "M12"; rule.InsertDetails = true;
                // The UniqueId is what ties the rule to the type. The stale integer id 999 is
                // replaced on load by the type's current id, as the assertion on FamilySymbolId
                // shows.
                rule.FamilySymboUID = detail.UniqueId;
                rule.FamilySymbolID = 999; // the id it had in the document it was made in
                // A UniqueId that no element in the document has, so this rule keeps its saved id
                // 998.
                configuration.PointBased.DetailSettings.FamilySymboUID = "no such type";
                configuration.PointBased.DetailSettings.FamilySymbolID = 998;
                ApplicationData.SerializeXmlWithPath(configuration, Path.Combine(dir, "Studs.xml"));

                // Single() holds because the folder contains exactly the one file written above.
                var saved = new SettingsConfigurationRepository(dir, doc).Configurations.Single().Item;

                Assert.Equal("Studs", saved.ConfigurationName);
                var savedRule = saved.LineSideFaces2.DetailSettings;
                Assert.True(savedRule.InsertDetails);
                Assert.Equal("M12", savedRule.FamilyTypeName);
                Assert.Equal(detail.Id, savedRule.FamilySymbolId);
                // A rule whose type is not in the document keeps the id it was saved with.
                Assert.Equal(998, saved.PointBased.DetailSettings.FamilySymbolID);
                // A rule that was never given a type loads with an id of -1.
                Assert.Equal(-1, saved.LineSideFaces.DetailSettings.FamilySymbolID);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EveryCategoryGroupTheConfigurationWindowOffersCanBeChosen()
        {
            // The grouping starts from the walls category, converted to its display name.
            var grouping = new ConfigurationsGroupingByCategory(SmartDetailSupportedCategories.GetCategoryNameFromBuiltInCategory(BuiltInCategory.OST_Walls));

            foreach (var group in grouping.CategoryGroups)
            {
                // Selecting each group in turn must fill the list of categories in that group. An
                // empty list would mean the window offers a group with nothing to choose.
                grouping.CurrentCategoryGroup = group;
                Assert.NotEmpty(grouping.CurrentCategoriesInGroup);
            }
        }
    }
}
