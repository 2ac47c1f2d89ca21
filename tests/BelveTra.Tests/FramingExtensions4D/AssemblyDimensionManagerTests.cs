/*
 * The tests cover AssemblyDimensionManager on the front elevation of a framed wall assembly.
 * FrontView builds the fixture in a fixed order: an optional door, the assembly, the framing
 * inside an open transaction, the detail section, and the member extents. Each test builds
 * dimensions or tags through the manager. It checks their references, values and line positions
 * against those extents, or against the studs and plates, which are sorted by their axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class AssemblyDimensionManagerTests
    {
        /// <summary>
        /// A framed wall made an assembly, its front elevation, the frame's members and their
        /// outer extents in the model.
        /// </summary>
        private sealed class FrontView : IDisposable
        {
            public readonly FramedWallModel Model = new FramedWallModel("Dimensioned frame", 2);
            public readonly ViewSection Front;
            public readonly List<FamilyInstance> Members;
            /// <summary>
            /// The outermost bounding-box faces over all members, in model coordinates; the overall
            /// width and height dimensions are expected to land on them.
            /// </summary>
            public readonly double MinX, MaxX, MinZ, MaxZ;

            /// <summary>
            /// The door is placed before the assembly is created and framed, so the framer builds
            /// its members around the opening.
            /// </summary>
            public FrontView(bool withDoor = false)
            {
                var doc = Model.Doc;
                // A 3 ft wide, 7 ft high door in the middle of the wall.
                if (withDoor)
                    DoorInWall.Add(Model, 3, 7, 5);
                // The wall made an assembly and framed as one, so the members are the assembly's.
                new FrameAssemblyCreator(new UIApplication(doc.Application), null).CreateAssemblyMock(new List<WallAndFrames> { new WallAndFrames(Model.Wall) });
                var assembly = doc.Elements.OfType<AssemblyInstance>().Single();
                var uiDoc = new UIDocument(doc);
                uiDoc.Selection.SetElementIds(new List<ElementId> { assembly.Id });
                // The transaction is started here and handed to AssemblyFramer, which frames
                // within it; the section view is created in the same transaction.
                var tr = new Transaction(doc, "Frame assemblies");
                tr.Start();
                new AssemblyFramer(uiDoc, tr).FrameAssemlies();
                Front = AssemblyViewUtils.CreateDetailSection(doc, assembly.Id, AssemblyDetailViewOrientation.ElevationFront);
                // OfType keeps only family-instance members, so any other assembly member is left
                // out of the extents and the tests.
                Members = assembly.GetMemberIds().Select(doc.GetElement).OfType<FamilyInstance>().ToList();
                // get_BoundingBox(null) gives each member's box in the model rather than in a
                // view, so the extents do not depend on the section.
                var boxes = Members.Select(m => m.get_BoundingBox(null)).ToList();
                MinX = boxes.Min(b => b.Min.X); MaxX = boxes.Max(b => b.Max.X);
                MinZ = boxes.Min(b => b.Min.Z); MaxZ = boxes.Max(b => b.Max.Z);
            }

            /// <summary>
            /// Each call builds a new manager over a new FramingHost for the same wall.
            /// </summary>
            public AssemblyDimensionManager Manager() => new AssemblyDimensionManager(Host);

            public FramingHost Host => new FramingHost(Model.Wall);

            /// <summary>The row's distance from the frame in the model: 10 mm on the sheet times the view scale.</summary>
            public double Distance(FrameDimensionConfig config, FrameDimensionType type) => config.GetDimensionParameters(type).DistanceFromFrame * Front.Scale;

            public void Dispose() => Model.Dispose();
        }

        [Fact]
        public void TheFrontViewOfAFramedWallsAssemblyGetsTheFramesOverallWidthBelowAndHeightBesideIt()
        {
            using (var v = new FrontView())
            {
                var config = new FrameDimensionConfig(RevitAssemblyViewType.ElevationFront);
                var manager = v.Manager();

                // Both rows are built with one configuration, so their distances from the frame
                // come from the same settings.
                var width = manager.CreateGabaritDimensionWidth(v.Front, v.Front.RightDirection, v.Members, config, null, null, null, null);
                var height = manager.CreateGabaritDimensionHeight(v.Model.Doc, v.Front, XYZ.BasisZ, config, v.Members);

                // Each measures the outermost faces of the frame's members, in the front view.
                Assert.All(new[] { width, height }, d =>
                {
                    Assert.Equal(v.Front.Id, d.OwnerViewId);
                    Assert.Equal(2, d.References.Size);
                    Assert.All(d.References.Cast<Reference>(), r => Assert.Contains(v.Members, m => m.Id == r.ElementId));
                });
                // The values are compared to six decimal places. A frame spanning X 0 to 10 must
                // give a width of exactly 10.
                Assert.Equal(v.MaxX - v.MinX, width.Value.Value, 6);
                Assert.Equal(v.MaxZ - v.MinZ, height.Value.Value, 6);
                // The width row runs across the view below the frame (its default side), the
                // height row upright beside the frame's first end, each its configured distance away.
                var widthLine = (Line)width.Curve;
                // A zero cross product with the X axis accepts a line running either way along X.
                Assert.True(widthLine.Direction.CrossProduct(XYZ.BasisX).IsZeroLength());
                // "Below" means the frame's lowest Z minus the row distance. With MinZ 0, a 10 mm
                // sheet distance and a view scale of 20, the row sits at Z −200 mm in model units.
                Assert.Equal(v.MinZ - v.Distance(config, FrameDimensionType.Horizontal), widthLine.Origin.Z, 6);
                var heightLine = (Line)height.Curve;
                Assert.True(heightLine.Direction.IsAlmostEqualTo(XYZ.BasisZ));
                var d0 = v.Distance(config, FrameDimensionType.Vertical);
                // Either side is accepted, because which X extreme is the frame's first end
                // depends on the view's direction.
                Assert.True(Math.Abs(heightLine.Origin.X - (v.MinX - d0)) < 1e-6 || Math.Abs(heightLine.Origin.X - (v.MaxX + d0)) < 1e-6);
            }
        }

        [Fact]
        public void RowsSetToTheOtherSidesStandAboveTheFrameAndBesideItsOtherEnd()
        {
            using (var v = new FrontView())
            {
                var config = new FrameDimensionConfig(RevitAssemblyViewType.ElevationFront);
                var manager = v.Manager();
                // The left row is taken with the default positions, before the same config object
                // is changed below.
                var left = (Line)manager.CreateGabaritDimensionHeight(v.Model.Doc, v.Front, XYZ.BasisZ, config, v.Members).Curve;
                // The position types are changed on the config object the manager reads when it
                // creates each row.
                config.GetDimensionParameters(FrameDimensionType.Horizontal).PositionType = FrameDimensionPositionType.Top;
                config.GetDimensionParameters(FrameDimensionType.Vertical).PositionType = FrameDimensionPositionType.Right;

                var top = (Line)manager.CreateGabaritDimensionWidth(v.Front, v.Front.RightDirection, v.Members, config, null, null, null, null).Curve;
                var right = (Line)manager.CreateGabaritDimensionHeight(v.Model.Doc, v.Front, XYZ.BasisZ, config, v.Members).Curve;

                Assert.Equal(v.MaxZ + v.Distance(config, FrameDimensionType.Horizontal), top.Origin.Z, 6);
                // Left and right are the frame's own ends: the two rows stand outside opposite ends.
                var d0 = v.Distance(config, FrameDimensionType.Vertical);
                // If the frame spans X 0 to 10 and d0 is 1, the rows stand at −1 and 11, which are
                // 12 = 10 + 2 × 1 apart.
                Assert.Equal(v.MaxX - v.MinX + 2 * d0, Math.Abs(right.Origin.X - left.Origin.X), 6);
            }
        }

        [Fact]
        public void TheEndStudsAndPlatesGiveTheFramesWidthAndHeight()
        {
            using (var v = new FrontView())
            {
                var config = new FrameDimensionConfig(RevitAssemblyViewType.ElevationFront);
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                // Members whose axis endpoints share an X are upright studs. Sorting them by X
                // makes the first and last the end studs.
                var studs = v.Members.Where(f => Math.Abs(axis(f).GetEndPoint(0).X - axis(f).GetEndPoint(1).X) < 1e-9).OrderBy(f => axis(f).GetEndPoint(0).X).ToList();
                // All members other than studs are treated as plates. Sorted by Z, plates[0] is
                // the lowest and plates[1] the next one up.
                var plates = v.Members.Except(studs).OrderBy(f => axis(f).GetEndPoint(0).Z).ToList();
                var manager = v.Manager();

                var width = manager.CretateSimpleDimensionsWidth(v.Model.Doc, studs.First(), studs.Last(), v.Front, XYZ.BasisX, config, null, null, plates[0], plates[1]);
                var height = manager.CretateSimpleDimensionsHeight(v.Model.Doc, new List<FamilyInstance> { plates[0] }, plates[1], v.Front, XYZ.BasisZ, config);

                // From the outer face of the first stud to that of the last, and from the bottom
                // plate's underside to the top plate's top.
                Assert.Equal(new[] { studs.First().Id, studs.Last().Id }, width.References.Cast<Reference>().Select(r => r.ElementId));
                Assert.Equal(studs.Last().get_BoundingBox(null).Max.X - studs.First().get_BoundingBox(null).Min.X, width.Value.Value, 6);
                Assert.Equal(new[] { plates[0].Id, plates[1].Id }, height.References.Cast<Reference>().Select(r => r.ElementId));
                // The height dimension runs from plates[0] to plates[1]; it must still equal the
                // frame's whole Z extent.
                Assert.Equal(v.MaxZ - v.MinZ, height.Value.Value, 6);
            }
        }

        [Fact]
        public void ADoorsTrimmersSplitTheWidthChainIntoTheDoorAndTheWallOnEachSide()
        {
            using (var v = new FrontView(withDoor: true))
            {
                var host = v.Host;
                var frames = TotalFrameUtils.GetTotalFramesFromElement(host);

                // The chain is built along the host's left-to-right direction from the wall's
                // total frames.
                var chain = v.Manager().CretateDimensionsEndEndOpenings(host, v.Model.Doc, frames, v.Front, host.Fv.LeftToRight,
                    new FrameDimensionConfig(RevitAssemblyViewType.ElevationFront), null, null, null, null);

                // The wall's ends and the inner faces of the trimmers beside the door.
                Assert.Equal(4, chain.References.Size);
                // A 3 ft wide door centred at X 5 has edges at 3.5 and 6.5. For a wall from 0 to
                // 10, the segments would be 3.5, 3 and 3.5.
                var wall = ((LocationCurve)v.Model.Wall.Location).Curve;
                double doorLeft = 5 - 1.5, doorRight = 5 + 1.5;
                Assert.Equal(new[] { doorLeft - wall.GetEndPoint(0).X, doorRight - doorLeft, wall.GetEndPoint(1).X - doorRight },
                    chain.Segments.Cast<DimensionSegment>().Select(s => s.Value.Value), new DoubleComparer());
            }
        }

        /// <summary>
        /// The comparer treats doubles within 1e-6 as equal. The constant hash leaves the
        /// comparison entirely to Equals.
        /// </summary>
        private sealed class DoubleComparer : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-6;
            public int GetHashCode(double d) => 0;
        }

        [Fact]
        public void ASheathingBoardIsDimensionedOverItsOwnWidthAndHeight()
        {
            using (var v = new FrontView())
            {
                var doc = v.Model.Doc;
                // An 11 ft OSB board standing in front of the frame, made a part as sheathing is.
                var osbType = new WallType(doc) { Name = "OSB 15" };
                // The layer is 15 mm thick, converted to feet with 304.8 mm per foot.
                osbType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[] { new CompoundStructureLayer(15 / 304.8, MaterialFunctionAssignment.Substrate, Material.Create(doc, "OSB")) }));
                // The board runs from X −0.5 to 10.5, which is 11 ft long and 8 ft high, and
                // stands 0.3 ft in front of the frame.
                var osb = Wall.Create(doc, Line.CreateBound(new XYZ(-0.5, -0.3, 0), new XYZ(10.5, -0.3, 0)), osbType.Id, v.Model.Level.Id, 8, 0, false, false);
                PartUtils.CreateParts(doc, new List<ElementId> { osb.Id });
                // CreateParts splits the board into parts; each part is wrapped as a WallPartInfo,
                // as the sheathing dimension methods expect.
                var boards = PartUtils.GetAssociatedParts(doc, osb.Id, false, false).Select(id => new WallPartInfo((Part)doc.GetElement(id), null)).ToList();
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                var studs = v.Members.Where(f => Math.Abs(axis(f).GetEndPoint(0).X - axis(f).GetEndPoint(1).X) < 1e-9).OrderBy(f => axis(f).GetEndPoint(0).X).ToList();

                var total = Assert.Single(v.Manager().CretateSheetingDimensionsWidthTotal(doc, studs.First(), studs.Last(), v.Front, v.Host.Fv.LeftToRight,
                    new FrameDimensionConfig(RevitAssemblyViewType.ElevationFront), null, null, new List<HostObject> { osb }, boards, v.Host));

                var plates = v.Members.Except(studs).OrderBy(f => axis(f).GetEndPoint(0).Z).ToList();
                var height = Assert.Single(v.Manager().CretateSheetingDimensionsHeightTotal(doc, new List<FamilyInstance> { plates[0] }, plates[1], v.Front, XYZ.BasisZ,
                    new FrameDimensionConfig(RevitAssemblyViewType.ElevationFront), new List<HostObject> { osb }, boards, v.Host));

                // Every reference of both dimensions lies on the single board part, not on the
                // frame's members.
                Assert.All(total.References.Cast<Reference>().Concat(height.References.Cast<Reference>()), r => Assert.Equal(boards.Single().WallPart.Id, r.ElementId));
                // The width is 10.5 − (−0.5) = 11, the board's own length, which is independent of
                // the stud extents.
                Assert.Equal(11, total.Value.Value, 6);
                Assert.True(((Line)total.Curve).Direction.CrossProduct(XYZ.BasisX).IsZeroLength());
                Assert.Equal(8, height.Value.Value, 6);
                Assert.True(((Line)height.Curve).Direction.CrossProduct(XYZ.BasisZ).IsZeroLength());
            }
        }

        [Fact]
        public void TaggingLeavesOutAMemberWhoseVisibilityParameterIsOff()
        {
            using (var v = new FrontView())
            {
                var hidden = v.Members[0];
                // Visibility 0 switches member 0 off and member 1 is explicitly on. The remaining
                // members have no such parameter and are still tagged, so exactly one member is
                // missing.
                hidden.AddParameter(new Parameter("Visibility", StorageType.Integer, 0));
                v.Members[1].AddParameter(new Parameter("Visibility", StorageType.Integer, 1));
                var outlines = new List<Outline>();

                // The outlines list is passed by reference, and the second call below receives the
                // same list.
                var tags = AssemblyDimensionManager.CreateTags(v.Model.Doc, v.Front, TagMode.TM_ADDBY_CATEGORY, false, TagOrientation.Horizontal,
                    v.Members.Cast<Element>().ToList(), false, null, ref outlines);

                var tagged = v.Model.Doc.Elements.OfType<IndependentTag>().Where(t => t.OwnerViewId == v.Front.Id).Select(t => t.TaggedReference.ElementId).ToList();
                Assert.Equal(v.Members.Count - 1, tagged.Count);
                Assert.DoesNotContain(hidden.Id, tagged);
                // The tags returned by the call match the tags found in the view one for one.
                Assert.Equal(tagged.Count, tags.TagInstances.Count);
                // Asked not to filter, every member is tagged.
                AssemblyDimensionManager.CreateTags(v.Model.Doc, v.Front, TagMode.TM_ADDBY_CATEGORY, false, TagOrientation.Horizontal,
                    new List<Element> { hidden }, false, null, ref outlines, null, false, false);
                // The hidden member was not tagged by the first call, so any tag on it must come
                // from the unfiltered second call.
                Assert.Contains(v.Model.Doc.Elements.OfType<IndependentTag>(), t => t.TaggedReference.ElementId == hidden.Id);
            }
        }
    }
}
