/*
 * Drives the two network licence dialogs end to end by hooking Application.Idle. That event keeps
 * firing while a modal dialog runs its own message loop, so each open form can be read and
 * answered from inside ShowDialog. Answering gives the run its own XDG_DATA_HOME folder and
 * restores the old value afterwards. It returns one text per form, in the order the forms came up,
 * and the tests assert on those texts, on what the command returned and on the user licence left
 * stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Commands;
using BelveTra.Revit.NetworkLicense.Classes;
using BelveTra.Revit.NetworkLicense.SerializableObjects;
using BelveTra.Revit.NetworkLicense.SoftwarePotentialTools.Forms;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The two network licence dialogs (016's WPF windows, shown under Mono as forms by the WPF stand-in),
    /// answered as a user would; local application data in a folder of their own.
    /// </summary>
    [Collection("Modal dialogs")]
    public class NetworkLicenceDialogsTests
    {
        /// <summary>Answers each modal form once, as the host does (Application.Idle), and keeps its text.</summary>
        private static List<string> Answering(Action<Form> answer, Action run)
        {
            var shown = new List<string>();
            var answered = new HashSet<Form>();
            // Idle fires many times per dialog; the answered set makes each form count and be
            // answered once, since Add returns false for a form already seen.
            EventHandler idle = (s, e) =>
            {
                // The last visible form in OpenForms is the most recently opened one, the modal
                // form awaiting input; InvokeRequired leaves out forms owned by another thread.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !f.InvokeRequired);
                if (form == null || !answered.Add(form)) return;
                // The private msgbox_text field is read by reflection only on form types that have
                // it; for others the null-conditional skips GetValue and the entry ends in a
                // trailing space.
                shown.Add(Texts(form) + " " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form));
                answer(form);
            };
            string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "nld-" + Guid.NewGuid().ToString("N")));
            Application.Idle += idle;
            try
            {
                run();
            }
            finally
            {
                Application.Idle -= idle;
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
            }
            return shown;
        }

        /// <summary>
        /// Yields every descendant control depth first, each control before its own children.
        /// </summary>
        private static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Joins the form's caption with the texts of all leaf controls and drops empty ones, so a
        /// dialog reads as its caption followed by labels such as its button texts.
        /// </summary>
        private static string Texts(Control control) => string.Join(" ", new[] { control.Text }.Concat(All(control).Where(c => !c.HasChildren).Select(c => c.Text)).Where(t => t.Length > 0));

        [Fact]
        public void TheConfigurationStoresTheFolderTypedInTheUserLicence()
        {
            string folder = Path.Combine(Path.GetTempPath(), "share");
            Result result = Result.Failed;
            UserLicence stored = null;
            List<string> shown = Answering(form =>
            {
                // The dialog must hold exactly one text box; Single throws otherwise.
                All(form).OfType<System.Windows.Forms.TextBox>().Single().Text = folder;
                form.AcceptButton.PerformClick();
            }, () =>
            {
                // A default user licence is saved first so the configuration command has a stored
                // licence to edit.
                NetworkLicenseManager.SaveUserLicense(UserLicence.CreateDefaultUserLicense());
                string message = null;
                result = new cNetworkLicenceConfiguration().Execute(new ExternalCommandData(new UIApplication()), ref message, new ElementSet());
                stored = NetworkLicenseManager.OpenUserLicense();
            });

            // Exactly one dialog came up, and its text starts with its caption followed by its OK
            // button.
            Assert.StartsWith("$(messageConfigureLicencePath) OK", Assert.Single(shown));
            Assert.Equal(Result.Succeeded, result);
            Assert.Equal(Path.Combine(folder, NetworkLicenseManager.FileName_Licence), stored.LicensePath);
            Assert.False(stored.Taken);
        }

        [Fact]
        public void TheCheckoutShowsTheLicenceStateAndCheckingOutIsRefused()
        {
            // Both start at values the asserts reject, so passing asserts show that ShowDialog
            // returned false and OpenUserLicense returned null.
            bool? result = true;
            UserLicence stored = new UserLicence();
            // No user licence: the checkout is pressed and the refusal closed.
            List<string> shown = Answering(form =>
            {
                System.Windows.Forms.Button checkout = All(form).OfType<System.Windows.Forms.Button>().FirstOrDefault(b => b.Text == "Check out");
                // The checkout dialog has the button and it is pressed; the refusal box that
                // follows has no such button and is closed instead.
                if (checkout != null) checkout.PerformClick();
                else form.Close();
            }, () =>
            {
                result = new CheckoutDialog().ShowDialog();
                stored = NetworkLicenseManager.OpenUserLicense();
            });

            // Two forms: the checkout dialog first, then the message that no licence was
            // retrieved.
            Assert.Equal(2, shown.Count);
            Assert.Contains("$(messageConfigureLicencePath) Check out", shown[0]);
            Assert.Contains("$(messageLicenceWasNotRetrieved)", shown[1]);
            Assert.False(result);
            Assert.Null(stored);
        }
    }
}
