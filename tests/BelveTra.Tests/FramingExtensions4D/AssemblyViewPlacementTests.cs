/*
 * Tests the placement of assembly views. FramedWallAssembly frames a wall and makes its assembly,
 * and Views creates the views a configuration asks for. The first test turns a front elevation a
 * quarter by its item's rotation setting, then turns it back on update. The second test moves a
 * template assembly's section away from that assembly and expects AlignViewsByTemplateAssembly to
 * give the other assembly's section the same offset along its view direction.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The views of a framed wall's assembly turned by their configuration (AssemblyViewRotater)
    /// and placed as those of a template assembly (AlignViewsByTemplateAssembly).
    /// </summary>
    public class AssemblyViewPlacementTests
    {
        /// <summary>
        /// Frames the wall, makes an assembly of it and its frame members, and finds that assembly
        /// through the wall's AssemblyInstanceId; the framing and creation results are not checked
        /// here.
        /// </summary>
        private static AssemblyInstance FramedWallAssembly(FramedWallModel model, Wall wall)
        {
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(model.Doc) };
            new MultiHostFramingService(uiApp.ActiveUIDocument).FrameHostObjects(new List<FramingHost> { new FramingHost(wall) }, FrameLayerType.Frame);
            new FrameAssemblyCreator(uiApp, null).CreateAssemblyMock(new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(wall)) });
            return (AssemblyInstance)model.Doc.GetElement(wall.AssemblyInstanceId);
        }

        /// <summary>
        /// A fresh configuration holds only the given items, so exactly the views they ask for are
        /// created in one call.
        /// </summary>
        private static List<View> Views(AssemblyInstance assembly, params AssemblyViewConfigItem[] items)
        {
            var config = new AssemblyViewConfig();
            config.AssemblyViewConfigItems.AddRange(items);
            return FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(assembly.Document, new List<ElementId> { assembly.Id }, config);
        }

        [Fact]
        public void AnElevationIsTurnedAQuarterByItsConfigurationAndTurnedBackWhenUpdatedWithoutOne()
        {
            using (var model = new FramedWallModel("Rotated view wall", 2))
            {
                var assembly = FramedWallAssembly(model, model.Wall);
                var item = new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front") { LayerType = FrameLayerType.NotSet, ViewSectionRotationType = ViewSectionRotation.Rotate90 };
                var config = new AssemblyViewConfig();
                config.AssemblyViewConfigItems.Add(item);
                var view = Assert.IsType<ViewSection>(Assert.Single(FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(model.Doc, new List<ElementId> { assembly.Id }, config)));
                // The unrotated frame a front elevation takes from the assembly's transform, used
                // as the reference for the view.
                var plain = AssemblyViewTypeUtiltes.FromAssemblyTransformToView(RevitAssemblyViewType.ElevationFront, assembly.GetTransform());
                // A newly made view matches that frame, so the Rotate90 setting is not yet applied
                // at creation.
                Assert.True(plain.BasisX.IsAlmostEqualTo(view.RightDirection) && plain.BasisY.IsAlmostEqualTo(view.UpDirection));

                // Both flags are false here; the later call, with its first flag true, is the
                // update the test name refers to.
                new AssemblyViewRotater(RevitAssemblyViewType.ElevationFront, item).RotateViewSection(view, config, new AssemblyData(assembly), false, false);

                // A quarter turn about its view direction (the wall's back): the wall's length now runs up the view.
                Assert.True(view.RightDirection.IsAlmostEqualTo(XYZ.BasisZ));
                Assert.True(view.UpDirection.IsAlmostEqualTo(-XYZ.BasisX));
                Assert.True(view.ViewDirection.IsAlmostEqualTo(plain.BasisZ));

                // The whole configuration's rotation wins over the view's.
                config.ViewSectionRotationType = ViewSectionRotation.Rotate180;
                Assert.Equal(ViewSectionRotation.Rotate180, AssemblyViewRotater.PickRotationType(item, config));
                // Setting the configuration back to None lets the item's own setting decide the
                // next call.
                config.ViewSectionRotationType = ViewSectionRotation.None;

                // With NoRotation, the update must bring the view back to the plain frame checked
                // earlier.
                item.ViewSectionRotationType = ViewSectionRotation.NoRotation;
                new AssemblyViewRotater(RevitAssemblyViewType.ElevationFront, item).RotateViewSection(view, config, new AssemblyData(assembly), true, false);

                Assert.True(view.RightDirection.IsAlmostEqualTo(plain.BasisX));
                Assert.True(view.UpDirection.IsAlmostEqualTo(plain.BasisY));
            }
        }

        [Fact]
        public void ASectionIsMovedToLieAsFarFromItsAssemblyAsTheTemplateAssemblysSection()
        {
            using (var model = new FramedWallModel("Aligned views wall", 2))
            {
                var doc = model.Doc;
                // A second wall of the same type and level, 20 ft along Y, gets its own framed
                // assembly.
                var other = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), model.Wall.GetTypeId(), model.Level.Id, 8, 0, false, false);
                // The first assembly serves as the template and the second as the one to align.
                var template = FramedWallAssembly(model, model.Wall);
                var current = FramedWallAssembly(model, other);
                // A local factory, so each configuration gets its own item instance.
                AssemblyViewConfigItem Section() => new AssemblyViewConfigItem(RevitAssemblyViewType.DetailSectionA, true, "Section A") { LayerType = FrameLayerType.NotSet };
                // The template's views include a sheet, which the workshop configuration refers to
                // below.
                var templateViews = Views(template, Section(), new AssemblyViewSheetConfigItem(null, RevitAssemblyViewType.Sheet, true, "Sheet", doc) { LayerType = FrameLayerType.NotSet });
                var templateSection = templateViews.OfType<ViewSection>().Single();
                var templateSheet = templateViews.OfType<ViewSheet>().Single();
                var currentViews = Views(current, Section());
                var section = (ViewSection)currentViews.Single();
                // The template's section is moved 1.5 ft towards its viewer.
                var viewer = Assert.Single(doc.Elements.OfType<Viewer>().Where(v => v.OwnerViewId == templateSection.Id));
                ElementTransformUtils.MoveElement(doc, viewer.Id, templateSection.ViewDirection * 1.5);
                // The workshop configuration is rebuilt to name the template sheet;
                // GetTemplateAssembly must then return the template assembly itself.
                var workshop = new DefaultWorkShopmanager(doc);
                workshop.AssemblyViewsConfig.AssemblyViewConfigItems.Clear();
                workshop.AssemblyViewsConfig.AssemblyViewConfigItems.Add(Section());
                workshop.AssemblyViewsConfig.AssemblyViewConfigItems.Add(new AssemblyViewSheetConfigItem(templateSheet, RevitAssemblyViewType.Sheet, true, "Sheet", doc) { LayerType = FrameLayerType.NotSet });
                Assert.Same(template, AlignViewsByTemplateAssembly.GetTemplateAssembly(workshop, doc));

                // Only the current assembly's views are passed in for alignment.
                new AlignViewsByTemplateAssembly().Align(currentViews, workshop, current);

                // The signed distance from the assembly origin to the view origin, measured along
                // the view direction.
                double Offset(View v, AssemblyInstance a) => (v.Origin - a.GetTransform().Origin).DotProduct(v.ViewDirection);
                Assert.Equal(Offset(templateSection, template), Offset(section, current), 6);
                // The offset must also be non-zero to 6 places, which shows the section actually
                // moved and the offsets did not merely both stay zero.
                Assert.NotEqual(0, Offset(section, current), 6);
            }
        }
    }
}
