using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Tests
{
    /// <summary>
    /// Runs the commands of a manifest as the host stand-in does: each class a command entry names is
    /// made from the assembly beside the manifest and executed with the given application; a message
    /// box it shows (the licence refusal) is closed as the user would, and its text kept.
    /// </summary>
    internal static class HostManifest
    {
        internal class Run
        {
            public string Command;
            public Result Result;
            public string Shown;
            public Exception Error;
        }

        public static List<Run> RunCommands(string manifest, UIApplication application)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            var runs = new List<Run>();
            foreach (XElement entry in XDocument.Load(Path.Combine(folder, manifest)).Root.Elements("AddIn").Where(e => (string)e.Attribute("Type") == "Command"))
            {
                string name = (string)entry.Element("FullClassName");
                Type type = Assembly.LoadFrom(Path.Combine(folder, (string)entry.Element("Assembly"))).GetType(name, true);
                string shown = null;
                EventHandler idle = (s, e) =>
                {
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !f.InvokeRequired);
                    if (form == null || shown != null) return;
                    shown = Texts(form) + " " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                    form.Close();
                };
                Application.Idle += idle;
                try
                {
                    string message = null;
                    Result result = ((IExternalCommand)Activator.CreateInstance(type, true)).Execute(new ExternalCommandData(application), ref message, new ElementSet());
                    runs.Add(new Run { Command = name.Substring(name.LastIndexOf('.') + 1), Result = result, Shown = shown });
                }
                catch (Exception ex)
                {
                    // As the host: a command that throws has failed (a WPF window, which Mono cannot make, throws).
                    runs.Add(new Run { Command = name.Substring(name.LastIndexOf('.') + 1), Result = Result.Failed, Shown = shown, Error = ex });
                }
                finally
                {
                    Application.Idle -= idle;
                }
            }
            return runs;
        }

        private static string Texts(Control control) => string.Join(" ", new[] { control.Text }.Concat(control.Controls.Cast<Control>().Select(Texts)).Where(t => t.Length > 0));
    }
}
