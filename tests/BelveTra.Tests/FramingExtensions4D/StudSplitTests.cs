using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class StudSplitTests
    {
        /// <summary>
        /// Frames the model's wall and splits its stud at 3.5 ft once, 3 ft above its foot, as
        /// the split command does: the split is recorded on the frame and the frame updated.
        /// </summary>
        private static (FramingHost host, TotalFrame frame, VerticalFrameSegment segment) FrameAndSplitStud(FramedWallModel model)
        {
            var doc = model.Doc;
            var host = new FramingHost(model.Wall);
            new MultiHostFramingService(new UIDocument(doc)).FrameHostObjects(new List<FramingHost> { host }, FrameLayerType.Frame);
            var frame = TotalFrameUtils.GetTotalFramesFromElement(host).Single();
            var stud = doc.Elements.OfType<FamilyInstance>().Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - 3.5) < 1e-9);
            var segment = frame.FindVerticalSegmentByBeamUid(stud.UniqueId);
            segment.TMP_TAG2 = frame.GetBeamNumberInSegment(stud.UniqueId, doc);
            new StudSplitter(frame, doc).AddStudToSplitedStuds(segment, new StudSplitSettings { Offset = 3, Number = 1 });
            Assert.False(FramingUpdater.GetUpdaterForFrame(host, frame).UpdateFrame(frame));
            return (host, frame, segment);
        }

        private static List<Curve> MembersAt(Document doc, double x) =>
            doc.Elements.OfType<FamilyInstance>().Select(Axis).Where(c => Math.Abs(c.GetEndPoint(0).X - x) < 1e-9 && Math.Abs(c.GetEndPoint(1).X - x) < 1e-9)
                .OrderBy(c => c.GetEndPoint(0).Z).ToList();

        [Fact]
        public void ASplitStudIsReplacedByTwoPiecesMeetingAtTheSplit()
        {
            using (var model = new FramedWallModel("Split wall", 1.5))
            {
                FrameAndSplitStud(model);

                // The whole stud is gone; its two pieces meet 3 ft above its foot (22.5 mm up, on
                // the bottom plate's centre line) and run on to the plates; the other studs stay whole.
                double foot = 45 / 304.8 / 2;
                var pieces = MembersAt(model.Doc, 3.5);
                Assert.Equal(2, pieces.Count);
                Assert.Equal(foot + 3, pieces[0].GetEndPoint(1).Z, 6);
                Assert.Equal(foot + 3, pieces[1].GetEndPoint(0).Z, 6);
                Assert.True(pieces[0].GetEndPoint(0).Z <= foot + 1e-9);
                Assert.True(pieces[1].GetEndPoint(1).Z >= 8 - foot - 1e-9);
                Assert.Single(MembersAt(model.Doc, 2));
            }
        }

        [Fact]
        public void RemovingTheSplitBringsTheWholeStudBack()
        {
            using (var model = new FramedWallModel("Split wall", 1.5))
            {
                var (host, frame, segment) = FrameAndSplitStud(model);

                frame.SplitsOfFrame.StudSplits.RemoveAllSplitsForOriginalStud(StudSplitter.GetStudSegmentUid(segment), segment.TMP_TAG2);
                Assert.False(FramingUpdater.GetUpdaterForFrame(host, frame).UpdateFrame(frame));

                // Whole again, between the plates' centre lines.
                var stud = Assert.Single(MembersAt(model.Doc, 3.5));
                Assert.Equal(45 / 304.8 / 2, stud.GetEndPoint(0).Z, 6);
                Assert.Equal(8 - 45 / 304.8 / 2, stud.GetEndPoint(1).Z, 6);
            }
        }

        [Fact]
        public void CutsArePlacedFromTheChosenEndOffsetAndSpacingApartAndTheLastKeepsItsMinimalDistance()
        {
            using (var model = new FramedWallModel("Split wall", 1.5))
            {
                var doc = model.Doc;
                new MultiHostFramingService(new UIDocument(doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                var frame = TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)).Single();
                var stud = doc.Elements.OfType<FamilyInstance>().Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - 3.5) < 1e-9);
                var segment = frame.FindVerticalSegmentByBeamUid(stud.UniqueId);
                var plane = Plane.CreateByNormalAndOrigin(frame.CommonWallFrameInfo.FrameV.Normal, XYZ.Zero);
                Func<StudSplitSettings, IEnumerable<double>> cuts = settings => new StudSplitter(frame, doc)
                    .GenerateVirtualPerpendicularLinesToSplitStud(segment, settings, plane, new StudSplitInstance { SplitSettings = settings })
                    .Select(c => Math.Round(c.C.GetEndPoint(0).Z, 6));
                // The stud's line runs from 22.5 mm (the bottom plate's centre line) to 8 ft less
                // 22.5 mm (the top plate's).
                double bottom = 45 / 304.8 / 2, top = 8 - 45 / 304.8 / 2;

                Assert.Equal(new[] { bottom + 3, bottom + 5, bottom + 7 }.Select(z => Math.Round(z, 6)), cuts(new StudSplitSettings { Offset = 3, Spacing = 2, Number = 3 }));
                Assert.Equal(new[] { top - 3, top - 5, top - 7 }.Select(z => Math.Round(z, 6)), cuts(new StudSplitSettings { Offset = 3, Spacing = 2, Number = 3, ArrayDirection = ArrayFromTopBottom.FromTop }));
                // A zero offset starts one spacing from the end.
                Assert.Equal(new[] { Math.Round(bottom + 2, 6) }, cuts(new StudSplitSettings { Offset = 0, Spacing = 2, Number = 1 }));
                // The last cut, closer than its minimal distance to the far end, is moved back to it
                // and the cuts beyond it are dropped.
                Assert.Equal(new[] { bottom + 3, bottom + 5, top - 2.5 }.Select(z => Math.Round(z, 6)), cuts(new StudSplitSettings { Offset = 3, Spacing = 2, Number = 3, MinimalDistanceOfLastSplit = 2.5 }));
            }
        }

        private static Curve Axis(FamilyInstance f) => ((LocationCurve)f.Location).Curve;
    }
}
