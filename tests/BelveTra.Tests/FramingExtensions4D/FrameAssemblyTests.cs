/*
 * Tests on assemblies of framed hosts, each in a document of its own. The assembly creator turns
 * framed walls into assemblies named by their Mark, stores frame assembly info on them, and
 * refuses hosts that already have an assembly. The host assembly creator makes an assembly for
 * each selected host, with the views listed in a persisted workshop configuration. Two pick
 * filters are also checked. One accepts only framed-part assemblies with stored info. The other
 * accepts assemblies carrying the persisted schema entity, and their members only when nested
 * elements are allowed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FrameAssemblyTests
    {
        /// <summary>
        /// Creates a 10 ft wall along X at the given Y, 8 ft high with no offset, and gives it a
        /// Mark. Different Y values keep the walls from overlapping.
        /// </summary>
        private static Wall MarkedWall(Document doc, Level level, WallType type, double y, string mark)
        {
            var wall = Wall.Create(doc, Line.CreateBound(new XYZ(0, y, 0), new XYZ(10, y, 0)), type.Id, level.Id, 8, 0, false, false);
            wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, mark));
            return wall;
        }

        [Fact]
        public void FramedWallsBecomeAssembliesNamedByMarkAndKeepTheirFrameAssemblyInfo()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var type = new WallType(doc) { Width = 0.5 };
            var walls = new[] { MarkedWall(doc, level, type, 0, "W1"), MarkedWall(doc, level, type, 20, "W2") };
            // The creator gets the document's application and null for its second argument.
            var creator = new FrameAssemblyCreator(new UIApplication(doc.Application), null);

            // One WallAndFrames per wall. Success means both walls were turned into assemblies.
            Assert.Equal(Result.Succeeded, creator.CreateAssemblyMock(walls.Select(w => new WallAndFrames(w)).ToList()));

            var assemblies = doc.Elements.OfType<AssemblyInstance>().ToList();
            // The names are sorted because the order in which assemblies are created is not
            // checked.
            Assert.Equal(new[] { "W1", "W2" }, assemblies.Select(a => a.AssemblyTypeName).OrderBy(n => n));
            // Each wall must point back at an assembly, which is what makes the second call fail.
            Assert.All(walls, w => Assert.NotEqual(ElementId.InvalidElementId, w.AssemblyInstanceId));
            // Get() reads back the frame assembly info the creator stored, here with type Frame.
            Assert.Equal(FrameAssemblyType.Frame, assemblies[0].Get().FrameAssemblyType);
            // Hosts already in an assembly get no second one.
            Assert.Equal(Result.Failed, creator.CreateAssemblyMock(walls.Select(w => new WallAndFrames(w)).ToList()));
        }

        [Fact]
        public void ASelectedHostBecomesAnAssemblyNamedByItsMarkWithAFrontViewFacingTheHost()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            // This wall runs along Y, so its face normal lies along X, and the assertion on view
            // direction tests a real orientation.
            var wall = Wall.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, 10, 0)), new WallType(doc) { Width = 0.5 }.Id, level.Id, 8, 0, false, false);
            wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "H1"));
            var uiDoc = new UIDocument(doc);
            uiDoc.Selection.SetElementIds(new List<ElementId> { wall.Id });
            // The default workshop configuration: a front elevation.
            var workshop = new DefaultWorkShopmanager(doc) { ConfigurationName = "H workshop" };
            // The configured views are cleared and one front elevation is added, so the assembly
            // gets exactly the one view that Single() expects below.
            workshop.AssemblyViewsConfig.AssemblyViewConfigItems.Clear();
            workshop.AssemblyViewsConfig.AssemblyViewConfigItems.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front") { LayerType = FrameLayerType.NotSet });
            try
            {
                // Persisting writes "H workshop.xml" to the workshop drawing configuration path.
                // The finally block deletes that file so later runs start clean.
                workshop.Persist("");

                // The creator reads the host to process from the selection on uiDoc.
                Assert.Equal(Result.Succeeded, new FrameHostAssemblyCreator(uiDoc).CreateFrameHostAssemblies());

                var assembly = doc.Elements.OfType<AssemblyInstance>().Single();
                Assert.Equal(assembly.Id, wall.AssemblyInstanceId);
                Assert.Equal("H1", assembly.AssemblyTypeName);
                var front = Assert.IsType<ViewSection>(Assert.Single(assembly.GetAllAssemblyViews()));
                // The front view must look along the normal of the host's Fv face, compared within
                // tolerance.
                Assert.True(front.ViewDirection.IsAlmostEqualTo(new FramingHost(wall).Fv.Normal));
            }
            finally
            {
                File.Delete(Path.Combine(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath(), "H workshop.xml"));
            }
        }

        [Fact]
        public void AssemblyPickFiltersAcceptOnlyAssembliesWithTheirStoredData()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var type = new WallType(doc) { Width = 0.5 };
            var wall = MarkedWall(doc, level, type, 0, "W1");
            // An assembly with no stored data, which both filters must refuse.
            var plain = AssemblyInstance.Create(doc, new List<ElementId> { wall.Id }, wall.Category.Id);
            var partWall = MarkedWall(doc, level, type, 20, "W2");
            var framedPart = AssemblyInstance.Create(doc, new List<ElementId> { partWall.Id }, partWall.Category.Id);
            // Stores frame assembly info of type FramedPart with configuration "Default", which is
            // what the framed-part filter accepts.
            new FrameAssemblyInfo(new GuidAndName("c1", "Default")) { FrameAssemblyType = FrameAssemblyType.FramedPart }.Perist(framedPart);

            Assert.True(new FramedPartAssemblySelectionFilter().AllowElement(framedPart));
            Assert.False(new FramedPartAssemblySelectionFilter().AllowElement(plain));
            Assert.Equal("Default", framedPart.Get().AssemblyConfiguration.Name);

            // Smart-assembly data marks an assembly, and with nested elements allowed its members.
            Assert.False(new FramingAssemblySelectionFilter(true).AllowElement(plain));
            // A schema entity whose field maps the field name to "<info/>" is written onto the
            // plain assembly, and this alone makes the framing filter accept it.
            var schema = AssemblyPersistance.GetOrCreateSchema();
            var entity = new Autodesk.Revit.DB.ExtensibleStorage.Entity(schema);
            entity.Set<IDictionary<string, string>>(schema.GetField(AssemblyPersistance.FieldName), new Dictionary<string, string> { { AssemblyPersistance.FieldName, "<info/>" } });
            plain.SetEntity(entity);
            // With the flag false the marked assembly itself is accepted.
            Assert.True(new FramingAssemblySelectionFilter(false).AllowElement(plain));
            // With the flag true a member of the marked assembly is accepted too; with false it is
            // refused.
            Assert.True(new FramingAssemblySelectionFilter(true).AllowElement(wall));
            Assert.False(new FramingAssemblySelectionFilter(false).AllowElement(wall));
        }
    }
}
