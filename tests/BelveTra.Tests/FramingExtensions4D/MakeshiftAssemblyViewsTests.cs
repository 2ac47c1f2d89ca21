/*
 * Runs DetailViewMakeshiftAssemblyUpdater on a framed wall that is in no assembly and checks the
 * free detail views it keeps. The workshop configuration is narrowed to one detail section. A free
 * view whose host has been deleted is planted. The component library settings point at a temporary
 * folder that holds a grid marker file. A grid crossing the wall must then be marked in the new
 * view. A second update must reuse the same view and mark. The finally block clears both library
 * settings and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The free detail views of a framed wall that is in no assembly (its "makeshift assembly",
    /// DetailViewMakeshiftAssemblyUpdater): made by the workshop configuration and kept on update.
    /// </summary>
    public class MakeshiftAssemblyViewsTests
    {
        [Fact]
        public void AFramedWallGetsTheFreeSectionItsWorkshopConfigurationAsksForOnceAndItsOrphanedViewsGo()
        {
            using (var model = new FramedWallModel("Free views wall", 2))
            {
                var doc = model.Doc;
                // The created view's name must start with the wall's Mark, W5.
                model.Wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W5"));
                var uiDoc = new UIDocument(doc);
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // Adds a section view family type to the document for the detail section to use.
                new ViewFamilyType(doc, ViewFamily.Section);
                var workshop = new DefaultWorkShopmanager(doc);
                // Clearing the defaults and adding only DetailSectionA means exactly one free view
                // is expected for the wall.
                workshop.AssemblyViewsConfig.AssemblyViewConfigItems.Clear();
                workshop.AssemblyViewsConfig.AssemblyViewConfigItems.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.DetailSectionA, false, "Section", true) { LayerType = FrameLayerType.NotSet });
                // A free view whose host is gone.
                var gone = Level.Create(doc, 5);
                // The orphan matters only through its persisted identity, which points at a level
                // that is deleted right after.
                var orphan = ViewSection.CreateDetail(doc, ElementId.InvalidElementId, new BoundingBoxXYZ());
                new MakeshiftAssemblyIdentity(gone.UniqueId).PersistOn(orphan);
                doc.Delete(gone.Id);
                // The grid marker family of the component library, already loaded.
                var library = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "f4d-library-" + Guid.NewGuid().ToString("N"))).FullName;
                File.WriteAllText(Path.Combine(library, "Grid.rfa"), "");
                ConfigAppDomain.SetValue("PelreLiaRevitBidExtentionsD47.LibraryPathFull", library);
                ConfigAppDomain.SetValue("PelreLiaRevitBidExtentionsD47.LibraryPath", library);
                new FamilySymbol(new Family(doc, "Grid", BuiltInCategory.OST_DetailComponents), "Grid");
                try
                {
                // Grid B crosses the wall at its middle.
                var grid = new Grid(doc, Line.CreateBound(new XYZ(5, -5, 0), new XYZ(5, 5, 0))) { Name = "B" };
                var hosts = new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(model.Wall)) };

                Assert.Equal(Result.Succeeded, new DetailViewMakeshiftAssemblyUpdater(uiDoc, workshop, null).UpdateVirtualAssemblies(hosts));

                var view = Assert.IsType<ViewSection>(Assert.Single(DetailViewMakeshiftAssemblyUtils.GetHostViews(model.Wall)));
                // The update removed the free view whose host no longer exists.
                Assert.False(orphan.IsValidObject);
                Assert.Equal(RevitAssemblyViewType.DetailSectionA, AssemblyViewConfigItem.GetViewType(view));
                Assert.StartsWith("W5", view.Name);
                // The grid is marked in the view, across it, and the mark is recorded with the view's dimensions.
                var mark = Assert.Single(doc.Elements.OfType<FamilyInstance>().Where(f => f.OwnerViewId == view.Id));
                Assert.Single(ViewDimensions.GetViewDimensions(view).GridAnnotationInstances);
                // The mark's start point lies at x 5, where grid B crosses the wall.
                Assert.Equal(5, ((LocationCurve)mark.Location).Curve.GetEndPoint(0).X, 6);

                // A second update keeps the one view.
                Assert.Equal(Result.Succeeded, new DetailViewMakeshiftAssemblyUpdater(uiDoc, workshop, null).UpdateVirtualAssemblies(hosts));
                // Assert.Same requires the very same view object, so the second update neither
                // recreated nor duplicated it. A single mark means the grid was not marked twice.
                Assert.Same(view, Assert.Single(DetailViewMakeshiftAssemblyUtils.GetHostViews(model.Wall)));
                Assert.Single(doc.Elements.OfType<FamilyInstance>().Where(f => f.OwnerViewId == view.Id));
                }
                finally
                {
                    ConfigAppDomain.SetValue("PelreLiaRevitBidExtentionsD47.LibraryPathFull", null);
                    ConfigAppDomain.SetValue("PelreLiaRevitBidExtentionsD47.LibraryPath", null);
                    Directory.Delete(library, true);
                }
            }
        }
    }
}
