/*
 * Runs each framing tool the way its command runs it, on the wall of a FramedWallModel with the
 * wanted elements selected or queued as picks. It then checks the members and the frame data
 * stored on the wall. Helpers frame the wall, set the selection, find members by their axis and
 * close message boxes through Application.Idle. Members are all family instances of the model's
 * stud symbol, so beams and columns made from that symbol count too. At the 2 ft spacing used
 * here, a framed wall has two end studs, inner studs at 2, 4, 6 and 8 ft, and two plates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Calculation;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The framing tools of the framing add-in's commands, each run as its command runs it on the
    /// framed wall of the model, with the elements the user picked selected.
    /// </summary>
    [Collection("Modal dialogs")]
    public class FramingToolsTests
    {
        /// <summary>Runs the tool with each message box it shows closed as the user would.</summary>
        internal static T Answering<T>(Func<T> run)
        {
            // Application.Idle fires while a dialog's message loop waits. The last visible form
            // owned by this thread is then closed, as if the user had dismissed it; InvokeRequired
            // skips forms of other threads.
            EventHandler idle = (s, e) => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !f.InvokeRequired)?.Close();
            Application.Idle += idle;
            // The handler is removed in finally, so a failing tool does not leave later cases with
            // their dialogs closed automatically.
            try { return run(); }
            finally { Application.Idle -= idle; }
        }

        /// <summary>
        /// The cast throws if the member's location is not a line.
        /// </summary>
        private static Curve Axis(FamilyInstance f) => ((LocationCurve)f.Location).Curve;

        /// <summary>
        /// Every instance of the stud symbol is counted, so beams and columns created from it are
        /// included.
        /// </summary>
        private static List<FamilyInstance> Members(FramedWallModel model) => model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();

        /// <summary>The studs' places along the wall (the members standing upright).</summary>
        internal static List<double> Studs(FramedWallModel model) => Members(model).Select(Axis)
            .Where(c => Math.Abs(c.GetEndPoint(0).X - c.GetEndPoint(1).X) < 1e-9).Select(c => Math.Round(c.GetEndPoint(0).X, 6)).OrderBy(x => x).ToList();

        /// <summary>
        /// Single throws unless exactly one member has both ends at x within 1e-6, so a doubled
        /// stud fails the lookup too.
        /// </summary>
        internal static FamilyInstance StudAt(FramedWallModel model, double x) => Members(model).Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - x) < 1e-6 && Math.Abs(Axis(f).GetEndPoint(1).X - x) < 1e-6);

        /// <summary>
        /// Frames the wall first and selects afterwards, so the tool sees exactly the given
        /// elements. With none given, the selection is emptied.
        /// </summary>
        internal static UIDocument Frame(FramedWallModel model, params Element[] selected)
        {
            var uiDoc = new UIDocument(model.Doc);
            new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
            uiDoc.Selection.SetElementIds(selected.Select(e => e.Id).ToList());
            return uiDoc;
        }

        /// <summary>
        /// Returns the same UIDocument, so a selection can be set inside a call's argument.
        /// </summary>
        private static UIDocument Select(UIDocument uiDoc, params Element[] selected)
        {
            uiDoc.Selection.SetElementIds(selected.Select(e => e.Id).ToList());
            return uiDoc;
        }

        [Fact]
        public void TheSelectedWallsFrameLayerIsFramedAndTheSelectionCleared()
        {
            using (var model = new FramedWallModel("Layers wall", 2))
            {
                var uiDoc = new UIDocument(model.Doc);
                Select(uiDoc, model.Wall);

                // FrameLayers takes its hosts from the selection rather than from a host list.
                Assert.Equal(Result.Succeeded, new MultiHostFramingService(uiDoc).FrameLayers(FrameLayerType.Frame));

                // Six studs: one at each end and four inner ones at 2 ft steps.
                Assert.Equal(6, Studs(model).Count);
                Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                // The tool leaves nothing selected.
                Assert.Empty(uiDoc.Selection.GetElementIds());
            }
        }

        [Fact]
        public void ASelectedStudIsDeletedAndTheDeletedStudsOfTheSelectedWallAreRestored()
        {
            using (var model = new FramedWallModel("Delete stud wall", 2))
            {
                var uiDoc = Frame(model);
                Select(uiDoc, StudAt(model, 4));

                // The selected stud at 4 ft is the one the tool removes.
                Assert.Equal(Result.Succeeded, DeleteStudService.PromtToDeleteStuds(uiDoc));
                Assert.DoesNotContain(4.0, Studs(model));
                // The deletion is kept with the frame: an update leaves the stud out.
                Select(uiDoc, model.Wall);
                new MultiHostFrameUpdater(uiDoc).UpdateFrame();
                Assert.DoesNotContain(4.0, Studs(model));
                // Five studs: the deleted one stays out after the update, and none is added in its
                // place.
                Assert.Equal(5, Studs(model).Count);

                Select(uiDoc, model.Wall);
                Assert.Equal(Result.Succeeded, DeletedStudRestoreService.PromtToRestoreDeletedStuds(uiDoc));
                Assert.Contains(4.0, Studs(model));
                // Restoring with the wall selected brings back the stud at 4 ft, making six again.
                Assert.Equal(6, Studs(model).Count);
            }
        }

        [Fact]
        public void ASelectedStudIsFlipped()
        {
            using (var model = new FramedWallModel("Flip stud wall", 2))
            {
                var uiDoc = Frame(model);
                Select(uiDoc, StudAt(model, 4));

                Assert.Equal(Result.Succeeded, FlipStudService.PromtToFlipStuds(uiDoc));

                // The stand-in does not turn a member about its own line, so the flip is read from
                // the frame stored on the wall: the stud's beam is marked flipped, no other is.
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                // Finds the frame segment that holds the member's beam by its UniqueId, then reads
                // that beam's FlipThisElement setting.
                Func<FamilyInstance, bool> flipped = f => frame.FindAnySegmentByBeamUid(f.UniqueId).ProfileCurve.FramingBeamsMngr.Find(f.UniqueId).GetBoolSetting("FlipThisElement");
                Assert.True(flipped(StudAt(model, 4)));
                Assert.False(flipped(StudAt(model, 6)));
            }
        }
    
        [Fact]
        public void ACopyOfAStudIsAddedToItsFrameAndKeptWhenTheFrameIsUpdated()
        {
            using (var model = new FramedWallModel("Copied stud wall", 2))
            {
                var uiDoc = Frame(model);
                // Copies the 4 ft stud one foot along X, so the copy stands at 5 ft between the
                // studs at 4 and 6.
                var copy = (FamilyInstance)model.Doc.GetElement(ElementTransformUtils.CopyElement(model.Doc, StudAt(model, 4).Id, new XYZ(1, 0, 0)).Single());
                Select(uiDoc, copy);

                // The tool shows a message box, which Answering closes.
                Assert.Equal(Result.Succeeded, Answering(() => AddCopiedElementService.PromtToAddCopiedElement(uiDoc)));

                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                // The copy is now listed among the frame's copied elements.
                Assert.Contains(frame.ExternalAdditionalFrameElements.CopiedFrameElements.GetAllBeams(model.Doc), f => f.Id == copy.Id);
                Select(uiDoc, model.Wall);
                new MultiHostFrameUpdater(uiDoc).UpdateFrame();
                // After the update the copy still stands at 5 ft, because the frame keeps its
                // copied elements.
                Assert.Contains(5.0, Studs(model));
            }
        }

        [Fact]
        public void ASelectedBeamOfNoFrameIsAddedToThePickedWallsFrame()
        {
            using (var model = new FramedWallModel("Free element wall", 2))
            {
                var uiDoc = Frame(model);
                // A level beam along the wall, 1 ft off its line and 3 ft up. Its ends differ in
                // X, so Studs ignores it.
                var beam = model.Doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 1, 3), new XYZ(10, 1, 3)), model.Stud, model.Level, StructuralType.Beam);
                Select(uiDoc, beam);
                // The queued pick is the stud at 4 ft, a member of the frame the beam is added to.
                uiDoc.Selection.Picks.Enqueue(new Reference(StudAt(model, 4)));

                Assert.Equal(Result.Succeeded, new AddFreeExternalFrameElementService(uiDoc).PromtToAddExternalFreeFrameElement());

                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                // Exactly one added external element, and it is the beam.
                Assert.Equal(beam.Id, Assert.Single(frame.ExternalAdditionalFrameElements.AddedExternalFrameElements.GetAllBeams(model.Doc)).Id);
            }
        }
    
        [Fact]
        public void TheStudsOfAFrameAreSpacedAgainFromTheSelectedStud()
        {
            using (var model = new FramedWallModel("Align stud wall", 2))
            {
                var uiDoc = Frame(model);
                // Moves the 4 ft stud half a foot to 4.5, then selects it there.
                ElementTransformUtils.MoveElement(model.Doc, StudAt(model, 4).Id, new XYZ(0.5, 0, 0));
                Select(uiDoc, StudAt(model, 4.5));

                Assert.Equal(Result.Succeeded, MultiHostAllignService.AllignStudsBySelectedStud(uiDoc));

                // The inner studs keep the 2 ft spacing, now counted from the moved stud.
                var inner = Studs(model).Skip(1).Take(Studs(model).Count - 2).ToList();
                // Counted from 4.5 in 2 ft steps both ways, 0.5 and 8.5 are the last positions
                // that fit inside the end studs.
                Assert.Equal(new[] { 0.5, 2.5, 4.5, 6.5, 8.5 }, inner);
            }
        }

        [Fact]
        public void TheStudsOfAFrameAreSpacedAgainFromAPickedColumn()
        {
            using (var model = new FramedWallModel("Align column wall", 2))
            {
                var uiDoc = Frame(model);
                // An upright column 5.3 ft along the wall, 3 ft off its line and 8 ft high.
                var column = model.Doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(5.3, 3, 0), new XYZ(5.3, 3, 8)), model.Stud, model.Level, StructuralType.Column);
                // Picks are taken in queue order: first the column, then a stud of the frame to
                // align.
                uiDoc.Selection.Picks.Enqueue(new Reference(column));
                uiDoc.Selection.Picks.Enqueue(new Reference(StudAt(model, 6)));

                Assert.Equal(Result.Succeeded, MultiHostAllignService.AllignStudsByExternalStud(uiDoc));

                // A stud on the column's line, beside it, and the others 2 ft apart from there.
                var inner = Studs(model);
                // Counting from 5.3 in 2 ft steps gives 1.3, 3.3, 7.3 and 9.3. The value 5.3
                // appears twice because the column, an upright instance of the stud symbol, is
                // counted beside the stud placed on its line.
                Assert.Equal(new[] { 1.3, 3.3, 5.3, 5.3, 7.3, 9.3 }, inner.Skip(1).Take(inner.Count - 2));
            }
        }
    
        /// <summary>The framed wall's members with their bodies, and a beam across its studs 4 ft up, selected.</summary>
        private static (List<FamilyInstance> members, FamilyInstance beam, UIDocument uiDoc) BeamAcrossStuds(FramedWallModel model)
        {
            var members = CutBeamEndsTests.FrameWithMemberBodies(model);
            // The beam runs on the wall's line from 1 to 9 ft at 4 ft up. It crosses the inner
            // studs at 2, 4, 6 and 8 ft, but neither the end studs nor the plates.
            var beam = model.Doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(1, 0, 4), new XYZ(9, 0, 4)), model.Stud, model.Level, StructuralType.Beam);
            return (members, beam, Select(new UIDocument(model.Doc), beam));
        }

        [Fact]
        public void ASelectedBeamCutsTheStudsItCrosses()
        {
            using (var model = new FramedWallModel("Cut beams wall", 2))
            {
                var (members, beam, uiDoc) = BeamAcrossStuds(model);

                Assert.Equal(Result.Succeeded, MultiHostCutBeamsService.CutBeams(uiDoc));

                // The members whose cutting solids include the beam, identified by the X of their
                // first end.
                var cut = members.Where(m => SolidSolidCutUtils.GetCuttingSolids(m).Contains(beam.Id)).Select(m => Math.Round(Axis(m).GetEndPoint(0).X, 6));
                Assert.Equal(new[] { 2.0, 4, 6, 8 }, cut.OrderBy(x => x));
            }
        }

        [Fact]
        public void TheCutsOfASelectedBeamAreUndone()
        {
            using (var model = new FramedWallModel("Uncut beams wall", 2))
            {
                var (members, beam, uiDoc) = BeamAcrossStuds(model);
                // The beam is selected again before undoing, whatever the cut left selected.
                MultiHostCutBeamsService.CutBeams(uiDoc);
                Select(uiDoc, beam);

                Assert.Equal(Result.Succeeded, MultiHostCutBeamsService.UnCutBeams(uiDoc));

                // No member keeps any cutting solid at all, not only the beam's.
                Assert.All(members, m => Assert.Empty(SolidSolidCutUtils.GetCuttingSolids(m)));
            }
        }

        [Fact]
        public void TheCutsAtASelectedStudsEndsAreUndone()
        {
            using (var model = new FramedWallModel("Uncut ends wall", 2))
            {
                var members = CutBeamEndsTests.FrameWithMemberBodies(model);
                var uiDoc = Select(new UIDocument(model.Doc), StudAt(model, 4));
                MultiHostCutBeamsService.CutBeamEnds(uiDoc);
                // The end cut must have taken effect first, or the undo below would prove nothing.
                Assert.NotEmpty(SolidSolidCutUtils.GetCuttingSolids(StudAt(model, 4)));
                Select(uiDoc, StudAt(model, 4));

                Assert.Equal(Result.Succeeded, MultiHostCutBeamsService.UnCutBeamEnds(uiDoc));

                Assert.All(members, m => Assert.Empty(SolidSolidCutUtils.GetCuttingSolids(m)));
            }
        }

        /// <summary>
        /// A 10 ft wall, 8 ft high, of the model's type and level, placed 20 ft away along Y.
        /// </summary>
        private static Wall SimilarWall(FramedWallModel model) =>
            Wall.Create(model.Doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);

        [Fact]
        public void TheWallsWithTheSelectedWallsProfileAreSelected()
        {
            using (var model = new FramedWallModel("Same profile wall", 2))
            {
                var similar = SimilarWall(model);
                // A 12 ft wall of the same type. Its profile differs, so it must stay out of the
                // result.
                Wall.Create(model.Doc, Line.CreateBound(new XYZ(0, 40, 0), new XYZ(12, 40, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
                var uiDoc = Select(new UIDocument(model.Doc), model.Wall);

                Assert.Equal(Result.Succeeded, FrameHostSameProfileFinder.FindWithSameProfile(uiDoc));

                // Only the selected wall and the one with the same profile end up selected,
                // compared in id order.
                Assert.Equal(new[] { model.Wall.Id, similar.Id }, uiDoc.Selection.GetElementIds().OrderBy(i => i.IntegerValue));
            }
        }

        [Fact]
        public void TheWallsIdenticalToTheSelectedWallAreFramedAsItIs()
        {
            using (var model = new FramedWallModel("Identical wall", 2))
            {
                var similar = SimilarWall(model);
                var uiDoc = Frame(model, model.Wall);

                // UpdateFrame is passed in as the action applied to the wall identical to the
                // selected one.
                Assert.Equal(Result.Succeeded, SimilarHostUpdater.PrompToUpdateIdenticalHosts(uiDoc, new MultiHostFrameUpdater(uiDoc).UpdateFrame, "Update"));

                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(similar)));
                // The frame stored on the identical wall names that wall, not the wall it was
                // copied from.
                Assert.Equal(similar.UniqueId, frame.CommonWallFrameInfo.WallUID);
                // Sixteen members: six studs and two plates on each of the two walls.
                Assert.Equal(16, Members(model).Count);
            }
        }

        [Fact]
        public void EachWallIdenticalToTheSelectedWallsIsHandedOnceToTheAssemblyCreation()
        {
            using (var model = new FramedWallModel("Assembly identical walls", 2))
            {
                var similar = SimilarWall(model);
                // A third wall identical to the first, left out of the list passed below.
                var third = Wall.Create(model.Doc, Line.CreateBound(new XYZ(0, 40, 0), new XYZ(10, 40, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
                var uiDoc = Frame(model, model.Wall);
                SimilarHostUpdater.PrompToUpdateIdenticalHosts(uiDoc, new MultiHostFrameUpdater(uiDoc).UpdateFrame, "Update");
                List<WallAndFrames> handed = null;

                Assert.Equal(Result.Succeeded, AssemblyCreatorForSimmilar.CreateAssemblyForSimilar(uiDoc,
                    new List<WallAndFrames> { WallAndFrames.Get(model.Wall), WallAndFrames.Get(similar) }, w => { handed = w; return Result.Succeeded; }));

                // All three identical walls arrive, although only two were passed in. Sorting by
                // id makes the check independent of order, yet a wall handed over twice would
                // still fail it.
                Assert.Equal(new[] { model.Wall.Id, similar.Id, third.Id }, handed.Select(w => w.FrameHost.ParentHost.Id).OrderBy(i => i.IntegerValue));
            }
        }

        [Fact]
        public void TheFramesOfTheSelectedWallAndOfTheWallsIdenticalToItAreDeleted()
        {
            using (var model = new FramedWallModel("Delete identical wall", 2))
            {
                var similar = SimilarWall(model);
                var uiDoc = Frame(model, model.Wall);
                SimilarHostUpdater.PrompToUpdateIdenticalHosts(uiDoc, new MultiHostFrameUpdater(uiDoc).UpdateFrame, "Update");
                Select(uiDoc, model.Wall);

                // DeleteFrame is the action applied to the selected wall and to the wall identical
                // to it.
                Assert.Equal(Result.Succeeded, SimilarHostDelter.PromptToDeleteIdenticalFrames(uiDoc, new MultiHostFrameDeleter(model.Doc).DeleteFrame, "Delete"));

                Assert.Empty(Members(model));
                Assert.Empty(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                // The identical wall's stored frame is deleted together with the selected one.
                Assert.Empty(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(similar)));
            }
        }
    
        /// <summary>
        /// The framed wall and its members made a framing group, as the group tool makes it once its
        /// name is given (the name window is WPF and does not open under Mono).
        /// </summary>
        private static Group FramingGroup(FramedWallModel model)
        {
            // The group holds every member and the wall. The stored group info takes the group's
            // own id as text.
            var group = model.Doc.Create.NewGroup(Members(model).Select(f => f.Id).Concat(new[] { model.Wall.Id }).ToList());
            new FrameGroupInfoProvider().SetValue(group, new FrameGroupInfo(group.Id.ToString()));
            return group;
        }

        [Fact]
        public void TheFramesOfTheWallsInTheSelectedGroupAreDeleted()
        {
            using (var model = new FramedWallModel("Group delete wall", 2))
            {
                var uiDoc = Frame(model);
                Select(uiDoc, FramingGroup(model));

                // GroupDeleter applies DeleteFrame to the walls of the selected group.
                Assert.Equal(Result.Succeeded, new GroupDeleter(uiDoc, new MultiHostFrameDeleter(model.Doc).DeleteFrame).PromptToCopyGroup("Delete"));

                Assert.Empty(Members(model));
                Assert.Empty(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
            }
        }

        [Fact]
        public void ASelectedFramedWallIsAddedWithItsFrameToThePickedGroup()
        {
            using (var model = new FramedWallModel("Group add wall", 2))
            {
                var similar = SimilarWall(model);
                var uiDoc = Frame(model);
                var group = FramingGroup(model);
                // The similar wall gets its own frame before it is added to the group.
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(similar) }, FrameLayerType.Frame);
                // Picks in queue order: first the group to add to, then the framed wall to add.
                uiDoc.Selection.Picks.Enqueue(new Reference(group));
                uiDoc.Selection.Picks.Enqueue(new Reference(similar));

                Assert.Equal(Result.Succeeded, new AddToGroup(uiDoc, "Add").PromptToAddFramingHostsToGroup());

                // The group is made again with the wall and its members added.
                var regrouped = Assert.Single(model.Doc.Elements.OfType<Group>());
                Assert.Contains(similar.Id, regrouped.GetMemberIds());
                Assert.Contains(model.Wall.Id, regrouped.GetMemberIds());
                // Eighteen members: each of the two walls with its six studs and two plates.
                Assert.Equal(18, regrouped.GetMemberIds().Count);
            }
        }
    
        /// <summary>
        /// Level members have both ends at one Z. They are ordered bottom up, so index 0 is the
        /// bottom plate and index 1 the top.
        /// </summary>
        private static List<FamilyInstance> Plates(FramedWallModel model) => Members(model).Where(f => Math.Abs(Axis(f).GetEndPoint(0).Z - Axis(f).GetEndPoint(1).Z) < 1e-9).OrderBy(f => Axis(f).GetEndPoint(0).Z).ToList();

        [Fact]
        public void ADeletedPlateStaysDeletedUntilTheDeletedPlatesOfTheSelectedWallAreRestored()
        {
            using (var model = new FramedWallModel("Restore plate wall", 2))
            {
                var uiDoc = Frame(model);
                Select(uiDoc, Plates(model)[0]);
                // Deletes the bottom plate. The update that follows, with the wall selected, must
                // leave it out.
                Assert.Equal(Result.Succeeded, DeleteStudService.PromtToDeletePlatesAndBnb(uiDoc));
                new MultiHostFrameUpdater(Select(uiDoc, model.Wall)).UpdateFrame();
                Assert.Single(Plates(model));

                Assert.Equal(Result.Succeeded, DeletedStudRestoreService.PromtToRestoreDeletedPlatesAndNogging(Select(uiDoc, model.Wall)));

                Assert.Equal(2, Plates(model).Count);
                // The bottom plate is back, again at half the 45 mm depth, in feet, above the
                // base.
                Assert.Equal(45 / 304.8 / 2, Axis(Plates(model)[0]).GetEndPoint(0).Z, 6);
            }
        }

        [Fact]
        public void APickedMemberIsExtendedToThePickedBoundaryMember()
        {
            using (var model = new FramedWallModel("Extend wall", 2))
            {
                var uiDoc = Frame(model);
                var top = Plates(model)[1];
                // A 4 ft column at 5 ft along the wall, from 1 to 5 ft up, clear of the studs at 4
                // and 6.
                var member = model.Doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(5, 0, 1), new XYZ(5, 0, 5)), model.Stud, model.Level, StructuralType.Column);
                uiDoc.Selection.Picks.Enqueue(new Reference(top));
                // The boundary is picked first. The member's pick point at 4 ft is nearer its
                // upper end, so the upper end is the one that moves.
                uiDoc.Selection.Picks.Enqueue(new Reference(member) { GlobalPoint = new XYZ(5, 0, 4) });

                Assert.Equal(Result.Succeeded, new TrimExtendFrameElementService(uiDoc).PromtToTrimExtendFrameElement());

                // The picked end reaches the top plate's line; the other end stays.
                Assert.True(Axis(member).GetEndPoint(0).IsAlmostEqualTo(new XYZ(5, 0, 1)));
                // The moved end now lies at the top plate's height.
                Assert.Equal(Axis(top).GetEndPoint(0).Z, Axis(member).GetEndPoint(1).Z, 6);
            }
        }
    
        [Fact]
        public void TwoSelectedDoorsOfAFramedWallAreJoinedAndTheWallsJoinsUndone()
        {
            using (var model = new FramedWallModel("Joined doors wall", 2))
            {
                var uiDoc = Frame(model);
                // Following the argument order of the door below, these are two doors 2 ft wide
                // and 7 ft high, centred at 3 and 6 ft.
                var doors = new[] { DoorInWall.Add(model, 2, 7, 3), DoorInWall.Add(model, 2, 7, 6) };
                Select(uiDoc, doors);

                Assert.Equal(Result.Succeeded, Answering(() => JoinedOpeningManager.PromtToJoinOpenings(uiDoc)));

                // One join is persisted on the wall, naming both doors by UniqueId; the ids are
                // compared sorted.
                var join = Assert.Single(JoinedOpeningManager.GetPersisted(new FramingHost(model.Wall)).OpeningJoins);
                Assert.Equal(doors.Select(d => d.UniqueId).OrderBy(u => u), join.JoinedOpenings.OrderBy(u => u));
                Assert.Equal(Result.Succeeded, Answering(() => JoinedOpeningManager.PromtToDisJoinOpenings(Select(uiDoc, model.Wall))));
                // Disjoining with the wall selected removes the persisted joins entirely.
                Assert.False(JoinedOpeningManager.HasPersisted(model.Wall));
            }
        }
    
        [Fact]
        public void TheCripplesOverADoorAreAlignedWithTheWallsStuds()
        {
            using (var model = new FramedWallModel("Cripples wall", 2))
            {
                // A 3 ft wide, 7 ft high door in the middle of the wall, framed with one cripple
                // over its middle.
                DoorInWall.Add(model, 3, 7, 5);
                // Set before the framing and the alignment below, and reset to null in finally so
                // that no later case sees this document.
                GLOBAL_SETTINGS.SetStaticDocument(model.Doc);
                try
                {
                    var uiDoc = Frame(model);
                    // Upright members strictly inside 3.5 to 6.5 ft, which is the span of the 3 ft
                    // opening centred at 5.
                    Func<List<double>> cripples = () => Members(model).Where(f => Math.Abs(Axis(f).GetEndPoint(0).X - Axis(f).GetEndPoint(1).X) < 1e-9
                        && Axis(f).GetEndPoint(0).X > 3.5 && Axis(f).GetEndPoint(0).X < 6.5).Select(f => Math.Round(Axis(f).GetEndPoint(0).X, 6)).OrderBy(x => x).ToList();
                    Assert.Equal(new[] { 5.0 }, cripples());
                    Select(uiDoc, StudAt(model, 5));

                    Assert.Equal(Result.Succeeded, MultiHostAllignService.AllignCripples(uiDoc, true));

                    // The cripples now sit on the wall's 2 ft grid, at 4 and 6 ft: two where there
                    // was one.
                    Assert.Equal(new[] { 4.0, 6 }, cripples());
                    // Passing true also stores the auto-align setting with the frame.
                    Assert.True(Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall))).CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds);
                }
                finally
                {
                    GLOBAL_SETTINGS.SetStaticDocument(null);
                }
            }
        }
    
        [Fact]
        public void TheMembersOfTheSelectedWallGetTheirMassFromTheirVolumeAndDensity()
        {
            using (var model = new FramedWallModel("Mass wall", 2))
            {
                var uiDoc = Frame(model, model.Wall);
                // A timber of density 12.5 for every member, and the mass parameter of the members' family.
                var timber = (Material)model.Doc.GetElement(Material.Create(model.Doc, "C24"));
                // One material with a structural density of 12.5 is given to every member.
                timber.StructuralAssetId = PropertySetElement.Create(model.Doc, new StructuralAsset("C24", StructuralAssetClass.Wood) { Density = 12.5 }).Id;
                foreach (var member in Members(model))
                {
                    member.StructuralMaterialId = timber.Id;
                    // The mass parameter is added at 0, so the tool has one to write.
                    member.AddParameter(new Parameter("Framing Member Mass", StorageType.Double, 0.0));
                }

                Assert.Equal(Result.Succeeded, FrameElementMassCalculatorService.PromptToCalculalateMassForFrameElements(uiDoc, "Mass"));

                double b = 45 / 304.8, h = 145 / 304.8;
                var stud = StudAt(model, 4);
                // Its body runs between the plates' faces: its line, on their centre lines, less
                // the half plate the family cuts off each end.
                Assert.Equal(b * h * (Axis(stud).Length - b) * 12.5, stud.LookupParameter("Framing Member Mass").AsDouble(), 6);
                // Every member, plates included, gets a positive mass.
                Assert.All(Members(model), m => Assert.True(m.LookupParameter("Framing Member Mass").AsDouble() > 0));
            }
        }

        [Fact]
        public void AMemberMarkedToBeBuiltInPlaceGetsItsMassToo()
        {
            using (var model = new FramedWallModel("Mass wall", 2))
            {
                var uiDoc = Frame(model, model.Wall);
                var timber = (Material)model.Doc.GetElement(Material.Create(model.Doc, "C24"));
                timber.StructuralAssetId = PropertySetElement.Create(model.Doc, new StructuralAsset("C24", StructuralAssetClass.Wood) { Density = 12.5 }).Id;
                foreach (var member in Members(model))
                {
                    member.StructuralMaterialId = timber.Id;
                    member.AddParameter(new Parameter("Framing Member Mass", StorageType.Double, 0.0));
                }
                // Built in place, so left out of the frame's assembly, but still a member of the frame.
                var stud = StudAt(model, 4);
                // Marks the stud as built in place with the integer 1.
                stud.AddParameter(new Parameter("Build in Place", StorageType.Integer, 1));

                Assert.Equal(Result.Succeeded, FrameElementMassCalculatorService.PromptToCalculalateMassForFrameElements(uiDoc, "Mass"));

                // The built-in-place stud is still given a mass.
                Assert.True(stud.LookupParameter("Framing Member Mass").AsDouble() > 0);
            }
        }
    }
}
