/*
 * Checks that the CNC nailing settings window saves an edited configuration as the default, and
 * that the nailing side reads that default back. Application data is redirected to a unique
 * sub-folder, so the manager starts with nothing saved and opens the predefined settings. The
 * saved values are read through the repository's static method and the calculator's offset lookup,
 * not through the manager.
 */
using System;
using System.IO;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.ConfigurationManagerVM;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class CncNailingSettingsTests
    {
        [Fact]
        public void TheNailingSettingsWindowSavesItsConfigurationAsTheDefaultThatTheNailingReads()
        {
            // The tool's application data in a folder of its own.
            ConfigAppDomain.SetValue("ApplicationData_SubProductD47_HACK", "nailing-" + Guid.NewGuid().ToString("N"));
            var folder = CncNailingConfigurationVM.GetPath();
            Assert.Contains("nailing-", folder);
            try
            {
                // With nothing saved the window opens the predefined settings.
                var manager = new ConfigManagerCncNailingSettings(null, null);
                var settings = manager.GetCurentConfigVM().SAS;
                Assert.True(settings.IsPedefinedConfig);
                settings.ConfigurationName = "Walls";
                settings.CncNailingSettings.ConfigItems.Single(x => x.NailingOffsetType == NailingLineOffsetType.FromSplitingEdge_Nr5).FirstLayer = 0.1;

                Assert.True(manager.SaveAndSetDefaultConfig());

                // Read independently of the manager, so this passes only if the save reached the
                // stored default.
                var saved = CncNailingSettingsConfigurationRepository.GetDefaultConfigStatic();
                Assert.Equal("Walls", saved.ConfigurationName);
                Assert.Equal(0.1, CncNailingCalculator.GetCncNailingConfig(saved.CncNailingSettings, 1).GetOffset(NailingLineOffsetType.FromSplitingEdge_Nr5));
            }
            finally
            {
                // Reset here so later tests stop resolving paths under this test's folder.
                ConfigAppDomain.SetValue("ApplicationData_SubProductD47_HACK", null);
                // Removes the directory that holds the configuration path, with everything in it.
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
