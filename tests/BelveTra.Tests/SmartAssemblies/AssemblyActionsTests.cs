/*
 * Tests Smart Assemblies' Core actions on one selected assembly of a framed wall. Each test builds
 * its model, saves workshop configurations and assembly info, and may create assembly views first.
 * It then runs one Core action through Run and checks members, dimensions, views or the current
 * configuration. Configuration files go under a temporary XDG_CONFIG_HOME that the constructor
 * sets and Dispose restores, so every test starts with no saved workshop configurations. The
 * shared "Modal dialogs" collection makes xUnit run these tests one after another with the other
 * classes in it, which matters because Core's fields and the environment variable are
 * process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Tests.FramingExtensions4D;
using Xunit;
using SaCore = BelveTra.Revit.SmartAssemblies.Core.Core;

namespace BelveTra.Tests.SmartAssemblies
{
    /// <summary>
    /// Smart Assemblies' Core actions on a selected assembly of a framed wall, behind the licence
    /// check. The configuration windows (cWorkshopConfig, cShowToolConfig, cOpenAssInstanceConfig)
    /// are WPF and do not open under Mono.
    /// </summary>
    [Collection("Modal dialogs")]
    public class AssemblyActionsTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the variable back; if it was unset this is null, and setting
        /// null removes the variable again.
        /// </summary>
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder name from a
        /// fresh GUID.
        /// </summary>
        private readonly string _config = Path.Combine(Path.GetTempPath(), "sa-" + Guid.NewGuid().ToString("N"));

        // The workshop configurations and the current one's name are kept under the user's settings.
        public AssemblyActionsTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);

        /// <summary>
        /// The folder exists only if a test wrote into it; it is deleted with everything under it.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            if (Directory.Exists(_config)) Directory.Delete(_config, true);
        }

        /// <summary>
        /// Core reads the application and the transaction group name from static fields, so they
        /// are set again before every run. The selection is replaced by the one given element,
        /// which is the only input the actions take, and the result is read back after RunAction.
        /// </summary>
        private static Result Run(UIApplication uiApp, string action, Element selected)
        {
            SaCore.uiApp = uiApp;
            SaCore.TransactionGroupName = "Smart Assemblies";
            uiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { selected.Id });
            var core = new SaCore { action = action, actionParam = "" };
            core.RunAction();
            return core.Result;
        }

        /// <summary>
        /// Writes the configuration as XML to the workshop drawing configuration folder under its
        /// own name ("Shop B" becomes "Shop B.xml") and returns it so the caller can use its GUID.
        /// CreateDirectory does nothing if the folder is already there.
        /// </summary>
        private static DefaultWorkShopmanager Save(string name)
        {
            var config = new DefaultWorkShopmanager { ConfigurationName = name };
            string folder = GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath();
            Directory.CreateDirectory(folder);
            using (var writer = File.CreateText(Path.Combine(folder, name + ".xml")))
                new XmlSerializer(typeof(DefaultWorkShopmanager)).Serialize(writer, config);
            return config;
        }

        [Fact]
        public void UpdateAssemblyBringsTheSelectedAssemblyBackToItsWallsFrame()
        {
            using (var model = new FramedWallModel("Update wall", 2))
            {
                var doc = model.Doc;
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
                var assembly = model.FrameAndAssemble(uiApp);
                // The frame members are the instances of the model's stud type; their ids are kept
                // so the expected member set can be rebuilt later.
                var frameMembers = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).Select(f => f.Id).ToList();
                // Two studs are taken out of the assembly so that the update has members to bring
                // back.
                assembly.RemoveMemberIds(frameMembers.Take(2).ToList());
                AssemblyInfo.PersistAsOriginal(assembly, new AssemblyViewInstanceConfig(new DefaultWorkShopmanager(), null, null));
                AssemblyInfo.PersistAsOriginal(assembly, new AssemblyViewInstanceConfig(new DefaultWorkShopmanager(), null, null));
                // The current workshop configuration has the assembly's front view dimensioned by a smart dimensions template.
                new DimensionType(doc) { Name = "Linear 2.5" }.AddParameter(new Parameter(BuiltInParameter.DIM_LINEAR_DIM_TYPE, "Dimension String Type", StorageType.Integer, 0));
                // The template must be saved in the document's repository so the view item below
                // can point to it by its ID and name.
                var template = new DefaultMeasureConfigurationFactory().Create("Wall front");
                SmartDimensionConfigurationRepository.GetRepository(doc).Save(template);
                var saved = new DefaultWorkShopmanager(doc) { ConfigurationName = "Shop U" };
                saved.AssemblyViewsConfig.AssemblyViewConfigItems.Clear();
                // The only view this configuration asks for is the front elevation of the frame
                // layer, dimensioned by the saved template.
                saved.AssemblyViewsConfig.AssemblyViewConfigItems.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front")
                    { LayerType = FrameLayerType.Frame, DimensioningTemplate = new DimensioningConfigItem { DimensioningGUID = new GuidAndName(template.ID.ToString(), template.Name) } });
                // Saved under "Shop U" and then made the document's default configuration through
                // the repository's default info.
                saved.Persist("");
                var repository = AssemblyViewConfigRepository.GetRepository(doc);
                repository.DefaultConfigInfo.ConfigurationName = "Shop U";
                repository.DefaultConfigInfo.Persist();
                // The views are created now so the front view exists before the update and has to
                // be dimensioned again; only the front views are kept from the out parameters.
                FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(doc, new List<ElementId> { assembly.Id }, AssemblyViewConfigRepository.GetConfigByName(doc, "Shop U").AssemblyViewsConfig,
                    out _, out var fronts, out _, out _, MultiHostAssemblyInstanceInfo.GetFromMembers(assembly).FrameHostAndFrames.Single());

                // The action's result is ignored; the test judges the update only by the
                // assembly's members and the view's dimensions.
                try { Run(uiApp, "cUpdateAssembly", assembly); }
                // The error report's WPF window type, which Mono lacks, is loaded at the end of the update.
                catch (TypeLoadException) { }

                // Both sides are sorted by integer id, so the order in which GetMemberIds gives
                // the ids does not matter: all studs plus the wall.
                Assert.Equal(frameMembers.Append(model.Wall.Id).OrderBy(id => id.IntegerValue), assembly.GetMemberIds().OrderBy(id => id.IntegerValue));
                // The view's dimensions are made again: the wall's 10 ft length and 8 ft height.
                var front = fronts.Single();
                // Values are rounded to 6 places so that small floating-point differences do not
                // break the check, then sorted, so 8 comes before 10.
                Assert.Equal(new[] { 8.0, 10.0 }, doc.Elements.OfType<Dimension>().Where(d => d.OwnerViewId == front.Id).Select(d => Math.Round(d.Value.Value, 6)).OrderBy(v => v).ToArray());
            }
        }

        /// <summary>
        /// Two configurations are on disk and the assembly names the second by GUID and name;
        /// running the action must make "Shop B" the document's default.
        /// </summary>
        [Fact]
        public void TheConfigurationTheSelectedAssemblyNamesBecomesTheCurrentOne()
        {
            using (var model = new FramedWallModel("Configured wall", 2))
            {
                var doc = model.Doc;
                // "Shop A" is saved too so there is more than one configuration on disk.
                Save("Shop A");
                var shopB = Save("Shop B");
                // An assembly made of the wall alone, in the wall's category.
                var assembly = AssemblyInstance.Create(doc, new List<ElementId> { model.Wall.Id }, model.Wall.Category.Id);
                // The assembly's frame info records Shop B by the GUID of the saved object and its
                // name.
                new FrameAssemblyInfo(new GuidAndName(shopB.GUID, "Shop B")).Perist(assembly);
                AssemblyInfo.PersistAsOriginal(assembly, new AssemblyViewInstanceConfig(shopB, null, null));

                Assert.Equal(Result.Succeeded, Run(new UIApplication { ActiveUIDocument = new UIDocument(doc) }, "cSetCurrentWorkshopConfigByAssembly", assembly));

                Assert.Equal("Shop B", AssemblyViewConfigRepository.GetRepository(doc).DefaultConfigInfo.ConfigurationName);
            }
        }

        /// <summary>
        /// With only an original configuration the save is cancelled; once an instance
        /// configuration is persisted the same action succeeds and writes it under its name.
        /// </summary>
        [Fact]
        public void SavingFromAnAssemblyWritesItsInstanceConfigurationAndWithoutOneIsCancelled()
        {
            using (var model = new FramedWallModel("Instance wall", 2))
            {
                var doc = model.Doc;
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
                var assembly = AssemblyInstance.Create(doc, new List<ElementId> { model.Wall.Id }, model.Wall.Category.Id);
                // Made with a configuration, not yet given one of its own.
                AssemblyInfo.PersistAsOriginal(assembly, new AssemblyViewInstanceConfig(new DefaultWorkShopmanager { ConfigurationName = "Shop B" }, null, null));
                Assert.Equal(Result.Cancelled, Run(uiApp, "cSaveConfigurationFromAssembly", assembly));

                AssemblyInfo.PersistAsInstance(assembly, new AssemblyViewInstanceConfig(new DefaultWorkShopmanager { ConfigurationName = "Shop C" }, null, null));
                Assert.Equal(Result.Succeeded, Run(uiApp, "cSaveConfigurationFromAssembly", assembly));

                // The null-conditional gives null if no "Shop C" is found, so the assertion fails
                // as a comparison instead of throwing.
                Assert.Equal("Shop C", AssemblyViewConfigRepository.GetConfigByName(doc, "Shop C")?.ConfigurationName);
            }
        }

        [Fact]
        public void WorkshopDrawingRestoresTheViewsAndSheetTheSelectedAssemblysConfigurationAsksFor()
        {
            using (var model = new FramedWallModel("Drawn wall", 2))
            {
                var doc = model.Doc;
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
                var assembly = model.FrameAndAssemble(uiApp);
                // A title block type for the sheet item; the sheet cannot be configured without
                // one.
                var titleBlock = new FamilySymbol(new Family(doc, "Sheet", BuiltInCategory.OST_TitleBlocks), "A3");
                var saved = new DefaultWorkShopmanager(doc) { ConfigurationName = "Shop W" };
                var items = saved.AssemblyViewsConfig.AssemblyViewConfigItems;
                items.Clear();
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front") { LayerType = FrameLayerType.Frame });
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationTop, true, "Top") { LayerType = FrameLayerType.Frame });
                // The sheet item takes the title block and the "W-" number prefix; its layer is
                // NotSet, unlike the two frame views.
                items.Add(new AssemblyViewSheetConfigItem(null, RevitAssemblyViewType.Sheet, true, "Sheet", doc, titleBlock) { SheetNumberPrefix = "W-", LayerType = FrameLayerType.NotSet });
                saved.Persist("");
                // The assembly's info names "Shop W", which is how the drawing action finds the
                // configuration to restore.
                new AssemblyInfo { ConfigurationName = "Shop W" }.Persist(assembly);
                var hostAndFrames = MultiHostAssemblyInstanceInfo.GetFromMembers(assembly).FrameHostAndFrames.Single();
                // All three configured items are created here before two of them are deleted
                // below, so the action has to restore what is missing.
                FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(doc, new List<ElementId> { assembly.Id },
                    AssemblyViewConfigRepository.GetConfigByName(doc, "Shop W").AssemblyViewsConfig, out _, out _, out _, out _, hostAndFrames);
                // Only the front view is left.
                doc.Delete(assembly.GetAllAssemblyViews().Where(v => AssemblyViewConfigItem.GetViewType(v) != RevitAssemblyViewType.ElevationFront).Select(v => v.Id).ToList());

                // Selecting the assembly and running the drawing action must bring back the top
                // view and the sheet beside the remaining front view.
                Assert.Equal(Result.Succeeded, Run(uiApp, "cWorkShopDrawing", assembly));

                // Both sides are in the order OrderBy gives for the view type values, so the
                // expected array is written in that order and not in creation order.
                Assert.Equal(new[] { RevitAssemblyViewType.ElevationTop, RevitAssemblyViewType.ElevationFront, RevitAssemblyViewType.Sheet },
                    assembly.GetAllAssemblyViews().Select(AssemblyViewConfigItem.GetViewType).OrderBy(t => t).ToArray());
            }
        }

        /// <summary>
        /// The assembly is drawn by "Shop O" (front view only); the document default is "Shop D"
        /// (front, top and sheet). The action must switch the assembly to the default and draw what
        /// it asks for.
        /// </summary>
        [Fact]
        public void UpdateByDefaultConfigurationDrawsTheSelectedAssemblyByTheDefaultInPlaceOfItsOwn()
        {
            using (var model = new FramedWallModel("Default wall", 1.5))
            {
                var doc = model.Doc;
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
                var assembly = model.FrameAndAssemble(uiApp);
                var titleBlock = new FamilySymbol(new Family(doc, "Sheet", BuiltInCategory.OST_TitleBlocks), "A3");
                // Both configurations start with a front view; only "Shop D" also gets a top view
                // and a sheet with the "D-" prefix.
                foreach (var name in new[] { "Shop O", "Shop D" })
                {
                    var saved = new DefaultWorkShopmanager(doc) { ConfigurationName = name };
                    var items = saved.AssemblyViewsConfig.AssemblyViewConfigItems;
                    items.Clear();
                    items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front") { LayerType = FrameLayerType.Frame });
                    if (name == "Shop D")
                    {
                        items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationTop, true, "Top") { LayerType = FrameLayerType.Frame });
                        items.Add(new AssemblyViewSheetConfigItem(null, RevitAssemblyViewType.Sheet, true, "Sheet", doc, titleBlock) { SheetNumberPrefix = "D-", LayerType = FrameLayerType.NotSet });
                    }
                    saved.Persist("");
                }
                // Drawn by its own configuration, a front view only, which its instance configuration holds too.
                new AssemblyInfo { ConfigurationName = "Shop O" }.Persist(assembly);
                // The instance configuration is a copy of the saved "Shop O", so before the action
                // both the info and the instance name "Shop O".
                AssemblyInfo.PersistAsInstance(assembly, new AssemblyViewInstanceConfig(AssemblyViewConfigRepository.GetConfigByName(doc, "Shop O"), null, null));
                var hostAndFrames = MultiHostAssemblyInstanceInfo.GetFromMembers(assembly).FrameHostAndFrames.Single();
                FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(doc, new List<ElementId> { assembly.Id },
                    AssemblyViewConfigRepository.GetConfigByName(doc, "Shop O").AssemblyViewsConfig, out _, out _, out _, out _, hostAndFrames);
                // Making "Shop D" the repository's default is what the action reads in place of
                // the assembly's own configuration.
                var repository = AssemblyViewConfigRepository.GetRepository(doc);
                repository.DefaultConfigInfo.ConfigurationName = "Shop D";
                repository.DefaultConfigInfo.Persist();

                Assert.Equal(Result.Succeeded, Run(uiApp, "cUpdateByDefaultConfiguration", assembly));

                // Both the assembly info and its instance configuration must now name the default
                // configuration.
                Assert.Equal("Shop D", AssemblyInfo.Get(assembly).ConfigurationName);
                Assert.Equal("Shop D", AssemblyInfo.GetInstanceConfiguration(assembly).Configuration.ConfigurationName);
                Assert.Equal(new[] { RevitAssemblyViewType.ElevationTop, RevitAssemblyViewType.ElevationFront, RevitAssemblyViewType.Sheet },
                    assembly.GetAllAssemblyViews().Select(AssemblyViewConfigItem.GetViewType).OrderBy(t => t).ToArray());
            }
        }
    }
}
