using System.Linq;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsFramingConfigurationSaveTests
    {
        // The window (MainWindow, its Save handler) and its tabs' controller (DefaultFrameInfoWPF) hold WPF
        // controls and cannot load under Mono; the stud tab is built here as the controller builds it, and
        // written back and saved as the Save handler does (PersistDefaultSettings, then the repository).
        [Fact]
        public void AStudSpacingEnteredInTheStudTabIsSavedInTheConfigurationFile()
        {
            using (var model = new FramedWallModel("Spacing wall", 1.5))
            {
                var config = WallPlusConfigRepository.GetConfigurationsRepository().GetConfiguration("Spacing wall");
                var studs = config.DefaultVerticalStudsInfo;
                studs.CreateRuleParameters(model.Doc, "", "    ", DefaultSettingsUtilities.InitMaterialClassTypes(model.Doc),
                    config.DefaultWallFrame.Filter, config.DefaultCommonFramingSettings.ConfigType, null, false);
                var spacing = studs.RuleParameters.Single(p => p.Name == "SPLM");
                Assert.Equal("457", spacing.ValueString);

                spacing.ValueString = "600";
                studs.UpdateFromRuleParameters(model.Doc);
                WallPlusConfigRepository.GetCachedConfigurationsRepository(true).Persist(config, null, "");

                Assert.Equal(600 / 304.8, WallPlusConfigRepository.GetConfigurationsRepository().GetConfiguration("Spacing wall").DefaultVerticalStudsInfo.SPLM, 9);
            }
        }

        [Fact]
        public void ATopTrimmerStudCountEnteredInTheOpeningTabIsKept()
        {
            using (var model = new FramedWallModel("Opening wall", 1.5))
            {
                var opening = new FrameInfoOpeningConfig { ConfigurationName = "Window", OpeningType = WallOpeningType.Window };
                opening.CreateRuleParameters(model.Doc, "", "    ", ConfigurationType.Wood, StructuralMaterialType.Wood);
                opening.RuleParametersB.Single(p => p.Name == "TopTrimmerStudCount").ValueString = "2";

                opening.UpdateFromRuleParameters(model.Doc);

                Assert.Equal(2, opening.TopTrimmerStudCount);
            }
        }

        // A spacing above the stud spacing limit (SPLM) is not kept: the saved spacing falls back
        // to the limit, and the start offset (DGL1) is left as it was (to the window's rounding).
        [Fact]
        public void AStudSpacingAboveTheLimitIsSavedAsTheLimitAndTheStartOffsetIsKept()
        {
            using (var model = new FramedWallModel("Wide spacing wall", 1.5))
            {
                var config = WallPlusConfigRepository.GetConfigurationsRepository().GetConfiguration("Wide spacing wall");
                var studs = config.DefaultVerticalStudsInfo;
                studs.CreateRuleParameters(model.Doc, "", "    ", DefaultSettingsUtilities.InitMaterialClassTypes(model.Doc),
                    config.DefaultWallFrame.Filter, config.DefaultCommonFramingSettings.ConfigType, null, false);
                var startOffset = studs.DGL1;

                studs.RuleParameters.Single(p => p.Name == "SPACING").ValueString = "900";
                studs.UpdateFromRuleParameters(model.Doc);
                WallPlusConfigRepository.GetCachedConfigurationsRepository(true).Persist(config, null, "");

                var saved = WallPlusConfigRepository.GetConfigurationsRepository().GetConfiguration("Wide spacing wall").DefaultVerticalStudsInfo;
                Assert.Equal(saved.SPLM, saved.Spacing, 9);
                Assert.Equal(startOffset, saved.DGL1, 2);
            }
        }
    }
}
