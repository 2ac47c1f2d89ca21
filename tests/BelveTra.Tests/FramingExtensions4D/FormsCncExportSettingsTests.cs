/*
 * Checks that CNC export settings saved from the dialog are what the next dialog opens, by saving
 * the values the dialog's OK stores and reopening them.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.CncExporter.DataClasses;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsCncExportSettingsTests
    {
        [Fact]
        public void ExportSettingsSavedFromTheDialogAreReadBackByTheNextDialog()
        {
            // With the file gone, OpenConfig starts from its defaults, so LogLenght is 0.
            ApplicationData.DeleteFile("CNCExportSettings.xml");
            try
            {
                // What the dialog's OK does with the values the user entered.
                var settings = CNCExportSettings.OpenConfig();
                Assert.Equal(0, settings.LogLenght);
                settings.SortByWall = true;
                // The two sort options are kept opposite, as the dialog keeps them.
                settings.SortByPack = !settings.SortByWall;
                settings.LogLenght = 4800;
                settings.SawBladeWidth = 4.5;
                settings.SaveConfig();

                var reopened = CNCExportSettings.OpenConfig();
                Assert.True(reopened.SortByWall);
                Assert.False(reopened.SortByPack);
                Assert.Equal(4800, reopened.LogLenght);
                Assert.Equal(4.5, reopened.SawBladeWidth);
            }
            finally
            {
                // Deleted again so later tests also start from the defaults.
                ApplicationData.DeleteFile("CNCExportSettings.xml");
            }
        }
    }
}
