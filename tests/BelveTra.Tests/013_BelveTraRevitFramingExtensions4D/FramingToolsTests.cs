using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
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
        private static T Answering<T>(Func<T> run)
        {
            EventHandler idle = (s, e) => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !f.InvokeRequired)?.Close();
            Application.Idle += idle;
            try { return run(); }
            finally { Application.Idle -= idle; }
        }

        private static Curve Axis(FamilyInstance f) => ((LocationCurve)f.Location).Curve;

        private static List<FamilyInstance> Members(FramedWallModel model) => model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();

        /// <summary>The studs' places along the wall (the members standing upright).</summary>
        private static List<double> Studs(FramedWallModel model) => Members(model).Select(Axis)
            .Where(c => Math.Abs(c.GetEndPoint(0).X - c.GetEndPoint(1).X) < 1e-9).Select(c => Math.Round(c.GetEndPoint(0).X, 6)).OrderBy(x => x).ToList();

        private static FamilyInstance StudAt(FramedWallModel model, double x) => Members(model).Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - x) < 1e-6 && Math.Abs(Axis(f).GetEndPoint(1).X - x) < 1e-6);

        private static UIDocument Frame(FramedWallModel model, params Element[] selected)
        {
            var uiDoc = new UIDocument(model.Doc);
            new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
            uiDoc.Selection.SetElementIds(selected.Select(e => e.Id).ToList());
            return uiDoc;
        }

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

                Assert.Equal(Result.Succeeded, new MultiHostFramingService(uiDoc).FrameLayers(FrameLayerType.Frame));

                Assert.Equal(6, Studs(model).Count);
                Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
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

                Assert.Equal(Result.Succeeded, DeleteStudService.PromtToDeleteStuds(uiDoc));
                Assert.DoesNotContain(4.0, Studs(model));
                // The deletion is kept with the frame: an update leaves the stud out.
                Select(uiDoc, model.Wall);
                new MultiHostFrameUpdater(uiDoc).UpdateFrame();
                Assert.DoesNotContain(4.0, Studs(model));
                Assert.Equal(5, Studs(model).Count);

                Select(uiDoc, model.Wall);
                Assert.Equal(Result.Succeeded, DeletedStudRestoreService.PromtToRestoreDeletedStuds(uiDoc));
                Assert.Contains(4.0, Studs(model));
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
                var copy = (FamilyInstance)model.Doc.GetElement(ElementTransformUtils.CopyElement(model.Doc, StudAt(model, 4).Id, new XYZ(1, 0, 0)).Single());
                Select(uiDoc, copy);

                Assert.Equal(Result.Succeeded, Answering(() => AddCopiedElementService.PromtToAddCopiedElement(uiDoc)));

                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                Assert.Contains(frame.ExternalAdditionalFrameElements.CopiedFrameElements.GetAllBeams(model.Doc), f => f.Id == copy.Id);
                Select(uiDoc, model.Wall);
                new MultiHostFrameUpdater(uiDoc).UpdateFrame();
                Assert.Contains(5.0, Studs(model));
            }
        }

        [Fact]
        public void ASelectedBeamOfNoFrameIsAddedToThePickedWallsFrame()
        {
            using (var model = new FramedWallModel("Free element wall", 2))
            {
                var uiDoc = Frame(model);
                var beam = model.Doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 1, 3), new XYZ(10, 1, 3)), model.Stud, model.Level, StructuralType.Beam);
                Select(uiDoc, beam);
                uiDoc.Selection.Picks.Enqueue(new Reference(StudAt(model, 4)));

                Assert.Equal(Result.Succeeded, new AddFreeExternalFrameElementService(uiDoc).PromtToAddExternalFreeFrameElement());

                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                Assert.Equal(beam.Id, Assert.Single(frame.ExternalAdditionalFrameElements.AddedExternalFrameElements.GetAllBeams(model.Doc)).Id);
            }
        }
    }
}
