/*
 * Tests updating an assembly's views after its workshop drawing configuration changes. A
 * configuration with front, back and top elevations, a parts schedule and a sheet is saved to XML,
 * read back by name, and used to create the assembly's views. It then switches the back elevation
 * off, switches the top one on, and sets another sheet as the sheet template. The update must
 * delete views no longer configured and create the missing ones. ApplySheetTemplate must then lay
 * the assembly's sheet out as the template sheet. The saved XML file is deleted in the finally
 * block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class DetailViewBatchUpdateTests
    {
        [Fact]
        public void AnAssemblyUpdatedByAChangedWorkshopConfigurationLosesTheViewsNoLongerConfiguredGetsTheMissingOnesAndItsSheetLaidOutAsTheTemplate()
        {
            using (var model = new FramedWallModel("U updated wall", 2))
            {
                var doc = model.Doc;
                var assembly = model.FrameAndAssemble();
                var titleBlock = new FamilySymbol(new Family(doc, "Sheet", BuiltInCategory.OST_TitleBlocks), "A3");

                var saved = new DefaultWorkShopmanager(doc) { ConfigurationName = "U workshop drawing" };
                var items = saved.AssemblyViewsConfig.AssemblyViewConfigItems;
                // Clears the manager's default items, so the configuration holds only the five
                // added below.
                items.Clear();
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front") { LayerType = FrameLayerType.Frame });
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationBack, true, "Back") { LayerType = FrameLayerType.Frame });
                // Configured but not created at first, so the update has to add it.
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationTop, false, "Top") { LayerType = FrameLayerType.Frame });
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.SchedulePartList, true, "Parts") { LayerType = FrameLayerType.NotSet });
                items.Add(new AssemblyViewSheetConfigItem(null, RevitAssemblyViewType.Sheet, true, "Sheet", doc, titleBlock) { SheetNumberPrefix = "U-", LayerType = FrameLayerType.NotSet });
                // The file Persist writes, named after the configuration, which the finally block
                // removes.
                string file = Path.Combine(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath(), "U workshop drawing.xml");
                try
                {
                    saved.Persist("");
                    // The views are made from the configuration read back, not from the manager
                    // built in memory.
                    var conf = AssemblyViewConfigRepository.GetConfigByName(doc, "U workshop drawing");
                    var config = conf.AssemblyViewsConfig;
                    var hostAndFrames = MultiHostAssemblyInstanceInfo.GetFromMembers(assembly).FrameHostAndFrames.Single();
                    FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(doc, new List<ElementId> { assembly.Id }, config, out _, out var fronts, out _, out _, hostAndFrames);
                    var front = fronts.Single();
                    // References kept so that their deletion can be checked after the update.
                    var back = assembly.GetAllAssemblyViews().Single(v => AssemblyViewConfigItem.GetViewType(v) == RevitAssemblyViewType.ElevationBack);
                    var schedule = assembly.GetAllAssemblyViews().Single(v => v is ViewSchedule);

                    // The template: the front view of another assembly, on a sheet at (1.2, 0.8).
                    var otherWall = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
                    var template = AssemblyInstance.Create(doc, new List<ElementId> { otherWall.Id }, otherWall.Category.Id);
                    // Views of the second assembly, created without host and frames.
                    FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(doc, new List<ElementId> { template.Id }, config, out _, out var templateFronts, out _, out _, null, false);
                    var templateFront = templateFronts.Single();
                    var templateSheet = ViewSheet.Create(doc, titleBlock.Id);
                    // The template layout: the front view placed at (1.2, 0.8) on its sheet.
                    Viewport.Create(doc, templateSheet.Id, templateFront.Id, new XYZ(1.2, 0.8, 0));

                    // The configuration changes: no back elevation any more, a top one instead,
                    // the sheet laid out as the template sheet.
                    config.AssemblyViewConfigItems[1].CreateView = false;
                    config.AssemblyViewConfigItems[2].CreateView = true;
                    config.AssemblyViewConfigItems[4].ViewTemplate.ViewTemplateId = templateSheet.Id;
                    // The update must delete views no longer configured and create the missing
                    // ones.
                    new SmartAssembliesMultiAssemblyPlusFreeDetailViewsManager(new UIDocument(doc), assembly, conf, null).Update();

                    var views = assembly.GetAllAssemblyViews();
                    Assert.False(back.IsValidObject);
                    // The old schedule object is gone, yet the list below still holds a
                    // SchedulePartList, so the update replaced it.
                    Assert.False(schedule.IsValidObject);
                    // Sorted by enum value, so the expected array is in that order, not the order
                    // of creation.
                    Assert.Equal(new[] { RevitAssemblyViewType.ElevationTop, RevitAssemblyViewType.ElevationFront, RevitAssemblyViewType.Sheet, RevitAssemblyViewType.SchedulePartList },
                        views.Select(AssemblyViewConfigItem.GetViewType).OrderBy(t => t).ToArray());

                    UpdateAssembly.ApplySheetTemplate(assembly, views, conf);
                    var sheet = views.OfType<ViewSheet>().Single();
                    // Exactly one viewport sits on the assembly's sheet.
                    var placed = Assert.Single(doc.Elements.OfType<Viewport>().Where(p => p.SheetId == sheet.Id));
                    Assert.Equal(front.Id, placed.ViewId);
                    // The front view takes the same place as on the template sheet.
                    Assert.True(placed.GetBoxCenter().IsAlmostEqualTo(new XYZ(1.2, 0.8, 0)));
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }
    }
}
