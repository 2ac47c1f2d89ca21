/*
 * Covers making the views and sheet of an assembly from a workshop configuration. The first test
 * frames and assembles a wall, saves a configuration of five items and reads it back by name. It
 * expects only the items that are switched on and have something to show to become views, in
 * configuration order. The sheet is numbered from its prefix and the assembly name and carries the
 * title block. The second test gives a sheet item a title block name that no family in the
 * document has, and expects a sheet with no title block instance and one logged report.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class WorkshopDrawingTests
    {
        [Fact]
        public void TheAssemblyOfAFramedWallGetsTheViewsScheduleAndNumberedSheetItsWorkshopConfigurationMakes()
        {
            using (var model = new FramedWallModel("A2 drawn wall", 2))
            {
                var doc = model.Doc;
                model.Wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W7"));
                var assembly = model.FrameAndAssemble();
                var titleBlock = new FamilySymbol(new Family(doc, "Sheet", BuiltInCategory.OST_TitleBlocks), "A3");

                // The workshop configuration, saved and read back as the tool does: a front
                // elevation of the frame, a section of a sheathing layer the wall has not got, a 3D
                // view not made, the part list and the sheet.
                var saved = new DefaultWorkShopmanager(doc) { ConfigurationName = "A2 workshop drawing" };
                var items = saved.AssemblyViewsConfig.AssemblyViewConfigItems;
                // Clear drops whatever items the manager starts with, so index 0 of the
                // configuration read back is the front elevation.
                items.Clear();
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front") { LayerType = FrameLayerType.Frame });
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.DetailSectionA, true, "Sheathing") { LayerType = FrameLayerType.Sheeting });
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.TreeDOrtho, false, "3D") { LayerType = FrameLayerType.NotSet });
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.SchedulePartList, true, "Parts") { LayerType = FrameLayerType.NotSet });
                // The sheet item is given the title block symbol itself and the prefix "WD-" for
                // its number.
                items.Add(new AssemblyViewSheetConfigItem(null, RevitAssemblyViewType.Sheet, true, "Sheet", doc, titleBlock) { SheetNumberPrefix = "WD-", LayerType = FrameLayerType.NotSet });
                string file = Path.Combine(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath(), "A2 workshop drawing.xml");
                try
                {
                    saved.Persist("");
                    // The items are read back from the saved file rather than used as built, so
                    // the expectations cover the stored form.
                    var config = AssemblyViewConfigRepository.GetConfigByName(doc, "A2 workshop drawing").AssemblyViewsConfig;
                    // Single fails unless the assembly's members give exactly one framed host with
                    // its frames.
                    var hostAndFrames = MultiHostAssemblyInstanceInfo.GetFromMembers(assembly).FrameHostAndFrames.Single();

                    var views = FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(doc, new List<ElementId> { assembly.Id }, config,
                        out var sectionsA, out var fronts, out var partLists, out _, hostAndFrames);

                    // Order follows the configuration: the section and the 3D view drop out,
                    // leaving the front view, the part list and the sheet.
                    Assert.Equal(new[] { RevitAssemblyViewType.ElevationFront, RevitAssemblyViewType.SchedulePartList, RevitAssemblyViewType.Sheet },
                        views.Select(AssemblyViewConfigItem.GetViewType).ToArray());
                    Assert.All(views, v => Assert.Equal(assembly.Id, v.AssociatedAssemblyInstanceId));
                    // sectionsA comes back empty because no DetailSectionA view was made.
                    Assert.Empty(sectionsA);
                    Assert.Equal("Front", Assert.Single(fronts).Name);
                    Assert.Single(partLists);
                    var sheet = Assert.IsType<ViewSheet>(views.Last());
                    Assert.Equal("WD-" + assembly.Name, sheet.SheetNumber);
                    // A title block instance is placed on the sheet, found by its owner view and
                    // its symbol.
                    Assert.Contains(doc.Elements.OfType<FamilyInstance>(), f => f.OwnerViewId == sheet.Id && f.Symbol == titleBlock);
                    // Same checks identity: the front view maps back to the very item object that
                    // produced it.
                    Assert.Same(config.AssemblyViewConfigItems[0], config.GetViewParameters(fronts[0]));
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void ASheetWhoseTitleBlockIsNotInTheProjectIsMadeWithoutOneAndReported()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc) { Width = 0.5 }.Id, level.Id, 8, 0, false, false);
            // The assembly holds only the unframed wall, which is enough to make a sheet.
            var assembly = AssemblyInstance.Create(doc, new List<ElementId> { wall.Id }, wall.Category.Id);
            var config = new AssemblyViewConfig();
            // Only the name "A1" is given, and no title block family in this document carries it.
            config.AssemblyViewConfigItems.Add(new AssemblyViewSheetConfigItem(null, RevitAssemblyViewType.Sheet, true, "Sheet", doc) { TitleBlockName = "A1", LayerType = FrameLayerType.NotSet });
            // Init resets the log, so the single entry asserted below comes from this call alone.
            AssemblyErrorLoger.Init();

            // This overload leaves out the output lists and the host frames.
            var views = FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(doc, new List<ElementId> { assembly.Id }, config);

            var sheet = Assert.IsType<ViewSheet>(Assert.Single(views));
            // No family instance is owned by the sheet, so no title block was placed on it.
            Assert.DoesNotContain(doc.Elements.OfType<FamilyInstance>(), f => f.OwnerViewId == sheet.Id);
            Assert.Equal(ReportItemType.TitleBlockNotFoundInCurentProject, Assert.Single(AssemblyErrorLoger.LogItems).TypeOfLogItem);
        }
    }
}
