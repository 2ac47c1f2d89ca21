/*
 * Covers merging the assemblies of two framed walls with MultiHostAssemblyCreator, and taking one
 * apart with AssemblyDissassembler. TwoFramedWallAssemblies sets up both cases the same way: two
 * marked walls, framed together, each given its own assembly by FrameAssemblyCreator. Each case
 * captures member ids before acting, because the assembly they came from is deleted. Merged
 * assemblies are read back through MultiHostAssemblyInstanceInfo. Disassembly is checked on
 * members, markers, free detail views and the untouched second assembly.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// Assemblies of several framed walls (MultiHostAssemblyCreator) and taking assemblies apart
    /// (AssemblyDissassembler).
    /// </summary>
    public class MultiHostAssemblyTests
    {
        /// <summary>The model's wall and a second one 20 ft away, both framed, each in an assembly of its own.</summary>
        private static List<AssemblyInstance> TwoFramedWallAssemblies(FramedWallModel model, out Wall second)
        {
            var doc = model.Doc;
            // The second wall takes the first wall's type and level and runs parallel to it at y
            // 20.
            second = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), model.Wall.GetTypeId(), model.Level.Id, 8, 0, false, false);
            var walls = new[] { model.Wall, second };
            for (int i = 0; i < walls.Length; i++)
                walls[i].AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W" + (i + 1)));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            new MultiHostFramingService(uiApp.ActiveUIDocument).FrameHostObjects(walls.Select(w => new FramingHost(w)).ToList(), FrameLayerType.Frame);
            new FrameAssemblyCreator(uiApp, null).CreateAssemblyMock(walls.Select(w => WallAndFrames.Get(new FramingHost(w))).ToList());
            // The list follows the walls' order, so index 0 is the model's wall and index 1 the
            // second wall. Each wall's AssemblyInstanceId leads to its own assembly.
            return walls.Select(w => (AssemblyInstance)doc.GetElement(w.AssemblyInstanceId)).ToList();
        }

        [Fact]
        public void TheSecondWallsAssemblyIsTakenIntoTheFirstOneWhichThenSpansBothWalls()
        {
            using (var model = new FramedWallModel("Multi-host wall", 2))
            {
                var assemblies = TwoFramedWallAssemblies(model, out var second);
                // The second assembly's member ids are read now because the assembly itself is
                // gone after merging.
                var secondMembers = assemblies[1].GetMemberIds();

                // The first info is the target that stays. The list holds the assemblies to be
                // taken into it.
                var merged = new MultiHostAssemblyCreator(model.Doc).Create(MultiHostAssemblyInstanceInfo.GetFromAssembly(assemblies[0], FrameAssemblyType.Frame),
                    new List<MultiHostAssemblyInstanceInfo> { MultiHostAssemblyInstanceInfo.GetFromAssembly(assemblies[1], FrameAssemblyType.Frame) });

                Assert.True(merged);
                Assert.False(assemblies[1].IsValidObject);
                Assert.All(secondMembers, id => Assert.Equal(assemblies[0].Id, model.Doc.GetElement(id).AssemblyInstanceId));
                // The info is rebuilt from the merged assembly's members to see which hosts it now
                // spans.
                var info = MultiHostAssemblyInstanceInfo.GetFromMembers(assemblies[0]);
                Assert.Equal(new[] { model.Wall.Id, second.Id }, info.GetFrameHosts().Select(h => h.DirectFrameHost.Id).OrderBy(id => id.IntegerValue));
                // The first wall stays the main host of the merged assembly.
                Assert.Equal(model.Wall.Id, info.GetMainFramingHost().DirectFrameHost.Id);
                // Nothing to take in: nothing is merged.
                Assert.False(new MultiHostAssemblyCreator(model.Doc).Create(info, new List<MultiHostAssemblyInstanceInfo>()));
            }
        }

        [Fact]
        public void ADisassembledAssemblyFreesItsMembersClearsTheirMarkersAndTakesItsHostsFreeViewsAlong()
        {
            using (var model = new FramedWallModel("Disassembled wall", 2))
            {
                var doc = model.Doc;
                var assemblies = TwoFramedWallAssemblies(model, out var second);
                var members = assemblies[0].GetMemberIds();
                var first = doc.GetElement(members.First());
                // ASSEMBLY_CREATED is set to yes on one member so that clearing it can be seen.
                first.AddParameter(new Parameter(GLOBAL_SETTINGS.ASSEMBLY_CREATED, StorageType.String, "yes"));
                // Free detail views made for the first wall, for the second one, and for a host deleted since.
                var box = new BoundingBoxXYZ { Min = new XYZ(-1, -1, -1), Max = new XYZ(1, 1, 1) };
                var viewTypeId = new ViewFamilyType(doc, ViewFamily.Section).Id;
                // Each free view is a detail section carrying the persisted identity of the host
                // it was made for.
                ViewSection FreeView(Element host) { var v = ViewSection.CreateDetail(doc, viewTypeId, box); new MakeshiftAssemblyIdentity(host.UniqueId).PersistOn(v); return v; }
                var ofFirst = FreeView(model.Wall); var ofSecond = FreeView(second);
                // The level is deleted after its view is made, leaving that view with a host that
                // no longer exists.
                var gone = Level.Create(doc, 5); var ofGone = FreeView(gone); doc.Delete(gone.Id);

                var result = new AssemblyDissassembler(new UIDocument(doc)).DisassembleAssemblies(new List<AssemblyInstance> { assemblies[0] });

                Assert.Equal(Result.Succeeded, result);
                Assert.False(assemblies[0].IsValidObject);
                Assert.All(members, id => Assert.Equal(ElementId.InvalidElementId, doc.GetElement(id).AssemblyInstanceId));
                // Cleared means an empty string, not a removed parameter.
                Assert.Equal("", first.LookupParameter(GLOBAL_SETTINGS.ASSEMBLY_CREATED).AsString());
                // The views of the disassembled wall and of the deleted host are removed. The
                // second wall's view and assembly stay, since they belong to the other assembly.
                Assert.False(ofFirst.IsValidObject);
                Assert.False(ofGone.IsValidObject);
                Assert.True(ofSecond.IsValidObject);
                Assert.True(assemblies[1].IsValidObject);
                // The static overload given an empty list returns Cancelled.
                Assert.Equal(Result.Cancelled, AssemblyDissassembler.DisassembleAssemblies(new List<AssemblyInstance>(), doc));
            }
        }
    }
}
