/*
 * Tests Smart Assemblies commands and Core's rebar image actions. Commands started as the host
 * starts them must show the licence message and write nothing. Core actions run through Run with a
 * selection and write one PNG per bar, named by element id, into Folder. CloseNextMessage closes
 * the next visible form on Idle so modal messages do not block. The constructor builds two walls
 * and three bars and sets Core's static application before any test runs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.SmartAssemblies.Commands;
using BelveTra.Revit.SmartAssemblies.Commands.Rebar;
using Xunit;
using SaCore = BelveTra.Revit.SmartAssemblies.Core.Core;

namespace BelveTra.Tests.SmartAssemblies
{
    /// <summary>
    /// Smart Assemblies' commands: started as the host starts them they are refused by the licence
    /// check; behind it, Core's actions run on a model made with the Revit stand-in.
    /// </summary>
    [Collection("Modal dialogs")]
    public class SmartAssembliesTests : IDisposable
    {
        private readonly Document _doc = new Document();
        private readonly UIApplication _uiApp;
        private readonly Wall _wall1, _wall2;
        private readonly Rebar _lBar, _straightBar, _otherHostBar;
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _config = Path.Combine(Path.GetTempPath(), "sa-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Two parallel walls 10 ft long, 5 ft apart; wall 1 hosts the L bar and the straight bar,
        /// wall 2 hosts one straight bar.
        /// </summary>
        public SmartAssembliesTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            var level = Level.Create(_doc, 0);
            var type = new WallType(_doc);
            _wall1 = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type.Id, level.Id, 10, 0, false, true);
            _wall2 = Wall.Create(_doc, Line.CreateBound(new XYZ(0, 5, 0), new XYZ(10, 5, 0)), type.Id, level.Id, 10, 0, false, true);
            // An L bar: 2 ft along X, then 1 ft up.
            _lBar = new Rebar(_doc, _wall1, new Curve[] { Line.CreateBound(new XYZ(1, 0, 1), new XYZ(3, 0, 1)), Line.CreateBound(new XYZ(3, 0, 1), new XYZ(3, 0, 2)) });
            _straightBar = new Rebar(_doc, _wall1, new Curve[] { Line.CreateBound(new XYZ(1, 0, 3), new XYZ(9, 0, 3)) });
            _otherHostBar = new Rebar(_doc, _wall2, new Curve[] { Line.CreateBound(new XYZ(1, 5, 3), new XYZ(9, 5, 3)) });
            _uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };
            // Core's static fields are set here once, since Run below does not set them.
            SaCore.uiApp = _uiApp;
            SaCore.TransactionGroupName = "Rebar images";
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            if (Directory.Exists(_config)) Directory.Delete(_config, true);
        }

        /// <summary>
        /// Image files are named by the bar's element id and written under ApplicationData in
        /// "D47\RebarImages".
        /// </summary>
        private string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "D47", "RebarImages");

        /// <summary>
        /// Returns the sorted file names without extension, or an empty array if no image has been
        /// written.
        /// </summary>
        private string[] Images() => Directory.Exists(Folder) ? Directory.GetFiles(Folder).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray() : new string[0];

        private static string Name(Element e) => e.Id.IntegerValue.ToString();

        /// <summary>Plays the user: closes the next message box, keeping its text.</summary>
        internal static Func<string> CloseNextMessage()
        {
            string text = null;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !f.InvokeRequired);
                if (form == null) return;
                Application.Idle -= idle;
                text = string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text));
                form.Close();
            };
            Application.Idle += idle;
            return () => text;
        }

        /// <summary>
        /// The message closer is hooked before each action so that a box shown by the action cannot
        /// block it; its text is not checked here.
        /// </summary>
        private Result Run(string action, params Element[] selection)
        {
            _uiApp.ActiveUIDocument.Selection.SetElementIds(selection.Select(e => e.Id).ToList());
            var core = new SaCore { action = action, actionParam = "" };
            CloseNextMessage();
            core.RunAction();
            return core.Result;
        }

        [Fact]
        public void CommandStartedAsTheHostStartsItIsRefusedByTheLicenceCheckAndWritesNoImage()
        {
            var shown = CloseNextMessage();
            string message = null;

            // Started through Execute, as the host does, the command meets the licence check, so a
            // message must appear and no image be written.
            new cGenerateProjectRebarImages().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet());

            Assert.NotNull(shown());
            Assert.Empty(Images());
        }

        [Fact]
        public void SmartTagsPanelCommandMakesItsPackUriIconAndIsRefusedByTheLicenceCheck()
        {
            // Revit, a WPF program, knows pack: URIs, as the host stand-in does.
            if (!UriParser.IsKnownScheme("pack")) UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            // The command class is not public, so it is found by name in the commands' assembly
            // and created with its non-public constructor.
            var command = (IExternalCommand)Activator.CreateInstance(typeof(cGenerateProjectRebarImages).Assembly.GetType("BelveTra.Revit.SmartAssemblies.Commands.cSmartTaggingConfiguration"), true);
            var shown = CloseNextMessage();
            string message = null;

            command.Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet());

            Assert.NotNull(shown());
        }

        [Fact]
        public void SelectedRebarImageDrawsTheBarShapeInItsPlane()
        {
            // The wall in the selection adds no image: only the selected bar is drawn.
            Assert.Equal(Result.Succeeded, Run("cGenerateSelectedRebarImage", _lBar, _wall2));

            Assert.Equal(new[] { Name(_lBar) }, Images());
            using (var image = new Bitmap(Path.Combine(Folder, Name(_lBar) + ".png")))
            {
                // 2 ft fill 224 px: the X leg along the bottom, the 1 ft leg up the right side.
                Assert.Equal(0, image.GetPixel(128, 240).R);
                Assert.Equal(0, image.GetPixel(240, 180).R);
                Assert.Equal(255, image.GetPixel(128, 180).R);
            }
        }

        [Fact]
        public void HostRebarImagesAreTheBarsOfTheSelectedHostsOnly()
        {
            Assert.Equal(Result.Succeeded, Run("cGenerateHostRebarImages", _wall1));

            Assert.Equal(new[] { Name(_lBar), Name(_straightBar) }.OrderBy(n => n), Images());
        }

        [Fact]
        public void ProjectRebarImagesCoverEveryBarAndWithoutBarsTheCommandIsCancelled()
        {
            // With no selection every bar in the project is drawn: 3 images.
            Assert.Equal(Result.Succeeded, Run("cGenerateProjectRebarImages"));
            Assert.Equal(3, Images().Length);

            // A selection with no bar is cancelled.
            Assert.Equal(Result.Cancelled, Run("cGenerateSelectedRebarImage", _wall1));
        }

        [Fact]
        public void UpdatePageIsTheDefaultAddressWhenTheProductNamesNone()
        {
            // With no product name the update address falls back to the class's default UpdateUrl.
            Assert.Equal(commandUpdate.UpdateUrl, commandUpdate.GetUpdateURL());
        }
    }
}
