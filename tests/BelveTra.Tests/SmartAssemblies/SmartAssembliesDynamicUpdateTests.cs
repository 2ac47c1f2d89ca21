/*
 * Tests how the Smart Assemblies startup joins the dynamic update and how
 * SmartAssembliesModifiedUpdater answers a changed assembly type. Start persists the dynamic
 * update settings and runs StartUp.OnStartup. ChangeType changes a type inside a transaction and
 * runs the updaters before commit. Answer hooks the WinForms Idle event so the next visible
 * message box gets a button pressed. The updater keeps static state (Tasks, ShowMainAssembly,
 * ALLOW_TO_EXECUTE) and a registration tied to the add-in id, so Dispose unregisters and clears it
 * for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.SmartAssemblies.Applications;
using Xunit;

namespace BelveTra.Tests.SmartAssemblies
{
    /// <summary>
    /// The Smart Assemblies start joins the dynamic update: the assembly updater is registered as the
    /// tool settings ask, and a smart assembly whose type was changed is handled as the user answers
    /// (the change rolled back through the posted failure, the main assembly shown at idle).
    /// </summary>
    [Collection("Modal dialogs")]
    public class SmartAssembliesDynamicUpdateTests : IDisposable
    {
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _config = Path.Combine(Path.GetTempPath(), "sa-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A fresh add-in id per test gives the updater its own id, and Dispose unregisters by that
        /// id.
        /// </summary>
        private readonly AddInId _addInId = new AddInId(Guid.NewGuid());

        // The dynamic update settings are kept in the user's tool folder (made by the install).
        public SmartAssembliesDynamicUpdateTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            // The settings are written under the tool folder inside the temporary config folder;
            // the folder is made here because saving the settings expects it to exist.
            Directory.CreateDirectory(BelveTra.Utilities.AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder());
        }

        public void Dispose()
        {
            // The registry and Tasks are static and outlive this instance, so they are reset
            // before the next test runs.
            SmartAssembliesModifiedUpdater.UnregisterUpdater(_addInId);
            SmartAssembliesModifiedUpdater.Tasks.Clear();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            if (Directory.Exists(_config)) Directory.Delete(_config, true);
        }

        /// <summary>
        /// The settings are persisted before OnStartup because the startup reads them to decide
        /// whether to register the updater.
        /// </summary>
        private UIControlledApplication Start(bool enableDynamicUpdate)
        {
            new AssembliesDynamicUpateSettings { EnableDynamicUpdate = enableDynamicUpdate }.Pesisit();
            var application = new UIControlledApplication { ActiveAddInId = _addInId };
            Assert.Equal(Result.Succeeded, new StartUp().OnStartup(application));
            return application;
        }

        /// <summary>
        /// A new updater with the same add-in id is built only to get its UpdaterId; the registry
        /// is checked by that id.
        /// </summary>
        private bool Registered => UpdaterRegistry.IsUpdaterRegistered(new SmartAssembliesModifiedUpdater(_addInId).GetUpdaterId());

        [Fact]
        public void TheStartRegistersTheUpdaterOnlyWhenDynamicUpdateIsOn()
        {
            // With dynamic update off, the startup must not register the updater.
            Start(false);
            Assert.False(Registered);

            // Starting again with the setting on registers it and turns on the
            // main-assembly-and-copies mode.
            Start(true);
            Assert.True(Registered);
            Assert.True(GLOBAL_SETTINGS.SA_ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE);

            // Turned off in the tool settings and applied again.
            new AssembliesDynamicUpateSettings { EnableDynamicUpdate = false }.Pesisit();
            // Applying the settings again reads the persisted value, so turning it off unregisters
            // the updater and switches the mode back off.
            GLOBAL_STATE.SMART_ASSEMBLIES_DYNAMIC_SETTINGS.ApplyDynamicSettings();
            Assert.False(Registered);
            Assert.False(GLOBAL_SETTINGS.SA_ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE);
        }

        [Fact]
        public void ACopyGivenAnotherTypeIsRolledBackAndItsMainAssemblyShownWhenTheUserAnswersNo()
        {
            var application = Start(true);
            var doc = new Document();
            var (main, copy, otherType) = MainAndCopy(doc);
            // The answer is hooked before the type change because the question box is modal: Idle
            // fires inside its message loop, while ChangeType is still running.
            var shown = Answer("No");
            // With "No" on the copy's question, the updater's posted failure makes the commit
            // return RolledBack.
            Assert.Equal(TransactionStatus.RolledBack, ChangeType(copy, otherType));
            Assert.Contains("is a copy of a main assembly", shown.Single());

            // At idle the main assembly is selected and shown.
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            // Raising Idling runs the pending "show main assembly" step; afterwards the selection
            // holds only the main assembly and ShowMainAssembly is cleared.
            application.RaiseIdling(uiApp);
            Assert.Equal(new[] { main.Id }, uiApp.ActiveUIDocument.Selection.GetElementIds());
            Assert.Null(SmartAssembliesModifiedUpdater.ShowMainAssembly);
        }

        [Fact]
        public void TheMainAssemblysTypeChangeIsRolledBackOnCancelAndAChangeKeepingTheTypeNameAsksNothing()
        {
            Start(true);
            var doc = new Document();
            var (main, copy, otherType) = MainAndCopy(doc);

            var shown = Answer("Cancel");
            // On the main assembly's own question, Cancel rolls the type change back too.
            Assert.Equal(TransactionStatus.RolledBack, ChangeType(main, otherType));
            Assert.Contains("Main assembly", shown.Single());

            // Back to the type its info names: no question (an open box would stay unanswered).
            shown = Answer("Cancel");
            // The copy has the type the main assembly started with (see MainAndCopy), so changing
            // back to it keeps the type name the info records.
            Assert.Equal(TransactionStatus.Committed, ChangeType(main, copy.GetTypeId()));
            Assert.Empty(shown);
            // No box appeared, so the handler is still subscribed; it is removed here so it cannot
            // press a button in a later test's box.
            System.Windows.Forms.Application.Idle -= _pending;
        }

        [Fact]
        public void RecalculatingTheChangedMainAssemblyDrawsItByItsConfigurationAndTheUpdateGoesOn()
        {
            Start(true);
            var doc = new Document();
            var (main, copy, otherType) = MainAndCopy(doc);
            // Both assemblies get the instance configuration with a front and a top view, which
            // the recalculation draws.
            Configure(doc, main, copy);

            // On the main assembly's question, No means recalculate.
            var shown = Answer("No");
            Assert.Equal(TransactionStatus.Committed, ChangeType(main, otherType));
            Assert.Contains("Main assembly", shown.Single());
            // The configured views are made beside the 3D view it had.
            Assert.Equal(3, main.GetAllAssemblyViews().Count);
            Assert.Subset(new HashSet<RevitAssemblyViewType>(main.GetAllAssemblyViews().Select(AssemblyViewConfigItem.GetViewType)),
                new HashSet<RevitAssemblyViewType> { RevitAssemblyViewType.ElevationTop, RevitAssemblyViewType.ElevationFront });
            // After recalculation the info's assembly name follows the new type's name.
            Assert.Equal(main.AssemblyTypeName, AssemblyInfo.Get(main).AssemblyName);
            Assert.True(SmartAssembliesModifiedUpdater.ALLOW_TO_EXECUTE);
            // Its copies take its new type at idle.
            Assert.Single(SmartAssembliesModifiedUpdater.Tasks);
        }

        [Fact]
        public void ACopyMadeANewAssemblyKeepsItsTypeAndIsDrawnAsItsMainAssembly()
        {
            Start(true);
            var doc = new Document();
            var (main, copy, otherType) = MainAndCopy(doc);
            Configure(doc, main, copy);

            Answer("Yes");
            // "Yes" turns the copy into a new assembly: the change commits and the copy keeps the
            // other type.
            Assert.Equal(TransactionStatus.Committed, ChangeType(copy, otherType));
            Assert.Equal(otherType, copy.GetTypeId());
            // The copy now owns views, which makes it a main assembly by that test.
            Assert.True(copy.IsMainAssemblieByOwningViews());
            Assert.Equal(new[] { RevitAssemblyViewType.ElevationTop, RevitAssemblyViewType.ElevationFront },
                copy.GetAllAssemblyViews().Select(AssemblyViewConfigItem.GetViewType).OrderBy(t => t).ToArray());
            Assert.True(SmartAssembliesModifiedUpdater.ALLOW_TO_EXECUTE);
        }

        /// <summary>The assemblies drawn by one instance configuration: a front and a top view.</summary>
        private static void Configure(Document doc, params AssemblyInstance[] assemblies)
        {
            var config = new DefaultWorkShopmanager(doc) { ConfigurationName = "Shop" };
            var items = config.AssemblyViewsConfig.AssemblyViewConfigItems;
            items.Clear();
            items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front") { LayerType = FrameLayerType.Frame });
            items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationTop, true, "Top") { LayerType = FrameLayerType.Frame });
            foreach (var assembly in assemblies)
                AssemblyInfo.PersistAsInstance(assembly, new AssemblyViewInstanceConfig(config, null, null));
        }

        /// <summary>A main assembly (it owns a view) and its copy, of one type whose name their info keeps, and another type.</summary>
        private static (AssemblyInstance Main, AssemblyInstance Copy, ElementId OtherType) MainAndCopy(Document doc)
        {
            var level = Level.Create(doc, 0);
            var wallType = new WallType(doc) { Width = 0.5 };
            Wall MakeWall(double y) => Wall.Create(doc, Line.CreateBound(new XYZ(0, y, 0), new XYZ(10, y, 0)), wallType.Id, level.Id, 8, 0, false, false);
            var main = AssemblyInstance.Create(doc, new List<ElementId> { MakeWall(0).Id }, new ElementId(BuiltInCategory.OST_Walls));
            var copy = AssemblyInstance.Create(doc, new List<ElementId> { MakeWall(20).Id }, new ElementId(BuiltInCategory.OST_Walls));
            copy.ChangeTypeId(main.GetTypeId());
            AssemblyViewUtils.Create3DOrthographic(doc, main.Id);
            // Both assemblies get a default AssemblyInfo, which, per the summary above, records
            // the shared type name.
            foreach (var assembly in new[] { main, copy }) new AssemblyInfo().Persist(assembly);
            // The other type comes from an empty assembly created only to give a second type id.
            return (main, copy, AssemblyInstance.Create(doc, new List<ElementId>(), new ElementId(BuiltInCategory.OST_Walls)).GetTypeId());
        }

        /// <summary>Revit's part: the assembly's type changes in a transaction, the updater runs before it commits.</summary>
        private static TransactionStatus ChangeType(AssemblyInstance assembly, ElementId typeId)
        {
            var transaction = new Transaction(assembly.Document, "Change type");
            transaction.Start();
            assembly.ChangeTypeId(typeId);
            // Only the assembly's id is passed; the other two id lists are empty.
            UpdaterRegistry.ExecuteUpdaters(new UpdaterData(assembly.Document, new ElementId[0], new[] { assembly.Id }, new ElementId[0]));
            return transaction.Commit();
        }

        /// <summary>
        /// Held in a field so the handler can remove itself and a test can remove it when no box
        /// ever appears.
        /// </summary>
        private EventHandler _pending;

        /// <summary>Presses the button in the next question box shown; gives the questions shown.</summary>
        private List<string> Answer(string button)
        {
            var shown = new List<string>();
            _pending = (s, e) =>
            {
                // The last visible open form is taken as the question box; if none is open yet the
                // handler returns and waits for the next Idle.
                Form box = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (box == null) return;
                // Unsubscribed before the click so that only one box is answered per call.
                System.Windows.Forms.Application.Idle -= _pending;
                // The question text is read through reflection from the non-public field
                // "msgbox_text"; if the field is missing, null is recorded.
                shown.Add(box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(box) as string);
                // Ampersands are removed before comparing because they mark access keys in button
                // texts, so "&No" matches "No".
                Descendants(box).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            };
            System.Windows.Forms.Application.Idle += _pending;
            return shown;
        }

        /// <summary>
        /// Walks all nested controls depth-first, because the buttons need not be direct children
        /// of the form.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));
    }
}
