using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.Forms.Moddles;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The browsers as their starts open them, on a model with two door families, a window family and a wall type: each lists
    /// the families and types it is opened on.
    /// </summary>
    [Collection("Modal dialogs")]
    public class ElementToolsBrowsersTests
    {
        private readonly UIApplication _uiApp;

        public ElementToolsBrowsersTests()
        {
            var doc = ToolsTypeBrowserTests.ModelWithTwoDoorFamiliesAndAWindowFamily();
            new WallType(doc) { Name = "Brick 250" };
            _uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
        }

        private static IEnumerable<string> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n.Text }.Concat(Nodes(n.Nodes)));

        private static List<string> Listed(Form form) =>
            form.Controls.Cast<Control>().SelectMany(Descendants).OfType<TreeView>().SelectMany(t => Nodes(t.Nodes)).ToList();

        private static IEnumerable<Control> Descendants(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(Descendants));

        /// <summary>
        /// What the browser its manager made lists. The host's idle call would show it, owned by the process's
        /// main window; Mono's Form.Show cannot take the zero handle that Mono gives that window, so it is shown
        /// here without an owner.
        /// </summary>
        private List<string> Built(object manager)
        {
            var form = (Form)manager.GetType().GetField("catBrowserForm", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(manager);
            using (form)
            {
                form.Show();
                Application.DoEvents();
                return Listed(form);
            }
        }

        [Fact]
        public void TheFamilyBrowserListsTheFamiliesAndTypesOfTheModel()
        {
            // What ModlessProjectBrowserManager.ShowFamilyBrowser runs. The browser takes the modeless task executor
            // of the session for itself (nothing hands it back), so the one before is put back after the test.
            const string executorName = "BelveTra.Revit.Extentions.Modeless_Task_Executor";
            Action<Action> executor = TaskExecutor.GetModellesTaskExecutor(executorName);
            var manager = new ModlessProjectBrowserManager(_uiApp);
            manager.ShowModlesProjecBrowser();

            List<string> listed = Built(manager);
            TaskExecutor.SetModellesTaskExecutor(executor, executorName);
            Assert.Subset(new HashSet<string>(listed), new HashSet<string> { "Single Door", "800x2100", "900x2100", "Double Door", "1600x2100", "Window", "1200x1500" });
        }

        [Fact]
        public void TheElementTypeBrowserListsTheSystemTypesOfTheModel()
        {
            var manager = new ModlessElementTypeBrowserManager(_uiApp);
            manager.ShowModlesProjecBrowser();

            List<string> listed = Built(manager);
            Assert.Contains("Brick 250", listed);
            Assert.DoesNotContain("800x2100", listed);
        }

        [Fact]
        public void TheUniversalTypeBrowserListsTheGivenTypes()
        {
            var doors = new HashSet<ElementId>(new FilteredElementCollector(_uiApp.ActiveUIDocument.Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Where(s => s.Family.Name.Contains("Door")).Select(s => s.Id));
            var manager = new BelveTra.Revit.Extentions.Forms.Moddles.UniversalBrowser2.ModlessProjectBrowserManager(_uiApp);
            manager.getCustomGroupingFieldFromTypeName = name => name;
            manager.ShowModlesProjecBrowser(familyIdHash: doors);

            List<string> listed = Built(manager);
            Assert.Subset(new HashSet<string>(listed), new HashSet<string> { "800x2100", "900x2100", "1600x2100" });
            Assert.DoesNotContain("1200x1500", listed);
        }

        [Fact]
        public void TheWindowAssemblyBrowserListsTheWindowFamilies()
        {
            var form = new CategoryBrowserFormAssemblyForm();
            form.Initialize(_uiApp, new HashSet<ElementId> { new ElementId(BuiltInCategory.OST_Windows) });
            List<string> listed = null;
            form.Shown += (s, e) => form.BeginInvoke((MethodInvoker)delegate { listed = Listed(form); form.Close(); });
            form.ShowDialog();

            Assert.Contains("Window", listed);
            Assert.DoesNotContain("Single Door", listed);
        }
    }
}
