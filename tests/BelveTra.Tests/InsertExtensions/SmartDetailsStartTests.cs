using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Insertion;
using Xunit;

namespace BelveTra.Tests.InsertExtensions
{
    /// <summary>
    /// Smart Details' starts: from the manifest they are refused by the licence check; behind it, a
    /// configuration made in the configuration window is read back by the insert details dialog and
    /// inserts its details on the selection.
    /// </summary>
    [Collection("Modal dialogs")]
    public class SmartDetailsStartTests : IDisposable
    {
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _config = Path.Combine(Path.GetTempPath(), "sd-" + Guid.NewGuid().ToString("N"));
        private readonly Document _doc = new Document();
        private readonly Wall _wall;
        private readonly FamilyInstance _beam;

        public SmartDetailsStartTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            _wall = InsertionTests.Wall(_doc, XYZ.Zero, new XYZ(10, 0, 0));
            _beam = InsertionTests.Beam(_doc);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            if (Directory.Exists(_config)) Directory.Delete(_config, true);
        }

        [Fact]
        public void CommandsStartedAsTheHostStartsThemAreRefusedByTheLicenceCheckAndChangeNothing()
        {
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };
            uiApp.ActiveUIDocument.Selection.SetElementIds(new[] { _wall.Id, _beam.Id }.ToList());
            int elements = new FilteredElementCollector(_doc).WhereElementIsNotElementType().Count();

            var runs = HostManifest.RunCommands("BelveTra.Revit.InsertExtensions.addin", uiApp);

            Assert.Equal(new[] { "cSmartDetailsConfiguration", "cInsertSmartDetails" }, runs.Select(r => r.Command));
            Assert.All(runs, r => Assert.Equal(Result.Failed, r.Result));
            Assert.All(runs, r => Assert.NotNull(r.Shown));
            Assert.Equal(elements, new FilteredElementCollector(_doc).WhereElementIsNotElementType().Count());
        }

        /// <summary>
        /// A configuration for walls made as the window's "create new" makes it (the window's
        /// repository's new configuration), its wall side rule set in the window's tree and saved as
        /// the default, as OK saves it. The insert details dialog opens on it, with the detail type
        /// found in the model; on a selected wall and beam it places the rule's 5 details on the wall.
        /// </summary>
        [Fact]
        public void ConfigurationMadeInTheWindowIsReadBackAndInsertedFromTheInsertDialog()
        {
            var bracket = InsertionTests.Detail(_doc);
            var folder = ConfigManagerSettings.GetConfigurationPath();
            var repository = new SettingsConfigurationRepository(folder, _doc);
            var configuration = repository.GetNewDefaultConfig();
            configuration.ConfigurationName = "Wall brackets";
            configuration.ElementCategory = SmartDetailSupportedCategories.GetCategoryNameFromBuiltInCategory(BuiltInCategory.OST_Walls);
            var tree = new ConfigurationTreeWindowVM(configuration);
            var rule = (SDRule)tree.TreeNodes.Single(n => n.TAG == "PointSideRules").TabsProvider[0].Data;
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolID = bracket.Id.IntegerValue;
            rule.DetailSettings.FamilySymboUID = bracket.UniqueId;
            rule.XAxis.LayoutDirection = LayoutDirection.Start;
            rule.XAxis.LayoutRule = LayoutRule.FixedSpacing;
            rule.XAxis.FixedMaximalDistance = 2;
            rule.XAxis.StartOffset = 1;
            Assert.True(configuration.Persist());
            repository.DefaultConfigInfo.ConfigurationName = configuration.ConfigurationName;
            repository.DefaultConfigInfo.Persist();

            var start = new StartInsertingVm(true, _doc, folder);
            var read = start.GroupsAndConfigurations.AvailableConfigurations.Single();
            var inserted = SmartDetailsInsertion.InsertDetails(new Element[] { _wall, _beam }, start);

            Assert.Equal("Wall brackets", start.GroupsAndConfigurations.SelectedConfigurationName);
            Assert.Equal(configuration.ElementCategory, read.ElementCategory);
            Assert.True(read.PointSideFaces.DetailSettings.InsertDetails);
            Assert.Equal(bracket.Id, read.PointSideFaces.DetailSettings.FamilySymbolId);
            Assert.Equal(new[] { 1.0, 3, 5, 7, 9 }, inserted.Select(i => Math.Round(((LocationPoint)i.Detail.Location).Point.X, 6)).OrderBy(x => x));
            Assert.All(inserted, i => Assert.Equal(_wall.Id, ((FamilyInstance)i.Detail).Host.Id));
        }
    }
}
