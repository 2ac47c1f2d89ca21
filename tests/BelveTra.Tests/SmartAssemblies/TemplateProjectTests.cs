/*
 * Tests Core's template actions: transferring project standards from the configured template file
 * and copying the template's missing schedules into the open project. The constructor writes an
 * empty Template.rvt in a temporary folder, saves its path as the template configuration and makes
 * a saved project active. Dispose persists an empty configuration, restores XDG_CONFIG_HOME and
 * deletes the folder. Run sets only the action; the application and transaction group are set once
 * in the constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using Xunit;
using SaCore = BelveTra.Revit.SmartAssemblies.Core.Core;

namespace BelveTra.Tests.SmartAssemblies
{
    /// <summary>
    /// The template project actions of Smart Assemblies' Core, behind the licence check: the
    /// template's standards transferred into the open project and its schedules copied into it.
    /// </summary>
    [Collection("Modal dialogs")]
    public class TemplateProjectTests : IDisposable
    {
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "sa-" + Guid.NewGuid().ToString("N"));
        private readonly Document _project = new Document("Project");
        private readonly UIApplication _uiApp;
        private readonly string _template;

        public TemplateProjectTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
            Directory.CreateDirectory(_folder);
            _template = Path.Combine(_folder, "Template.rvt");
            // An empty file is enough; the template only has to exist at the configured path.
            File.WriteAllText(_template, "");
            // The project must have a path; the unsaved case is tested by clearing it.
            _project.PathName = Path.Combine(_folder, "Project.rvt");
            new ConfigureRevitTemplateFilesConfig { TemplateFilePath = _template }.Persist();
            _uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_project) };
            SaCore.uiApp = _uiApp;
            SaCore.TransactionGroupName = "Smart Assemblies";
        }

        public void Dispose()
        {
            // An empty configuration is persisted so no template path is left for later tests.
            new ConfigureRevitTemplateFilesConfig().Persist();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        private Result Run(string action)
        {
            var core = new SaCore { action = action, actionParam = "" };
            core.RunAction();
            return core.Result;
        }

        [Fact]
        public void TransferProjectStandardsOpensTheTemplateAndChoosesItInTheCopyDialog()
        {
            Assert.Equal(Result.Succeeded, Run("cTransferProjectStandarts"));

            // The template is opened, but the project stays the active document and exactly one
            // transfer command is posted.
            Assert.Contains(_project.Application.Documents.Cast<Document>(), d => d.PathName == _template);
            Assert.Same(_project, _uiApp.ActiveUIDocument.Document);
            Assert.Equal(PostableCommand.TransferProjectStandards, _uiApp.PostedCommands.Single().Command);

            // The posted command's dialog, as the host shows it: the action picks the template and confirms.
            var combo = new ComboBox { Name = "2412", DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(new object[] { "Other.rvt", "Template.rvt" });
            var yes = new Button { Name = "2222", DialogResult = DialogResult.OK };
            using (var dialog = new Form { Text = "Select Items To Copy" })
            {
                dialog.Controls.Add(combo);
                dialog.Controls.Add(yes);
                // If the action never confirms, the timer closes the dialog after 15000 ms, so the
                // test fails instead of hanging.
                var timeout = new Timer { Interval = 15000 };
                timeout.Tick += (s, e) => dialog.Close();
                timeout.Start();
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                timeout.Dispose();
            }
            // The action chose the template's file name in the combo box, not the first item.
            Assert.Equal("Template.rvt", combo.SelectedItem);
        }

        [Fact]
        public void TransferFromAnUnsavedProjectOpensNothingAndSaysSo()
        {
            // An empty path makes the project count as unsaved.
            _project.PathName = "";
            var shown = SmartAssembliesTests.CloseNextMessage();

            Assert.Equal(Result.Succeeded, Run("cTransferProjectStandarts"));

            Assert.NotNull(shown());
            Assert.DoesNotContain(_project.Application.Documents.Cast<Document>(), d => d.PathName == _template);
            Assert.Empty(_uiApp.PostedCommands);
        }

        [Fact]
        public void LoadAnnotationSymbolsCopiesTheTemplateSchedulesMissingInTheProject()
        {
            // The template is opened through the project's application so its schedules can be
            // added before the action runs.
            var template = _project.Application.OpenDocumentFile(_template);
            ViewSchedule.CreateSchedule(template, new ElementId(BuiltInCategory.OST_Walls)).Name = "Wall list";
            ViewSchedule.CreateSchedule(template, new ElementId(BuiltInCategory.OST_Doors)).Name = "Door list";
            // "Door list" is in both documents, so only "Wall list" is missing from the project.
            ViewSchedule.CreateSchedule(_project, new ElementId(BuiltInCategory.OST_Doors)).Name = "Door list";

            Assert.Equal(Result.Succeeded, Run("cLoadAnnotationSymbols"));

            var names = new FilteredElementCollector(_project).OfClass(typeof(ViewSchedule)).Select(v => v.Name).OrderBy(n => n);
            // Each name appears once: the existing "Door list" is not copied again.
            Assert.Equal(new[] { "Door list", "Wall list" }, names);
        }
    }
}
