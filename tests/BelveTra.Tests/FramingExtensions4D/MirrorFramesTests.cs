/*
 * Exercises MirrorFrames.PromptToMirrorFrame on a framed wall. The wall comes from the current
 * selection and the mirror axis from the next queued pick. Results are read from the document's
 * elements, the copy's stored total frame and the two mirror link providers. Three cases are
 * covered: a normal mirror, no pick at all, and a wall whose framing members were deleted first.
 * Each case builds its own FramedWallModel and frames it with MultiHostFramingService, so the wall
 * carries frame data before mirroring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mirror;
using BelveTra.Revit.FramingExtensions4D.Classes.Mirror.Persistance;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class MirrorFramesTests
    {
        /// <summary>
        /// Reads a member's axis from its location curve. The casts assume the member is
        /// curve-based.
        /// </summary>
        private static Curve Axis(FamilyInstance f) => ((LocationCurve)f.Location).Curve;

        [Fact]
        public void AMirroredFramedWallTakesMirroredPinnedMembersAndIsLinkedToItsOriginal()
        {
            using (var model = new FramedWallModel("Mirror wall", 1.5))
            {
                var doc = model.Doc; var uiDoc = new UIDocument(doc);
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // Members are recognised by their stud symbol. They are captured before mirroring
                // so the new ones can be found by difference.
                var originals = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
                // The mirror axis: a wall along X, 5 ft from the framed one.
                var axisWall = Wall.Create(doc, Line.CreateBound(new XYZ(0, 5, 0), new XYZ(10, 5, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });
                // Queuing the axis wall as a pick answers the prompt for the mirror axis.
                uiDoc.Selection.Picks.Enqueue(new Reference(axisWall));

                Assert.Equal(Result.Succeeded, MirrorFrames.PromptToMirrorFrame(uiDoc));

                // The wall and its members come back mirrored to the other side of the axis, the
                // members pinned, and the copy's stored frame holds the mirrored members.
                var copy = doc.Elements.OfType<Wall>().Single(w => w.Id != model.Wall.Id && w.Id != axisWall.Id);
                // Mirroring across the axis at y 5 moves a point at y 0 to 2 × 5 - 0 = 10.
                Assert.Equal(10, ((LocationCurve)copy.Location).Curve.GetEndPoint(0).Y, 6);
                var mirrored = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).Except(originals).ToList();
                Assert.Equal(originals.Count, mirrored.Count);
                Assert.All(mirrored, m => { Assert.Equal(10, Axis(m).GetEndPoint(0).Y, 6); Assert.True(m.Pinned); });
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(copy)));
                Assert.Equal(copy.UniqueId, frame.CommonWallFrameInfo.WallUID);
                // Sorted id lists keep the comparison independent of the order in which members
                // were created or stored.
                Assert.Equal(mirrored.Select(m => m.Id).OrderBy(i => i.IntegerValue), frame.GetAllFrameBeams(doc, true, true).Select(m => m.Id).OrderBy(i => i.IntegerValue));
                // Each knows the other: the original lists the copy, the copy names its original.
                Assert.Equal(model.Wall.UniqueId, new MirroredFrameHostInfoProvider().Provide(copy).OriginalHost);
                Assert.Contains(copy.UniqueId, new MirrorHostInfoProvider().Provide(model.Wall).MirroredFromThis);
            }
        }

        [Fact]
        public void NoAxisPickedMirrorsNothing()
        {
            using (var model = new FramedWallModel("Mirror wall", 1.5))
            {
                var doc = model.Doc; var uiDoc = new UIDocument(doc);
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // The element count is taken before the prompt to show that nothing is added or
                // removed.
                var before = doc.Elements.Count();
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });

                // With an empty pick queue the prompt still reports Succeeded, so the outcome has
                // to be read from the document.
                Assert.Equal(Result.Succeeded, MirrorFrames.PromptToMirrorFrame(uiDoc));
                Assert.Equal(before, doc.Elements.Count());
                // No mirror link is written on the original either.
                Assert.Null(new MirrorHostInfoProvider().Provide(model.Wall));
            }
        }

        [Fact]
        public void AFramedWallWhoseMembersAreGoneIsMirroredWithoutFrameData()
        {
            using (var model = new FramedWallModel("Mirror wall", 1.5))
            {
                var doc = model.Doc; var uiDoc = new UIDocument(doc);
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // Every stud is removed, while the wall's stored frame stays in place.
                doc.Delete(doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).Select(f => f.Id).ToList());
                var axisWall = Wall.Create(doc, Line.CreateBound(new XYZ(0, 5, 0), new XYZ(10, 5, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });
                uiDoc.Selection.Picks.Enqueue(new Reference(axisWall));

                Assert.Equal(Result.Succeeded, MirrorFrames.PromptToMirrorFrame(uiDoc));

                var copy = doc.Elements.OfType<Wall>().Single(w => w.Id != model.Wall.Id && w.Id != axisWall.Id);
                // The copy gets no frame data, while the original keeps its one total frame.
                Assert.Empty(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(copy)));
                Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
            }
        }
    }
}
