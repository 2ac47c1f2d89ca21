/*
 * Checks that a protected tool does not run without a licence. XDG_DATA_HOME is pointed at a new
 * temporary folder so the run sees empty local application data. A WinForms timer, which still
 * ticks while the modal warning box runs its own message loop, reads the box's caption and closes
 * it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Licencing;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    [Collection("Modal dialogs")]
    public class LicenceGateTests
    {
        [Fact]
        public void WithoutALicenceTheProtectedToolDoesNotRunAndTheRefusalIsShown()
        {
            string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // A new GUID-named folder keeps licences stored by earlier runs or other tests out of
            // this run.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N")));
            string shown = null;
            // The refusal is a modal warning box; it is closed as the user would.
            var timer = new Timer { Interval = 200 };
            // Ticks that find no message box do nothing, so the timer can start before the tool is
            // launched.
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (box == null) return;
                shown = box.Text;
                box.Close();
            };
            timer.Start();
            try
            {
                bool ran = false;
                bool result = LicencingManager.LaunchProtectedToolFunction(() => ran = true);

                Assert.False(result);
                Assert.False(ran);
                Assert.NotNull(shown);
            }
            finally
            {
                timer.Stop();
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
            }
        }
    }
}
