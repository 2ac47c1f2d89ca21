/*
 * Tests smart dimensioning of assembly views. DimensionedAssembly frames a wall assembly and saves
 * a default measure template into a temporary folder. It points the front elevation item of a view
 * configuration at that template and creates a front section and an isometric view.
 * FramingAssemblyDimensionManager is then run over the chosen views, and the dimensions owned by
 * each view, together with the dimension groups stored on the view, are read back. Other tests
 * cover rerunning, an item with no template, a template read from the smart assemblies repository,
 * and an element template that also stores the wall's own dimensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.DimensionRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.SmartDimensionsIntegration;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class AssemblyViewDimensioningTests
    {
        /// <summary>
        /// A framed wall made an assembly, its front view made for the assembly and set by a
        /// workshop view configuration whose item names a smart dimensions template saved in a folder.
        /// </summary>
        private sealed class DimensionedAssembly : IDisposable
        {
            /// <summary>
            /// Created first as a field initializer, so the constructor can use its document;
            /// Dispose releases it.
            /// </summary>
            public readonly FramedWallModel Model = new FramedWallModel("Dimensioned wall", 2);
            /// <summary>
            /// A fresh name per instance, from a GUID in "N" format (32 hex digits, no hyphens), so
            /// tests do not share saved templates.
            /// </summary>
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "f4d-sdim-" + Guid.NewGuid().ToString("N"));
            public readonly AssemblyInstance Assembly;
            public readonly ViewSection Front;
            public readonly View3D Iso;
            public readonly AssemblyViewConfig Config = new AssemblyViewConfig();
            /// <summary>
            /// The one item in the configuration; the tests change its template to vary the run.
            /// </summary>
            public readonly AssemblyViewConfigItem FrontItem = new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front") { LayerType = FrameLayerType.Frame };

            public DimensionedAssembly(string templateName)
            {
                var doc = Model.Doc;
                Model.Wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W1"));
                // A linear dimension type, with its integer DIM_LINEAR_DIM_TYPE parameter set to
                // 0, is added to the document before any dimensions are made.
                var dimensionType = new DimensionType(doc) { Name = "Linear 2.5" };
                dimensionType.AddParameter(new Parameter(BuiltInParameter.DIM_LINEAR_DIM_TYPE, "Dimension String Type", StorageType.Integer, 0));
                var uiDoc = new UIDocument(doc);
                // Same path as the assembly framer test: the wall becomes an assembly, is
                // selected, and is framed inside a started transaction.
                new FrameAssemblyCreator(new UIApplication(doc.Application), null).CreateAssemblyMock(new List<WallAndFrames> { new WallAndFrames(Model.Wall) });
                Assembly = doc.Elements.OfType<AssemblyInstance>().Single();
                uiDoc.Selection.SetElementIds(new List<ElementId> { Assembly.Id });
                var tr = new Transaction(doc, "Frame assemblies");
                tr.Start();
                new AssemblyFramer(uiDoc, tr).FrameAssemlies();

                // The name picks the default configuration the factory makes; the last test shows
                // that "Element front" also stores the wall's dimensions under "none".
                var template = new DefaultMeasureConfigurationFactory().Create(templateName);
                // Saved under the temporary folder, which is the same folder Dimension later
                // passes to CreateDimensions.
                SmartDimensionConfigurationRepository.GetRepository(doc, Folder).Save(template);
                // The item refers to the template by its id string and name.
                FrontItem.DimensioningTemplate = new DimensioningConfigItem { DimensioningGUID = new GuidAndName(template.ID.ToString(), template.Name) };
                Config.AssemblyViewConfigItems.Add(FrontItem);
                Front = AssemblyViewUtils.CreateDetailSection(doc, Assembly.Id, AssemblyDetailViewOrientation.ElevationFront);
                // Applies the item to the new section together with the whole configuration it
                // belongs to.
                FrontItem.SetViewByConfig(Front, Config);
                // The 3D view has no item in the configuration; the first test relies on this to
                // show it gets no dimensions.
                Iso = AssemblyViewUtils.Create3DOrthographic(doc, Assembly.Id);
            }

            /// <summary>
            /// A dimension belongs to a view when its owner view id is that view's id.
            /// </summary>
            public List<Dimension> Dimensions(View view) => Model.Doc.Elements.OfType<Dimension>().Where(d => d.OwnerViewId == view.Id).ToList();

            /// <summary>
            /// Hands the manager every assembly member element, the configuration and the
            /// document's available parameters, then creates dimensions using the template folder.
            /// </summary>
            public void Dimension(params View[] views) =>
                new FramingAssemblyDimensionManager<View>(new UIDocument(Model.Doc), views.ToList(), Assembly.GetMemberIds().Select(Model.Doc.GetElement).ToList(),
                    Config, SmartDimensionsAvailableParametersProvider.Create(Model.Doc)).CreateDimensions(Folder);

            public void Dispose()
            {
                Model.Dispose();
                // Deletes the template folder recursively, and only if it exists.
                if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            }
        }

        [Fact]
        public void AnAssemblyFrontViewIsDimensionedByItsSmartDimensionsTemplate()
        {
            using (var assembly = new DimensionedAssembly("Wall front"))
            {
                assembly.Dimension(assembly.Front, assembly.Iso);

                var dimensions = assembly.Dimensions(assembly.Front);
                Assert.NotEmpty(dimensions);
                // The wall of the assembly is measured in the front view: its length along the view's
                // right direction and its height along its up direction.
                Assert.Equal(10, dimensions.Single(d => ((Line)d.Curve).Direction.IsAlmostEqualTo(XYZ.BasisX)).Value.Value, 6);
                Assert.Equal(8, dimensions.Single(d => ((Line)d.Curve).Direction.IsAlmostEqualTo(XYZ.BasisZ)).Value.Value, 6);
                // The 3D view is not dimensioned; the dimensions are stored with the view under the template.
                Assert.Empty(assembly.Dimensions(assembly.Iso));
                // Reads the groups stored on the front view through a schema named
                // "DimensionRepository", keyed by group id; exactly one group, named after the
                // template, must exist.
                var stored = new DimensionGroupEntityRepository(new QuickProvider<Element>(assembly.Front), new DimensionSchemaProvider(new SchemaFactory("DimensionRepository")), (BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.DimensionGroup dg) => dg.ID).Get();
                Assert.Equal("Wall front", Assert.Single(stored).ConfigName);
            }
        }
            [Fact]
        public void RerunningReplacesTheDimensionsAndAViewWithoutTemplateIsLeftAlone()
        {
            using (var assembly = new DimensionedAssembly("Wall front"))
            {
                assembly.Dimension(assembly.Front);
                // Ids are copied out now, because the rerun deletes these dimensions.
                var first = assembly.Dimensions(assembly.Front).Select(d => d.Id).ToList();

                assembly.Dimension(assembly.Front);

                // The stored dimensions of the first run are deleted before the new ones are made.
                var second = assembly.Dimensions(assembly.Front);
                Assert.Equal(first.Count, second.Count);
                // No id overlaps while the count is unchanged, so every dimension of the second
                // run is new.
                Assert.Empty(second.Select(d => d.Id).Intersect(first));

                // With "None" chosen the view keeps what it has: nothing is deleted or made.
                assembly.FrontItem.DimensioningTemplate = new DimensioningConfigItem();
                assembly.Dimension(assembly.Front);
                // The same ids in the same order: the third run neither deleted nor added
                // dimensions in this view.
                Assert.Equal(second.Select(d => d.Id), assembly.Dimensions(assembly.Front).Select(d => d.Id));
            }
        }

        /// <summary>
        /// A settings stub that always asks for a smart dimensions configuration, named by its
        /// settable property.
        /// </summary>
        private sealed class UseTemplate : IUseSmartDimensionsSettings
        {
            public bool UseSmartDimensionCofiguration => true;
            public ConfigurationNameAndGuid SmartDimensionsConfiguration { get; set; }
        }

        [Fact]
        public void ATemplateReadBackFromTheSmartAssembliesRepositoryDimensionsTheView()
        {
            using (var assembly = new DimensionedAssembly("Wall front"))
            {
                var doc = assembly.Model.Doc;
                var template = new DefaultMeasureConfigurationFactory().Create("Saved front");
                var repository = SmartDimensionsInSmartAssembliesConfigurationRepository.GetRepository(doc);
                // Saved in the document's smart assemblies repository, not in the temporary
                // folder.
                repository.Save(template);
                var settings = new UseTemplate { SmartDimensionsConfiguration = new ConfigurationNameAndGuid { ConfigurationName = template.Name, GUID = template.ID.ToString() } };

                // ToList forces the returned sequence before the template is deleted; the first
                // out value is discarded and the persister is kept.
                var pairs = new SmartAssemblySmartDimensionsManager<View>(new UIDocument(doc), settings, SmartDimensionsAvailableParametersProvider.Create(doc))
                    .CreateDimensions(assembly.Front, out _, out var persister).ToList();
                repository.Delete(template.Name);

                // The template read back measures the wall: its length and its height.
                Assert.Equal(new[] { 8.0, 10.0 }, pairs.Select(p => Math.Round(p.Item1.Value.Value, 6)).OrderBy(v => v));
                // CreateDimensions must hand back a persister through its out parameter.
                Assert.NotNull(persister);
            }
        }

        [Fact]
        public void AnElementTemplateAlsoDimensionsTheBiggestMemberByTheDefaultRule()
        {
            using (var assembly = new DimensionedAssembly("Element front"))
            {
                assembly.Dimension(assembly.Front);

                var stored = new DimensionGroupEntityRepository(new QuickProvider<Element>(assembly.Front), new DimensionSchemaProvider(new SchemaFactory("DimensionRepository")), (BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.DimensionGroup dg) => dg.ID).Get();
                // The template's group, and the wall's own dimensions stored under no template.
                Assert.Equal(new[] { "Element front", "none" }, stored.Select(g => g.ConfigName).OrderBy(n => n));
                // The group stored under "none" holds the wall's own dimensions.
                var wallGroup = stored.Single(g => g.ConfigName == "none");
                Assert.NotEmpty(wallGroup.Dimensions);
                // Each stored id is turned back into an ElementId, and its dimension must be owned
                // by the front view.
                Assert.All(wallGroup.Dimensions, id => Assert.Equal(assembly.Front.Id, assembly.Model.Doc.GetElement(new ElementId(id)).OwnerViewId));
            }
        }
    }
}
