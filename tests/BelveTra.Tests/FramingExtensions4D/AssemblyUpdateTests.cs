/*
 * Tests the frame assembly update. A wall is framed by MultiHostFramingService and made into an
 * assembly, and then the assembly's members are changed by hand. FrameAssemblyUpdater, built from
 * the info persisted on the assembly, must restore it to exactly the wall plus that wall's frame
 * members. A second test uses an assembly whose info is persisted but whose wall was never framed;
 * there the update must leave the members as they are.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// Update Assembly (017's cUpdateAssembly, AssemblyUpdater): the selected assemblies of framed
    /// walls are brought in step with their walls' frames after the walls changed.
    /// </summary>
    public class AssemblyUpdateTests
    {
        /// <summary>
        /// Frames a single wall as its Frame layer and returns the service's result for the caller
        /// to assert.
        /// </summary>
        private static Result Frame(UIDocument uiDoc, Wall wall) =>
            new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(wall) }, FrameLayerType.Frame);

        [Fact]
        public void AnUpdatedAssemblyHoldsItsWallAndAllTheWallsFrameMembersAndNothingElse()
        {
            using (var model = new FramedWallModel("Update wall", 2))
            {
                var doc = model.Doc; var wall = model.Wall;
                wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W1"));
                // The creator and the updater are handed the UIApplication, so it carries the
                // active UIDocument.
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
                var uiDoc = uiApp.ActiveUIDocument;
                Assert.Equal(Result.Succeeded, Frame(uiDoc, wall));
                // WallAndFrames.Get gathers the wall with the frame members just made, so the new
                // assembly should hold them all.
                Assert.Equal(Result.Succeeded, new FrameAssemblyCreator(uiApp, null).CreateAssemblyMock(new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(wall)) }));
                var assembly = doc.Elements.OfType<AssemblyInstance>().Single();
                var frameMembers = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).Select(f => f.Id).ToList();
                // Count + 1 is the frame members plus the wall itself.
                Assert.Equal(frameMembers.Count + 1, assembly.GetMemberIds().Count);
                // Two frame members leave the assembly and a beam that is not the wall's joins it.
                assembly.RemoveMemberIds(frameMembers.Take(2).ToList());
                // The stray is an instance of the same stud symbol, but it lies off the wall at y
                // = 5; frameMembers was collected before it existed, so it is not counted there.
                var stray = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 5, 0), new XYZ(3, 5, 0)), model.Stud, model.Level, Autodesk.Revit.DB.Structure.StructuralType.Beam);
                assembly.AddMemberIds(new List<ElementId> { stray.Id });

                // What AssemblyUpdater.UpdateAssembly does for each selected assembly (its error report
                // at the end is a WPF window, which Mono cannot load).
                var selected = MultiHostAssemblyInstanceInfo.GetFromAssembly(assembly, FrameAssemblyType.Frame);
                new FrameAssemblyUpdater(selected, uiApp, new FrameAssemblyConfigurationSystem(doc), null).Update();

                // Read again after the update: the removed members must be back, the stray gone
                // and detached (its AssemblyInstanceId invalid), every id must resolve to a live
                // element, and the count must again be the frame members plus the wall.
                var members = assembly.GetMemberIds();
                Assert.All(frameMembers, id => Assert.Contains(id, members));
                Assert.Contains(wall.Id, members);
                Assert.DoesNotContain(stray.Id, members);
                Assert.Equal(ElementId.InvalidElementId, stray.AssemblyInstanceId);
                Assert.All(members, id => Assert.NotNull(doc.GetElement(id)));
                Assert.Equal(frameMembers.Count + 1, members.Count);
                // The assembly type name still follows the wall mark after the update.
                Assert.Equal("W1", assembly.AssemblyTypeName);
            }
        }

        [Fact]
        public void AnAssemblyInWhichNoFramedHostIsFoundKeepsItsMembers()
        {
            using (var model = new FramedWallModel("Unframed wall", 2))
            {
                var doc = model.Doc;
                var beam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 5, 0), new XYZ(3, 5, 0)), model.Stud, model.Level, Autodesk.Revit.DB.Structure.StructuralType.Beam);
                // The assembly is made directly with AssemblyInstance.Create, bypassing the
                // creator, and the wall is never framed.
                var assembly = AssemblyInstance.Create(doc, new List<ElementId> { model.Wall.Id, beam.Id }, model.Wall.Category.Id);
                // Persisting a Frame FrameAssemblyInfo lets GetFromAssembly read the assembly back
                // as a frame assembly.
                new FrameAssemblyInfo { FrameAssemblyType = FrameAssemblyType.Frame }.Perist(assembly);

                new FrameAssemblyUpdater(MultiHostAssemblyInstanceInfo.GetFromAssembly(assembly, FrameAssemblyType.Frame),
                    new UIApplication { ActiveUIDocument = new UIDocument(doc) }, new FrameAssemblyConfigurationSystem(doc), null).Update();

                // The members must equal the two given ids, in the same order.
                Assert.Equal(new[] { model.Wall.Id, beam.Id }, assembly.GetMemberIds());
            }
        }
    }
}
