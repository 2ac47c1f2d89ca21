using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsFramingConfigurationSaveTests
    {
        // The window's controller (DefaultFrameInfoWPF) holds its MainWindow and cannot load under Mono; its
        // stud tab is built here as the controller builds it, and written back and saved as its save does.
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
                WallPlusConfigRepository.GetConfigurationsRepository().Persist(config, null, config.ConfigurationName);

                Assert.Equal(600 / 304.8, WallPlusConfigRepository.GetConfigurationsRepository().GetConfiguration("Spacing wall").DefaultVerticalStudsInfo.SPLM, 9);
            }
        }
    }
}
