/*
 * Starts the framing add-in's application with a throwaway settings folder. It checks which
 * dynamic updaters the start registers, going by the persisted tool settings and the global
 * copy-trigger flag. Another case reads the add-in manifest, runs every framing tool listed there
 * on a selected framed wall, and expects each to fail with a message box and leave the model
 * unchanged. Each instance redirects XDG_CONFIG_HOME before anything is persisted. Dispose
 * unregisters both updaters, clears the flag and restores the variable, so one run does not leak
 * into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Applications;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The framing add-in as Revit starts it: its application's start, and the framing tools of its
    /// manifest, each refused by the licence check.
    /// </summary>
    [Collection("Modal dialogs")]
    public class FramingStartTests : IDisposable
    {
        /// <summary>
        /// Saved so that Dispose can put the variable back, null included.
        /// </summary>
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _config = Path.Combine(Path.GetTempPath(), "f4d-start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A fresh add-in id for each instance, so the updater ids differ from those of other runs.
        /// </summary>
        private readonly AddInId _addInId = new AddInId(Guid.NewGuid());

        // The tool settings are kept in the user's tool folder (made by the install).
        public FramingStartTests()
        {
            // Points the settings location at the temp folder before the tool folder is made, so
            // that Persist writes there.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            Directory.CreateDirectory(ApplicationData.GetApplicationDataAndToolFolder());
        }

        public void Dispose()
        {
            // Unregistering runs whether or not the updaters were registered, because the case
            // without settings expects none.
            FrameAssemblyModifiedTrigger.UnregisterUpdater(_addInId, new UIControlledApplication());
            FrameCopyTriggerUpdater.UnregisterUpdater(_addInId);
            GLOBAL_SETTINGS.START_FRAME_COPY_TRIGGER = false;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            if (Directory.Exists(_config)) Directory.Delete(_config, true);
        }

        [Fact]
        public void TheStartRegistersTheUpdatersAsTheSettingsSayAndFrameCopiesGetTheirAssemblies()
        {
            // Both switches are on here, the persisted setting and the global flag. The case below
            // sets neither and expects no updater.
            new ToolSettings { EnableMainAssemblyAndCopiesSystem = true }.Persist();
            GLOBAL_SETTINGS.START_FRAME_COPY_TRIGGER = true;
            Assert.Equal(Result.Succeeded, new StartUp().OnStartup(new UIControlledApplication { ActiveAddInId = _addInId }));

            // A successful start must leave the dynamic assembly settings in global state.
            Assert.NotNull(GLOBAL_STATE.FRAMING_ASSEMBLIES_DYNAMIC_SETTINGS);
            Assert.True(UpdaterRegistry.IsUpdaterRegistered(new FrameAssemblyModifiedTrigger(_addInId).GetUpdaterId()));
            Assert.True(UpdaterRegistry.IsUpdaterRegistered(new FrameCopyTriggerUpdater(_addInId).GetUpdaterId()));

            // The callback a frame copy hands its hosts to makes their assembly (the default made none).
            using (var model = new FramedWallModel("Start wall", 2))
            {
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // The callback stored in global state by the start is given the framed wall with
                // its frames. It must make exactly one assembly, and that assembly must contain
                // the wall.
                Assert.Equal(Result.Succeeded, GLOBAL_STATE.CreateAssemblyCalback(new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(model.Wall)) }));
                var assembly = Assert.Single(model.Doc.Elements.OfType<AssemblyInstance>());
                Assert.Contains(model.Wall.Id, assembly.GetMemberIds());
            }
        }

        [Fact]
        public void WithTheSettingsOffTheStartRegistersNoUpdater()
        {
            Assert.Equal(Result.Succeeded, new StartUp().OnStartup(new UIControlledApplication { ActiveAddInId = _addInId }));

            Assert.False(UpdaterRegistry.IsUpdaterRegistered(new FrameAssemblyModifiedTrigger(_addInId).GetUpdaterId()));
            Assert.False(UpdaterRegistry.IsUpdaterRegistered(new FrameCopyTriggerUpdater(_addInId).GetUpdaterId()));
        }

        [Fact]
        public void EveryFramingToolOfTheManifestIsRefusedByTheLicenceCheckAndLeavesTheModelAsItWas()
        {
            const string manifest = "BelveTra.Revit.FramingExtensions4D.addin";
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, manifest));
            // The framing tools lie between two XML comments of the manifest. If either marker is
            // missing, IndexOf gives -1 and Substring throws, which fails the case.
            string section = text.Substring(text.IndexOf("<!-- Framing tools"), text.IndexOf("<!-- end of framing tools") - text.IndexOf("<!-- Framing tools"));
            // Captures the class name after "Commands." in each FullClassName element, and only
            // names that start with a lowercase c.
            var tools = Regex.Matches(section, @"Commands\.(c\w+)</FullClassName>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // The manifest section must list exactly 63 such tools.
            Assert.Equal(63, tools.Count);

            using (var model = new FramedWallModel("Refused wall", 2))
            {
                var uiDoc = new UIDocument(model.Doc);
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });
                // The ids before the runs, in document order, to be compared as a sequence with
                // the ids afterwards.
                var before = model.Doc.Elements.Select(e => e.Id).ToList();

                var runs = HostManifest.RunCommands(manifest, new UIApplication { ActiveUIDocument = uiDoc }).Where(r => tools.Contains(r.Command)).ToList();

                // Compared as a sequence, so each listed tool ran exactly once and in manifest
                // order.
                Assert.Equal(tools, runs.Select(r => r.Command));
                Assert.All(runs, r => Assert.Equal(Result.Failed, r.Result));
                // The refusal is a message box (Mono draws its text itself, so only its button is read).
                Assert.All(runs, r => Assert.NotNull(r.Shown));
                Assert.Equal(before, model.Doc.Elements.Select(e => e.Id));
                // No tool made framing members, even with the wall selected.
                Assert.Empty(model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud));
            }
        }
    }
}
